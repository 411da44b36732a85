/*
 * Reads and writes event sign-up data for the news module's events. Every method opens its own
 * connection from QuasaRiaConnectionManager, puts the owner/qualifier prefix in front of each
 * table or procedure name, runs one parameterized command and maps at most one result row into a
 * result object. Errors are caught and logged through DataAccess.LogException with the current
 * portal settings instead of being thrown, so callers get back whatever the method had built by
 * then, which is null for most lookups. The methods share no state and can be called in any order;
 * the three-argument GetRegistratedEventUserInfo is the only one that builds its answer from two
 * other lookups.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Common.Utilities;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public static partial class EventsDataDB
    {
        /// <summary>
        /// Asks the HasEventSignUpViewPermission stored procedure whether a user may view an
        /// article's sign-up data and maps its single row. It returns null when the procedure
        /// yields no row or when any step throws.
        /// </summary>
        public static EventSignUpViewData HasEventSignUpViewPermission(EventSignUpParameters eventSignUpParameters)
        {
            EventSignUpViewData viewData = null;
            try
            {
                using (SqlConnection OpenCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The owner/qualifier prefix must come before the bracketed procedure name, or
                    // the call would target the default schema.
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[EasyDNNNews_HasEventSignUpViewPermission]", OpenCon))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(@"ModuleID", SqlDbType.Int).Value = eventSignUpParameters.News_ModuleID;
                        cmd.Parameters.Add(@"PortalID", SqlDbType.Int).Value = eventSignUpParameters.PortalID;
                        cmd.Parameters.Add(@"UserID", SqlDbType.Int).Value = eventSignUpParameters.UserID;
                        cmd.Parameters.Add(@"ArticleID", SqlDbType.Int).Value = eventSignUpParameters.ArticleID;
                        // RecurringID is added only when it has a value, so for a one-off event
                        // the parameter is left out of the call entirely rather than sent as NULL.
                        if (eventSignUpParameters.RecurringID != null)
                            cmd.Parameters.Add(@"RecurringID", SqlDbType.Int).Value = eventSignUpParameters.RecurringID;
                        // The flag is sent only when true; for ordinary users the parameter is
                        // omitted, not passed as 0.
                        if (eventSignUpParameters.IsAdminOrSuperUser)
                            cmd.Parameters.Add(@"IsAdminOrSuperUser", SqlDbType.Bit).Value = eventSignUpParameters.IsAdminOrSuperUser;

                        // SingleRow lets the provider stop after the first row, so only one row is
                        // ever mapped even if the procedure returns more.
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                viewData = new EventSignUpViewData();
                                // These three columns are unboxed directly as bool, so a NULL in
                                // any of them throws, and the catch below then returns null.
                                viewData.CanViewArticle = (bool)rdr["CanViewArticle"];
                                viewData.HasRegistrationRights = (bool)rdr["HasRegistrationRights"];
                                viewData.IsRegistrationEnabled = (bool)rdr["IsRegistrationEnabled"];
                                // The two display settings are optional; a NULL leaves the
                                // property at its default instead of failing the unboxing cast.
                                if (rdr["ShowRegistredUsersTo"] != DBNull.Value)
                                    viewData.ShowRegistredUsersTo = (byte)rdr["ShowRegistredUsersTo"];
                                if (rdr["ShowRegistredUsersRoleID"] != DBNull.Value)
                                    viewData.ShowRegistredUsersRoleID = (int)rdr["ShowRegistredUsersRoleID"];
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // After logging, execution falls through to the return, so a failure looks the
                // same to callers as "no row".
                DataAccess.LogException(exc, "EventsDataDB.HasEventSignUpViewPermission", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return viewData;
        }

        /// <summary>
        /// Registers an email-only guest for an event in one SQL batch. It inserts the guest row,
        /// inserts the sign-up item linked to that guest, then raises the RSVP counters on the
        /// event and, for a recurring occurrence, on that occurrence. It returns the new activation
        /// code and the sign-up item ID.
        /// </summary>
        public static EventEmailUserVerify AddEmailUserToEvent(SettingsController.NewsPortalSettings newsPortalSettings, EmailAuthenticatedUser user, EventUserItem eventUserItem)
        {
            // Created up front so callers always receive an object; if the batch fails,
            // ActivationCode stays Guid.Empty and EventUserItemID stays 0.
            EventEmailUserVerify eventUser = new EventEmailUserVerify();

            // Fetched once and reused for all four tables in the batch so every statement resolves
            // against the same schema.
            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection OpenCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The first result set holds the guest row's ID and ActivationCode; the next
                    // one holds the sign-up item's ID (EUID).
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerQualifier + "[EasyDNNNews_EmailAuthenticatedUser] " +
                        "([PortalID], [Email], [FirstName], [LastName], [IPAddress]) VALUES " +
                        "(@PortalID, @Email, @FirstName, @LastName, @IPAddress); " +
                        "SELECT [ID], [ActivationCode] FROM " + ownerQualifier + "[EasyDNNNews_EmailAuthenticatedUser] WHERE [ID] = SCOPE_IDENTITY() AND @LimitExceeded = 0; " +

                        "INSERT INTO " + ownerQualifier + "[EasyDNNNews_EventUserItem] (" +
                        "[ArticleID], [RecurringID], [EmailAuthenticatedUserID], " +
                        "[ApproveStatus], [NumberOfTickets], [Message]) VALUES (" +
                        "@ArticleID, @RecurringID, SCOPE_IDENTITY(), @ApproveStatus, @NumberOfTickets, @Message); " +
                        "SELECT SCOPE_IDENTITY() EUID " +

                        "UPDATE " + ownerQualifier + "[EasyDNNNews_ArticleEvents] SET EmailUserRSVPCount += 1 WHERE ArticleID = @ArticleID AND @LimitExceeded = 0;" +
                        "IF(@RecurringID IS NOT NULL) " +
                        "UPDATE " + ownerQualifier + "[EasyDNNNews_RecurringArticleEvents] SET EmailUserRSVPCount += 1 WHERE ArticleID = @ArticleID AND ID = @RecurringID AND @LimitExceeded = 0;", OpenCon))
                    {
                        cmd.Parameters.Add(@"ArticleID", SqlDbType.Int).Value = eventUserItem.ArticleID;
                        // A null RecurringID becomes SQL NULL, and the batch's IF then skips the
                        // recurring-occurrence counter update, so only the article-level count is
                        // raised.
                        cmd.Parameters.Add(@"RecurringID", SqlDbType.Int).Value = eventUserItem.RecurringID.HasValue ? (object)eventUserItem.RecurringID : DBNull.Value;
                        // The enum is cast to byte before being bound to the Bit parameter.
                        cmd.Parameters.Add(@"ApproveStatus", SqlDbType.Bit).Value = (byte)eventUserItem.ApproveStatus;
                        cmd.Parameters.Add(@"NumberOfTickets", SqlDbType.SmallInt).Value = eventUserItem.NumberOfTickets;
                        // An empty or null message is stored as NULL rather than as an empty
                        // string.
                        cmd.Parameters.Add(@"Message", SqlDbType.NVarChar, 1024).Value = String.IsNullOrEmpty(eventUserItem.Message) ? (object)DBNull.Value : eventUserItem.Message;

                        cmd.Parameters.Add(@"PortalID", SqlDbType.Int).Value = user.PortalID;
                        cmd.Parameters.Add(@"Email", SqlDbType.NVarChar, 256).Value = user.Email;
                        cmd.Parameters.Add(@"FirstName", SqlDbType.NVarChar, 50).Value = user.FirstName;
                        cmd.Parameters.Add(@"LastName", SqlDbType.NVarChar, 50).Value = user.LastName;
                        cmd.Parameters.Add(@"IPAddress", SqlDbType.NVarChar, 50).Value = user.IPAddress;
                        cmd.Parameters.Add(@"DoubleOptIn", SqlDbType.Bit).Value = newsPortalSettings.DoubleOptInUserVerification;
                        // Set to false here, so every "AND @LimitExceeded = 0" condition in the
                        // batch is true: the ID/ActivationCode select returns the new row and both
                        // counter updates apply.
                        cmd.Parameters.Add(@"LimitExceeded", SqlDbType.Bit).Value = false;
                        // Each result set holds one row; the reader walks both.
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // HasRows refers only to the first result set, the guest row; the EUID
                            // set is reached below through NextResult.
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                // EUID and ActivationCode are each copied only when non-NULL, so a
                                // missing value leaves the default (0 or Guid.Empty).
                                if (rdr["ActivationCode"] != DBNull.Value)
                                    eventUser.ActivationCode = (Guid)rdr["ActivationCode"];
                                // SCOPE_IDENTITY() comes back as a SQL numeric, which maps to
                                // decimal, so Convert.ToInt32 is used instead of an (int) unboxing
                                // cast that would throw.
                                if (rdr.NextResult() && rdr.Read() && rdr["EUID"] != DBNull.Value)
                                    eventUser.EventUserItemID = Convert.ToInt32(rdr["EUID"]);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any statements in the batch that ran before the error are not undone here. The
                // method only logs and returns the partly filled object.
                DataAccess.LogException(exc, "EventsDataDB.AddEmailUserToEvent", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return eventUser;
        }

        /// <summary>
        /// Builds an EventUser for a site (DNN) user from the core Users table joined by username
        /// to AspNetUsers. No event sign-up table is read, so this works even before the user has
        /// ever registered for an event.
        /// </summary>
        public static EventUser GetDNNEventUser(int DNNuserID)
        {
            EventUser eventUser = null;

            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection OpenCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT U.[FirstName], U.[LastName], U.[Email], AU.[ID] " +
                        "FROM " + ownerQualifier + "[Users] AS U LEFT OUTER JOIN " + ownerQualifier + "[AspNetUsers] AS AU " +
                        "ON U.[Username] = AU.[UserName] " +
                        "WHERE U.[UserID] = @DNNUserID", OpenCon))
                    {
                        cmd.Parameters.Add(@"DNNUserID", SqlDbType.Int).Value = DNNuserID;
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                eventUser = new EventUser();
                                // Id receives the AspNetUsers ID from the join, not an
                                // EasyDNNNews_EventUser ID. An unboxing failure here throws after
                                // the object was created, and the catch then returns that object
                                // with its defaults.
                                eventUser.Id = (int)rdr["ID"];
                                // Explicitly null because this user is identified by DNNUserID;
                                // the email-guest identity is never set for site users.
                                eventUser.EmailAuthenticatedUserID = null;
                                eventUser.DNNUserID = DNNuserID;
                                // ToString on a DBNull value gives an empty string, so missing
                                // names or emails come back as "" rather than null.
                                eventUser.FirstName = rdr["FirstName"].ToString();
                                eventUser.LastName = rdr["LastName"].ToString();
                                eventUser.Email = rdr["Email"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "EventsDataDB.GetDNNEventUser", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return eventUser;
        }

        /// <summary>
        /// Finds a site user's registration for one article and, optionally, one recurring
        /// occurrence. It returns null if the user has no matching sign-up.
        /// </summary>
        public static EventUserShortInfo GetEventUserShortInfo(int dnnUserId, int articleId, int? recurringId)
        {
            EventUserShortInfo eventUserInfo = null;

            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection OpenCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The join chain runs from user to ASP.NET identity by username, then to event
                    // user by AspNetUsersID, then to registration by EventUserID, then to sign-up
                    // item. The article and occurrence filters are applied on the sign-up item.
                    using (SqlCommand cmd = new SqlCommand("SELECT EU.[ID] AS EventUserID, U.[UserID] AS DNNUserID, U.[FirstName], U.[LastName], U.[Email], " +
                        "E.[ID] AS RegistrationID, E.[ApproveStatus], E.[IsDeleted] AS IsDeletedStatus, E.[NumberOfTickets], e.[DeleteRequestDateUtc] " +
                        "FROM " + ownerQualifier + "[Users] AS U INNER JOIN " + ownerQualifier + "[AspNetUsers] AS AU " +
                        "ON U.[Username] = AU.[UserName] INNER JOIN " + ownerQualifier + "[EasyDNNNews_EventUser] AS EU " +
                        "ON AU.[ID] = EU.[AspNetUsersID] INNER JOIN " + ownerQualifier + "[EasyDNNNews_EventUserArticleEvents] AS E " +
                        "ON EU.[ID] = E.[EventUserID] INNER JOIN " + ownerQualifier + "[EasyDNNNews_EventUserItem] AS EI " +
                        "ON [E].[EventUserItemID] = [EI].ID " +
                        "WHERE U.[UserID] = @DNNUserID AND EI.ArticleID = @ArticleID AND (EI.RecurringID = @RecurringID OR (EI.RecurringID IS NULL AND @RecurringID IS NULL))", OpenCon))
                    {
                        cmd.Parameters.Add(@"DNNUserID", SqlDbType.Int).Value = dnnUserId;
                        cmd.Parameters.Add(@"ArticleID", SqlDbType.Int).Value = articleId;
                        // SQL's NULL = NULL is not true, so the WHERE clause pairs an equality
                        // test with an explicit both-NULL test. For example, recurringId 7 matches
                        // only items with RecurringID 7, and null matches only items with no
                        // RecurringID.
                        cmd.Parameters.Add(@"RecurringID", SqlDbType.Int).Value = recurringId.HasValue ? (object)recurringId : DBNull.Value;
                        // If the user has several matching registrations, only the first row the
                        // server returns is used.
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                eventUserInfo = new EventUserShortInfo()
                                {
                                    EventUserID = (int)rdr["EventUserID"],
                                    DNNUserID = dnnUserId,
                                    FirstName = rdr["FirstName"].ToString(),
                                    LastName = rdr["LastName"].ToString(),
                                    Email = rdr["Email"].ToString()
                                };
                                // When this column is present the registration fields are copied;
                                // otherwise IsRegistrated is set to false and those fields keep
                                // their defaults.
                                if (rdr["RegistrationID"] != DBNull.Value)
                                {
                                    eventUserInfo.IsRegistrated = true;
                                    eventUserInfo.RegistrationID = Convert.ToInt32(rdr["RegistrationID"]);
                                    // ApproveStatus goes through Convert.ToByte, which accepts any
                                    // numeric column type, before the enum cast.
                                    eventUserInfo.ApproveStatus = (ApproveStatus)Convert.ToByte(rdr["ApproveStatus"]);
                                    // These two unbox directly, so they need the IsDeleted column
                                    // to be tinyint and NumberOfTickets to be smallint. Any other
                                    // column type makes the cast throw, and the method then
                                    // returns the partly built object after logging.
                                    eventUserInfo.IsDeletedStatus = (IsDeletedStatus)(byte)rdr["IsDeletedStatus"];
                                    eventUserInfo.NumberOfTickets = (Int16)rdr["NumberOfTickets"];
                                    // DeleteRequestDateUtc is copied only when a delete request
                                    // exists; otherwise the property keeps its default.
                                    if (rdr["DeleteRequestDateUtc"] != DBNull.Value)
                                        eventUserInfo.DeleteRequestDateUtc = (DateTime)rdr["DeleteRequestDateUtc"];
                                }
                                else
                                    eventUserInfo.IsRegistrated = false;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "EventsDataDB.GetEventUserShortInfo", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return eventUserInfo;
        }

        /// <summary>
        /// Same mapping as the overload above, but it selects a registration directly by its
        /// sign-up item ID (E.EventUserItemID). It does not join EasyDNNNews_EventUserItem and does
        /// not filter by article or occurrence.
        /// </summary>
        public static EventUserShortInfo GetEventUserShortInfo(int userId, int eventUserItemId)
        {
            EventUserShortInfo eventUserInfo = null;

            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection OpenCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT  EU.[ID] AS EventUserID, U.[UserID] AS DNNUserID, U.[FirstName], U.[LastName], U.[Email], " +
                        "E.[ID] AS RegistrationID, E.[ApproveStatus], E.[IsDeleted] AS IsDeletedStatus, E.[NumberOfTickets], e.[DeleteRequestDateUtc] " +
                        "FROM " + ownerQualifier + "[Users] AS U INNER JOIN " + ownerQualifier + "[AspNetUsers] AS AU " +
                        "ON U.[Username] = AU.[UserName] INNER JOIN " + ownerQualifier + "[EasyDNNNews_EventUser] AS EU " +
                        "ON AU.[ID] = EU.[AspNetUsersID] INNER JOIN " + ownerQualifier + "[EasyDNNNews_EventUserArticleEvents] AS E " +
                        "ON EU.[ID] = E.[EventUserID] " +
                        "WHERE E.[EventUserItemID] = @ItemID AND U.[UserID] = @UserID", OpenCon))
                    {
                        cmd.Parameters.Add(@"ItemID", SqlDbType.Int).Value = eventUserItemId;
                        cmd.Parameters.Add(@"UserID", SqlDbType.Int).Value = userId;
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                eventUserInfo = new EventUserShortInfo()
                                {
                                    EventUserID = (int)rdr["EventUserID"],
                                    DNNUserID = userId,
                                    FirstName = rdr["FirstName"].ToString(),
                                    LastName = rdr["LastName"].ToString(),
                                    Email = rdr["Email"].ToString()
                                };
                                if (rdr["RegistrationID"] != DBNull.Value)
                                {
                                    eventUserInfo.IsRegistrated = true;
                                    eventUserInfo.RegistrationID = Convert.ToInt32(rdr["RegistrationID"]);
                                    eventUserInfo.ApproveStatus = (ApproveStatus)Convert.ToByte(rdr["ApproveStatus"]);
                                    eventUserInfo.IsDeletedStatus = (IsDeletedStatus)(byte)rdr["IsDeletedStatus"];
                                    eventUserInfo.NumberOfTickets = (Int16)rdr["NumberOfTickets"];
                                    if (rdr["DeleteRequestDateUtc"] != DBNull.Value)
                                        eventUserInfo.DeleteRequestDateUtc = (DateTime)rdr["DeleteRequestDateUtc"];
                                }
                                else
                                    eventUserInfo.IsRegistrated = false;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "EventsDataDB.GetEventUserShortInfo", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return eventUserInfo;
        }

        /// <summary>
        /// Loads an event participant by the EasyDNNNews_EventUser primary key. The result can be
        /// either a site user or an email guest.
        /// </summary>
        public static EventUser GetEventUser(int EventUserID)
        {
            EventUser eventUser = null;

            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection OpenCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT [ID], [DNNUserID], [EmailAuthenticatedUserID], [FirstName], [LastName], " +
                        "[Email] FROM " + ownerQualifier + "[EasyDNNNews_EventUser] WHERE [ID] = @EventUserID", OpenCon))
                    {
                        cmd.Parameters.Add(@"EventUserID", SqlDbType.Int).Value = EventUserID;
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                eventUser = new EventUser();
                                eventUser.Id = (int)rdr["ID"];
                                // Exactly one identity is filled in. DNNUserID is taken when
                                // present; otherwise EmailAuthenticatedUserID is unboxed and must
                                // be non-NULL, or the cast throws into the catch.
                                if (rdr["DNNUserID"] != DBNull.Value)
                                    eventUser.DNNUserID = (int)rdr["DNNUserID"];
                                else
                                    eventUser.EmailAuthenticatedUserID = (int)rdr["EmailAuthenticatedUserID"];
                                eventUser.FirstName = rdr["FirstName"].ToString();
                                eventUser.LastName = rdr["LastName"].ToString();
                                eventUser.Email = rdr["Email"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "EventsDataDB.GetEventUser", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return eventUser;
        }

        /// <summary>
        /// Loads the participant behind one sign-up item, together with the message left on that
        /// sign-up, by joining the item to its EventUser row.
        /// </summary>
        public static EventUser GetEventUserInfo(int eventUserItemId)
        {
            EventUser eventUser = null;

            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection OpenCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT U.[ID], U.[DNNUserID], " +
                        "U.[EmailAuthenticatedUserID], U.[FirstName], U.[LastName], U.[Email], UR.[Message] FROM " + ownerQualifier +
                        "[EasyDNNNews_EventUser] AS U INNER JOIN " + ownerQualifier + "[EasyDNNNews_EventUserItem] AS UR " +
                        "ON UR.[EventUserID] = U.[ID] WHERE UR.[ID] = @NewsEventUserID", OpenCon))
                    {
                        cmd.Parameters.Add(@"NewsEventUserID", SqlDbType.Int).Value = eventUserItemId;

                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                // The object is created before Read, so an exception at any later
                                // point would leave a half-filled instance. The catch below clears
                                // it.
                                eventUser = new EventUser();
                                rdr.Read();
                                eventUser.Id = (int)rdr["ID"];
                                if (rdr["DNNUserID"] != DBNull.Value)
                                    eventUser.DNNUserID = (int)rdr["DNNUserID"];
                                else
                                    eventUser.EmailAuthenticatedUserID = (int)rdr["EmailAuthenticatedUserID"];
                                eventUser.FirstName = rdr["FirstName"].ToString();
                                eventUser.LastName = rdr["LastName"].ToString();
                                eventUser.Email = rdr["Email"].ToString();
                                // A sign-up with no message comes back as an empty string, because
                                // ToString turns DBNull into "".
                                eventUser.Message = rdr["Message"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Resetting to null means a failure during mapping returns null rather than a
                // partly populated EventUser.
                eventUser = null;
                DataAccess.LogException(exc, "EventsDataDB.GetEventUserInfo", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return eventUser;
        }

        /// <summary>
        /// Combines a registration lookup by eventUserId with the article's event settings. It
        /// returns them together only when the registration belongs to the given event; otherwise
        /// it returns null.
        /// </summary>
        public static EventRegistrationInfo GetRegistratedEventUserInfo(int articleId, int? recurringId, int eventUserId)
        {
            EventRegistrationInfo eventRegistratedInfo = new EventRegistrationInfo();
            // Both lookups run every time, even when the first returns null; either one being null
            // makes the method return null.
            eventRegistratedInfo.EventUserItem = GetRegistratedEventUserInfo(eventUserId);
            eventRegistratedInfo.ArticleEvent = GetArticleEventDataSettings(articleId);

            if (eventRegistratedInfo.ArticleEvent != null && eventRegistratedInfo.EventUserItem != null)
            {
                //article is Recurring
                if (eventRegistratedInfo.ArticleEvent.Recurring)
                {
                    // For a recurring article, the registration's RecurringArticleID must equal
                    // the event's ArticleID. For example, with an event ArticleID of 42, an item
                    // with RecurringArticleID 42 is returned and one with 41 is not.
                    if (eventRegistratedInfo.EventUserItem.RecurringArticleID == eventRegistratedInfo.ArticleEvent.ArticleID)
                        return eventRegistratedInfo;
                }
                else//article is not Recurring
                {
                    // For a one-off event, the registration's own ArticleID is compared instead.
                    if (eventRegistratedInfo.EventUserItem.ArticleID == eventRegistratedInfo.ArticleEvent.ArticleID)
                        return eventRegistratedInfo;
                }
            }

            // Reached when either lookup failed or the registration points at a different article.
            return null;
        }
    }
}
