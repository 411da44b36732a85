/*
 * Reads event data for news articles from SQL Server and returns it as typed objects or as a
 * DataSet. Three lookup methods build inline parameterised SELECT statements, prefixed with the
 * owner/qualifier string, and read at most one row with CommandBehavior.SingleRow. They map the
 * columns to ArticleEventShortData, RecurringEventSummary or EventEditInformation; the fourth
 * method calls a stored procedure for a paged list of articles that have event registration. Each
 * method catches every exception, logs it through DataAccess.LogException with the current portal
 * settings, and returns whatever it had built by then, so callers must check results instead of
 * expecting exceptions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke;
using DotNetNuke.Entities.Portals;
using System.Web;
using System.Xml.Linq;


namespace EvriRen.Modules.LanraVexNews.Events
{
    public static partial class EventsDataDB
    {
        /// <summary>
        /// Loads the view data of one event article: its dates and flags, recurring content and
        /// registration, ticket and payment settings. Returns null when no row matches or when the
        /// query fails before the object is created. A failure after creation returns the partly
        /// filled object.
        /// </summary>
        public static ArticleEventShortData GetArticleEventViewData(int articleId, int? recurringId, string localeCode)
        {
            // Stays null unless the reader returns a row, which lets callers use null as "no event
            // for this article".
            ArticleEventShortData eventData = null;
            // The owner/qualifier prefix is placed in front of every table name in the statement
            // below, so the query can reach tables under a configured schema.
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The events-article row is joined to its article row and, through
                    // RecurringID, to the events settings row and to the recurring archive for the
                    // same article and recurrence. The CASE expressions take Summary and Article
                    // from the archive only for recurring articles. A null @localeCode switches
                    // off the language filter on both the article and the archive.
                    using (SqlCommand cmd = new SqlCommand("select " + owner + "[dnn_LanraVexNewsEventsArticle].[ArticleID], " +
                                           "       " + owner + "[dnn_LanraVexNewsEventsArticle].[StartDate],  " +
                                           "       " + owner + "[dnn_LanraVexNewsEventsArticle].[EndDate], " +
                                           "       " + owner + "[dnn_LanraVexNewsEventsArticle].[WhloeDay], " +
                                           "       " + owner + "[dnn_LanraVexNewsEventsArticle].[ShowEndDate], " +
                                           "       " + owner + "[dnn_LanraVexNewsArticle].[EnableCancelRegistrations], " +

                                           "       " + owner + "[dnn_LanraVexNewsArticle].[RecurringID], " +

                                         "         " + owner + "[dnn_LanraVexNewsArticle].[HasContent], " +
                                         "         " + owner + "[dnn_LanraVexNewsArticle].[ContentItemId], " +
                                         "         CASE WHEN " + owner + "[dnn_LanraVexNewsArticle].[RecurringID] IS NULL THEN " + owner + "[dnn_LanraVexNewsArticle].[Summary] ELSE ReccuringArchieve.[Summary] END as [Summary], " +
                                         "         CASE WHEN " + owner + "[dnn_LanraVexNewsArticle].[RecurringID] IS NULL THEN " + owner + "[dnn_LanraVexNewsArticle].[Article] ELSE ReccuringArchieve.[Article] END as [Article], " +

                                           "       " + owner + "[dnn_LanraVexNewsEvents].[Type], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[MaxNumberOfTickets], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[EnableDaysBeforeStartDate], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[DisableDaysBeforeStartDate], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[RegisterMinTickets], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[RegisterMaxTickets], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[RegistrationType], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[RegistrationRole], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[RegistrationApproval], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[DisableFurtherRegistration], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[ShowRegistredUsersRole], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[ShowRegistredUsersTo], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[RegistrationCFtemplateID], " +

                                           "       " + owner + "[dnn_LanraVexNewsEvents].[TicketsCount], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[RegistredUsersCount], " +

                                           "       " + owner + "[dnn_LanraVexNewsEvents].[PaymentEnabled], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[PaymentType], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[FixedPrice], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[CostsPerAttendeeXML], " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[AttendeesDiscount],  " +
                                           "       " + owner + "[dnn_LanraVexNewsEvents].[DateRestrictionPaymentJson] " +
                                           "          from " + owner + "[dnn_LanraVexNewsEventsArticle] " +
                                           "         INNER JOIN " + owner + "[dnn_LanraVexNewsArticle] ON " + owner + "[dnn_LanraVexNewsEventsArticle].[ArticleID] = " + owner + "[dnn_LanraVexNewsArticle].[ArticleID] " +
                                           "         LEFT OUTER JOIN " + owner + "[dnn_LanraVexNewsEvents] ON " + owner + "[dnn_LanraVexNewsEventsArticle].[RecurringID] = " + owner + "[dnn_LanraVexNewsEvents].[EventID] " +
                                           "         LEFT JOIN " + owner + "[dnn_LanraVexNewsEventRecurringArchieve] AS ReccuringArchieve ON dnn_LanraVexNewsEventsArticle.[ArticleID] = ReccuringArchieve.[ArticleID] AND dnn_LanraVexNewsEventsArticle.[RecurringID] = ReccuringArchieve.[RecurringID] AND (@localeCode IS NULL OR ReccuringArchieve.[Language] = @localeCode)" +
                                 "          WHERE (@localeCode IS NULL OR " + owner + "[dnn_LanraVexNewsArticle].[Language] = @localeCode)" +
                                 "            AND " + owner + "[dnn_LanraVexNewsEventsArticle].[ArticleID] = @articleId ", con))
                    {

                        // The article id is the only filter that always applies; the other
                        // parameters only widen or narrow the language match.
                        cmd.Parameters.Add("@articleId", SqlDbType.Int).Value = articleId;
                        cmd.Parameters.Add("@RecurringID", SqlDbType.Int).Value = recurringId.HasValue ? (object)recurringId : DBNull.Value;
                        // Null or empty locale codes are sent as DBNull, so the "@localeCode IS
                        // NULL" branches match every language. Any other value must equal the
                        // stored Language exactly.
                        cmd.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = (string.IsNullOrEmpty(localeCode) ? (object)DBNull.Value : (object)localeCode);

                        // SingleRow lets the provider stop after the first row. When several rows
                        // match, for example one per language when no locale is given, only the
                        // first one read is used, and the statement sets no ORDER BY.
                        using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (r.HasRows)
                            {
                                // HasRows was checked first, so this Read is known to land on a
                                // row.
                                r.Read();
                                // These columns are cast directly with no DBNull check, so a NULL
                                // in any of them throws InvalidCastException. The catch block then
                                // logs it and the method returns null.
                                eventData = new ArticleEventShortData
                                {
                                    ArticleID = (int)r["ArticleID"],
                                    StartDate = (DateTime)r["StartDate"],
                                    EndDate = (DateTime)r["EndDate"],
                                    WhloeDay = (bool)r["WhloeDay"],
                                    ShowEndDate = (bool)r["ShowEndDate"],
                                    EnableCancelRegistrations = (bool)r["EnableCancelRegistrations"]
                                };

                                // Recurring fields are read only for recurring articles. For a
                                // non-recurring article, RecurringID, HasContent, Summary and
                                // Article keep their defaults even though the query selects
                                // Summary and Article.
                                if (r["RecurringID"] != DBNull.Value)
                                {
                                    eventData.RecurringID = (int)r["RecurringID"];
                                    eventData.HasContent = (bool)r["HasContent"];
                                    // The text is copied only when HasContent is true, so a
                                    // recurrence without its own content leaves Summary and
                                    // Article at their defaults.
                                    if (eventData.HasContent)
                                    {
                                        // When the archive join found no row, the CASE yields
                                        // NULL. DBNull.ToString() returns an empty string, so
                                        // Summary and Article become "" rather than null.
                                        eventData.Summary = r["Summary"].ToString();
                                        eventData.Article = r["Article"].ToString();
                                    }
                                }

                                // Type is null when the LEFT OUTER JOIN to dnn_LanraVexNewsEvents
                                // found no row. In that case every registration, ticket and
                                // payment field keeps its default.
                                if (r["Type"] != DBNull.Value)
                                {
                                    // The cast to byte requires the Type column to come back as a
                                    // tinyint; a wider integer type would throw.
                                    eventData.EventType = (byte)r["Type"];

                                    // A missing ticket limit is stored as 0, so code reading
                                    // MaxNumberOfTickets sees 0, never a null, for "not set".
                                    if (r["MaxNumberOfTickets"] != DBNull.Value)
                                    {
                                        eventData.MaxNumberOfTickets = (int)r["MaxNumberOfTickets"];
                                    }
                                    else //brak okreslenia miejsc
                                    {
                                        eventData.MaxNumberOfTickets = 0;
                                    }

                                    // The optional window settings keep the object's default
                                    // values when their columns are NULL.
                                    if (r["EnableDaysBeforeStartDate"] != DBNull.Value)
                                    {
                                        eventData.EnableDaysBeforeStartDate = (int)r["EnableDaysBeforeStartDate"];
                                    }

                                    if (r["DisableDaysBeforeStartDate"] != DBNull.Value)
                                    {
                                        eventData.DisableDaysBeforeStartDate = (int)r["DisableDaysBeforeStartDate"];
                                    }

                                    if (r["RegisterMinTickets"] != DBNull.Value)
                                    {
                                        eventData.EventRegisterMinTickets = (int)r["RegisterMinTickets"];
                                    }

                                    if (r["RegisterMaxTickets"] != DBNull.Value)
                                    {
                                        eventData.EventRegisterMaxTickets = (int)r["RegisterMaxTickets"];
                                    }

                                    if (r["RegistrationType"] != DBNull.Value)
                                    {
                                        eventData.RegistrationType = (byte)r["RegistrationType"];
                                    }

                                    if (r["RegistrationRole"] != DBNull.Value)
                                    {
                                        eventData.EventRegistrationRole = (int)r["RegistrationRole"];
                                    }

                                    // A NULL RegistrationApproval becomes true, not the bool
                                    // default false.
                                    if (r["RegistrationApproval"] != DBNull.Value)
                                    {
                                        eventData.RegistrationApproval = (bool)r["RegistrationApproval"];
                                    }
                                    else
                                    { eventData.RegistrationApproval = true; }

                                    // Likewise a NULL DisableFurtherRegistration becomes true.
                                    if (r["DisableFurtherRegistration"] != DBNull.Value)
                                    {
                                        eventData.DisableFurtherRegistration = (bool)r["DisableFurtherRegistration"];
                                    }
                                    else
                                    { eventData.DisableFurtherRegistration = true; }

                                    if (r["ShowRegistredUsersRole"] != DBNull.Value)
                                    {
                                        eventData.ShowRegistredUsersRole = (int)r["ShowRegistredUsersRole"];
                                    }

                                    if (r["ShowRegistredUsersTo"] != DBNull.Value)
                                    {
                                        eventData.ShowRegistredUsersTo = (byte)r["ShowRegistredUsersTo"];
                                    }

                                    // Convert.IsDBNull does the same test as the DBNull
                                    // comparisons above.
                                    if (!Convert.IsDBNull(r["RegistrationCFtemplateID"]))
                                    {
                                        eventData.RegistrationCFtemplateID = (int)r["RegistrationCFtemplateID"];
                                    }

                                    // Both counters are cast without a DBNull check, so a NULL
                                    // here throws. The catch then returns the object with only the
                                    // fields set so far.
                                    eventData.TicketsCount = (int)r["TicketsCount"];
                                    eventData.RegistredUsersCount = (int)r["RegistredUsersCount"];

                                    //payment
                                    if (r["PaymentEnabled"] != DBNull.Value) { eventData.PaymentEnabled = (bool)r["PaymentEnabled"]; }
                                    // The stored byte is converted straight to the PaymentByType
                                    // enum; values outside the enum's members still convert
                                    // without error.
                                    if (r["PaymentType"] != DBNull.Value) { eventData.PaymentByType = (PaymentByType)((byte)r["PaymentType"]); }
                                    if (r["FixedPrice"] != DBNull.Value) { eventData.FixedPrice = (decimal)r["FixedPrice"]; }
                                    // XML is parsed only when the column is neither NULL nor
                                    // empty. Malformed XML makes XElement.Parse throw, and the
                                    // catch below returns the partly filled object.
                                    if (r["CostsPerAttendeeXML"] != DBNull.Value && !string.IsNullOrEmpty(r["CostsPerAttendeeXML"].ToString())) { eventData.CostsPerAttendeeXML = XElement.Parse(r["CostsPerAttendeeXML"].ToString()); }
                                    if (r["AttendeesDiscount"] != DBNull.Value && !string.IsNullOrEmpty(r["AttendeesDiscount"].ToString())) { eventData.AttendeesDiscount = XElement.Parse(r["AttendeesDiscount"].ToString()); }
                                    // Convert.ToString copies the JSON as text without parsing or
                                    // validating it.
                                    if (r["DateRestrictionPaymentJson"] != DBNull.Value) { eventData.DateRestrictionPaymentJson = Convert.ToString(r["DateRestrictionPaymentJson"]); }


                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and swallowed, so the method continues to the return
                // with eventData as it stood at the failure.
                DataAccess.LogException(exc, "EventsDataDB", DataAccess.WhereLog.DALViewOrList, PortalController.GetCurrentPortalSettings());
            }

            // Null means no row or an early failure; a non-null object may still be incomplete if
            // a later cast or parse failed.
            return eventData;
        }

        /// <summary>
        /// Looks up the archived Summary of one recurrence of an article. Always returns a non-null
        /// object whose Exists flag tells whether a row was found.
        /// </summary>
        public static RecurringEventSummary GetRecurringEventSummary(int ArticleID, int RecurringID, string LocaleCode)
        {
            // Created before the try so that "not found" and "query failed" both give an object
            // with Exists left false.
            RecurringEventSummary eventSummary = new RecurringEventSummary();

            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // TOP 1 together with SingleRow means that when no language is given and
                    // several language rows exist, one of them is returned with no defined order.
                    using (SqlCommand command = new SqlCommand("SELECT TOP 1 [Summary] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[dnn_LanraVexNewsEventRecurringArchieve] WHERE [ArticleID] = @ArticleID AND [RecurringID] = @RecurringID AND (@Language IS NULL OR [Language] = @Language)", connection))
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;
                        // Null or empty LocaleCode becomes DBNull, which turns off the language
                        // condition.
                        command.Parameters.Add("@Language", SqlDbType.NVarChar, 20).Value = string.IsNullOrEmpty(LocaleCode) ? (object)DBNull.Value : LocaleCode;

                        using (SqlDataReader results = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (results.HasRows)
                            {
                                results.Read();
                                eventSummary.Exists = true;
                                // A row with a NULL Summary still sets Exists to true and gives an
                                // empty string, because DBNull.ToString() returns "".
                                eventSummary.Summary = results["Summary"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "EventsDataDB", DataAccess.WhereLog.DALViewOrList, PortalController.GetCurrentPortalSettings());
            }

            return eventSummary;
        }

        /// <summary>
        /// Reads four flags that describe an event article's state before it is edited. Returns
        /// null when the article has no events row or the query fails.
        /// </summary>
        public static EventEditInformation GetEventEditInformation(int ArticleID)
        {
            EventEditInformation eventData = null;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // IsRecurring is derived from RecurringID being non-null. The two EXISTS
                    // subqueries check for any row referencing this ArticleID in the
                    // registered-users table and in the users table through RegisterArticleID.
                    // ReccuringInEditMode is returned as stored.
                    using (SqlCommand cmd = new SqlCommand("select [IsRecurring]  = CASE WHEN " + owner + "[dnn_LanraVexNewsEventsArticle].[RecurringID] IS NOT NULL THEN convert(bit,1) ELSE convert(bit,0) END, " +
                                                             "[HasRagistration] = CASE WHEN EXISTS(SELECT 1 FROM " + owner + "[dnn_LanraVexNewsEventRegisteredUsers] WHERE " + owner + "[dnn_LanraVexNewsEventRegisteredUsers].[ArticleID] = " + owner + "[dnn_LanraVexNewsEventsArticle].[ArticleID]) THEN convert(bit,1) ELSE convert(bit,0) END, " +
                                                             "[HasRegistratedUsers] = CASE WHEN EXISTS(SELECT 1 FROM " + owner + "[dnn_LanraVexNewsUsers] WHERE " + owner + "[dnn_LanraVexNewsUsers].[RegisterArticleID] = " + owner + "[dnn_LanraVexNewsEventsArticle].[ArticleID]) THEN convert(bit,1) ELSE convert(bit,0) END, " +
                                                             "[ReccuringInEditMode] " +
                                                        "from " + owner + "[dnn_LanraVexNewsEventsArticle] where ArticleID = @articleId ", con))
                    {

                        // The article id is used in the WHERE clause and, through correlation, in
                        // both EXISTS subqueries.
                        cmd.Parameters.Add("@articleId", SqlDbType.Int).Value = ArticleID;

                        using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (r.HasRows)
                            {
                                r.Read();
                                // The three derived flags are always 0 or 1 bits.
                                // ReccuringInEditMode has no null handling: Convert.ToBoolean
                                // throws on DBNull, and the catch then makes the method return
                                // null.
                                eventData = new EventEditInformation
                                {
                                    IsRecurring = Convert.ToBoolean(r["IsRecurring"]),
                                    HasRagistration = Convert.ToBoolean(r["HasRagistration"]),
                                    HasRegistratedUsers = Convert.ToBoolean(r["HasRegistratedUsers"]),
                                    ReccuringInEditMode = Convert.ToBoolean(r["ReccuringInEditMode"])
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "EventsDataDB", DataAccess.WhereLog.DALViewOrList, PortalController.GetCurrentPortalSettings());
            }

            return eventData;
        }

        #region Simple forum plugin

        /// <summary>
        /// Runs the stored procedure that lists articles with event registration for one page and
        /// returns the rows in a table named "ArticleList". The permission and filter arguments are
        /// passed through unchanged for the procedure to apply.
        /// </summary>
        public static DataSet GetEventsWithRegistration(int PortalID, int ModuleID, int UserID,
            int OnlyOneCategory, int FilterByAuthor, int FilterByGroupID, bool EditOnlyAsOwner, bool UserCanApprove, 
            bool Perm_ViewAllCategores, bool Perm_EditAllCategores, bool AdminOrSuperUser, bool PermissionSettingsSource,
            string OrderBy, string OrderBy2, int Featured, int Payed, int Published, int Approved, int ArticleType,
            int PermissionsByArticle,
            DateTime StartDate, int startingArticle, int numberOfPostsperPage)
        {
            // Created before the try, so callers always get a DataSet, which is empty when the
            // query failed before Fill.
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The owner/qualifier prefix is added to the procedure name the same way as to
                    // the table names in the other methods.
                    using (var cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "dnn_LanraVexNewsEventGetArticleWithEventRegistration", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                        // startingArticle is a zero-based offset and the procedure receives
                        // one-based bounds. For example, startingArticle 20 and
                        // numberOfPostsperPage 10 send rowstart 21 and rowstop 30.
                        cmd.Parameters.Add("@rowstart", SqlDbType.Int).Value = startingArticle + 1;
                        cmd.Parameters.Add("@rowstop", SqlDbType.Int).Value = numberOfPostsperPage + startingArticle;
                        cmd.Parameters.Add("@OnlyOneCategory", SqlDbType.Int).Value = OnlyOneCategory;
                        cmd.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = FilterByAuthor;
                        cmd.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = FilterByGroupID;
                        // The permission booleans are passed as SQL bits, so the procedure decides
                        // visibility and edit rights from these values.
                        cmd.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = EditOnlyAsOwner;
                        cmd.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = UserCanApprove;
                        cmd.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = Perm_ViewAllCategores;
                        cmd.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = Perm_EditAllCategores;
                        cmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = AdminOrSuperUser;
                        cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = PermissionSettingsSource;
                        // Both sort parameters are declared with a size of 30 characters.
                        cmd.Parameters.Add("@OrderBy", SqlDbType.NVarChar, 30).Value = OrderBy;
                        cmd.Parameters.Add("@OrderBy2", SqlDbType.NVarChar, 30).Value = OrderBy2;
                        // The filter and type values are passed as TinyInt, so they must be in the
                        // range 0 to 255 for the command to run.
                        cmd.Parameters.Add("@Featured", SqlDbType.TinyInt).Value = Featured;
                        cmd.Parameters.Add("@Payed", SqlDbType.TinyInt).Value = Payed;
                        cmd.Parameters.Add("@Published", SqlDbType.TinyInt).Value = Published;
                        cmd.Parameters.Add("@Approved", SqlDbType.TinyInt).Value = Approved;
                        cmd.Parameters.Add("@ArticleType", SqlDbType.TinyInt).Value = ArticleType;
                        cmd.Parameters.Add("@PermissionsByArticle", SqlDbType.TinyInt).Value = PermissionsByArticle;
                        // StartDate goes to @ViewAfter only when the helper accepts it; otherwise
                        // the current UTC time is used as the lower bound.
                        if (StringHelpers.CheckSQLDateTimeRange(StartDate))
                        {
                            cmd.Parameters.Add("@ViewAfter", SqlDbType.DateTime).Value = StartDate;
                        }
                        else
                        {
                            cmd.Parameters.Add("@ViewAfter", SqlDbType.DateTime).Value = DateTime.UtcNow;
                        }
                        using (var da = new SqlDataAdapter(cmd))
                        {
                            // Callers find the result under the table name "ArticleList"; the name
                            // must stay in step with the code that reads it.
                            da.Fill(ds, "ArticleList");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A failure is logged and swallowed, so the DataSet may be empty or may hold only
                // what Fill loaded before the error.
                DataAccess.LogException(exc, "EventsDataDB", DataAccess.WhereLog.DALViewOrList, PortalController.GetCurrentPortalSettings());
            }

            // The caller cannot tell "no matching articles" from "query failed" by the result
            // alone.
            return ds;
        }
        #endregion
    }

}
