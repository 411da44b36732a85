/*
 * Data-access methods for news-article events, all run against SQL Server. They find users to
 * notify about a new event message and mark registrations as processed. They also check whether an
 * article is an event or has a given recurrence, find the next recurrence, page through sign-ups,
 * fill DataSets with registrant data, list upload custom-field column names, and store payment
 * records. Each method takes its own connection from QuasaRiaConnectionManager and puts the
 * GetOwnerAndQualifier prefix in front of table or procedure names. No method calls Open, so they
 * rely on GetDBConnection handing back an open connection. Most methods catch exceptions, log them
 * through DataAccess.LogException and return whatever they had built so far; GetEventDataCheck,
 * GetNextEventRecurringId and IsRecurringArticleAndRecurranceIdExists let exceptions reach the
 * caller.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Web;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>
    /// Performs database operations related to EasyDNNnews Events
    /// </summary>
    public static partial class EventsDataDB
    {
        /// <summary>
        /// Gets users who should receive notification about new event message
        /// </summary>
        /// <param name="eventPostSettingsId">Event Post Settings ID</param>
        /// <param name="sendToEventAtendees">Send to event attendees</param>
        /// <param name="articleId">Article ID</param>
        /// <param name="recurringId">Recurring ID</param>
        /// <returns></returns>
        public static List<SendToUserInfo> GetProcessPostUsers(int eventPostSettingsId,
           bool sendToEventAtendees, int articleId, int? recurringId)
        {
            // The qualifier is put into every {0} placeholder, in front of each table name in both
            // query variants.
            string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // The list is returned in every case. It is empty when nothing matches, and it holds
            // only the rows read so far if an exception stops the read.
            List<SendToUserInfo> sendToUsersList = new List<SendToUserInfo>();

            try
            {

                // Default recipients are users registered under the given post settings whose
                // profile has the property Notify set to 'True'. The two relationship joins also
                // require a relationship row whose RelationshipID is the first one found for the
                // type held in the user's relationship status row.
                string cmdText = @"
                    SELECT {0}DNN_users.UserID, FirstName, LastName, Email
                    FROM {0}DNN_users
                    INNER JOIN {0}DNN_userrelationships ON {0}DNN_userrelationships.RelatedUserID = {0}DNN_users.UserID 
                    INNER JOIN {0}DNN_userrelationshipstatus ON {0}DNN_users.UserID = {0}DNN_userrelationshipstatus.UserID
                    WHERE {0}DNN_userrelationships.RelationshipID = (SELECT TOP(1) ISNULL(RelationshipID, -1) 
                    FROM {0}DNN_userrelationships WHERE RelationshipTypeID = {0}DNN_userrelationshipstatus.RelationshipID)
                     AND {0}DNN_users.UserID IN (
                    SELECT UserID FROM {0}DNN_vw_UserProfiles WHERE UserID IN 
                    (SELECT UserID FROM {0}DNN_EasyDNNNewsRegistrations WHERE EventPostSettingsID =  @EventPostSettingsID {1}{2})      
                        AND PropertyName = 'Notify' AND PropertyValue = 'True')";

                // The attendee variant adds one more source of candidates: the user who created
                // the article, through its CreatedByUserID. That user is still dropped unless
                // their Notify profile property is 'True'.
                if (sendToEventAtendees)
                {
                    cmdText = @"
                    SELECT {0}DNN_users.UserID, FirstName, LastName, Email
                    FROM {0}DNN_users
                    INNER JOIN {0}DNN_userrelationships ON {0}DNN_userrelationships.RelatedUserID = {0}DNN_users.UserID 
                    INNER JOIN {0}DNN_userrelationshipstatus ON {0}DNN_users.UserID = {0}DNN_userrelationshipstatus.UserID
                    WHERE {0}DNN_userrelationships.RelationshipID = (SELECT TOP(1) ISNULL(RelationshipID, -1) 
                    FROM {0}DNN_userrelationships WHERE RelationshipTypeID = {0}DNN_userrelationshipstatus.RelationshipID)
                    AND {0}DNN_users.UserID IN (
                    SELECT UserID FROM {0}DNN_vw_UserProfiles WHERE (UserID IN 
                    (SELECT UserID FROM {0}DNN_EasyDNNNewsRegistrations WHERE EventPostSettingsID =  @EventPostSettingsID {1}{2}) 
                    OR UserID IN(
                    SELECT CreatedByUserID FROM {0}DNN_EasyDNNNewsArticle WHERE ArticleID = @ArticleID)) AND PropertyName = 'Notify'
                     AND PropertyValue = 'True')";
                }


                // Placeholder {1} always limits registrations to SignUpUserStatus = 0. Placeholder
                // {2} filters by recurrence only when recurringId has a value. With a null
                // recurringId, registrations from every recurrence under the settings ID count, so
                // a user registered for recurrences 3 and 7 qualifies either way.
                cmdText = string.Format(cmdText, qualifier, " AND SignUpUserStatus = 0 ", (recurringId.HasValue) ? " AND RecurringID = @RecurringID " : "");

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand(cmdText, conn))
                    {
                        command.Parameters.Add("@EventPostSettingsID", SqlDbType.Int).Value = eventPostSettingsId;
                        // @ArticleID is always bound, although only the attendee query mentions
                        // it. In the default query the parameter is declared but unused, which
                        // does not change the result.
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;

                        // This check must match the one in the Format call above. Binding
                        // @RecurringID without the filter text, or the reverse, would leave the
                        // query and its parameters out of step.
                        if (recurringId.HasValue)
                        {
                            command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = recurringId;
                        }

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Convert.ToString turns a DBNull name or email into an empty
                                    // string, so recipients with missing fields still appear, with
                                    // blank values.
                                    sendToUsersList.Add(
                                        new SendToUserInfo
                                        {
                                            UserId = Convert.ToInt32(reader["UserID"]),
                                            FirstName = Convert.ToString(reader["FirstName"]),
                                            LastName = Convert.ToString(reader["LastName"]),
                                            Email = Convert.ToString(reader["Email"])
                                        }
                                    );
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is only logged. A failure partway through reading returns the users
                // collected so far, and the caller cannot tell that list from a complete one.
                DataAccess.LogException(ex, "EventsDataDB.GetProcessPostUsers", 1, PortalController.GetCurrentPortalSettings());
            }


            return sendToUsersList;
        }

        /// <summary>
        /// Updates event notification confirmation status.
        /// </summary>
        /// <param name="eventPostSettingsId">Event Post Settings ID</param>
        /// <param name="articleId">Article ID</param>
        /// <param name="recurringId">Recurring ID</param>
        public static void UpdateProcessPostStatus(int eventPostSettingsId, int articleId, int? recurringId)
        {
            string cmdText;
            // Two query texts are needed because "RecurringID = NULL" never matches in SQL. A null
            // recurringId updates only rows whose RecurringID IS NULL. This differs from
            // GetProcessPostUsers, where a null value means every recurrence.
            if (recurringId.HasValue) cmdText =
                    @"UPDATE {0}[EasyDNNNewsRegistrations] SET ConfirmationProcessed = 1 WHERE EventPostSettingsID = @EventPostSettingsID 
                    AND ArticleID = @ArticleID AND RecurringID = @RecurringID";
            else cmdText =
                    @"UPDATE {0}[EasyDNNNewsRegistrations] SET ConfirmationProcessed = 1 WHERE EventPostSettingsID = @EventPostSettingsID 
                    AND ArticleID = @ArticleID AND RecurringID IS NULL";
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand(String.Format(cmdText, QuasaRiaConnectionManager.GetOwnerAndQualifier()), conn))
                    {
                        command.Parameters.Add("@EventPostSettingsID", SqlDbType.Int).Value = eventPostSettingsId;
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;

                        if (recurringId.HasValue)
                        {
                            command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = recurringId;
                        }

                        // The count of affected rows is ignored, so matching no registrations
                        // passes silently.
                        command.ExecuteNonQuery();
                  
                    }
                }
            }
            catch (Exception ex)
            {
                // The method returns nothing, so a logged failure is invisible to the caller, and
                // the registrations stay unmarked.
                DataAccess.LogException(ex, "EventsDataDB.UpdateProcessPostStatus", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Gets the event data.
        /// </summary>
        /// <param name="articleId">Article ID</param>
        /// <param name="recurringId">Recurring ID</param>
        /// <returns></returns>
        public static EventDataCheck GetEventDataCheck(int articleId, int? recurringId)
        {
            // Returned unchanged when the query finds no row, so the caller gets the object's
            // default values.
            EventDataCheck eventCheck = new EventDataCheck();

            string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // When @RecurringID has a value, the WHERE test on r.RecurringID removes rows that
            // have no recurrence match. For example, article 10 with recurrence 5 matches only if
            // the recurring-dates table pairs those two values, even if the article has event
            // settings. Both joins can multiply rows, and there is no ORDER BY, so with a null
            // recurrence the row read first is not fixed.
            string cmdText = 
                @"SELECT * FROM {0}[EasyDNNNewsArticle] a 
                LEFT OUTER JOIN  {0}EasyDNNNewsEventPostSettings e ON a.ArticleID = e.ArticleID 
                LEFT OUTER JOIN  {0}EasyDNNNewsRecurringDates r ON a.ArticleID = r.ArticleID
                WHERE a.ArticleID = @ArticleID AND (r.RecurringID = @RecurringID OR @RecurringID IS NULL)
                AND (e.ArticleID IS NOT NULL OR r.ArticleID IS NOT NULL)";
            
            // There is no try/catch here, so connection or query errors reach the caller instead
            // of being logged.
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(String.Format(cmdText, qualifier), conn))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    // DBNull makes the "@RecurringID IS NULL" branch true, so any event row for
                    // the article qualifies. A given value must match a recurrence row exactly.
                    command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = (recurringId.HasValue) ? (object)recurringId.Value : DBNull.Value;
                
                    // SingleRow tells the provider only the first row is wanted, which fits the
                    // single Read below. The other joined rows are never looked at.
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();

                            // A row comes back only when the article has event settings or
                            // recurrence dates, so a plain article is not counted as an event.
                            eventCheck.IsEvent = true;

                            // RecurringID is DBNull when the matching row came only from the event
                            // settings join, that is, an article that has settings but no
                            // recurrence dates. The field is then left at its default.
                            if (reader["RecurringID"] != DBNull.Value)
                            {
                                eventCheck.RecurringID = Convert.ToInt32(reader["RecurringID"]);
                            }
                        }
                    }
                }
            }

            return eventCheck;
        }

        /// <summary>
        /// Gets the next event recurring ID.
        /// </summary>
        /// <param name="articleId">Article ID</param>
        /// <param name="startDate">The start date.</param>
        /// <returns></returns>
        public static int? GetNextEventRecurringId(int articleId, DateTime startDate)
        {
            int? recurringId = null;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Only start dates strictly after startDate qualify, and the earliest of them
                // wins. A recurrence starting at exactly startDate is skipped, so passing the
                // current recurrence's start date yields the one after it.
                using (SqlCommand comm = new SqlCommand(
                    String.Format("SELECT TOP 1 RecurringID FROM {0}[EasyDNNNewsRecurringDates] WHERE ArticleID=@ArticleID AND StartDate > @StartDate ORDER BY StartDate", QuasaRiaConnectionManager.GetOwnerAndQualifier()),
                    conn
                    ))
                {
                    comm.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    comm.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = startDate;

                    // ExecuteScalar returns null when no later recurrence exists, and the method
                    // then returns null.
                    object recurringIdResult = comm.ExecuteScalar();

                    if (recurringIdResult != null)
                    {
                        // The unboxing cast needs the column to come back as a SQL int. Another
                        // numeric type would throw here, and with no catch that exception reaches
                        // the caller.
                        recurringId = (int)recurringIdResult;
                    }
                }
            }

            return recurringId;
        }

        /// <summary>
        /// Determines whether [is recurring article and recurrance id exists] [the specified article ID].
        /// </summary>
        /// <param name="ArticleID">Article ID</param>
        /// <param name="RecurringID">Recurring ID</param>
        /// <returns></returns>
        public static bool IsRecurringArticleAndRecurranceIdExists(int ArticleID, int RecurringID)
        {
            bool result = false;

            string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // EXISTS always produces exactly one row, and the CAST to bit makes SqlClient return a
            // bool, which is what the cast at the ExecuteScalar call relies on. The inner join
            // means the article row and the recurrence row must both exist.
            string procedure = String.Format(
                @"SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM {0}[EasyDNNNewsArticle] a 
                INNER JOIN {0}[EasyDNNNewsRecurringDates] r ON a.ArticleID = r.ArticleID 
                WHERE a.ArticleID = @ArticleID AND r.RecurringID = @RecurringID) THEN 1 ELSE 0 END AS bit)",
                qualifier
                );

            // Like the two methods above, this one has no try/catch, so database errors propagate.
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(procedure, conn))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;

                    result = (bool)command.ExecuteScalar();
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the list of users attending specific event and recurrance.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        /// <param name="RecurringID">The recurring ID.</param>
        /// <param name="eventSignUpUserStatus">The sign up status of the users.</param>
        /// <param name="ItemsFrom">The items from.</param>
        /// <param name="ItemsTo">The items to.</param>
        /// <returns></returns>
        public static EventSignUpUserInfoListData GetEventSignUpUserInfoListData(
            int ArticleID, 
            int? RecurringID,
            EventSignUpUserStatus eventSignUpUserStatus, 
            int ItemsFrom, 
            int ItemsTo)
        {
            string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            EventSignUpUserInfoListData result = new EventSignUpUserInfoListData();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string sql;

                    // The two variants differ only in the RecurringID filter. Without a
                    // recurrence, sign-ups from every recurrence of the article with the given
                    // status are paged together.
                    if (RecurringID.HasValue)
                    {
                        // COUNT(*) OVER() is evaluated before OFFSET/FETCH, so each returned row
                        // carries the total number of matches. With 45 sign-ups, ItemsFrom 20 and
                        // ItemsTo 10, rows 21–30 come back, each with TotalRecordCount 45. ItemsTo
                        // is used as the number of rows to fetch, not as an end position.
                        sql = String.Format(
                              @"SELECT *, COUNT(*) Over() AS TotalRecordCount 
                                FROM {0}DNN_users, {0}EasyDNNNewsRegistrations WHERE {0}DNN_users.UserID = {0}EasyDNNNewsRegistrations.UserID AND ArticleID=@ArticleID
                                AND RecurringID=@RecurringID AND SignUpUserStatus=@EventSignUpUserStatus
                                ORDER BY UserName OFFSET @ItemsFrom ROWS FETCH NEXT @ItemsTo ROWS ONLY", qualifier);
                    }
                    else
                    {
                        sql = String.Format(
                              @"SELECT *, COUNT(*) Over() AS TotalRecordCount FROM {0}DNN_users, {0}EasyDNNNewsRegistrations WHERE {0}DNN_users.UserID = {0}EasyDNNNewsRegistrations.UserID AND ArticleID=@ArticleID
                                AND SignUpUserStatus=@EventSignUpUserStatus ORDER BY UserName OFFSET @ItemsFrom ROWS FETCH NEXT @ItemsTo ROWS ONLY", qualifier);
                    }
                    
                    using (SqlCommand comm = new SqlCommand(sql, conn))
                    {
                        comm.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                
                        if (RecurringID.HasValue)
                        {
                            comm.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;
                        }
                        
                        // The enum is cast to byte to fit the TinyInt parameter, so its underlying
                        // values must stay within 0–255.
                        comm.Parameters.Add("@EventSignUpUserStatus", SqlDbType.TinyInt).Value = (byte)eventSignUpUserStatus;
                        comm.Parameters.Add("@ItemsFrom", SqlDbType.Int).Value = ItemsFrom;
                        comm.Parameters.Add("@ItemsTo", SqlDbType.Int).Value = ItemsTo;

                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Every row holds the same total, so rewriting it on each row
                                    // does no harm. If ItemsFrom is past the last match, no rows
                                    // come back and Count keeps its default, even though matches
                                    // exist.
                                    result.Count = Convert.ToInt32(reader["TotalRecordCount"]);

                                    result.EventSignUpUserInfoList.Add(
                                        new EventSignUpUserInfo
                                        {
                                            UserID = Convert.ToInt32(reader["UserID"]),
                                            DisplayName = reader["DisplayName"].ToString(),
                                            Email = reader["Email"].ToString()
                                        }
                                        );
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and the partly filled result is returned.
                DataAccess.LogException(ex, "EventsDataDB.GetEventSignUpUserInfoListData", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        /// <summary>
        /// Gets the registrated users for excel import.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        /// <param name="RecurringID">The recurring ID.</param>
        /// <returns></returns>
        public static DataSet GetRegistratedUsersForExcelImport(int ArticleID, int? RecurringID)
        {
            DataSet dataset = new DataSet();

            string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string sql = string.Empty;

                    // A RecurringID of 0 is treated the same as null, so the export then covers
                    // all registrations for the article. The same condition has to guard the
                    // parameter binding below.
                    if (RecurringID.HasValue && RecurringID != 0)
                    {
                        // The per-recurrence query returns only four named columns, with no
                        // ordering. The all-recurrences query returns every column of both tables
                        // sorted by UserName, so the table's columns depend on which branch ran.
                        sql = string.Format(
                             "SELECT u.DisplayName, u.FirstName, u.LastName, u.Email FROM {0}DNN_users u, " +
                             "{0}EasyDNNNewsRegistrations r WHERE u.UserID = r.UserID AND r.ArticleID = @ArticleID AND r.RecurringID = @RecurringID "
                            , qualifier);
                    }
                    else
                    {
                        sql = String.Format(
                              @"SELECT * FROM {0}DNN_users, {0}EasyDNNNewsRegistrations WHERE {0}DNN_users.UserID = {0}EasyDNNNewsRegistrations.UserID AND ArticleID=@ArticleID
                                ORDER BY UserName"
                                , qualifier);
                    }

                    using (SqlCommand comm = new SqlCommand(sql, conn))
                    {
                        comm.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                        if (RecurringID.HasValue && RecurringID != 0)
                        {
                            comm.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;
                        }

                            using (SqlDataAdapter adapter = new SqlDataAdapter(comm))
                        {
                            // Both branches fill a table with the same name, so callers find it
                            // under "EasyDNNNewsRegistrations" whichever query ran.
                            adapter.Fill(dataset, "EasyDNNNewsRegistrations");
                        }
                       
                    }
                }
            }

            catch (Exception ex)
            {
                // On failure the DataSet is returned empty, or holds whatever the adapter had
                // already filled.
                DataAccess.LogException(ex, "EventsDataDB.GetRegistratedUsersForExcelImport", 1, PortalController.GetCurrentPortalSettings());
            }

            return dataset;
        }

        /// <summary>
        /// Gets the registrated users data.
        /// </summary>
        /// <param name="ArticleID">Article ID</param>
        /// <param name="RecurringID">Recurring ID</param>
        /// <param name="SupportsCustomFields">Supports custom fields</param>
        /// <param name="SupportsPayment">Supports payment</param>
        /// <returns></returns>
        public static DataSet GetRegistratedUsersData(int ArticleID, int? RecurringID, bool SupportsCustomFields, bool SupportsPayment)
        {
            DataSet dataset = new DataSet();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The qualifier is put in front of the stored procedure name, in the same way
                    // as table names elsewhere. Filtering and column choice are left to the
                    // procedure, driven by the two flags.
                    using (SqlCommand comm = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "ED_DNNN_GetRegistratedUsers", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        comm.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        // A missing recurrence is sent as DBNull rather than omitted, so the
                        // procedure always receives all four parameters.
                        comm.Parameters.Add("@RecurringID", SqlDbType.Int).Value = (RecurringID.HasValue) ? (object)RecurringID : DBNull.Value;
                        comm.Parameters.Add("@SupportsCustomFields", SqlDbType.Bit).Value = SupportsCustomFields;
                        comm.Parameters.Add("@SupportsPayment", SqlDbType.Bit).Value = SupportsPayment;

                        using (SqlDataAdapter adapter = new SqlDataAdapter(comm))
                        {
                            // If the procedure returns more than one result set, the adapter names
                            // the extra tables RegistratedUsers1, RegistratedUsers2 and so on.
                            adapter.Fill(dataset, "RegistratedUsers");
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.GetRegistratedUsersData", 1, PortalController.GetCurrentPortalSettings());
            }
           
            return dataset;
        }

        /// <summary>
        /// Gets list of field column names of the upload custom fields for the specific article.
        /// </summary>
        /// <param name="articleId">The article id.</param>
        /// <returns></returns>
        public static List<string> GetCfUploadFieldColumnInfo(int articleId)
        {
            List<string> res = new List<string>();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Replace is used instead of string.Format, and it swaps every {0} for the
                    // qualifier.
                    using (SqlCommand command = new SqlCommand(
                        @"SELECT FieldColumnName FROM   {0}DNN_vw_CustomEventFields 
                        LEFT OUTER JOIN {0}EasyDNNNews_CustomEventFields 
                        ON {0}DNN_vw_CustomEventFields.CustomFieldID = {0}EasyDNNNews_CustomEventFields.CustomFieldID 
                        WHERE ArticleID=@ArticleID".Replace("{0}", QuasaRiaConnectionManager.GetOwnerAndQualifier()), conn
                    ))
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // A DBNull column name becomes an empty string in the list
                                    // instead of being skipped.
                                    res.Add(Convert.ToString(reader["FieldColumnName"]));
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.GetCfUploadFieldColumnInfo", 1, PortalController.GetCurrentPortalSettings());
            }

            return res;
        }

        /// <summary>
        /// Adds event payment data.
        /// </summary>
        /// <param name="eventPayment">Event payment</param>
        /// <returns>Is event payment data successfuly inserted</returns>
        public static bool AddPaymentData(EventPayment eventPayment)
        {
            // Stays false when the insert throws, so false covers both a failed call and a
            // procedure that reports failure.
            bool result = false;

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand comm = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "ED_DNNN_AddRegistrationPayment", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        comm.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = eventPayment.EventUserItemID;
                        comm.Parameters.Add("@InvoiceGUID", SqlDbType.UniqueIdentifier).Value = eventPayment.InvoiceGUID;
                        comm.Parameters.Add("@Subtotal", SqlDbType.Money).Value = eventPayment.SubTotal;
                        comm.Parameters.Add("@Discount", SqlDbType.Money).Value = eventPayment.Discount;
                        comm.Parameters.Add("@TaxValue", SqlDbType.Money).Value = eventPayment.TaxValue;
                        comm.Parameters.Add("@EstimateTotal", SqlDbType.Money).Value = eventPayment.EstimatedTotal;
                        comm.Parameters.Add("@PaymentStatus", SqlDbType.TinyInt).Value = eventPayment.PaymentStatus;
                        // The XML is passed as a reader wrapped in SqlXml. If PaymentXML is null,
                        // CreateReader throws before anything runs, and the catch logs it and
                        // returns false.
                        comm.Parameters.Add("@PaymentXML", SqlDbType.Xml).Value = new SqlXml(eventPayment.PaymentXML.CreateReader());

                        // The procedure must return a bit as its first column of the first row. A
                        // NULL or missing result makes the cast throw, and the error is logged
                        // with false returned.
                        result = (bool)comm.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.AddPaymentData", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }
    }
}
