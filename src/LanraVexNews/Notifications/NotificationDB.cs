/*
 * Reads and writes per-portal notification settings in SQL Server so callers can find who should
 * be notified of an article event. Each read method builds one SQL text, choosing the flag column
 * with ToColumnName and prefixing every table with the value from GetOwnerAndQualifier, then binds
 * integer parameters, runs it on a connection from QuasaRiaConnectionManager and copies one column
 * per row into a list. Recipients come from role rows or user rows of
 * LanraVexnewsNotificationsSettings whose flag column is 1, minus any settings row that
 * LanraVexnewsExceptionalNotifications switches off for the given article. The read methods log
 * failures and return the list built so far, while IUNotificationsSettings lets exceptions reach
 * its caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexnews;

namespace EvriRen.Modules.LanraVexNews.Notifications
{
    public static class NotificationDB
    {
        /// <summary>
        /// Returns e-mail addresses of portal users who get notificationType for articleId: members
        /// of any portal role whose role settings row has the flag set, plus the article author
        /// when articleAuthorId is given and the author's own settings row has the flag set. In
        /// both branches, a row in LanraVexnewsExceptionalNotifications for this article with the
        /// flag column at 0 removes that settings row.
        /// </summary>
        public static List<string> GetNotificationDestinationEmails(int portalId, NotificationType notificationType, int articleId, int? articleAuthorId)
        {
            var emailList = new List<string>();
            // Fetched outside the try block, so an exception here is not logged and reaches the
            // caller.
            var ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (var connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The author branch is appended with UNION only when articleAuthorId has a
                    // value; UNION removes duplicate addresses from the whole result, but without
                    // it a user in two qualifying roles is returned twice.
                    using (var command = new SqlCommand(@"SELECT users.Email FROM " +
                           ownerAndQualifier + "Users AS users INNER JOIN " +
                           ownerAndQualifier + "UserRoles AS userRoles ON users.UserID = userRoles.UserID INNER JOIN " +
                           ownerAndQualifier + "Roles AS roles ON userRoles.RoleID = roles.RoleID INNER JOIN " +
                           ownerAndQualifier + @"LanraVexnewsNotificationsSettings AS rolesNotificationsSettings ON roles.RoleID = rolesNotificationsSettings.[RoleId]
                                            WHERE rolesNotificationsSettings." + notificationType.ToColumnName() + @" = 1 AND roles.PortalId = @PortalId AND 
                                            rolesNotificationsSettings.Id NOT IN (SELECT NotificationsId FROM " +
                           ownerAndQualifier + @"LanraVexnewsExceptionalNotifications WHERE ArticleId = @ArticleId AND " +
                                                notificationType.ToColumnName() + @" = 0) " +
                           (articleAuthorId.HasValue ? @" UNION 
                                            SELECT users.Email FROM " +
                                                ownerAndQualifier + @"Users AS users INNER JOIN " +
                                                ownerAndQualifier + @"LanraVexnewsNotificationsSettings AS userNotificationsSettings ON users.UserID = userNotificationsSettings.[UserId]
                                            WHERE userNotificationsSettings." + notificationType.ToColumnName() + @" = 1 AND users.UserID = @ArticleAuthorId AND 
                                            userNotificationsSettings.Id NOT IN (SELECT NotificationsId FROM " +
                                                ownerAndQualifier + @"LanraVexnewsExceptionalNotifications WHERE ArticleId = @ArticleId AND " +
                                                notificationType.ToColumnName() + " = 0)" : ""), connection))
                    {
                        // @ArticleId appears in both exclusion subqueries but is bound once, since
                        // SQL Server lets one parameter be referenced many times.
                        command.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                        command.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = articleId;
                        if (articleAuthorId.HasValue)
                        {
                            // Added only when the author branch is in the SQL text, the only place
                            // @ArticleAuthorId is referenced.
                            command.Parameters.Add("@ArticleAuthorId", System.Data.SqlDbType.Int).Value = articleAuthorId;
                        }

                        // ExecuteReader needs an open connection, so this relies on
                        // GetDBConnection returning one already opened.
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // A NULL Email becomes an empty string through DBNull.ToString
                                // rather than being skipped.
                                while (reader.Read())
                                    emailList.Add(reader["Email"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including one midway through reading rows, is logged and the method
                // still returns, so the caller may get an empty or partial list instead of an
                // exception.
                DataAccess.LogException(exc, "NotificationDB-GetNotificationDestinationEmails", DataAccess.Priority.Medium, PortalController.GetCurrentPortalSettings());
            }

            return emailList;
        }

        /// <summary>
        /// Works like GetNotificationDestinationEmails, except the role branch keeps only roles
        /// allowed to approve articles in workflow state stateId, and for adminRoleId the flag test
        /// is bypassed. Example: with adminRoleId 5, members of role 5 are included even if its
        /// flag column is 0, but only if role 5 has ApproveArticle = 1 for stateId, has a settings
        /// row (the inner join needs one) and has no exception for this article.
        /// </summary>
        public static List<string> GetWorkflowStateApproveNotificationDestinationEmails(int portalId, NotificationType notificationType, int articleId, int? articleAuthorId, int stateId, int adminRoleId)
        {
            var emailList = new List<string>();
            var ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (var connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The OR is parenthesised so the admin-role shortcut relaxes only the flag
                    // test; the portal, permission and exception conditions still apply to that
                    // role.
                    using (var command = new SqlCommand(@"SELECT users.Email FROM " +
                           ownerAndQualifier + "Users AS users INNER JOIN " +
                           ownerAndQualifier + "UserRoles AS userRoles ON users.UserID = userRoles.UserID INNER JOIN " +
                           ownerAndQualifier + "Roles AS roles ON userRoles.RoleID = roles.RoleID INNER JOIN " +
                           ownerAndQualifier + @"LanraVexnewsNotificationsSettings AS rolesNotificationsSettings ON roles.RoleID = rolesNotificationsSettings.[RoleId]
                                            WHERE (rolesNotificationsSettings." + notificationType.ToColumnName() + @" = 1 OR roles.RoleID = @AdminRoleId) AND roles.PortalId = @PortalId AND roles.RoleID in (SELECT RoleId FROM " +
                           ownerAndQualifier + @"LanraVexnewsWorkflowStatesRolesPermissions WHERE WorkflowStateId=@StateId AND ApproveArticle=1) AND
                                            rolesNotificationsSettings.Id NOT IN (SELECT NotificationsId FROM " +
                           ownerAndQualifier + @"LanraVexnewsExceptionalNotifications WHERE ArticleId = @ArticleId AND " +
                                                notificationType.ToColumnName() + @" = 0) " +
                           (articleAuthorId.HasValue ? @" UNION 
                                            SELECT users.Email FROM " +
                                                ownerAndQualifier + @"Users AS users INNER JOIN " +
                                                ownerAndQualifier + @"LanraVexnewsNotificationsSettings AS userNotificationsSettings ON users.UserID = userNotificationsSettings.[UserId]
                                            WHERE userNotificationsSettings." + notificationType.ToColumnName() + @" = 1 AND users.UserID = @ArticleAuthorId AND 
                                            userNotificationsSettings.Id NOT IN (SELECT NotificationsId FROM " +
                                                ownerAndQualifier + @"LanraVexnewsExceptionalNotifications WHERE ArticleId = @ArticleId AND " +
                                                notificationType.ToColumnName() + " = 0)" : ""), connection))
                    {
                        command.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                        command.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = articleId;
                        // Both are used only in the role branch; the author branch matches
                        // GetNotificationDestinationEmails and ignores the workflow state.
                        command.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = stateId;
                        command.Parameters.Add("@AdminRoleId", System.Data.SqlDbType.Int).Value = adminRoleId;

                        if (articleAuthorId.HasValue)
                        {
                            command.Parameters.Add("@ArticleAuthorId", System.Data.SqlDbType.Int).Value = articleAuthorId;
                        }

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                    emailList.Add(reader["Email"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "NotificationDB-GetNotificationDestinationEmails", DataAccess.Priority.Medium, PortalController.GetCurrentPortalSettings());
            }

            return emailList;
        }

        /// <summary>
        /// Returns the Id of each role-level settings row (RoleId not NULL) in the portal whose
        /// flag column is 1 and that has no switch-off exception for articleId; these are settings
        /// row ids, not role ids. The portal filter here is the settings row's own PortalId,
        /// whereas the e-mail queries filter on the role's PortalId.
        /// </summary>
        public static List<int> GetRolesNotificationSettingsByNotificationType(int portalId, NotificationType notificationType, int articleId)
        {
            var rolesId = new List<int>();
            try
            {
                // Inside the try here, unlike in the e-mail methods, so a failure in
                // GetOwnerAndQualifier is logged instead of thrown.
                var ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (var connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var command = new SqlCommand(@"SELECT Id
                                            FROM " + ownerAndQualifier + @"LanraVexnewsNotificationsSettings
                                            WHERE " + notificationType.ToColumnName() + @" = 1 AND PortalId = @PortalId AND RoleId IS NOT NULL AND 
                                            Id NOT IN (SELECT NotificationsId FROM " + ownerAndQualifier + @"[LanraVexnewsExceptionalNotifications] 
                                                                                        WHERE ArticleId = @ArticleId AND " + notificationType.ToColumnName() + @" = 0)", connection))
                    {
                        command.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                        command.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = articleId;

                        using (var reader = command.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                    rolesId.Add(Convert.ToInt32(reader["Id"]));
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "NotificationDB-GetRolesNotificationSettingsByNotificationType", DataAccess.Priority.Medium, PortalController.GetCurrentPortalSettings());
            }

            return rolesId;
        }

        /// <summary>
        /// Returns UserId values, not settings row ids, for each user-level settings row (UserId
        /// not NULL) in the portal whose flag column is 1; the exception subquery still matches on
        /// the settings row Id, so an exception switches off one user's row for that article.
        /// </summary>
        public static List<int> GetUserNotificationSettingsByNotificationType(int portalId, NotificationType notificationType, int articleId)
        {
            var usersId = new List<int>();
            try
            {
                var ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (var connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var command = new SqlCommand(@"SELECT UserId FROM " + ownerAndQualifier + @"LanraVexnewsNotificationsSettings
                                            WHERE " + notificationType.ToColumnName() + @" = 1 AND PortalId = @PortalId AND UserId IS NOT NULL AND 
                                            Id NOT IN (SELECT NotificationsId FROM " + ownerAndQualifier + @"[LanraVexnewsExceptionalNotifications] 
                                                                                                WHERE ArticleId = @ArticleId AND " + notificationType.ToColumnName() + " = 0)", connection))
                    {
                        command.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                        command.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = articleId;

                        using (var reader = command.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                    usersId.Add(Convert.ToInt32(reader["UserId"]));
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "NotificationDB-GetUserNotificationSettingsByNotificationType", DataAccess.Priority.Medium, PortalController.GetCurrentPortalSettings());
            }

            return usersId;
        }

        /// <summary>
        /// Upserts the portal-wide settings row (RoleId and UserId NULL) with the four confirmation
        /// flags, then upserts the portal's NotificationsProvider row in
        /// LanraVexnewsModuleSettings, both in one batch. No exception is caught, so a database
        /// failure reaches the caller.
        /// </summary>
        public static void IUNotificationsSettings(int portalId, NotificationsSettings notificationsSettings)
        {
            var ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // Both INSERT statements in the batch list no columns, so their VALUES must follow
            // each table's column order, with NULL filling columns this method does not set. The
            // provider upsert tests for exactly one existing row: with no row, or with two or
            // more, the ELSE branch inserts a new one.
            using (var connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The EXISTS test and the UPDATE both match only the portal-wide row (RoleId and
                // UserId both NULL), so role or user rows do not prevent the insert.
                using (var command = new SqlCommand(@"IF EXISTS(SELECT * FROM " + ownerAndQualifier + @"LanraVexnewsNotificationsSettings AS notificationsSettings WHERE notificationsSettings.PortalId = @PortalId AND notificationsSettings.RoleId IS NULL AND notificationsSettings.UserId IS NULL)
                                                BEGIN
                                                    UPDATE " + ownerAndQualifier + @"LanraVexnewsNotificationsSettings SET
                                                        ArticleApproveConfirm = @ArticleApproveConfirm,
                                                        CommentApproveConfirm = @CommentApproveConfirm,
                                                        ArticleAuthorCommentApproveConfirm = @ArticleAuthorCommentApproveConfirm,
                                                        SendEventRegistrationToArticleAuthor = @SendEventRegistrationToArticleAuthor
                                                    WHERE PortalId = @PortalId AND RoleId IS NULL AND UserId IS NULL
                                                END
                                                ELSE
                                                BEGIN
                                                    INSERT INTO " + ownerAndQualifier + @"LanraVexnewsNotificationsSettings
                                                    VALUES (@PortalId, NULL, NULL, @ArticleApproveConfirm, @CommentApproveConfirm, NULL, NULL, NULL, NULL, @ArticleAuthorCommentApproveConfirm, @SendEventRegistrationToArticleAuthor)
                                                END 
                                                /* changee notification provider */
                                                IF 1 = (SELECT count(*) cnt FROM " + ownerAndQualifier + @"LanraVexnewsModuleSettings WHERE PortalId = @PortalId AND SettingName = 'NotificationsProvider') 
                                                    BEGIN
	                                                    UPDATE " + ownerAndQualifier + @"LanraVexnewsModuleSettings SET SettingValue = @NotificationProvider WHERE PortalId = @PortalId AND SettingName = 'NotificationsProvider'
                                                    END
                                                    ELSE
                                                    BEGIN
	                                                    INSERT INTO " + ownerAndQualifier + @"LanraVexnewsModuleSettings
	                                                    VALUES (@PortalId, 'NotificationsProvider', @NotificationProvider, NULL)
                                                    END", connection))
                {
                    command.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                    command.Parameters.Add("@ArticleApproveConfirm", System.Data.SqlDbType.Bit).Value = notificationsSettings.ArticleApproveConfirm;
                    command.Parameters.Add("@CommentApproveConfirm", System.Data.SqlDbType.Bit).Value = notificationsSettings.CommentApproveConfirm;
                    command.Parameters.Add("@ArticleAuthorCommentApproveConfirm", System.Data.SqlDbType.Bit).Value = notificationsSettings.ArticleAuthorCommentApproveConfirm;
                    command.Parameters.Add("@SendEventRegistrationToArticleAuthor", System.Data.SqlDbType.Bit).Value = notificationsSettings.SendEventRegistrationInfoToArticleAuthor;
                    // Bound as TinyInt, so provider enum values have to fit in a byte; the same
                    // value is written to SettingValue of the module setting.
                    command.Parameters.Add("@NotificationProvider", System.Data.SqlDbType.TinyInt).Value = (byte)notificationsSettings.NotificationProvider;

                    // Runs both upserts as separate statements with no transaction in the batch,
                    // so the first can take effect while the second fails.
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
