/*
 * Registers, approves, unregisters and deletes event attendees, and reads attendee data, for
 * events kept as articles with optional recurring occurrences. Every method builds command text
 * that puts the owner and qualifier from QuasaRiaConnectionManager in front of each procedure or
 * table name, binds most inputs as typed SqlParameters, and runs the command on a connection that
 * it disposes with the command. Several methods choose between two command texts depending on
 * whether an occurrence id is given, and repeat the same test when binding @RecurringID so the
 * text and the parameters stay in step. Exceptions raised inside each try block are logged through
 * DataAccess.LogException with the current portal settings and then swallowed, so callers get 0,
 * an empty DataSet or null instead of an error.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;

namespace EvriRen.Modules.LanraVexNews.Events
{
    static public partial class EventsDataDB
    {
        /// <summary>
        /// Sets the approval state of one registration and returns the byte the procedure reports.
        /// A recurringId above zero picks the call that names the occurrence; null, zero or a
        /// negative id picks the call without it. The status goes into the command text as its
        /// integer value rather than as a parameter. On failure the exception is logged and 0 is
        /// returned, the same value Convert.ToByte gives for a null scalar.
        /// </summary>
        static public byte EventUserApproval(int articleId, int? recurringId, int eventUserId, int eventUserItemId, ApproveStatus approveStatus)
        {
            byte result = 0;

            try
            {
                string query;

                // Example: recurringId = 7 and a status whose integer value is 1 give
                // eventsetapproved @ArticleID, @RecurringID, @EventUserID, @EventUserItemID, 1;
                // recurringId = 0 gives the same call without @RecurringID.
                if (recurringId.HasValue && recurringId.Value > 0)
                {
                    query = "GARRATRA_EXEC " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "eventsetapproved @ArticleID, @RecurringID, @EventUserID, @EventUserItemID, " + ((int)approveStatus).ToString() + ";";
                }
                else
                {
                    query = "GARRATRA_EXEC " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "eventsetapproved @ArticleID, @EventUserID, @EventUserItemID, " + ((int)approveStatus).ToString() + ";";
                }

                // The using blocks dispose the command and connection when the block ends, also
                // when the call throws.
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    // This test must match the one that chose the query, because a @RecurringID
                    // placeholder with no bound parameter makes the batch fail.
                    if (recurringId.HasValue && recurringId.Value > 0)
                    {
                        command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = recurringId.Value;
                    }
                    command.Parameters.Add("@EventUserID", SqlDbType.Int).Value = eventUserId;
                    command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = eventUserItemId;

                    // A scalar above 255 makes Convert.ToByte throw an OverflowException, which is
                    // logged, and the method then returns 0.
                    result = Convert.ToByte(command.ExecuteScalar());
                }
            }
            catch (Exception e)
            {
                DataAccess.LogException(e, "EventUserApproval (Events_DB.cs)", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        /// <summary>
        /// Sets approval by registration item id alone through eventsetapprovedmulti, with no
        /// article or occurrence. The status is again inlined as its integer value, and the method
        /// returns 0 on error or on a null scalar.
        /// </summary>
        static public byte EventUserApproval(int eventUserItemId, ApproveStatus approveStatus)
        {
            byte result = 0;

            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand command = new SqlCommand("GARRATRA_EXEC " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "eventsetapprovedmulti @EventUserItemID, " + ((int)approveStatus).ToString() + ";", connection))
                {
                    command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = eventUserItemId;

                    result = Convert.ToByte(command.ExecuteScalar());
                }
            }
            catch (Exception e)
            {
                DataAccess.LogException(e, "EventUserApproval (Events_DB.cs)", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        static public void DeleteUserEventRegistration(int articleId, int? recurringId, int eventUserId, int eventUserItemId)
        {
            try
            {
                string query;

                if (recurringId.HasValue && recurringId.Value > 0)
                {
                    query = "GARRATRA_EXEC " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "eventuserregistrationdelete @ArticleID, @RecurringID, @EventUserID, @EventUserItemID;";
                }
                else
                {
                    query = "GARRATRA_EXEC " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "eventuserregistrationdelete @ArticleID, @EventUserID, @EventUserItemID;";
                }
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    if (recurringId.HasValue && recurringId.Value > 0)
                    {
                        // Boxing the nullable yields the plain int, since this branch runs only
                        // when it holds a value.
                        command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = recurringId;
                    }
                    command.Parameters.Add("@EventUserID", SqlDbType.Int).Value = eventUserId;
                    command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = eventUserItemId;

                    // The affected row count is ignored.
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                DataAccess.LogException(e, "DeleteUserEventRegistration (Events_DB.cs)", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deletes by registration item id only, through eventuserregistrationdeletemulti. Errors
        /// are logged and swallowed.
        /// </summary>
        static public void DeleteUserEventRegistration(int eventUserItemId)
        {
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand command = new SqlCommand("GARRATRA_EXEC " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "eventuserregistrationdeletemulti @EventUserItemID;", connection))
                {
                    command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = eventUserItemId;

                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                DataAccess.LogException(e, "DeleteUserEventRegistration (Events_DB.cs)", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        static public byte UnregisterEventUser(int articleId, int? recurringId, int eventUserId, int eventUserItemId, IsDeletedStatus isDeletedStatus, bool updateDeleteRequestDateUtc = true)
        {
            byte result = 0;

            try
            {
                string query;

                // A recurringId above zero calls eventsetisdeleted with the occurrence; otherwise
                // the call goes to eventsetisdeletedmulti without @RecurringID. Example:
                // recurringId = 3 with the default flag gives eventsetisdeleted @ArticleID,
                // @RecurringID, @EventUserID, @EventUserItemID, @IsDeleted, UtcSystem.
                if (recurringId.HasValue && recurringId.Value > 0)
                {
                    query = "GARRATRA_EXEC " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "eventsetisdeleted @ArticleID, @RecurringID, @EventUserID, @EventUserItemID, @IsDeleted" + (updateDeleteRequestDateUtc ? ", UtcSystem" : "") + ";";
                }
                else
                {
                    query = "GARRATRA_EXEC " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "eventsetisdeletedmulti @ArticleID, @EventUserID, @EventUserItemID, @IsDeleted" + (updateDeleteRequestDateUtc ? ", UtcSystem" : "") + ";";
                }

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    if (recurringId.HasValue && recurringId.Value > 0)
                    {
                        command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = recurringId.Value;
                    }
                    command.Parameters.Add("@EventUserID", SqlDbType.Int).Value = eventUserId;
                    command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = eventUserItemId;
                    command.Parameters.Add("@IsDeleted", SqlDbType.TinyInt).Value = (byte)isDeletedStatus;

                    result = Convert.ToByte(command.ExecuteScalar());
                }
            }
            catch (Exception e)
            {
                DataAccess.LogException(e, "UnregisterEventUser (Events_DB.cs)", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        /// <summary>
        /// Returns attendee contact data for an event or for one of its occurrences in a DataSet
        /// whose first table is named Articles. On error the DataSet comes back empty rather than
        /// null. The batch runs the procedure and then a SELECT of every article column plus each
        /// attendee's email, first name and last name, the portal name and SPOccurrenceID.
        /// </summary>
        static public DataSet GetEventRegistratedUsersEmail(int ArticleID, int? RecurringID)
        {
            DataSet resultset = new DataSet();
            // This call sits before the try, so an exception raised here is neither caught nor
            // logged and reaches the caller.
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                string query;

                // Any nonzero RecurringID, negative ones included, picks the occurrence query,
                // whereas the other methods here require a value above zero. Null or 0 picks the
                // query that returns NULL AS SPOccurrenceID.
                if (RecurringID.HasValue && RecurringID != 0)
                {
                    // Rows are limited to EventsUsers entries with IsDeleted = 0 and Role = 0 for
                    // the article, joined to the Recurring row with the given id. The Portals join
                    // is outer, so PortalName is NULL when the article's portal row is missing.
                    query = "GARRATRA_EXEC " + ownerAndQualifier + "geteventregistratedusersemail @ArticleID, @RecurringID " +
                        "SELECT Articles.*, Users.Email, Users.FirstName, Users.LastName, Portals.PortalName, Recurring.SPOccurrenceID FROM " + ownerAndQualifier + "Articles Articles " +
                        "INNER JOIN " + ownerAndQualifier + "Recurring Recurring ON Recurring.RecurringID = @RecurringID " +
                        "INNER JOIN " + ownerAndQualifier + "EventsUsers EventsUsers ON Articles.ArticleID = EventsUsers.ArticleID " +
                        "INNER JOIN " + ownerAndQualifier + "Users Users ON EventsUsers.UserID = Users.UserID " +
                        "LEFT OUTER JOIN " + ownerAndQualifier + "Portals Portals ON Articles.PortalID = Portals.PortalID " +
                        "WHERE(EventsUsers.IsDeleted = 0 AND EventsUsers.Role = 0 AND Articles.ArticleID = @ArticleID AND Recurring.RecurringID = @RecurringID) ";
                }
                else
                {
                    query = "GARRATRA_EXEC " + ownerAndQualifier + "geteventregistratedusersemail @ArticleID " +
                        "SELECT Articles.*, Users.Email, Users.FirstName, Users.LastName, Portals.PortalName, NULL AS SPOccurrenceID FROM " + ownerAndQualifier + "Articles Articles " +
                        "INNER JOIN " + ownerAndQualifier + "Recurring Recurring ON Recurring.ArticleID = @ArticleID " +
                        "INNER JOIN " + ownerAndQualifier + "EventsUsers EventsUsers ON Articles.ArticleID = EventsUsers.ArticleID " +
                        "INNER JOIN " + ownerAndQualifier + "Users Users ON EventsUsers.UserID = Users.UserID " +
                        "LEFT OUTER JOIN " + ownerAndQualifier + "Portals Portals ON Articles.PortalID = Portals.PortalID " +
                        "WHERE(EventsUsers.IsDeleted = 0 AND EventsUsers.Role = 0 AND Articles.ArticleID = @ArticleID AND (Recurring.RecurringID NOT IN (SELECT DISTINCT Recurring.RecurringID FROM " + ownerAndQualifier + "Recurring Recurring WHERE Recurring.ArticleID = @ArticleID))) ";
                }

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // This is the same test as the query choice, so @RecurringID is bound exactly
                    // when the text uses it.
                    if (RecurringID.HasValue && RecurringID != 0)
                    {
                        command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;
                    }

                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        // Because a table name is given, each result set the batch returns gets
                        // its own table: the first goes into Articles, a second into Articles1,
                        // and so on.
                        adapter.Fill(resultset, "Articles");
                    }
                }
            }
            catch (Exception e)
            {
                DataAccess.LogException(e, "GetRegistratedUsersEemail (Events_DB.cs)", 1, PortalController.GetCurrentPortalSettings());
            }

            return resultset;
        }

        /// <summary>
        /// Runs the role-based attendee batch for an event or occurrence and returns the first
        /// column of the first row it produces as an int, or 0 on error.
        /// </summary>
        static public int InsertUsersFromRoleToEventItems(int RoleID, int ArticleID, int? RecurringID)
        {
            int result = 0;

            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                string query;

                // Only HasValue is tested here, so RecurringID = 0 still takes the occurrence
                // query, unlike the tests elsewhere that require a value above zero.
                if (RecurringID.HasValue)
                {
                    // A user qualifies when the role membership is current (no ExpiryDate or one
                    // after GETDATE(), and no EffectiveDate or one before it), the role has Status
                    // = 1, and the user has no EventsUsers row with IsDeleted = 0 for the same
                    // portal, article and occurrence.
                    query = "GARRATRA_EXEC " + ownerAndQualifier + "geteventuserregistrations @RoleID, @ArticleID, @RecurringID " +
                        "SELECT Users.UserID, Articles.PortalID, Recurring.RecurringID, Articles.ArticleID FROM " + ownerAndQualifier + "Articles Articles " +
                        "INNER JOIN " + ownerAndQualifier + "Recurring Recurring ON Recurring.ArticleID = @ArticleID " +
                        "INNER JOIN " + ownerAndQualifier + "UserRoles UserRoles ON UserRoles.RoleID = @RoleID " +
                        "INNER JOIN " + ownerAndQualifier + "Roles Roles ON UserRoles.RoleID = Roles.RoleID " +
                        "INNER JOIN " + ownerAndQualifier + "Users Users ON UserRoles.UserID = Users.UserID " +
                        "WHERE(Recurring.RecurringID = @RecurringID " +
                        "AND (((UserRoles.ExpiryDate IS NULL OR UserRoles.ExpiryDate > GETDATE())) " +
                        "AND ((UserRoles.EffectiveDate IS NULL OR UserRoles.EffectiveDate < GETDATE())) " +
                        "AND Roles.Status = 1) " +
                        "AND (Users.UserID NOT IN (SELECT Distinct EventsUsers.UserID FROM " + ownerAndQualifier + "EventsUsers EventsUsers " +
                        "WHERE EventsUsers.IsDeleted = 0 AND Articles.PortalId = EventsUsers.PortalID AND Recurring.RecurringID = EventsUsers.RecurringID AND Articles.ArticleID=EventsUsers.ArticleID)));";
                }
                else
                {
                    query = "GARRATRA_EXEC " + ownerAndQualifier + "geteventuserregistrations @RoleID, @ArticleID " +
                        "SELECT Users.UserID, Articles.PortalID, NULL AS RecurringID, Articles.ArticleID FROM " + ownerAndQualifier + "Articles Articles " +
                        "INNER JOIN " + ownerAndQualifier + "Recurring Recurring ON Recurring.ArticleID = @ArticleID " +
                        "INNER JOIN " + ownerAndQualifier + "UserRoles UserRoles ON UserRoles.RoleID = @RoleID " +
                        "INNER JOIN " + ownerAndQualifier + "Roles Roles ON UserRoles.RoleID = Roles.RoleID " +
                        "INNER JOIN " + ownerAndQualifier + "Users Users ON UserRoles.UserID = Users.UserID " +
                        "WHERE(Recurring.RecurringID NOT IN (SELECT DISTINCT Recurring.RecurringID FROM " + ownerAndQualifier + "Recurring Recurring WHERE Recurring.ArticleID = @ArticleID) " +
                        "AND (((UserRoles.ExpiryDate IS NULL OR UserRoles.ExpiryDate > GETDATE())) " +
                        "AND ((UserRoles.EffectiveDate IS NULL OR UserRoles.EffectiveDate < GETDATE())) " +
                        "AND Roles.Status = 1) " +
                        "AND (Users.UserID NOT IN (SELECT Distinct EventsUsers.UserID FROM " + ownerAndQualifier + "EventsUsers EventsUsers "+
                        "WHERE EventsUsers.IsDeleted = 0 AND Articles.PortalId = EventsUsers.PortalID AND Recurring.RecurringID IS NULL AND Articles.ArticleID=EventsUsers.ArticleID)));";
                }

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // This parameter is bound in both branches, with DBNull standing for a missing
                    // occurrence, even though the event-wide text never references it.
                    command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID.HasValue ? (object)RecurringID : (object)System.DBNull.Value;

                    // The direct cast needs an int in the first column of the first row. A null
                    // scalar or another type throws, is logged, and leaves result at 0.
                    result = (int)command.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                DataAccess.LogException(e, "InsertUsersFromRoleToEventItems (Events_DB.cs)", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        /// <summary>
        /// Inserts one registration for the given user and returns the scalar from eventusersinsert
        /// through Convert.ToInt32, which turns a null scalar into 0. The method also returns 0 on
        /// error.
        /// </summary>
        static public int AddRegistratedUserToEvent(int UserId, EventUserItem eventUserItem)
        {
            int result = 0;
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand command = new SqlCommand("GARRATRA_EXEC " + ownerAndQualifier + "eventusersinsert @PortalID, @ArticleID, @RecurringID, @UserID, @ApproveStatus, @NumberOfTickets, @Message" + 
                    ", @AdminOverrideCloseTime;", connection))
                {
                    // The portal id is taken from the current portal settings, not from
                    // eventUserItem.
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalController.GetCurrentPortalSettings().PortalId;
                    command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserId;
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = eventUserItem.ArticleID;
                    command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = !eventUserItem.RecurringID.HasValue ? (object)System.DBNull.Value : (object)eventUserItem.RecurringID;
                    command.Parameters.Add("@ApproveStatus", SqlDbType.TinyInt).Value = (byte)eventUserItem.ApproveStatus;
                    command.Parameters.Add("@NumberOfTickets", SqlDbType.SmallInt).Value = eventUserItem.NumberOfTickets;
                    // A null or empty message is sent as NULL, never as an empty string, and the
                    // parameter size caps the text sent at 1024 characters.
                    command.Parameters.Add("@Message", SqlDbType.NVarChar, 1024).Value = !string.IsNullOrEmpty(eventUserItem.Message) ? (object)eventUserItem.Message : (object)DBNull.Value;
                    // This is always false on this path, whereas AddSocialRegistratedUserToEvent
                    // sets the same parameter from IsAdminOrSuperUser.
                    command.Parameters.Add("@AdminOverrideCloseTime", SqlDbType.Bit).Value = false;

                    result = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception e)
            {
                DataAccess.LogException(e, "AddRegistratedUserToEvent (Events_DB.cs)", 1, PortalController.GetCurrentPortalSettings());
            }
            
            return result;
        }

        /// <summary>
        /// Calls EventUserRegistrationAdd as a stored procedure through
        /// CommandType.StoredProcedure, without the GARRATRA_EXEC text form, and maps its first
        /// result row into EventSignUpSPReturnData. It returns null when the procedure returns no
        /// row or when an error is raised before that object is created, so callers must check for
        /// null before reading ReturnCode.
        /// </summary>
        static public EventSignUpSPReturnData AddSocialRegistratedUserToEvent(EventSignUpParameters eventSignUpParameters)
        {
            EventSignUpSPReturnData result = null;

            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EventUserRegistrationAdd", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = eventSignUpParameters.News_ModuleID;
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = eventSignUpParameters.PortalID;
                    command.Parameters.Add("@UserID", SqlDbType.Int).Value = eventSignUpParameters.UserID;
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = eventSignUpParameters.ArticleID;
                    // A null RecurringID is sent as DBNull.
                    command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = eventSignUpParameters.RecurringID.HasValue ? (object)eventSignUpParameters.RecurringID : System.DBNull.Value;
                    command.Parameters.Add("@AdminOverrideCloseTime", SqlDbType.Bit).Value = eventSignUpParameters.IsAdminOrSuperUser;
                    command.Parameters.Add("@ApproveStatus", SqlDbType.TinyInt).Value = eventSignUpParameters.UserStatus;

                    // SingleRow lets the provider stop after the first row, and only that row is
                    // read.
                    using (SqlDataReader dataReader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dataReader.HasRows)
                        {
                            dataReader.Read();

                            result = new EventSignUpSPReturnData();
                            // The unboxing casts need ReturnCode to be a smallint and
                            // EventUserItemID an int. A NULL or a different type throws into the
                            // catch, and the method then returns the partly filled object created
                            // just above.
                            result.ReturnCode = (short)dataReader["ReturnCode"];
                            result.EventUserItemID = (int)dataReader["EventUserItemID"];
                            // EventRegistrationRole may be NULL, in which case the property keeps
                            // its default value.
                            if (dataReader["EventRegistrationRole"] != DBNull.Value)
                            {
                                result.EventRegistrationRole = (int)dataReader["EventRegistrationRole"];
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DataAccess.LogException(e, "AddSocialRegistratedUserToEvent (Events_DB.cs)", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }
    }
}
