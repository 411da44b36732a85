/*
 * Reads and writes notification settings for the roles and users of one portal, using hand-built
 * SQL over ADO.NET. Each method opens its own connection from QuasaRiaConnectionManager and puts
 * the string from GetOwnerAndQualifier in front of every table name. The two read methods return
 * only roles or users with at least one flag set, each with its category IDs, which SQL Server
 * packs into an XML fragment that the reader turns into a list. Flag rows are upserted per role or
 * per user and portal, category links are added one row at a time, and the two Remove methods
 * delete a portal's rows in bulk.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
#region Using DNN Usings
#endregion
using EvriRen.Modules.LanraVexNews.Categories;

namespace EvriRen.Modules.LanraVexNews.Administration.Notifications
{
    /// <summary>
    /// Eight notification flags plus the chosen categories, shared by role rows and user rows so
    /// that both read methods fill the same members.
    /// </summary>
    public class NotificationsRow
    {
        public bool NewArticle { get; set; }
        public bool NewEvent { get; set; }
        public bool EditArticle { get; set; }
        public bool ApproveArticle { get; set; }
        public bool NewComment { get; set; }
        public bool ApproveComment { get; set; }
        public bool SendToAllCategories { get; set; }
        public bool EventRegistration { get; set; }
        /// <summary>
        /// Both read methods set this on every row they return, using an empty list when the row
        /// has no category links, so it is not null on their results.
        /// </summary>
        public List<CategoryListItem> SelectedCategoriesList { get; set; }
    }

    /// <summary>
    /// A row from the roles query, where RoleId and RoleName come from the Roles table joined to
    /// PortalRoles.
    /// </summary>
    public class RoleNotificationsRow : NotificationsRow
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; }
    }

    /// <summary>
    /// A row from the users query, where UserId and Username come from the Users table.
    /// </summary>
    public class UserNotificationsRow : NotificationsRow
    {
        public int UserId { get; set; }
        public string Username { get; set; }
    }

    public static class NotificationsDB
    {
        /// <summary>
        /// Getting all notification for all the roles of the current portal
        /// </summary>
        /// <param name="portalId"></param>
        /// <returns></returns>
        public static List<RoleNotificationsRow> GetNotificationByDnnRoles(int portalId)
        {
            List<RoleNotificationsRow> notifications = new List<RoleNotificationsRow>();
            string ownerAndQualifer = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The inner join on PortalRoles keeps only the given portal's roles, and the OR
                // list drops roles whose flags are all 0, even when they have category links. The
                // correlated subquery emits one CategoryListItem element with a CategoryID
                // attribute for each link, under an ArrayOfCategoryListItem root. For example, two
                // links give <ArrayOfCategoryListItem><CategoryListItem
                // CategoryID="4"/><CategoryListItem CategoryID="9"/></ArrayOfCategoryListItem>,
                // and no links give NULL. The column aliased Json holds that XML.
                using (SqlCommand com = new SqlCommand("select r.RoleID,r.RoleName,r.NewArticle,r.NewEvent,r.EditArticle,r.ApproveArticle,r.NewComment,r.ApproveComment,r.SendToAllCategories,r.EventRegistration,(select nc.CategoryID from " + ownerAndQualifer + "NotificationsCategories nc where nc.RoleID = r.RoleID FOR XML RAW ('CategoryListItem'), ROOT ('ArrayOfCategoryListItem')) AS Json from " + ownerAndQualifer + "Roles r INNER JOIN " + ownerAndQualifer + "PortalRoles pr on pr.RoleID = r.RoleID where pr.PortalId = @PortalId AND (r.NewArticle = 1 OR  r.NewEvent = 1 OR  r.EditArticle = 1 OR  r.ApproveArticle = 1 OR  r.NewComment = 1 OR  r.ApproveComment = 1 OR  r.SendToAllCategories = 1 OR  r.EventRegistration = 1) ORDER BY r.RoleName", con))
                {
                    com.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                    // SingleResult tells the provider to expect one result set, which matches the
                    // single SELECT.
                    using (SqlDataReader reader = com.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            // On an empty result, Read returns false at once, so the method
                            // returns an empty list rather than null.
                            while (reader.Read())
                            {
                                // Every column except Json is cast directly, so each must be
                                // non-NULL in every returned row. A NULL Json means there are no
                                // category links and becomes an empty list; otherwise the XML
                                // string goes to XmlHelper.Deserialize with the same root name the
                                // query used.
                                notifications.Add(new RoleNotificationsRow
                                {
                                    RoleId = (int)reader["RoleID"],
                                    RoleName = (string)reader["RoleName"],
                                    NewArticle = (bool)reader["NewArticle"],
                                    NewEvent = (bool)reader["NewEvent"],
                                    EditArticle = (bool)reader["EditArticle"],
                                    ApproveArticle = (bool)reader["ApproveArticle"],
                                    NewComment = (bool)reader["NewComment"],
                                    ApproveComment = (bool)reader["ApproveComment"],
                                    SendToAllCategories = (bool)reader["SendToAllCategories"],
                                    EventRegistration = (bool)reader["EventRegistration"],
                                    SelectedCategoriesList = reader["Json"] != DBNull.Value ? XmlHelper.Deserialize<List<CategoryListItem>>(reader["Json"].ToString(), "ArrayOfCategoryListItem") : new List<CategoryListItem>()
                                });
                            }
                        }
                    }
                }
                // Returning inside the using block still disposes the connection after the list is
                // handed back.
                return notifications;
            }
        }

        /// <summary>
        /// Getting all notification for all the modules users of the current portal
        /// </summary>
        /// <param name="portalId"></param>
        /// <returns></returns>
        public static List<UserNotificationsRow> GetNotificationByDnnUsers(int portalId)
        {
            List<UserNotificationsRow> notifications = new List<UserNotificationsRow>();
            string ownerAndQualifer = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Users are matched to the portal on both UserID and PortalID, and the join to
                // Notifications also matches PortalID, so a user's settings rows from other portals
                // are filtered out here.
                using (SqlCommand com = new SqlCommand("select u.UserID,u.Username,n.NewArticle,n.NewEvent,n.EditArticle,n.ApproveArticle,n.NewComment,n.ApproveComment,n.SendToAllCategories,n.EventRegistration,(select nc.CategoryID from " + ownerAndQualifer + "NotificationsCategories nc where nc.UserID = u.UserID for xml raw ('CategoryListItem'), root ('ArrayOfCategoryListItem')) as Json from " + ownerAndQualifer + "Users u inner join " + ownerAndQualifer + "UsersPortals up on u.UserID = up.UserID and u.PortalID = up.PortalID inner join " + ownerAndQualifer + "Notifications n on n.UserID = u.UserID and n.PortalID = up.PortalID where up.PortalID = @PortalId AND (n.NewArticle = 1 OR  n.NewEvent = 1 OR  n.EditArticle = 1 OR  n.ApproveArticle = 1 OR  n.NewComment = 1 OR  n.ApproveComment = 1 OR  n.SendToAllCategories = 1 OR  n.EventRegistration = 1) ORDER BY u.Username", con))
                {
                    com.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                    using (SqlDataReader reader = com.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // The category subquery matches on UserID alone and is not
                                // filtered by portal. The rest of the mapping mirrors the role
                                // reader, including turning a NULL Json into an empty list and
                                // requiring every other column to be non-NULL.
                                notifications.Add(new UserNotificationsRow
                                {
                                    UserId = (int)reader["UserID"],
                                    Username = (string)reader["Username"],
                                    NewArticle = (bool)reader["NewArticle"],
                                    NewEvent = (bool)reader["NewEvent"],
                                    EditArticle = (bool)reader["EditArticle"],
                                    ApproveArticle = (bool)reader["ApproveArticle"],
                                    NewComment = (bool)reader["NewComment"],
                                    ApproveComment = (bool)reader["ApproveComment"],
                                    SendToAllCategories = (bool)reader["SendToAllCategories"],
                                    EventRegistration = (bool)reader["EventRegistration"],
                                    SelectedCategoriesList = reader["Json"] != DBNull.Value ? XmlHelper.Deserialize<List<CategoryListItem>>(reader["Json"].ToString(), "ArrayOfCategoryListItem") : new List<CategoryListItem>()
                                });
                            }
                        }
                    }
                }
                return notifications;
            }
        }

        /// <summary>
        /// Creating or updating record ot notification to specific role
        /// </summary>
        /// <param name="RoleID"></param>
        /// <param name="NewArticle"></param>
        /// <param name="NewEvent"></param>
        /// <param name="EditArticle"></param>
        /// <param name="ApproveArticle"></param>
        /// <param name="NewComment"></param>
        /// <param name="ApproveComment"></param>
        /// <param name="EventRegistration"></param>
        /// <param name="SendToAllCategories"></param>
        public static void InsertUpdateRolesNotificationSettings(int RoleID, bool NewArticle, bool NewEvent, bool EditArticle, bool ApproveArticle, bool NewComment, bool ApproveComment, bool EventRegistration, bool SendToAllCategories)
        {
            string ownerAndQualifer = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // One batch updates the Roles row for RoleID when it exists and inserts it
                // otherwise, so calling this for a role that already has a row overwrites all
                // eight flags. Role settings are keyed by RoleID alone, with no portal column.
                using (SqlCommand com = new SqlCommand("IF EXISTS ( SELECT RoleID FROM " + ownerAndQualifer + "Roles WHERE RoleID = @RoleID) BEGIN UPDATE " + ownerAndQualifer + "Roles SET NewArticle=@NewArticle, NewEvent=@NewEvent, EditArticle=@EditArticle, ApproveArticle=@ApproveArticle, NewComment=@NewComment, ApproveComment=@ApproveComment, SendToAllCategories=@SendToAllCategories, EventRegistration=@EventRegistration WHERE RoleID = @RoleID END ELSE BEGIN INSERT INTO " + ownerAndQualifer + "Roles (RoleID,NewArticle,NewEvent,EditArticle,ApproveArticle,NewComment,ApproveComment,SendToAllCategories,EventRegistration)VALUES (@RoleID,@NewArticle,@NewEvent,@EditArticle,@ApproveArticle,@NewComment,@ApproveComment,@SendToAllCategories,@EventRegistration); END", con))
                {
                    // The signature takes EventRegistration before SendToAllCategories, unlike the
                    // column order in the SQL. The named parameters bind each bool to its own
                    // column, but callers must pass the values in signature order.
                    com.Parameters.Add("@RoleID", System.Data.SqlDbType.Int).Value = RoleID;
                    com.Parameters.Add("@NewArticle", System.Data.SqlDbType.Bit).Value = NewArticle;
                    com.Parameters.Add("@NewEvent", System.Data.SqlDbType.Bit).Value = NewEvent;
                    com.Parameters.Add("@EditArticle", System.Data.SqlDbType.Bit).Value = EditArticle;
                    com.Parameters.Add("@ApproveArticle", System.Data.SqlDbType.Bit).Value = ApproveArticle;
                    com.Parameters.Add("@NewComment", System.Data.SqlDbType.Bit).Value = NewComment;
                    com.Parameters.Add("@ApproveComment", System.Data.SqlDbType.Bit).Value = ApproveComment;
                    com.Parameters.Add("@SendToAllCategories", System.Data.SqlDbType.Bit).Value = SendToAllCategories;
                    com.Parameters.Add("@EventRegistration", System.Data.SqlDbType.Bit).Value = EventRegistration;
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// inserting a category to notification
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="userId"></param>
        /// <param name="roleId"></param>
        public static void InsertUpdateRolesNotificationCategory(int categoryId, int? userId, int? roleId)
        {
            // Any exception from building or running the command is caught and dropped, so the
            // method returns normally even when no row was written, and the caller gets no sign of
            // failure.
            try
            {
                string ownerAndQualifer = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // SQL comparisons with NULL are never true, so a null id is tested with IS
                    // NULL instead of =@param. For example, categoryId 7, userId null and roleId 3
                    // build WHERE CategoryID=@CategoryID AND UserID IS NULL AND RoleID=@RoleID,
                    // and when nothing matches, (7, NULL, 3) is inserted. Because of the existence
                    // check, repeating a call with the same three values leaves the table
                    // unchanged.
                    using (SqlCommand com = new SqlCommand("IF NOT EXISTS ( SELECT CategoryID FROM " + ownerAndQualifer + "NotificationsCategories WHERE CategoryID=@CategoryID AND UserID" + (userId == null ? " IS NULL" : "=@UserID") + " AND RoleID" + (roleId == null ? " IS NULL" : "=@RoleID") + ") INSERT INTO " + ownerAndQualifer + "NotificationsCategories (CategoryID,UserID,RoleID)VALUES (@CategoryID,@UserID,@RoleID)", con))
                    {
                        com.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = categoryId;
                        // Both parameters are added every time because the INSERT uses them even
                        // when the WHERE clause does not. A null id is sent as DBNull so the
                        // column stores NULL, and the (object) cast gives both branches of ?: a
                        // common type.
                        com.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = (userId == null) ? (object)DBNull.Value : userId;
                        com.Parameters.Add("@RoleID", System.Data.SqlDbType.Int).Value = (roleId == null) ? (object)DBNull.Value : roleId;
                        com.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// deleting all categories from notification
        /// </summary>
        /// <param name="portalId"></param>
        public static void RemoveAllNotificationCategories(int portalId)
        {
            string ownerAndQualifer = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Deletes category links whose RoleID is one of the portal's roles, or whose
                // UserID belongs to the portal in UsersPortals. Rows are matched by ID alone, so
                // every link carrying such a UserID is deleted, whichever role or portal it was
                // added with.
                using (SqlCommand com = new SqlCommand("DELETE FROM " + ownerAndQualifer + "NotificationsCategories WHERE RoleID in(SELECT RoleID FROM " + ownerAndQualifer + "PortalRoles where PortalId = @PortalId) OR UserID in (SELECT UserID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "UsersPortals where PortalId = @PortalId)", con))
                {
                    com.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updating notification settings for user
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="PortalID"></param>
        /// <param name="NewArticle"></param>
        /// <param name="NewEvent"></param>
        /// <param name="EditArticle"></param>
        /// <param name="ApproveArticle"></param>
        /// <param name="NewComment"></param>
        /// <param name="ApproveComment"></param>
        /// <param name="EventRegistration"></param>
        /// <param name="SendToAllCategories"></param>
        public static void InsertUpdateUserNotificationSettings(int UserID, int PortalID, bool NewArticle, bool NewEvent, bool EditArticle, bool ApproveArticle, bool NewComment, bool ApproveComment, bool EventRegistration, bool SendToAllCategories)
        {
            string ownerAndQualifer = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // User settings are keyed by UserID and PortalID together, so one user can hold a
                // separate flag row for each portal. The batch updates that pair's row when it
                // exists and inserts it otherwise; the users read query joins on the same pair.
                SqlCommand com = new SqlCommand("IF EXISTS ( SELECT UserID FROM " + ownerAndQualifer + "Notifications WHERE UserID = @UserID AND PortalID = @PortalID) BEGIN UPDATE " + ownerAndQualifer + "Notifications SET NewArticle=@NewArticle, NewEvent=@NewEvent, EditArticle=@EditArticle, ApproveArticle=@ApproveArticle, NewComment=@NewComment, ApproveComment=@ApproveComment, SendToAllCategories=@SendToAllCategories, EventRegistration=@EventRegistration WHERE UserID = @UserID AND PortalID = @PortalID END ELSE BEGIN INSERT INTO " + ownerAndQualifer + "Notifications (UserID,PortalID,NewArticle,NewEvent,EditArticle,ApproveArticle,NewComment,ApproveComment,SendToAllCategories,EventRegistration)VALUES (@UserID,@PortalID,@NewArticle,@NewEvent,@EditArticle,@ApproveArticle,@NewComment,@ApproveComment,@SendToAllCategories,@EventRegistration); END", con);
                com.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                com.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                com.Parameters.Add("@NewArticle", System.Data.SqlDbType.Bit).Value = NewArticle;
                com.Parameters.Add("@NewEvent", System.Data.SqlDbType.Bit).Value = NewEvent;
                com.Parameters.Add("@EditArticle", System.Data.SqlDbType.Bit).Value = EditArticle;
                com.Parameters.Add("@ApproveArticle", System.Data.SqlDbType.Bit).Value = ApproveArticle;
                com.Parameters.Add("@NewComment", System.Data.SqlDbType.Bit).Value = NewComment;
                com.Parameters.Add("@ApproveComment", System.Data.SqlDbType.Bit).Value = ApproveComment;
                com.Parameters.Add("@EventRegistration", System.Data.SqlDbType.Bit).Value = EventRegistration;
                com.Parameters.Add("@SendToAllCategories", System.Data.SqlDbType.Bit).Value = SendToAllCategories;
                com.ExecuteNonQuery();
                com.Dispose();
            }
        }

        /// <summary>
        /// deleting all users from notification
        /// </summary>
        /// <param name="portalId"></param>
        public static void RemoveAllUserFromNotifications(int portalId)
        {
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Removes every user flag row for the portal but leaves NotificationsCategories
                // untouched; RemoveAllNotificationCategories clears the user links separately.
                SqlCommand com = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Notifications where PortalId = @PortalId", con);
                com.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                com.ExecuteNonQuery();
                com.Dispose();
            }
        }
    }
}
