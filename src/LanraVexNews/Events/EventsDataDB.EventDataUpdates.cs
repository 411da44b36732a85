/*
 * Writes and removes the per-article event records of a news module in SQL Server. Registration
 * settings and payment settings share one row per article, and recurring-occurrence content is
 * kept per article, occurrence and locale. Each method fetches the owner/qualifier prefix and a
 * connection from QuasaRiaConnectionManager, builds its SQL by prefixing table names with that
 * string, passes every value as a typed parameter and runs a single ExecuteNonQuery. The
 * insert-or-update methods do the existence check and the write in one batch, so a caller need not
 * know whether a row exists. Every method catches any exception and hands it to
 * DataAccess.LogException with the current portal settings, so failures never reach the caller and
 * nothing is returned.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace EvriRen.Modules.LanraVexNews.Events
{
	public static partial class EventsDataDB
    {
        /// <summary>
        /// Removes the registration-data row keyed by articleId. A missing row is not an error: the
        /// statement simply affects zero rows.
        /// </summary>
        public static void DeleteArticleEvent(int articleId)
        {
            try
            {
                // The qualifier is plain text joined into the SQL and comes from the connection
                // manager, never from a caller argument. Only the ID travels as a parameter.
                string tableQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                // The using blocks dispose the command and the connection even when the statement
                // throws, before the catch below logs the exception.
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("delete from " + tableQualifier + "garratra_news_article_events_registration_data where ArticleID = @ArticleID", conn))
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure is logged and swallowed, and the caller gets no signal. Code that
                // deletes several related rows in sequence therefore keeps going after one delete
                // fails.
                DataAccess.LogException(exc, "relations", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deletes the content of one occurrence of a recurring event in every locale, since
        /// LocaleCode is not in the filter. DeleteRecurringEventContent is the single-locale
        /// variant.
        /// </summary>
        public static void DeleteArticleRecurringEvent(int articleId, int recurringId)
        {
            try
            {
                string tableQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("delete from " + tableQualifier + "garratra_news_article_events_recurring_content where ArticleID = @ArticleID and RecurringID = @RecurringID", conn))
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        // Both IDs must match, so other RecurringID values of the same article are
                        // untouched.
                        cmd.Parameters.Add("@RecurringID", SqlDbType.Int).Value = recurringId;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "relations", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Removes every user registration row for the article, whichever user it belongs to,
        /// because only ArticleID is matched.
        /// </summary>
        public static void DeleteArticleEventRegistrationUserItems(int articleId)
        {
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Here the qualifier is fetched inline rather than into a local, and the
                    // resulting SQL text is the same.
                    using (SqlCommand cmd = new SqlCommand("delete from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_news_events_registration_user where ArticleID = @ArticleID", conn))
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "relations", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deletes the article's registration-data row. That row also holds the payment columns
        /// written by UpdateEventPaymentData, so registration and payment settings are removed
        /// together.
        /// </summary>
        public static void DeleteArticleEventRegistrationData(int articleId)
        {
            try
            {
                string tableQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // T-SQL accepts DELETE without FROM. The statement removes the same rows as
                    // the one in DeleteArticleEvent.
                    using (SqlCommand cmd = new SqlCommand("DELETE " + tableQualifier + "garratra_news_article_events_registration_data WHERE ArticleID = @ArticleID", conn))
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        cmd.Parameters.Add("@PaymentEnabled", SqlDbType.TinyInt).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@AttendeesDiscount", SqlDbType.Int).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@EventRegisterMinTickets", SqlDbType.Int).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@DisableDaysBeforeStartDate", SqlDbType.Int).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@EventRegisterMaxTickets", SqlDbType.Int).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@EnableDaysBeforeStartDate", SqlDbType.Int).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@MaxNumberOfTickets", SqlDbType.TinyInt).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@RegistrationType", SqlDbType.Int).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@RegistrationApproval", SqlDbType.Bit).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@DisableFurtherRegistration", SqlDbType.Bit).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@EventRegistrationRole", SqlDbType.Int).Value = System.DBNull.Value;
                        cmd.Parameters.Add("@ShowRegistredUsersTo", SqlDbType.Int).Value = System.DBNull.Value;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "relations", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

        }

        /// <summary>
        /// Saves the summary and body of one recurring occurrence in one language. For example,
        /// with ArticleID 7, RecurringID 3 and LocaleCode "en-US", an existing row for that triple
        /// gets the new Summary and Article; otherwise one row is inserted with all five values.
        /// </summary>
        public static void InsertUpdateRecurringEventContent(RecurringEventContent recurringEventContent)
        {
            try
            {
                string tableQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The existence check and the write go to the server as one batch on one round
                    // trip. The UPDATE changes only Summary and Article, because the three key
                    // columns identify the row.
                    using (SqlCommand cmd = new SqlCommand("If EXISTS(select * from " + tableQualifier + "garratra_news_article_events_recurring_content where ArticleID = @ArticleID and RecurringID = @RecurringID and LocaleCode = @LocaleCode) UPDATE " + tableQualifier + "garratra_news_article_events_recurring_content SET Summary = @Summary, Article = @Article WHERE ArticleID = @ArticleID and RecurringID = @RecurringID and LocaleCode = @LocaleCode ELSE INSERT INTO " + tableQualifier + "garratra_news_article_events_recurring_content (ArticleID, RecurringID, LocaleCode, Summary, Article) VALUES (@ArticleID, @RecurringID, @LocaleCode, @Summary, @Article)", conn))
                    {
                        // These three values feed the EXISTS check, the UPDATE filter and the
                        // INSERT alike.
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = recurringEventContent.ArticleID;
                        cmd.Parameters.Add("@RecurringID", SqlDbType.Int).Value = recurringEventContent.RecurringID;
                        // The sizes map to nvarchar(20), nvarchar(4000) and, with -1,
                        // nvarchar(max). SqlParameter.Size limits how much of a longer string is
                        // sent.
                        cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = recurringEventContent.LocaleCode;
                        cmd.Parameters.Add("@Summary", SqlDbType.NVarChar, 4000).Value = recurringEventContent.Summary;
                        cmd.Parameters.Add("@Article", SqlDbType.NVarChar, -1).Value = recurringEventContent.Article;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "relations", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Removes the content of one occurrence in one locale only. Other locales of the same
        /// occurrence stay in place.
        /// </summary>
        public static void DeleteRecurringEventContent(int articleId, int recurringId, string localeCode)
        {
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_news_article_events_recurring_content where ArticleID = @ArticleID AND RecurringID = @RecurringID AND LocaleCode = @LocaleCode", conn))
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        cmd.Parameters.Add("@RecurringID", SqlDbType.Int).Value = recurringId;
                        cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "relations", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

      
        
        /// <summary>
        /// Upserts the registration settings on the article's registration-data row. PaymentEnabled
        /// and AttendeesDiscount are written here as well as by UpdateEventPaymentData, so
        /// whichever of the two methods runs last decides those columns.
        /// </summary>
        public static void UpdateEventRegistrationData(ArticleEvent articleEvent)
        {
            try
            {
                string tableQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // On UPDATE only the listed columns change, so PaymentByType, FixedPrice and
                    // DateRestrictionPayment keep their stored values. On INSERT those columns are
                    // not supplied.
                    using (SqlCommand cmd = new SqlCommand("If EXISTS(select * from " + tableQualifier + "garratra_news_article_events_registration_data where ArticleID = @ArticleID) UPDATE " + tableQualifier + "garratra_news_article_events_registration_data SET PaymentEnabled=@PaymentEnabled, AttendeesDiscount=@AttendeesDiscount,  EventRegisterMinTickets=@EventRegisterMinTickets, EventRegisterMaxTickets=@EventRegisterMaxTickets, DisableDaysBeforeStartDate=@DisableDaysBeforeStartDate, EnableDaysBeforeStartDate=@EnableDaysBeforeStartDate, MaxNumberOfTickets=@MaxNumberOfTickets, RegistrationType=@RegistrationType, RegistrationApproval=@RegistrationApproval, DisableFurtherRegistration=@DisableFurtherRegistration, EventRegistrationRole=@EventRegistrationRole, ShowRegistredUsersTo=@ShowRegistredUsersTo, ShowRegistredUsersRole=@ShowRegistredUsersRole, EnableCancelRegistrations=@EnableCancelRegistrations WHERE ArticleID = @ArticleID ELSE INSERT INTO " + tableQualifier + "garratra_news_article_events_registration_data (ArticleID, PaymentEnabled, AttendeesDiscount, EventRegisterMinTickets, EventRegisterMaxTickets, DisableDaysBeforeStartDate, EnableDaysBeforeStartDate, MaxNumberOfTickets, RegistrationType, RegistrationApproval, DisableFurtherRegistration, EventRegistrationRole, ShowRegistredUsersTo, ShowRegistredUsersRole, EnableCancelRegistrations) VALUES (@ArticleID, @PaymentEnabled, @AttendeesDiscount, @EventRegisterMinTickets, @EventRegisterMaxTickets, @DisableDaysBeforeStartDate, @EnableDaysBeforeStartDate, @MaxNumberOfTickets, @RegistrationType, @RegistrationApproval, @DisableFurtherRegistration, @EventRegistrationRole, @ShowRegistredUsersTo, @ShowRegistredUsersRole, @EnableCancelRegistrations)", conn))
                    {

                        // ArticleID is the row key for the EXISTS test and the UPDATE filter, and
                        // it is the value inserted when no row exists.
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleEvent.ArticleID;
                        // The event type, converted to int?, decides whether real settings are
                        // written. A null type writes NULL to the settings columns, clearing them
                        // on an existing row.
                        int? argValue = (int?)articleEvent.EventType;
                        if (argValue != null)
                        {
                            cmd.Parameters.Add("@PaymentEnabled", SqlDbType.Bit).Value = articleEvent.PaymentEnabled;
                            // A non-null AttendeesDiscount is streamed to the xml column through a
                            // reader created from it. Null becomes DBNull, because a parameter
                            // whose Value is null counts as not supplied and the batch would fail.
                            cmd.Parameters.Add("@AttendeesDiscount", SqlDbType.Xml).Value = articleEvent.AttendeesDiscount != null ? (object)new System.Data.SqlTypes.SqlXml(articleEvent.AttendeesDiscount.CreateReader()) : System.DBNull.Value;
                            // Each nullable setting follows one pattern: the boxed value when
                            // present and DBNull otherwise. For example, EventRegisterMinTickets
                            // of null stores NULL and 2 stores 2.
                            cmd.Parameters.Add("@EventRegisterMinTickets", SqlDbType.Int).Value = articleEvent.EventRegisterMinTickets != null ? (object)(int)articleEvent.EventRegisterMinTickets : System.DBNull.Value;
                            cmd.Parameters.Add("@EventRegisterMaxTickets", SqlDbType.Int).Value = articleEvent.EventRegisterMaxTickets != null ? (object)(int)articleEvent.EventRegisterMaxTickets : System.DBNull.Value;
                            cmd.Parameters.Add("@DisableDaysBeforeStartDate", SqlDbType.Int).Value = articleEvent.DisableDaysBeforeStartDate != null ? (object)(int)articleEvent.DisableDaysBeforeStartDate : System.DBNull.Value;
                            cmd.Parameters.Add("@EnableDaysBeforeStartDate", SqlDbType.Int).Value = articleEvent.EnableDaysBeforeStartDate != null ? (object)(int)articleEvent.EnableDaysBeforeStartDate : System.DBNull.Value;
                            cmd.Parameters.Add("@MaxNumberOfTickets", SqlDbType.Int).Value = articleEvent.MaxNumberOfTickets != null ? (object)(int)articleEvent.MaxNumberOfTickets : System.DBNull.Value;
                            cmd.Parameters.Add("@RegistrationType", SqlDbType.TinyInt).Value = articleEvent.RegistrationType != null ? (object)(byte)articleEvent.RegistrationType : System.DBNull.Value;
                            cmd.Parameters.Add("@RegistrationApproval", SqlDbType.Bit).Value = articleEvent.RegistrationApproval != null ? (object)(bool)articleEvent.RegistrationApproval : System.DBNull.Value;
                            cmd.Parameters.Add("@DisableFurtherRegistration", SqlDbType.Bit).Value = articleEvent.DisableFurtherRegistration != null ? (object)(bool)articleEvent.DisableFurtherRegistration : System.DBNull.Value;
                            cmd.Parameters.Add("@EventRegistrationRole", SqlDbType.Int).Value = articleEvent.EventRegistrationRole != null ? (object)(int)articleEvent.EventRegistrationRole : System.DBNull.Value;
                            cmd.Parameters.Add("@ShowRegistredUsersTo", SqlDbType.Int).Value = articleEvent.ShowRegistredUsersTo != null ? (object)(byte)articleEvent.ShowRegistredUsersTo : System.DBNull.Value;
                            cmd.Parameters.Add("@ShowRegistredUsersRole", SqlDbType.Int).Value = articleEvent.ShowRegistredUsersRole != null ? (object)(int)articleEvent.ShowRegistredUsersRole : System.DBNull.Value;
                            cmd.Parameters.Add("@EnableCancelRegistrations", SqlDbType.Bit).Value = articleEvent.EnableCancelRegistrations;
                        }
                        else
                        {
                            // With no event type every registration setting is cleared, even
                            // though the row itself is kept or created.
                            cmd.Parameters.Add("@PaymentEnabled", SqlDbType.TinyInt).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@AttendeesDiscount", SqlDbType.Int).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@EventRegisterMinTickets", SqlDbType.Int).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@EventRegisterMaxTickets", SqlDbType.Int).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@DisableDaysBeforeStartDate", SqlDbType.Int).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@EnableDaysBeforeStartDate", SqlDbType.Int).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@MaxNumberOfTickets", SqlDbType.TinyInt).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@RegistrationType", SqlDbType.Int).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@RegistrationApproval", SqlDbType.Bit).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@DisableFurtherRegistration", SqlDbType.Bit).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@EventRegistrationRole", SqlDbType.Int).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@ShowRegistredUsersTo", SqlDbType.Int).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@ShowRegistredUsersRole", SqlDbType.Int).Value = System.DBNull.Value;
                            // EnableCancelRegistrations is the one column taken from the object in
                            // both branches. The cancellation flag is therefore stored even when
                            // the event type is null.
                            cmd.Parameters.Add("@EnableCancelRegistrations", SqlDbType.Bit).Value = articleEvent.EnableCancelRegistrations;
                        }



                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // As in the delete methods, a failure of the upsert is only logged, so the stored
                // row may be unchanged without the caller knowing.
                DataAccess.LogException(exc, "relations", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        
        /// <summary>
        /// Upserts the payment columns of the article's registration-data row and keeps only the
        /// price field that belongs to the chosen PaymentByType.
        /// </summary>
        public static void UpdateEventPaymentData(ArticleEvent articleEvent)
        {
            try
            {
                string tableQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Only ArticleID and the five payment columns are named, so registration
                    // settings already on the row are left as they are.
                    using (SqlCommand cmd = new SqlCommand("If EXISTS(select * from " + tableQualifier + "garratra_news_article_events_registration_data where ArticleID = @ArticleID) UPDATE " + tableQualifier + "garratra_news_article_events_registration_data SET PaymentEnabled = @PaymentEnabled, PaymentByType = @PaymentByType, FixedPrice=@FixedPrice, AttendeesDiscount=@AttendeesDiscount, DateRestrictionPayment=@DateRestrictionPayment WHERE ArticleID = @ArticleID ELSE INSERT INTO " + tableQualifier + "garratra_news_article_events_registration_data (ArticleID, PaymentEnabled, PaymentByType, FixedPrice, AttendeesDiscount, DateRestrictionPayment) VALUES (@ArticleID, @PaymentEnabled, @PaymentByType, @FixedPrice, @AttendeesDiscount, @DateRestrictionPayment)", conn))
                    {

                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleEvent.ArticleID;
                        // The same event-type test as in UpdateEventRegistrationData gates the
                        // payment data.
                        int? argValue = (int?)articleEvent.EventType;

                        // Payment data is stored only when an event type exists and PaymentEnabled
                        // is true. A false or null flag takes the else branch.
                        if ((int?)argValue != null && articleEvent.PaymentEnabled == true)
                        {
                            cmd.Parameters.Add("@PaymentEnabled", SqlDbType.Bit).Value = true;
                            cmd.Parameters.Add("@PaymentByType", SqlDbType.TinyInt).Value = articleEvent.PaymentByType;
                            // The first pricing case is tested by its numeric value 0 and the
                            // others by enum member. Each case fills one price column and sets the
                            // other two to NULL. Switching from a fixed price of 25 to
                            // per-attendee pricing therefore clears FixedPrice instead of leaving
                            // 25 behind.
                            if (((int)articleEvent.PaymentByType) == 0)
                            {
                                // FixedPrice is sent as money, the SQL Server currency type.
                                cmd.Parameters.Add("@FixedPrice", SqlDbType.Money).Value = articleEvent.FixedPrice;
                                cmd.Parameters.Add("@AttendeesDiscount", SqlDbType.Xml).Value = System.DBNull.Value;
                                cmd.Parameters.Add("@DateRestrictionPayment", SqlDbType.NVarChar, -1).Value = System.DBNull.Value;

                            }
                            else if (articleEvent.PaymentByType == PaymentByType.ByAttendees)
                            {
                                cmd.Parameters.Add("@FixedPrice", SqlDbType.Money).Value = System.DBNull.Value;
                                // Per-attendee pricing reuses the AttendeesDiscount xml column and
                                // the same reader conversion as the registration upsert.
                                cmd.Parameters.Add("@AttendeesDiscount", SqlDbType.Xml).Value = articleEvent.AttendeesDiscount != null ? (object)new System.Data.SqlTypes.SqlXml(articleEvent.AttendeesDiscount.CreateReader()) : System.DBNull.Value;
                                cmd.Parameters.Add("@DateRestrictionPayment", SqlDbType.NVarChar, -1).Value = System.DBNull.Value;

                            }
                            else if (articleEvent.PaymentByType == PaymentByType.ByDateRestriction)
                            {
                                cmd.Parameters.Add("@FixedPrice", SqlDbType.Money).Value = System.DBNull.Value;
                                cmd.Parameters.Add("@AttendeesDiscount", SqlDbType.Xml).Value = System.DBNull.Value;
                                // The date-based price rules are stored as a single nvarchar(max)
                                // value, in the form the object already holds them.
                                cmd.Parameters.Add("@DateRestrictionPayment", SqlDbType.NVarChar, -1).Value = articleEvent.DateRestrictionPayment;

                            }
                        }
                        else
                        {
                            // Disabling payment, or having no event type, writes NULL to every
                            // payment column, including PaymentEnabled itself rather than false.
                            cmd.Parameters.Add("@PaymentEnabled", SqlDbType.Bit).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@PaymentByType", SqlDbType.TinyInt).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@FixedPrice", SqlDbType.Money).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@AttendeesDiscount", SqlDbType.Xml).Value = System.DBNull.Value;
                            cmd.Parameters.Add("@DateRestrictionPayment", SqlDbType.NVarChar, -1).Value = System.DBNull.Value;

                        }

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // As in the other methods, a failure here is only logged, and the caller cannot
                // tell whether the payment columns were saved.
                DataAccess.LogException(exc, "relations", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

        }

    }
}
