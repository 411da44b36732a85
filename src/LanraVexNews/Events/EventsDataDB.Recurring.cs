/*
 * Reads and writes event data in the QuasaRia_Events, QuasaRia_Events_Recurring and
 * QuasaRia_Events_RecurringContent tables through ADO.NET. Each method gets its own connection
 * from QuasaRiaConnectionManager and prefixes every table name with the owner-and-qualifier string
 * from the same class. A recurring occurrence is addressed by the pair ArticleID and RecurringID,
 * while the event-wide settings live in one QuasaRia_Events row per ArticleID. Every method except
 * GetEventsRecurringData puts its database work inside try/catch, logs failures through
 * DataAccess.LogException with the current DotNetNuke portal settings, and then returns nothing or
 * null, so a failed read looks the same as a missing row. The date-restriction payment JSON
 * written per occurrence here is read back by GetEventsRecurringData.
 */
using System;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Web;
using System.Data;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public static partial class EventsDataDB
    {
        /// <summary>
        /// Clears the Recurring flag on every QuasaRia_Events_Recurring row of one article; no
        /// RecurringID filter is applied, so all occurrences of that article are affected at once.
        /// </summary>
        public static void InsertToRecurringEvents(int articleId, DateTime startDateTime, DateTime endDateTime)
        {
            try
            {
                // The prefix is fetched before the connection is opened and is inserted twice into
                // the SQL text, once for the target table and once for its aliased FROM source.
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The UPDATE ... FROM form with alias p filters through the alias; the SET
                    // targets the same table, so each row whose ArticleID matches gets Recurring =
                    // 0.
                    using (SqlCommand command = new SqlCommand("UPDATE " + ownerAndQualifier + "QuasaRia_Events_Recurring " +
                            "SET Recurring = 0 " +
                            "FROM " + ownerAndQualifier + "QuasaRia_Events_Recurring as p "
                            + "WHERE p.ArticleID = @ArticleID", connection))
                    {
                        command.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = articleId;
                        command.Parameters.Add("@StartDateTime", System.Data.SqlDbType.DateTime).Value = startDateTime;
                        command.Parameters.Add("@EndDateTime", System.Data.SqlDbType.DateTime).Value = endDateTime;
                        // The affected-row count is not checked, so an article with no recurring
                        // rows completes without any sign.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the caller gets no indication that the flag was
                // not cleared.
                DataAccess.LogException(ex, "EventsDataDB.InsertToRecurringEvents", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Moves one occurrence to new start and end times; only the row matching both ArticleID
        /// and RecurringID changes, and nothing else about the occurrence is touched.
        /// </summary>
        public static void UpdateRecurringEvent(int articleId, int recurringId, DateTime startDateTime, DateTime endDateTime)
        {
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Table name is concatenated from the prefix, while all values go through
                    // typed parameters.
                    using (SqlCommand command = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Events_Recurring " +
                            "SET StartDateTime = @StartDateTime, EndDateTime = @EndDateTime WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID", connection))
                    {
                        command.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = articleId;
                        command.Parameters.Add("@RecurringID", System.Data.SqlDbType.Int).Value = recurringId;
                        command.Parameters.Add("@StartDateTime", System.Data.SqlDbType.DateTime).Value = startDateTime;
                        command.Parameters.Add("@EndDateTime", System.Data.SqlDbType.DateTime).Value = endDateTime;
                        // If the pair matches no row, zero rows are updated and the method returns
                        // normally.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.InsertToRecurringEvents", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Stores or clears the per-occurrence payment rule JSON; the string is written as given,
        /// with no parsing or validation.
        /// </summary>
        public static void UpdateRecurringEventDateRestrictionPayment(int articleId, int recurringId, string dateRestrictionPaymentJson)
        {
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Events_Recurring " +
                            "SET DateRestrictionPayment = @DateRestrictionPayment WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID", connection))
                    {
                        command.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = articleId;
                        command.Parameters.Add("@RecurringID", System.Data.SqlDbType.Int).Value = recurringId;
                        // NVarChar with size -1 maps to NVARCHAR(MAX). A null or empty string
                        // becomes a database NULL, so GetEventsRecurringData later leaves
                        // DateRestrictionPaymentJson unset rather than reading back an empty
                        // string.
                        command.Parameters.Add("@DateRestrictionPayment", System.Data.SqlDbType.NVarChar, -1).Value = (!string.IsNullOrEmpty(dateRestrictionPaymentJson)) ? (Object)dateRestrictionPaymentJson : DBNull.Value;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.UpdateRecurringEventDateRestrictionPayment", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns the summary, article text and locale list of one occurrence in the requested
        /// locale, or null when there is no such content or the read fails.
        /// </summary>
        public static RecurringEventContent GetRecurringEventContent(int ArticleID, int RecurringID, string LocaleCode)
        {
            // The object starts with its default ArticleID of 0; that value is what the return at
            // the end tests to tell a found row from none.
            RecurringEventContent econt = new RecurringEventContent();
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The inner JOIN filters content by @LocaleCode, so a recurring row with no
                    // content in that locale yields no row at all; there is no fallback to another
                    // locale.
                    using (SqlCommand command = new SqlCommand("SELECT c.Summary, c.Article, c.ListOfLocaleCode "
                                + "FROM " + ownerAndQualifier + "QuasaRia_Events_Recurring As p "
                                + "JOIN " + ownerAndQualifier + "QuasaRia_Events_RecurringContent As c ON c.ArticleID = p.ArticleID AND c.RecurringID = p.RecurringID AND c.LocaleCode = @LocaleCode "
                                + "WHERE p.ArticleID = @ArticleID AND p.RecurringID = @RecurringID", connection))
                    {
                        command.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                        command.Parameters.Add("@RecurringID", System.Data.SqlDbType.Int).Value = RecurringID;
                        command.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = LocaleCode;

                        // SingleRow asks the provider for at most one row; only the first row is
                        // read either way.
                        using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                        {
                            // Key fields are copied from the arguments, not from the reader,
                            // before Read moves to the row.
                            if (reader.HasRows)
                            {
                                econt.ArticleID = ArticleID;
                                econt.RecurringID = RecurringID;
                                econt.LocaleCode = LocaleCode;
                                reader.Read();
                                // A NULL column comes back as DBNull, whose ToString is an empty
                                // string, so these properties get "" rather than null.
                                econt.Summary = reader["Summary"].ToString();
                                econt.Article = reader["Article"].ToString();
                                econt.ListOfLocaleCode = reader["ListOfLocaleCode"].ToString();
                            }
                        }
                    }
                }
                // Found versus not-found is decided by ArticleID. For example, a call with
                // ArticleID 0 returns null even when a matching row exists, because
                // econt.ArticleID is set to 0.
                return (econt.ArticleID != 0) ? econt : null;
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.GetRecurringEventContent", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
                // Null here is the same result as a missing row.
                return null;
            }
        }

        /// <summary>
        /// Loads the start, end and payment-rule JSON of one occurrence, or null when no row
        /// matches. This method has no try/catch, so connection, SQL and conversion errors reach
        /// the caller.
        /// </summary>
        public static EventsRecurringData GetEventsRecurringData(int articleId, int recurringId)
        {
            EventsRecurringData evRecurringData = null;
            // The prefix call is made inside the command text, after the connection is obtained.
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("SELECT * "
                            + "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Events_Recurring "
                            + "WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID", connection))
                {
                    command.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = articleId;
                    command.Parameters.Add("@RecurringID", System.Data.SqlDbType.Int).Value = recurringId;

                    // Only the first row is read; ArticleID and RecurringID are copied from the
                    // arguments.
                    using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                    {
                        if (reader.HasRows)
                        {
                            evRecurringData = new EventsRecurringData();
                            evRecurringData.ArticleID = articleId;
                            evRecurringData.RecurringID = recurringId;
                            reader.Read();
                            // Convert.ToDateTime is used here, in contrast to the direct unboxing
                            // casts in GetArticleEventDataSettings.
                            evRecurringData.StartDateTime = Convert.ToDateTime(reader["StartDateTime"]);
                            evRecurringData.EndDateTime = Convert.ToDateTime(reader["EndDateTime"]);
                            // A NULL column leaves DateRestrictionPaymentJson at its default,
                            // matching the NULL that UpdateRecurringEventDateRestrictionPayment
                            // writes for an empty string.
                            if (reader["DateRestrictionPayment"] != DBNull.Value)
                            {
                                evRecurringData.DateRestrictionPaymentJson = reader["DateRestrictionPayment"].ToString();
                            }
                        }
                    }
                }
            }
            return evRecurringData;
        }

        /// <summary>
        /// Loads an event's settings from its single QuasaRia_Events row. The result is null when
        /// there is no row or when any read or cast fails. Every failure is logged.
        /// </summary>
        public static ArticleEvent GetArticleEventDataSettings(int articleId)
        {
            // Stays null unless a row is found; the catch also resets it so a half-filled object
            // is never returned.
            ArticleEvent artEvent = null;
            // Fetched outside the try, so an exception from the prefix lookup is not logged here
            // and reaches the caller.
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("SELECT * "
                                + "FROM " + ownerAndQualifier + "QuasaRia_Events As e "
                                + "WHERE e.ArticleID = @ArticleID", connection))
                    {
                        command.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = articleId;
                        // Fields are read by column name from SELECT *, so a renamed or missing
                        // column raises an exception that ends in the logged null result.
                        using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                        {
                            if (reader.HasRows)
                            {
                                artEvent = new ArticleEvent();
                                reader.Read();
                                // Direct casts unbox the stored type exactly; a NULL value or a
                                // column of another SQL type (for example a smallint read as int)
                                // throws InvalidCastException, and the whole event becomes null.
                                artEvent.ArticleID = (int)reader["ArticleID"];
                                artEvent.StartDate = (DateTime)reader["StartDate"];
                                artEvent.EndDate = (DateTime)reader["EndDate"];
                                artEvent.WhloeDay = (bool)reader["WholeDay"];
                                artEvent.ShowEndDate = (bool)reader["ShowEndDate"];
                                //get rec data and create recurring
                                artEvent.Recurring = (bool)reader["Recurring"];
                                // Recurrence columns are read only when Recurring is true;
                                // otherwise those properties keep their defaults whatever the row
                                // holds.
                                if (artEvent.Recurring)
                                {
                                    // Each optional column is null-checked first. RecurringType
                                    // must be stored as tinyint, since it is unboxed to byte and
                                    // then converted to EventRecurringType.
                                    if (!Convert.IsDBNull(reader["RecurringType"])) { artEvent.RecurringType = (EventRecurringType)(byte)reader["RecurringType"]; }
                                    if (!Convert.IsDBNull(reader["RecurringDay"])) { artEvent.RecurringDay = (int)reader["RecurringDay"]; }
                                    if (!Convert.IsDBNull(reader["RecurringWeek"])) { artEvent.RecurringWeek = (int)reader["RecurringWeek"]; }
                                    if (!Convert.IsDBNull(reader["RecurringWeekDays"])) { artEvent.RecurringWeekDays = reader["RecurringWeekDays"].ToString(); }
                                    if (!Convert.IsDBNull(reader["RecurringMonthType"])) { artEvent.RecurringMonthType = (byte)reader["RecurringMonthType"]; }
                                    if (!Convert.IsDBNull(reader["RecurringMonthDay"])) { artEvent.RecurringMonthDay = (byte)reader["RecurringMonthDay"]; }
                                    if (!Convert.IsDBNull(reader["RecurringMonthDayOfWeek"])) { artEvent.RecurringMonthDayOfWeek = (byte)reader["RecurringMonthDayOfWeek"]; }
                                    if (!Convert.IsDBNull(reader["RecurringMonth"])) { artEvent.RecurringMonth = (int)reader["RecurringMonth"]; }
                                    if (!Convert.IsDBNull(reader["RecurringYearType"])) { artEvent.RecurringYearType = (byte)reader["RecurringYearType"]; }
                                    if (!Convert.IsDBNull(reader["RecurringYearMonthDay"])) { artEvent.RecurringYearMonthDay = (byte)reader["RecurringYearMonthDay"]; }
                                    if (!Convert.IsDBNull(reader["RecurringYearDayOfWeek"])) { artEvent.RecurringYearDayOfWeek = (byte)reader["RecurringYearDayOfWeek"]; }
                                    if (!Convert.IsDBNull(reader["RecurringYearMonth"])) { artEvent.RecurringYearMonth = (byte)reader["RecurringYearMonth"]; }
                                    if (!Convert.IsDBNull(reader["RecurringMonth"])) { artEvent.RecurringMonth = (int)reader["RecurringMonth"]; }

                                    if (!Convert.IsDBNull(reader["RecurringEndType"])) { artEvent.RecurringEndType = (byte)reader["RecurringEndType"]; }
                                    if (!Convert.IsDBNull(reader["RecurringEndByDate"])) { artEvent.RecurringEndByDate = (DateTime)reader["RecurringEndByDate"]; }
                                    if (!Convert.IsDBNull(reader["EndsAfterOccurrences"])) { artEvent.EndsAfterOccurrences = (int)reader["EndsAfterOccurrences"]; }
                                    if (!Convert.IsDBNull(reader["UpcomingOccurrences"])) { artEvent.UpcomingOccurrences = (int)reader["UpcomingOccurrences"]; }
                                    if (!Convert.IsDBNull(reader["ReccuringInEditMode"])) { artEvent.ReccuringInEditMode = (bool)reader["ReccuringInEditMode"]; }
                                }
                                // EventType is read regardless of Recurring; the HasValue test
                                // below shows the property is nullable.
                                if (!Convert.IsDBNull(reader["EventType"])) { artEvent.EventType = (byte)reader["EventType"]; }

                                // All registration and ticket settings are read only when
                                // EventType is present; a NULL EventType leaves them all at their
                                // defaults.
                                if (artEvent.EventType.HasValue)
                                {
                                    if (!Convert.IsDBNull(reader["MaxNumberOfTickets"])) { artEvent.MaxNumberOfTickets = (int)reader["MaxNumberOfTickets"]; }
                                    if (!Convert.IsDBNull(reader["EnableDaysBeforeStartDate"])) { artEvent.EnableDaysBeforeStartDate = (int)reader["EnableDaysBeforeStartDate"]; }
                                    if (!Convert.IsDBNull(reader["DisableDaysBeforeStartDate"])) { artEvent.DisableDaysBeforeStartDate = (int)reader["DisableDaysBeforeStartDate"]; }
                                    if (!Convert.IsDBNull(reader["EventRegisterMinTickets"])) { artEvent.EventRegisterMinTickets = (int)reader["EventRegisterMinTickets"]; }
                                    if (!Convert.IsDBNull(reader["EventRegisterMaxTickets"])) { artEvent.EventRegisterMaxTickets = (int)reader["EventRegisterMaxTickets"]; }
                                    if (!Convert.IsDBNull(reader["RegistrationType"])) { artEvent.RegistrationType = (byte)reader["RegistrationType"]; }
                                    if (!Convert.IsDBNull(reader["EventRegistrationRole"])) { artEvent.EventRegistrationRole = (int)reader["EventRegistrationRole"]; }
                                    if (!Convert.IsDBNull(reader["RegistrationApproval"])) { artEvent.RegistrationApproval = (bool)reader["RegistrationApproval"]; }
                                    if (!Convert.IsDBNull(reader["DisableFurtherRegistration"])) { artEvent.DisableFurtherRegistration = (bool)reader["DisableFurtherRegistration"]; }
                                    if (!Convert.IsDBNull(reader["ShowRegistredUsersRole"])) { artEvent.ShowRegistredUsersRole = (int)reader["ShowRegistredUsersRole"]; }
                                    if (!Convert.IsDBNull(reader["ShowRegistredUsersTo"])) { artEvent.ShowRegistredUsersTo = (byte)reader["ShowRegistredUsersTo"]; }
                                    if (!Convert.IsDBNull(reader["RegistrationCFtemplateID"])) { artEvent.RegistrationCFtemplateID = (int)reader["RegistrationCFtemplateID"]; }
                                    // Payment details are nested two levels: PaymentEnabled must
                                    // be non-NULL and true before any price, discount or
                                    // date-restriction column is read.
                                    if (reader["PaymentEnabled"] != DBNull.Value)
                                    {
                                        artEvent.PaymentEnabled = (bool)reader["PaymentEnabled"];
                                        // With payments disabled, the price, discount and date
                                        // restriction keep their defaults even if the row holds
                                        // values.
                                        if (artEvent.PaymentEnabled)
                                        {
                                            if (reader["PaymentByType"] != DBNull.Value)
                                            {
                                                artEvent.PaymentByType = (PaymentByType)(byte)reader["PaymentByType"];
                                            }
                                            if (reader["FixedPrice"] != DBNull.Value)
                                            {
                                                artEvent.FixedPrice = (decimal)reader["FixedPrice"];
                                            }
                                            // Both NULL and an empty string skip parsing, since
                                            // XElement.Parse would throw on empty input.
                                            if (reader["AttendeesDiscount"] != DBNull.Value && !String.IsNullOrEmpty(reader["AttendeesDiscount"].ToString()))
                                            {
                                                // Malformed XML makes XElement.Parse throw, which
                                                // sends control to the catch and turns the whole
                                                // result into null.
                                                artEvent.AttendeesDiscount = XElement.Parse(reader["AttendeesDiscount"].ToString());
                                            }
                                            if (reader["DateRestrictionPayment"] != DBNull.Value)
                                            {
                                                // This is the event-wide payment rule. Each
                                                // occurrence can carry its own JSON in
                                                // QuasaRia_Events_Recurring.
                                                artEvent.DateRestrictionPayment = Convert.ToString(reader["DateRestrictionPayment"]);
                                            }
                                        }

                                    }
                                }
                                // Read outside every condition with a direct cast, so a NULL
                                // EnableCancelRegistrations makes the entire load fail and return
                                // null.
                                artEvent.EnableCancelRegistrations = (bool)reader["EnableCancelRegistrations"];

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Needed because artEvent may already hold a partly filled object when a later
                // cast throws.
                artEvent = null;
                DataAccess.LogException(ex, "EventsDataDB.GetArticleEventDataSettings", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            // Null means no row, a failed read or a failed cast; the cases are told apart only in
            // the log.
            return artEvent;
        }
    }
}
