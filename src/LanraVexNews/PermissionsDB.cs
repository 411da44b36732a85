/*
 * Reads and writes the permission settings of a news module in SQL Server through SqlClient:
 * PermissionSettings rows for users, roles and unregistered visitors, CategoryPermissions rows
 * that link a settings row to categories, and per-article permission checks. Each method that
 * touches the database gets its own connection from QuasaRiaConnectionManager, prefixes table and
 * procedure names with GetOwnerAndQualifier, and passes most values as typed parameters, so calls
 * share no state beyond the database rows. A settings row is written first by
 * InsertUpdateUserPermission or InsertUpdateRolesPermission, and the ID they return is then the
 * key for the category link inserts and deletes. In the inserts and in the listing, delete and
 * count queries, a null ModuleID selects the portal-wide rows with IsNewPermission = 1 and a
 * non-null one selects that module's rows with IsNewPermission = 0. Some methods log exceptions
 * and return a default value, while others let them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.Categories;
using Newtonsoft.Json;
using System.Web;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Static and stateless: nothing is cached between calls, and no method opens the connection it
    /// uses, so GetDBConnection must return one that is already open or every Execute call fails.
    /// Each method disposes its connection and command through using blocks or a finally.
    /// </summary>
    public static class PermissionsDB
    {
        /// <summary>
        /// Builds a Permissions object for one user from the first row of a stored procedure. If
        /// the procedure returns no row, or anything throws, the caller still gets an object with
        /// UserID and PortalID set, ModuleID set when one was passed, and every other member left
        /// at whatever the Permissions constructor gives it. Exceptions are logged here and never
        /// rethrown.
        /// </summary>
        public static PermissionsController.Permissions GetPermissions(int PortalID, int? ModuleID, int UserID)
        {
            PermissionsController.Permissions up = new PermissionsController.Permissions(UserID);
            // PortalID is set before the try block so it is present even when the query fails and
            // only the partly built object is returned.
            up.PortalID = PortalID;
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[dbo].[LanraVexNews_GetUserPermissionsByUserIDModuleID]", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        // A null ModuleID is sent as DBNull and up.ModuleID is left untouched, so
                        // the object keeps the constructor's value. A real module ID is both
                        // recorded on the object and sent to the procedure.
                        if (ModuleID != null)
                        {
                            up.ModuleID = ModuleID;
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        }
                        else
                        {
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;                            
                        }
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

                        // SingleRow tells the provider that only one row is wanted. Nothing below
                        // calls Read a second time, so any extra rows the procedure returns are
                        // ignored.
                        using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            // With no row every flag keeps its default; HasRows guards the single
                            // Read so the indexers below are never used on an empty reader.
                            if (reader.HasRows)
                            {
                                reader.Read();
                                // Convert.ToBoolean throws InvalidCastException on DBNull, so a
                                // null flag column aborts the rest of the mapping. The catch then
                                // logs it, and the object returned keeps the flags that were
                                // already assigned before the failing column and defaults for the
                                // rest.
                                up.AddEditCategories = Convert.ToBoolean(reader["Prem_AddEditCategories"]);
                                up.ApproveArticles = Convert.ToBoolean(reader["Prem_ApproveArticles"]);
                                up.DocumentUpload = Convert.ToBoolean(reader["Prem_DocumentUpload"]);
                                up.DocumentDownload = Convert.ToBoolean(reader["Prem_DocumentDownload"]);
                                up.AllowToComment = Convert.ToBoolean(reader["Prem_AllowToComment"]);
                                up.ApproveComments = Convert.ToBoolean(reader["Prem_ApproveComments"]);
                                up.ViewPaidContent = Convert.ToBoolean(reader["Prem_ViewPaidContent"]);
                                up.ShowSharedGallery = Convert.ToBoolean(reader["Prem_ShowSharedGallery"]);
                                up.ShowCustomGallery = Convert.ToBoolean(reader["Prem_ShowCustomGallery"]);
                                up.AddArticleToAll = Convert.ToBoolean(reader["Prem_AddArticleToAll"]);
                                up.ShowAllCategories = Convert.ToBoolean(reader["Prem_ShowAllCategories"]);
                                up.AddPerArticle = Convert.ToBoolean(reader["Prem_AddPerArticle"]);
                                up.PostToSocialNetwork = Convert.ToBoolean(reader["Prem_PostToSocialNetwork"]);
                                // The property EventRegistration is read from the column
                                // Prem_ViewEventRegistrations. Both insert methods write the same
                                // property back to ViewEventRegistrations, so the value survives a
                                // read and write round trip under the different name.
                                up.EventRegistration = Convert.ToBoolean(reader["Prem_ViewEventRegistrations"]);
                                up.SubTitle = Convert.ToBoolean(reader["Prem_SubTitle"]);
                                up.SEO = Convert.ToBoolean(reader["Prem_SEO"]);
                                up.Summary = Convert.ToBoolean(reader["Prem_Summary"]);
                                up.Text = Convert.ToBoolean(reader["Prem_Text"]);
                                up.Page = Convert.ToBoolean(reader["Prem_Page"]);
                                up.File = Convert.ToBoolean(reader["Prem_File"]);
                                up.Link = Convert.ToBoolean(reader["Prem_Link"]);
                                up.None = Convert.ToBoolean(reader["Prem_None"]);
                                up.Tags = Convert.ToBoolean(reader["Prem_Tags"]);
                                up.ArticleGallery = Convert.ToBoolean(reader["Prem_ArticleGallery"]);
                                up.GoogleMap = Convert.ToBoolean(reader["Prem_GoogleMap"]);
                                up.Events = Convert.ToBoolean(reader["Prem_Events"]);
                                up.EnabledEventRegistration = Convert.ToBoolean(reader["Prem_EnabledEventRegistration"]);
                                up.Featured = Convert.ToBoolean(reader["Prem_Featured"]);
                                up.PublishExpire = Convert.ToBoolean(reader["Prem_PublishExpire"]);                                
                                up.ChangeTemplate = Convert.ToBoolean(reader["Prem_ChangeTemplate"]);
                                up.ContactEmail = Convert.ToBoolean(reader["Prem_ContactEmail"]);
                                up.AuthorAlias = Convert.ToBoolean(reader["Prem_AuthorAlias"]);
                                up.AllowComments = Convert.ToBoolean(reader["Prem_AllowComments"]);
                                up.CustomFields = Convert.ToBoolean(reader["Prem_CustomFields"]);
                                up.Links = Convert.ToBoolean(reader["Prem_Links"]);
                                // Limits are nullable: a NULL column leaves the property at its
                                // default instead of forcing a number. For example,
                                // Prem_ArticleLimit NULL keeps ArticleLimit unchanged, while 5
                                // sets it to 5. The insert methods turn a null property back into
                                // DBNull, and the listing methods show the same NULL as -1.
                                if (reader["Prem_ArticleLimit"] != DBNull.Value) up.ArticleLimit = Convert.ToInt32(reader["Prem_ArticleLimit"]);
                                if (reader["Prem_ImageLimit"] != DBNull.Value) up.ImageLimit = Convert.ToInt32(reader["Prem_ImageLimit"]);
                                if (reader["Prem_VideoLimit"] != DBNull.Value) up.VideoLimit = Convert.ToInt32(reader["Prem_VideoLimit"]);
                                if (reader["Prem_AudioLimit"] != DBNull.Value) up.AudioLimit = Convert.ToInt32(reader["Prem_AudioLimit"]);
                                if (reader["Prem_DocumentLimit"] != DBNull.Value) up.DocumentLimit = Convert.ToInt32(reader["Prem_DocumentLimit"]);
                                if (reader["Prem_LinkLimit"] != DBNull.Value) up.LinkLimit = Convert.ToInt32(reader["Prem_LinkLimit"]);
                                if (reader["Prem_TagLimit"] != DBNull.Value) up.TagLimit = Convert.ToInt32(reader["Prem_TagLimit"]);
                                if (reader["Prem_CategoryLimit"] != DBNull.Value) up.CategoryLimit = Convert.ToInt32(reader["Prem_CategoryLimit"]);
                                if (reader["Prem_ExpireDateLimit"] != DBNull.Value) up.ExpireDateLimit = Convert.ToInt32(reader["Prem_ExpireDateLimit"]);                                
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.GetPermissions", 1, PortalSettings.Current);
            }
            return up;
        }

        /// <summary>
        /// Fills a DataSet with whatever the stored procedure returns. The first result set becomes
        /// the table named CategoryPermissions. On an exception the failure is logged and the
        /// DataSet is still returned, possibly with no tables, so callers should check Tables.Count
        /// before indexing.
        /// </summary>
        public static DataSet GetShowCategoriesByPermissions(int PortalID, int? ModuleID, int UserID)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[dbo].[LanraVexNews_GetShowCategoriesByUserIDModuleID]", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        // DBNull for a missing module lets the procedure tell the portal-wide case
                        // apart from a real module ID. The same null-to-DBNull mapping is used in
                        // each method that takes a nullable ModuleID.
                        if (ModuleID != null)                        
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        else
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            da.Fill(ds, "CategoryPermissions");                            
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.GetShowCategoriesByPermissions", 1, PortalSettings.Current);
            }
            return ds;
        }
        
        /// <summary>
        /// Asks a stored procedure whether the user may edit one article. The four bit flags are
        /// only passed through, so the decision is made entirely in the procedure. There is no
        /// catch here: connection, SQL and cast errors all reach the caller instead of turning into
        /// false.
        /// </summary>
        public static bool HasUserEditPermissionsByArticleID(int PortalID, int ModuleID, int UserID, int ArticleID, bool Perm_EditAllCategores, bool AdminOrSuperUser, bool EditOnlyAsOwner, bool PermissionSettingsSource)
        {
            bool hasPermission = false;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[dbo].[LanraVexNews_GetUserEditPermissionsByArticleID]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;                    
                    command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    command.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = Perm_EditAllCategores;
                    command.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = AdminOrSuperUser;
                    command.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = EditOnlyAsOwner;
                    command.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = PermissionSettingsSource;
                    // The unboxing cast needs the procedure to return a non-null bit in the first
                    // column of the first row. A null or DBNull result throws, and with no catch
                    // the exception reaches the caller.
                    hasPermission = (bool)command.ExecuteScalar();
                }
            }            
            return hasPermission;
        }

        /// <summary>
        /// Counts one user's live articles in a portal module. An article counts when it is
        /// published, not deleted and not expired, and when its PermissionSettingsSource rules
        /// allow it. The SQL text changes only with whether UserID is -1, and all values go in as
        /// parameters. Errors propagate to the caller; the command is disposed in the finally block
        /// and the connection by its using block.
        /// </summary>
        public static int GetUserArticleCount(int PortalID, int ModuleID, int UserID, bool AdminOrSuperUser, DateTime CurrentDate)
        {
            var count = 0;
            var OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (var connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // For UserID -1 the filter also takes every Anonymous = 1 article, so an
                // unregistered visitor counts all anonymous posts as well as rows whose user is
                // -1. For any other ID, such as 42, only rows whose [Users].UserID is 42 count. An
                // expiring article counts only while DATEDIFF(Minute, @CurrentDate, Expire) > 0.
                // DATEDIFF counts minute boundaries crossed, so an Expire 29 seconds later in the
                // same minute gives 0 and is excluded.
                var command = new SqlCommand("SELECT Count(ArticleID) FROM " + OwnerPlusQualifier + "[Articles] INNER JOIN " + OwnerPlusQualifier + "[Users] ON [Articles].UserID = [Users].UserID WHERE Published = 1 AND " +
                                             "(PublishExpire = 0 OR (PublishExpire = 1 AND (DATEDIFF(Minute, @CurrentDate, Expire) > 0))) AND " +
                                             "Deleted = 0 AND PortalID = @PortalID AND ModuleID = @ModuleID AND " +
                                             ((UserID == -1) ? "((Anonymous = 1) OR (([Users].UserID = @UserID) AND (Anonymous = 0))) " : "([Users].UserID = @UserID) ")
                                             + "AND ((PermissionSettingsSource = 0) OR ((PermissionSettingsSource = 1) AND (((@AdminOrSuperUser = 0) AND (OwnerAccess = 1 OR OwnerEdit = 1 OR OwnerDelete = 1)) OR (@AdminOrSuperUser = 1 AND (" + OwnerPlusQualifier + "[Articles].UserID = @UserID))))) ", connection);
                // With PermissionSettingsSource = 1 the rules depend on the caller's role. A
                // non-admin's article counts only if one of OwnerAccess, OwnerEdit or OwnerDelete
                // is set, and an admin's counts only when the article's own UserID equals @UserID.
                // Rows with source 0 always count.
                try
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    command.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = AdminOrSuperUser;
                    command.Parameters.Add("@CurrentDate", SqlDbType.DateTime).Value = CurrentDate;
                    // COUNT always yields exactly one int row, even when nothing matches, so the
                    // direct cast is safe to unbox and gives 0 for no articles.
                    count = (int)command.ExecuteScalar();
                }
                finally
                {
                    command?.Dispose();
                }
            }
            return count;
        }

        /// <summary>
        /// Reads two dashboard flags from the first row of a stored procedure. The three bits
        /// passed in are only forwarded to the procedure. With no row, or after a logged exception,
        /// the DashBoardPermissions object is returned with whatever defaults its constructor sets.
        /// </summary>
        public static PermissionsController.DashBoardPermissions GetCanAddEditArticles(int PortalID, int? ModuleID, int UserID, bool IsAdminOrSuperUser, bool AddArticleToAll, bool UserCanEditOnlyTheirArticles)
        {
            PermissionsController.DashBoardPermissions dbPerm = new PermissionsController.DashBoardPermissions();
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[dbo].[LanraVexNews_DashboardCanAddEditArticles]", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        if (ModuleID != null)
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        else
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                        command.Parameters.Add("@IsAdminOrSuperUser", SqlDbType.Bit).Value = IsAdminOrSuperUser;
                        command.Parameters.Add("@AddArticleToAll", SqlDbType.Bit).Value = AddArticleToAll;
                        command.Parameters.Add("@UserCanEditOnlyTheirArticles", SqlDbType.Bit).Value = UserCanEditOnlyTheirArticles;

                        using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                // A DBNull in either column makes Convert.ToBoolean throw; the
                                // catch below logs it and returns the object. If the second column
                                // is the one that fails, the first flag is already set.
                                dbPerm.HasEditCategories = Convert.ToBoolean(reader["HasPermissionsToEditCategory"]);
                                dbPerm.ExistsEventWithRegistration = Convert.ToBoolean(reader["ExistsEventWithRegistration"]);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.GetCanAddEditArticles", 1, PortalSettings.Current);
            }
            return dbPerm;
        }

        /// <summary>
        /// Returns full Category objects that the user may add to or edit. The result is the UNION
        /// of two sets. The first is categories linked through CategoryPermissions to the user's
        /// PermissionSettings rows that grant Prem_AddEditCategories and have not expired. The
        /// second is every category of the portal when the user is an admin with no settings rows
        /// in scope, or when a category is open to users without per-category settings. UNION
        /// removes duplicate rows, so a category reached both ways appears once.
        /// </summary>
        public static List<Category> GetEditCategoriesForLevelFix(int portalId, int moduleId, int userId, bool adminOrSuperUser, DateTime currentDate)
        {
            List<Category> categories = new List<Category>();
            try
            {
                string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // ModuleID -1 widens both branches. In the first it matches settings rows with
                    // AddCategoriesToAllPortalModules = 1 instead of a module match, and in the
                    // second it allows categories of any module in the portal. ExpireDate works by
                    // day: DATEDIFF(DAY, @CurrentDate, Expire) > 0 passes only if Expire falls on
                    // a later calendar day. ExpireDateLimit compares the user's age in days with
                    // the limit: a user added 10 days ago passes a limit of 30 but fails a limit
                    // of 7.
                    using (SqlCommand command = new SqlCommand("SELECT CategoryID, CategoryName " +
                                                                ",Position ,ParentCategoryID ,Level ,[Show] " +
                                                                "FROM " + OwnerPlusQualifier + "[Categories] INNER JOIN " + OwnerPlusQualifier + "[CategoryPermissions] ON [Categories].[CategoryID] = [CategoryPermissions].[Cat_CategoryID] " +
                                                                "INNER JOIN " + OwnerPlusQualifier + "[PermissionSettings] ON [CategoryPermissions].PremissionSettingsID = [PermissionSettings].PremissionSettingsID " +
                                                                "INNER JOIN [dbo].[Users] ON [Users].UserID = PermissionSettings.UserID " +
                                                                "WHERE(([Deleted] = 0) And ((PortalID = @PortalID AND ModuleID = @ModuleID) OR (@ModuleID = -1 AND AddCategoriesToAllPortalModules = 1)) AND Users.UserID = @UserID " +
                                                                "AND((Anonymous = 1 AND @UserID = -1) OR (Anonymous = 0)) AND Prem_AddEditCategories = 1 " +
                                                                "AND((ExpireDate = 0) OR (ExpireDate = 1 AND (DATEDIFF(DAY, @CurrentDate, Expire) > 0))) " +
                                                                "AND((ExpireDateLimit = 0) OR (ExpireDateLimit = 1 AND (DATEDIFF(DAY, Users.DateAdded, @CurrentDate) <= Prem_ExpireDateLimit))) " +
                                                                "AND((@AdminOrSuperUser = 0) OR(@AdminOrSuperUser = 1 AND PermissionSettings.ModuleID = @ModuleID)) AND Categories.[Show] = 1) " +
                                                                "UNION SELECT CategoryID, CategoryName, Position, ParentCategoryID, Level, [Show] FROM[dbo].[Categories] " +
                                                                "WHERE(Deleted = 0) AND PortalID = @PortalID AND (@ModuleID = -1 OR ModuleID = @ModuleID) AND((@AdminOrSuperUser = 1 AND (SELECT COUNT(PremissionSettingsID) FROM[dbo].[PermissionSettings] " +
                                                                "WHERE(((@ModuleID <> - 1 AND ModuleID = @ModuleID) OR@ModuleID = - 1) AND PermissionSettings.UserID = @UserID) = 0)) OR(PortalUsersCanAddPerCategory = 0 AND ((Anonymous = 1 AND @UserID = -1) OR (Anonymous = 0 AND @UserID NOT IN (SELECT UserID FROM[dbo].[PermissionSettings] WHERE(((@ModuleID <> - 1 AND ModuleID = @ModuleID) OR@ModuleID = - 1)))))))", connection))
                    {
                        // An admin in the first branch matches only a settings row of this exact
                        // module, so a -1 module ID finds no admin rows there and leaves the
                        // second branch to decide. Only the first branch filters on
                        // Categories.[Show] = 1, so hidden categories can still arrive through the
                        // second.
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                        command.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = adminOrSuperUser;
                        command.Parameters.Add("@CurrentDate", SqlDbType.DateTime).Value = currentDate;
                        // SingleResult reads only the first result set. ExecuteReader on a
                        // SqlCommand returns a SqlDataReader, which is why the cast to reach
                        // HasRows succeeds.
                        using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (((SqlDataReader)reader).HasRows)
                            {
                                while (reader.Read())
                                {
                                    Category category = new Category();
                                    // The direct casts need non-null int and bit columns. A DBNull
                                    // in Position, ParentCategoryID, Level or Show throws
                                    // InvalidCastException, which the catch logs. The list then
                                    // comes back with only the categories read before the bad row.
                                    category.CategoryID = (int)reader["CategoryID"];
                                    category.CategoryName = reader["CategoryName"].ToString();
                                    category.Position = (int)reader["Position"];
                                    category.ParentCategoryID = (int)reader["ParentCategoryID"];
                                    category.Level = (int)reader["Level"];
                                    category.Show = (bool)reader["Show"];
                                    categories.Add(category);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.GetEditCategoriesForLevelFix", 1, PortalSettings.Current);
            }
            return categories;
        }

        public static List<Category> GetEditCategoriesForLevelFix(int portalId, int moduleId, int userId, bool adminOrSuperUser, DateTime currentDate, string localeCode)
        {
            if (string.IsNullOrEmpty(localeCode))
                return GetEditCategoriesForLevelFix(portalId, moduleId, userId, adminOrSuperUser, currentDate);

            List<Category> categories = new List<Category>();
            try
            {
                string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Unlike the overload without a locale, this text also builds the Users join
                    // with the owner and qualifier prefix. The permission rules in both branches
                    // are otherwise identical, so a change to one query usually needs the same
                    // change in the other and in GetEditCategories.
                    using (SqlCommand command = new SqlCommand("SELECT CategoryID, CategoryName " +
                                                                ",Position ,ParentCategoryID ,Level ,[Show] " +
                                                                "FROM " + OwnerPlusQualifier + "[Categories] INNER JOIN " + OwnerPlusQualifier + "[CategoryPermissions] ON [Categories].[CategoryID] = [CategoryPermissions].[Cat_CategoryID] " +
                                                                "INNER JOIN " + OwnerPlusQualifier + "[PermissionSettings] ON [CategoryPermissions].PremissionSettingsID = [PermissionSettings].PremissionSettingsID " +
                                                                "INNER JOIN " + OwnerPlusQualifier + "[Users] ON [Users].UserID = PermissionSettings.UserID " +
                                                                "WHERE(([Deleted] = 0) And ((PortalID = @PortalID AND ModuleID = @ModuleID) OR (@ModuleID = -1 AND AddCategoriesToAllPortalModules = 1)) AND Users.UserID = @UserID " +
                                                                "AND((Anonymous = 1 AND @UserID = -1) OR (Anonymous = 0)) AND Prem_AddEditCategories = 1 " +
                                                                "AND((ExpireDate = 0) OR (ExpireDate = 1 AND (DATEDIFF(DAY, @CurrentDate, Expire) > 0))) " +
                                                                "AND((ExpireDateLimit = 0) OR (ExpireDateLimit = 1 AND (DATEDIFF(DAY, Users.DateAdded, @CurrentDate) <= Prem_ExpireDateLimit))) " +
                                                                "AND((@AdminOrSuperUser = 0) OR(@AdminOrSuperUser = 1 AND PermissionSettings.ModuleID = @ModuleID)) " +
                                                                "AND Categories.[Show] = 1 AND LocaleCode = @LocaleCode) " +
                                                                "UNION SELECT CategoryID, CategoryName, Position, ParentCategoryID, Level, [Show] FROM[dbo].[Categories] " +
                                                                "WHERE(Deleted = 0) AND PortalID = @PortalID AND (@ModuleID = -1 OR ModuleID = @ModuleID) AND((@AdminOrSuperUser = 1 AND (SELECT COUNT(PremissionSettingsID) FROM[dbo].[PermissionSettings] " +
                                                                "WHERE(((@ModuleID <> - 1 AND ModuleID = @ModuleID) OR@ModuleID = - 1) AND PermissionSettings.UserID = @UserID) = 0)) OR(PortalUsersCanAddPerCategory = 0 " +
                                                                "AND ((Anonymous = 1 AND @UserID = -1) OR (Anonymous = 0 AND @UserID NOT IN (SELECT UserID FROM[dbo].[PermissionSettings] WHERE(((@ModuleID <> - 1 AND ModuleID = @ModuleID) OR@ModuleID = - 1)))))) " +
                                                                "AND LocaleCode = @LocaleCode)", connection))
                    {
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                        command.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = adminOrSuperUser;
                        command.Parameters.Add("@CurrentDate", SqlDbType.DateTime).Value = currentDate;
                        // The locale goes in as NVarChar with size 20 and is compared in both
                        // branches. If a value does not match the stored column for a category,
                        // that category is never returned.
                        command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                        using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (((SqlDataReader)reader).HasRows)
                            {
                                while (reader.Read())
                                {
                                    Category category = new Category();
                                    category.CategoryID = (int)reader["CategoryID"];
                                    category.CategoryName = reader["CategoryName"].ToString();
                                    category.Position = (int)reader["Position"];
                                    category.ParentCategoryID = (int)reader["ParentCategoryID"];
                                    category.Level = (int)reader["Level"];
                                    category.Show = (bool)reader["Show"];
                                    categories.Add(category);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.GetEditCategoriesForLevelFix", 1, PortalSettings.Current);
            }
            return categories;
        }

        /// <summary>
        /// Returns only the IDs of the categories the user may add to or edit, using the same
        /// two-branch UNION as GetEditCategoriesForLevelFix. Unlike that method, neither branch
        /// filters on Categories.[Show], so hidden categories are included. UNION keeps each ID
        /// once. On an exception the error is logged and the IDs read so far are returned.
        /// </summary>
        public static List<int> GetEditCategories(int PortalID, int ModuleID, int UserID, bool AdminOrSuperUser, DateTime CurrentDate)
        {
            List<int> arrCategoryIds = new List<int>();
            try
            {
                string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("SELECT CategoryID " +
                                                                 "FROM " + OwnerPlusQualifier + "[Categories] INNER JOIN [dbo].[CategoryPermissions] ON [Categories].[CategoryID] = [CategoryPermissions].[Cat_CategoryID] " +
                                                                 "INNER JOIN [dbo].[PermissionSettings] ON [CategoryPermissions].PremissionSettingsID = [PermissionSettings].PremissionSettingsID " +
                                                                 "INNER JOIN [dbo].[Users] ON [Users].UserID = PermissionSettings.UserID " +
                                                                 "WHERE(([Deleted] = 0) And ((PortalID = @PortalID AND ModuleID = @ModuleID) OR (@ModuleID = -1 AND AddCategoriesToAllPortalModules = 1)) AND Users.UserID = @UserID " +
                                                                 "AND((Anonymous = 1 AND @UserID = -1) OR (Anonymous = 0)) AND Prem_AddEditCategories = 1 " +
                                                                 "AND((ExpireDate = 0) OR (ExpireDate = 1 AND (DATEDIFF(DAY, @CurrentDate, Expire) > 0))) " +
                                                                 "AND((ExpireDateLimit = 0) OR (ExpireDateLimit = 1 AND (DATEDIFF(DAY, Users.DateAdded, @CurrentDate) <= Prem_ExpireDateLimit))) " +
                                                                 "AND((@AdminOrSuperUser = 0) OR(@AdminOrSuperUser = 1 AND PermissionSettings.ModuleID = @ModuleID))) " +
                                                                 "UNION SELECT CategoryID FROM[dbo].[Categories] " +
                                                                 "WHERE(Deleted = 0) AND PortalID = @PortalID AND (@ModuleID = -1 OR ModuleID = @ModuleID) AND((@AdminOrSuperUser = 1 AND (SELECT COUNT(PremissionSettingsID) FROM[dbo].[PermissionSettings] " +
                                                                 "WHERE(((@ModuleID <> - 1 AND ModuleID = @ModuleID) OR@ModuleID = - 1) AND PermissionSettings.UserID = @UserID) = 0)) OR(PortalUsersCanAddPerCategory = 0 AND ((Anonymous = 1 AND @UserID = -1) OR (Anonymous = 0 AND @UserID NOT IN (SELECT UserID FROM[dbo].[PermissionSettings] WHERE(((@ModuleID <> - 1 AND ModuleID = @ModuleID) OR@ModuleID = - 1)))))))", connection))
                    {
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                        command.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = AdminOrSuperUser;
                        command.Parameters.Add("@CurrentDate", SqlDbType.DateTime).Value = CurrentDate;
                        using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (((SqlDataReader)reader).HasRows)
                            {
                                while (reader.Read())
                                {
                                    // The cast needs a non-null int; CategoryID comes straight
                                    // from the Categories rows in both branches.
                                    arrCategoryIds.Add((int)reader["CategoryID"]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.GetEditCategoriesByUser", 1, PortalSettings.Current);
            }
            return arrCategoryIds;
        }

        /// <summary>
        /// Writes the settings of one user or of the unregistered visitor as a new
        /// PermissionSettings row and returns its PremissionSettingsID. The return value is 0 when
        /// nothing came back or an exception was logged. Each call runs one INSERT; nothing here
        /// updates or removes an existing row. Callers pass the returned ID to
        /// InsertUserShowCategoryPermission or InsertUserAddToCategoryPermission to attach
        /// categories.
        /// </summary>
        public static int InsertUpdateUserPermission(PermissionsController.Permissions up)
        {
            string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            int UserPermissionSettingsID = 0;
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("INSERT INTO " + OwnerPlusQualifier + "[PermissionSettings] ("
                           + " [PortalID] ,[ModuleID] ,[RoleID] ,[UserID] ,[Anonymous] ,[IsNewPermission] ,[ApproveArticles]  "
                           + " ,[DocumentUpload]  ,[DocumentDownload]  ,[AddEditCategories]  ,[AllowToComment]  ,[ApproveComments]  ,[ViewPaidContent] "
                           + " ,[ShowSharedGallery]  ,[ShowCustomGallery]  ,[AddPerArticle]  ,[PostToSocialNetwork]  ,[AddArticleToAll] "
                           + " ,[ShowAllCategories]  ,[SubTitle]  ,[SEO]  ,[Summary]  ,[Text]  ,[Page]  ,[File]  ,[Link]  ,[None] "
                           + " ,[Tags]  ,[ArticleGallery]  ,[GoogleMap]  ,[Events]  ,[Featured]  ,[PublishExpire]  ,[ChangeTemplate] "
                           + " ,[ContactEmail]  ,[AuthorAlias]  ,[AllowComments]  ,[CustomFields]  ,[Links]  ,[EnabledEventRegistration]  ,[ViewEventRegistrations] "
                           + " ,[ArticleLimit]  ,[ImageLimit]  ,[VideoLimit]  ,[AudioLimit]  ,[DocumentLimit] ,[LinkLimit] , [TagLimit] ,[CategoryLimit] ,[ExpireDateLimit]) "
                           + " OUTPUT Inserted.PremissionSettingsID VALUES (@PortalID ,@ModuleID ,@RoleID ,@UserID ,@Anonymous ,@IsNewPermission ,@ApproveArticles ,@DocumentUpload ,@DocumentDownload "
                           + " ,@AddEditCategories ,@AllowToComment ,@ApproveComments ,@ViewPaidContent ,@ShowSharedGallery ,@ShowCustomGallery ,@AddPerArticle ,@PostToSocialNetwork ,@AddArticleToAll "
                           + " ,@ShowAllCategories ,@SubTitle ,@SEO ,@Summary ,@Text ,@Page ,@File ,@Link ,@None ,@Tags ,@ArticleGallery ,@GoogleMap ,@Events ,@Featured ,@PublishExpire ,@ChangeTemplate "
                           + " ,@ContactEmail ,@AuthorAlias ,@AllowComments ,@CustomFields ,@Links ,@EnabledEventRegistration ,@ViewEventRegistrations ,@ArticleLimit ,@ImageLimit ,@VideoLimit ,@AudioLimit ,@DocumentLimit ,@LinkLimit "
                           + " ,@TagLimit ,@CategoryLimit ,@ExpireDateLimit )", connection))
                    {
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = up.PortalID;
                        // This pairing is what the listing, delete and first-load queries filter
                        // on. A null module stores IsNewPermission = 1 with ModuleID NULL for the
                        // portal-wide row, and a real module stores IsNewPermission = 0 with its
                        // ID. If the two are set inconsistently, the row matches neither branch of
                        // those filters.
                        if (up.ModuleID == null)
                        {
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                            command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 1;
                        }
                        else
                        {
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = up.ModuleID;
                            command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 0;
                        }
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = up.UserID;
                        // User rows keep RoleID NULL and role rows keep UserID NULL. The role
                        // listing and role delete queries rely on a non-null RoleID to pick role
                        // rows only.
                        command.Parameters.Add("@RoleID", SqlDbType.Int).Value = DBNull.Value;
                        // UserID -1 marks the unregistered visitor: the row is stored with
                        // Anonymous = 1. The category and article queries pair Anonymous = 1 with
                        // @UserID = -1 to find it.
                        command.Parameters.Add("@Anonymous", SqlDbType.Int).Value = (up.UserID == -1 ? 1 : 0);
                        command.Parameters.Add("@ApproveArticles", SqlDbType.Bit).Value = up.ApproveArticles;
                        command.Parameters.Add("@DocumentUpload", SqlDbType.Bit).Value = up.DocumentUpload;
                        command.Parameters.Add("@DocumentDownload", SqlDbType.Bit).Value = up.DocumentDownload;
                        command.Parameters.Add("@AddEditCategories", SqlDbType.Bit).Value = up.AddEditCategories;
                        command.Parameters.Add("@AllowToComment", SqlDbType.Bit).Value = up.AllowToComment;
                        command.Parameters.Add("@ApproveComments", SqlDbType.Bit).Value = up.ApproveComments;
                        command.Parameters.Add("@ViewPaidContent", SqlDbType.Bit).Value = up.ViewPaidContent;
                        command.Parameters.Add("@ShowSharedGallery", SqlDbType.Bit).Value = up.ShowSharedGallery;
                        command.Parameters.Add("@ShowCustomGallery", SqlDbType.Bit).Value = up.ShowCustomGallery;
                        command.Parameters.Add("@AddPerArticle", SqlDbType.Bit).Value = up.AddPerArticle;
                        command.Parameters.Add("@PostToSocialNetwork", SqlDbType.Bit).Value = up.PostToSocialNetwork;
                        command.Parameters.Add("@AddArticleToAll", SqlDbType.Bit).Value = up.AddArticleToAll;
                        command.Parameters.Add("@ShowAllCategories", SqlDbType.Bit).Value = up.ShowAllCategories;
                        command.Parameters.Add("@SubTitle", SqlDbType.Bit).Value = up.SubTitle;
                        command.Parameters.Add("@SEO", SqlDbType.Bit).Value = up.SEO;
                        command.Parameters.Add("@Summary", SqlDbType.Bit).Value = up.Summary;
                        command.Parameters.Add("@Text", SqlDbType.Bit).Value = up.Text;
                        command.Parameters.Add("@Page", SqlDbType.Bit).Value = up.Page;
                        command.Parameters.Add("@File", SqlDbType.Bit).Value = up.File;
                        command.Parameters.Add("@Link", SqlDbType.Bit).Value = up.Link;
                        command.Parameters.Add("@None", SqlDbType.Bit).Value = up.None;
                        command.Parameters.Add("@Tags", SqlDbType.Bit).Value = up.Tags;
                        command.Parameters.Add("@ArticleGallery", SqlDbType.Bit).Value = up.ArticleGallery;
                        command.Parameters.Add("@GoogleMap", SqlDbType.Bit).Value = up.GoogleMap;
                        command.Parameters.Add("@Events", SqlDbType.Bit).Value = up.Events;
                        command.Parameters.Add("@Featured", SqlDbType.Bit).Value = up.Featured;
                        command.Parameters.Add("@PublishExpire", SqlDbType.Bit).Value = up.PublishExpire;                        
                        command.Parameters.Add("@ChangeTemplate", SqlDbType.Bit).Value = up.ChangeTemplate;
                        command.Parameters.Add("@ContactEmail", SqlDbType.Bit).Value = up.ContactEmail;
                        command.Parameters.Add("@AuthorAlias", SqlDbType.Bit).Value = up.AuthorAlias;
                        command.Parameters.Add("@AllowComments", SqlDbType.Bit).Value = up.AllowComments;
                        command.Parameters.Add("@CustomFields", SqlDbType.Bit).Value = up.CustomFields;
                        command.Parameters.Add("@Links", SqlDbType.Bit).Value = up.Links;
                        command.Parameters.Add("@EnabledEventRegistration", SqlDbType.Bit).Value = up.EnabledEventRegistration;
                        command.Parameters.Add("@ViewEventRegistrations", SqlDbType.Bit).Value = up.EventRegistration;
                        // A null limit is stored as NULL rather than 0. GetPermissions then leaves
                        // the property unset, and the listing methods show the value as -1.
                        // Example: ArticleLimit null gives NULL and then -1 in JsonRowValues,
                        // while ArticleLimit 10 gives 10 both times.
                        command.Parameters.Add("@ArticleLimit", SqlDbType.Int).Value = up.ArticleLimit ?? (object)DBNull.Value;
                        command.Parameters.Add("@ImageLimit", SqlDbType.Int).Value = up.ImageLimit ?? (object)DBNull.Value;
                        command.Parameters.Add("@VideoLimit", SqlDbType.Int).Value = up.VideoLimit ?? (object)DBNull.Value;
                        command.Parameters.Add("@AudioLimit", SqlDbType.Int).Value = up.AudioLimit ?? (object)DBNull.Value;
                        command.Parameters.Add("@DocumentLimit", SqlDbType.Int).Value = up.DocumentLimit ?? (object)DBNull.Value;
                        command.Parameters.Add("@LinkLimit", SqlDbType.Int).Value = up.LinkLimit ?? (object)DBNull.Value;
                        command.Parameters.Add("@TagLimit", SqlDbType.Int).Value = up.TagLimit ?? (object)DBNull.Value;
                        command.Parameters.Add("@CategoryLimit", SqlDbType.Int).Value = up.CategoryLimit ?? (object)DBNull.Value;
                        command.Parameters.Add("@ExpireDateLimit", SqlDbType.Int).Value = up.ExpireDateLimit ?? (object)DBNull.Value;
                        // The OUTPUT clause returns the new identity as a one-row result, and
                        // ExecuteScalar takes its first column. If the insert throws, the catch
                        // logs the error and the method returns 0, which callers should treat as a
                        // failed insert before linking categories.
                        object retVal = command.ExecuteScalar();
                        if (retVal != null)
                        {
                            UserPermissionSettingsID = Convert.ToInt32(retVal);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.InsertUpdateUserPermission", 1, PortalSettings.Current);
            }
            return UserPermissionSettingsID;
        }

        /// <summary>
        /// Adds one link between a settings row and a category. Whether a repeated pair is rejected
        /// depends on the table's constraints. Any failure is logged and not rethrown, so the
        /// caller cannot tell a failed link from a successful one.
        /// </summary>
        public static void InsertUserShowCategoryPermission(int PremissionSettingsID, int CategoryID)
        {
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[CategoryPermissions] (PremissionSettingsID ,Cat_CategoryID) VALUES (@PremissionSettingsID ,@CategoryID)", connection))
                    {
                        command.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                        command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.InsertPermission", 1, PortalSettings.Current);
            }
        }

        /// <summary>
        /// Removes every CategoryPermissions row for the settings ID and returns how many were
        /// deleted, which is 0 when there were none. The SQL is the same as in
        /// DeleteUserAddToCategoryPermission, so a call to either clears both kinds of link for
        /// that ID. There is no catch.
        /// </summary>
        public static int DeleteUserShowCategoryPermission(int PremissionSettingsID)
        {
            int retVal = 0;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[CategoryPermissions] WHERE PremissionSettingsID = @PremissionSettingsID", connection))
                {
                    command.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                    retVal = command.ExecuteNonQuery();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Runs the same INSERT as InsertUserShowCategoryPermission. The two kinds of link are not
        /// told apart in the shown columns, only by which caller adds them. Failures are logged and
        /// not rethrown.
        /// </summary>
        public static void InsertUserAddToCategoryPermission(int PremissionSettingsID, int CategoryID)
        {
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[CategoryPermissions] (PremissionSettingsID ,Cat_CategoryID) VALUES (@PremissionSettingsID ,@CategoryID)", connection))
                    {
                        command.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                        command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.InsertUserAddToCategoryPermission", 1, PortalSettings.Current);
            }
        }

        /// <summary>
        /// Deletes all category links of the settings ID, exactly as
        /// DeleteUserShowCategoryPermission does, and returns the affected row count. Exceptions
        /// reach the caller.
        /// </summary>
        public static int DeleteUserAddToCategoryPermission(int PremissionSettingsID)
        {
            int retVal = 0;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[CategoryPermissions] WHERE PremissionSettingsID = @PremissionSettingsID", connection))
                {
                    command.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                    retVal = command.ExecuteNonQuery();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Loads the user settings rows in scope into a table named Users, with each user's
        /// UserName added, for display. Each row then gets two computed string columns:
        /// ChangeVluesStr holds the true flag columns and JsonRowValues holds the numeric limits.
        /// On an exception the error is logged and the DataSet is returned as far as it got.
        /// </summary>
        public static DataSet GetPremissionsForUsers(int PortalID, int? ModuleID)
        {
            DataSet ds = new DataSet();
            string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // In portal-wide scope, where ModuleID is null, anonymous rows are left out.
                    // In module scope they are included, since only the portal-wide branch tests
                    // Anonymous = 0. The inner join to Users also drops any settings row whose
                    // UserID has no match there.
                    using (SqlCommand command = new SqlCommand(""
                        + " SELECT PS.*, Users.UserName FROM " + OwnerPlusQualifier + "[PermissionSettings] PS INNER JOIN "
                        + OwnerPlusQualifier + "[Users] Users ON Users.UserID = PS.UserID "
                        + " WHERE PS.PortalID = @PortalID AND "
                        + " ((@ModuleID IS NULL AND IsNewPermission = 1 AND Anonymous = 0) OR (@ModuleID IS NOT NULL AND IsNewPermission = 0 AND ModuleID = @ModuleID)) ", connection))
                    {
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;                        
                        // @IsNewPermission is added but not referenced by the SQL text above,
                        // which is harmless for SqlClient. A null ModuleID is sent as DBNull and
                        // selects the portal-wide template rows through IS NULL.
                        if (ModuleID == null)
                        {
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                            command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 1;
                        }
                        else
                        {
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                            command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 0;
                        }
                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            da.Fill(ds, "Users");
                        }                        
                    }

                    // The extra columns are added only when rows came back. Callers must not
                    // expect ChangeVluesStr or JsonRowValues on an empty table.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // ChangeVluesStr collects the names of the flag columns that are true,
                        // each with a leading comma, plus one closing comma added after the loop.
                        // For example, only Prem_SEO and Prem_Tags true gives
                        // ",Prem_SEO,Prem_Tags,", in the table's column order. The surrounding
                        // commas let a search for ",Prem_Tags," match whole names only and not
                        // Prem_Tags_InsertComma.
                        ds.Tables[0].Columns.Add("ChangeVluesStr", typeof(string));
                        ds.Tables[0].Columns.Add("JsonRowValues", typeof(string));

                        foreach (DataRow userPremRow in ds.Tables[0].Rows)
                        {
                            // A fresh dictionary per row, so limits never carry over from one
                            // user's row to the next.
                            Dictionary<string, int> jsonRowValueObj = new Dictionary<string, int>();

                            foreach (DataColumn premCol in ds.Tables[0].Columns)
                            {
                                // Only columns named in the cases are used; any other column falls
                                // to default and is skipped. A listed name that the table does not
                                // have simply never matches, so the list can name more columns
                                // than the query returns.
                                switch (premCol.ColumnName)
                                {
                                    case "Prem_AddEditCategories":
                                    case "Prem_DocumentDownload":
                                    case "Prem_DocumentUpload":
                                    case "Prem_AllowToComment":
                                    case "Prem_ApproveArticles":
                                    case "Prem_ApproveComments":
                                    case "Prem_ViewPaidContent":
                                    case "Prem_AddArticleToAll":
                                    case "Prem_ShowAllCategories":
                                    case "Prem_SEO":
                                    case "Prem_SubTitle":
                                    case "Prem_Summary":
                                    case "Prem_Text":
                                    case "Prem_Video":
                                    case "Prem_Page":
                                    case "Prem_File":
                                    case "Prem_Link":
                                    case "Prem_ShowSharedGallery":
                                    case "Prem_ShowCustomGallery":
                                    case "Prem_ArticleGallery":
                                    case "Prem_Featured":
                                    case "Prem_PublishExpire":
                                    case "Prem_AddPerArticle":
                                    case "Prem_PostToSocialNetwork":
                                    case "Prem_GoogleMap":
                                    case "Prem_Events":
                                    // Prem_ExpireDateLimit is handled as a flag here, not as a
                                    // limit. Convert.ToBoolean gives true for any nonzero number,
                                    // so a limit of 30 adds the name to ChangeVluesStr, and the
                                    // value never reaches JsonRowValues.
                                    case "Prem_ExpireDateLimit":
                                    case "Prem_EnabledEventRegistration":
                                    case "Prem_ViewEventRegistrations":
                                    case "Prem_None":
                                    case "Prem_Tags":
                                    case "Prem_Tags_RequireComma":
                                    case "Prem_Tags_InsertComma":
                                    case "Prem_Tags_HoverComma":
                                    case "Prem_ChangeTemplate":
                                    case "Prem_ContactEmail":
                                    case "Prem_AuthorAlias":
                                    case "Prem_AllowComments":
                                    case "Prem_CustomFields":
                                    case "Prem_Links":
                                        // A DBNull in any of these columns makes Convert.ToBoolean
                                        // throw. The outer catch logs it and returns the DataSet,
                                        // with earlier rows decorated and later ones not. Inside
                                        // the switch, continue moves on to the next column of the
                                        // foreach loop.
                                        if (!Convert.ToBoolean(userPremRow[premCol.ColumnName])) continue;

                                        // The new column starts as DBNull, and string
                                        // concatenation of DBNull gives an empty string, so the
                                        // first append yields ",Prem_SEO". A row with no true
                                        // flags keeps DBNull in this column.
                                        userPremRow["ChangeVluesStr"] += "," + premCol.ColumnName;
                                        continue;
                                    // Limit columns go into the JSON object and not into
                                    // ChangeVluesStr.
                                    case "Prem_ArticleLimit":
                                    case "Prem_ImageLimit":
                                    case "Prem_VideoLimit":
                                    case "Prem_AudioLimit":
                                    case "Prem_DocumentLimit":
                                    case "Prem_LinkLimit":
                                    case "Prem_CategoryLimit":
                                    case "Prem_TagLimit":                                    
                                        // Add limits
                                        if (userPremRow[premCol] != DBNull.Value)
                                        {
                                            // NULL limits become -1, so -1 here means that no
                                            // limit is stored. Example row:
                                            // {"Prem_ArticleLimit":5,"Prem_ImageLimit":-1}.
                                            jsonRowValueObj[premCol.ColumnName] = Convert.ToInt32(userPremRow[premCol]);
                                        }
                                        else
                                        {
                                            jsonRowValueObj[premCol.ColumnName] = -1;
                                        }

                                        // break and continue act the same here, because nothing
                                        // follows the switch inside the column loop.
                                        break;
                                    default:
                                        continue;
                                }
                            }

                            // The closing comma is added only when at least one flag was appended.
                            // DBNull's ToString is empty, so rows with no flags stay without a
                            // comma.
                            if (!string.IsNullOrEmpty( userPremRow["ChangeVluesStr"].ToString())) userPremRow["ChangeVluesStr"] += ",";
                            // Newtonsoft.Json writes the dictionary as one flat JSON object of
                            // column name to number. It is an empty object, {}, when the table has
                            // none of the limit columns.
                            userPremRow["JsonRowValues"] = JsonConvert.SerializeObject(jsonRowValueObj);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.GetPremissionsForUsers", 1, PortalSettings.Current);
            }
            return ds;
        }

        /// <summary>
        /// Role version of InsertUpdateUserPermission: it inserts a new row keyed by RoleID, with
        /// UserID always NULL, and returns the ID from the OUTPUT clause. Unlike the user version
        /// it has no catch, so SQL errors reach the caller instead of coming back as 0.
        /// </summary>
        public static int InsertUpdateRolesPermission(PermissionsController.Permissions up)
        {
            string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            int UserPermissionSettingsID = 0;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("INSERT INTO " + OwnerPlusQualifier + "[PermissionSettings] ("
                       + " [PortalID] ,[ModuleID] ,[RoleID] ,[UserID] ,[Anonymous] ,[IsNewPermission] ,[ApproveArticles]  "
                       + " ,[DocumentUpload] ,[DocumentDownload]  ,[AddEditCategories] ,[AllowToComment] ,[ApproveComments] "
                       + " ,[ViewPaidContent],[ShowSharedGallery] ,[ShowCustomGallery] ,[AddPerArticle],[PostToSocialNetwork] "
                       + " ,[AddArticleToAll] ,[ShowAllCategories] ,[SubTitle] ,[SEO] ,[Summary]  ,[Text] ,[Page] ,[File] , [Link] ,[None] "
                       + " ,[Tags] ,[ArticleGallery] ,[GoogleMap] ,[Events] ,[Featured] ,[PublishExpire] ,[ChangeTemplate] "
                       + " ,[ContactEmail]  ,[AuthorAlias] ,[AllowComments] ,[CustomFields] ,[Links] ,[EnabledEventRegistration] , [ViewEventRegistrations] "
                       + " ,[ArticleLimit] ,[ImageLimit] ,[VideoLimit]  ,[AudioLimit] ,[DocumentLimit] ,[LinkLimit] ,[TagLimit] ,[CategoryLimit] ,[ExpireDateLimit]) "
                       + " OUTPUT Inserted.PremissionSettingsID "
                       + " VALUES (@PortalID ,@ModuleID ,@RoleID ,@UserID ,@Anonymous ,@IsNewPermission ,@ApproveArticles "
                       + " ,@DocumentUpload ,@DocumentDownload ,@AddEditCategories ,@AllowToComment "
                       + " ,@ApproveComments ,@ViewPaidContent ,@ShowSharedGallery ,@ShowCustomGallery ,@AddPerArticle "
                       + " ,@PostToSocialNetwork ,@AddArticleToAll ,@ShowAllCategories ,@SubTitle ,@SEO ,@Summary ,@Text ,@Page "
                       + " ,@File ,@Link ,@None ,@Tags ,@ArticleGallery ,@GoogleMap ,@Events ,@Featured ,@PublishExpire ,@ChangeTemplate ,@ContactEmail "
                       + " ,@AuthorAlias ,@AllowComments ,@CustomFields ,@Links ,@EnabledEventRegistration "
                       + " ,@ViewEventRegistrations ,@ArticleLimit ,@ImageLimit ,@VideoLimit ,@AudioLimit ,@DocumentLimit ,@LinkLimit ,@TagLimit ,@CategoryLimit ,@ExpireDateLimit )", connection))
                {
                    // A RoleID of -1 or null is stored as the unregistered-visitor row, with
                    // RoleID NULL and Anonymous 1. RoleID 7 is stored as RoleID 7 with Anonymous
                    // 0. The (object) cast gives both arms of the conditional the same type. The
                    // second half of GetRolePermissionAndUnregistredsSettings finds exactly these
                    // NULL-role anonymous rows.
                    command.Parameters.Add("@RoleID", SqlDbType.Int).Value = (up.RoleID == -1 || up.RoleID == null ? (object)DBNull.Value : up.RoleID);
                    command.Parameters.Add("@Anonymous", SqlDbType.Int).Value = (up.RoleID == -1 || up.RoleID == null ? 1 : 0);
                    command.Parameters.Add("@UserID", SqlDbType.Int).Value = DBNull.Value;
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = up.PortalID;
                    // The same null-module pairing as in the user insert. The listing and delete
                    // queries below rely on IsNewPermission matching whether ModuleID is NULL.
                    if (up.ModuleID == null)
                    {
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = up.ModuleID;
                        command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 0;
                    }
                    command.Parameters.Add("@ApproveArticles", SqlDbType.Bit).Value = up.ApproveArticles;
                    command.Parameters.Add("@DocumentUpload", SqlDbType.Bit).Value = up.DocumentUpload;
                    command.Parameters.Add("@DocumentDownload", SqlDbType.Bit).Value = up.DocumentDownload;
                    command.Parameters.Add("@AddEditCategories", SqlDbType.Bit).Value = up.AddEditCategories;
                    command.Parameters.Add("@AllowToComment", SqlDbType.Bit).Value = up.AllowToComment;
                    command.Parameters.Add("@ApproveComments", SqlDbType.Bit).Value = up.ApproveComments;
                    command.Parameters.Add("@ViewPaidContent", SqlDbType.Bit).Value = up.ViewPaidContent;
                    command.Parameters.Add("@ShowSharedGallery", SqlDbType.Bit).Value = up.ShowSharedGallery;
                    command.Parameters.Add("@ShowCustomGallery", SqlDbType.Bit).Value = up.ShowCustomGallery;
                    command.Parameters.Add("@AddPerArticle", SqlDbType.Bit).Value = up.AddPerArticle;
                    command.Parameters.Add("@PostToSocialNetwork", SqlDbType.Bit).Value = up.PostToSocialNetwork;
                    command.Parameters.Add("@AddArticleToAll", SqlDbType.Bit).Value = up.AddArticleToAll;
                    command.Parameters.Add("@ShowAllCategories", SqlDbType.Bit).Value = up.ShowAllCategories;
                    command.Parameters.Add("@SubTitle", SqlDbType.Bit).Value = up.SubTitle;
                    command.Parameters.Add("@SEO", SqlDbType.Bit).Value = up.SEO;
                    command.Parameters.Add("@Summary", SqlDbType.Bit).Value = up.Summary;
                    command.Parameters.Add("@Text", SqlDbType.Bit).Value = up.Text;
                    command.Parameters.Add("@Page", SqlDbType.Bit).Value = up.Page;
                    command.Parameters.Add("@File", SqlDbType.Bit).Value = up.File;
                    command.Parameters.Add("@Link", SqlDbType.Bit).Value = up.Link;
                    command.Parameters.Add("@None", SqlDbType.Bit).Value = up.None;
                    command.Parameters.Add("@Tags", SqlDbType.Bit).Value = up.Tags;
                    command.Parameters.Add("@ArticleGallery", SqlDbType.Bit).Value = up.ArticleGallery;
                    command.Parameters.Add("@GoogleMap", SqlDbType.Bit).Value = up.GoogleMap;
                    command.Parameters.Add("@Events", SqlDbType.Bit).Value = up.Events;
                    command.Parameters.Add("@Featured", SqlDbType.Bit).Value = up.Featured;
                    command.Parameters.Add("@PublishExpire", SqlDbType.Bit).Value = up.PublishExpire;                    
                    command.Parameters.Add("@ChangeTemplate", SqlDbType.Bit).Value = up.ChangeTemplate;
                    command.Parameters.Add("@ContactEmail", SqlDbType.Bit).Value = up.ContactEmail;
                    command.Parameters.Add("@AuthorAlias", SqlDbType.Bit).Value = up.AuthorAlias;
                    command.Parameters.Add("@AllowComments", SqlDbType.Bit).Value = up.AllowComments;
                    command.Parameters.Add("@CustomFields", SqlDbType.Bit).Value = up.CustomFields;
                    command.Parameters.Add("@Links", SqlDbType.Bit).Value = up.Links;
                    command.Parameters.Add("@EnabledEventRegistration", SqlDbType.Bit).Value = up.EnabledEventRegistration;
                    command.Parameters.Add("@ViewEventRegistrations", SqlDbType.Bit).Value = up.EventRegistration;
                    command.Parameters.Add("@ArticleLimit", SqlDbType.Int).Value = up.ArticleLimit ?? (object)DBNull.Value;
                    command.Parameters.Add("@ImageLimit", SqlDbType.Int).Value = up.ImageLimit ?? (object)DBNull.Value;
                    command.Parameters.Add("@VideoLimit", SqlDbType.Int).Value = up.VideoLimit ?? (object)DBNull.Value;
                    command.Parameters.Add("@AudioLimit", SqlDbType.Int).Value = up.AudioLimit ?? (object)DBNull.Value;
                    command.Parameters.Add("@DocumentLimit", SqlDbType.Int).Value = up.DocumentLimit ?? (object)DBNull.Value;
                    command.Parameters.Add("@LinkLimit", SqlDbType.Int).Value = up.LinkLimit ?? (object)DBNull.Value;
                    command.Parameters.Add("@TagLimit", SqlDbType.Int).Value = up.TagLimit ?? (object)DBNull.Value;
                    command.Parameters.Add("@CategoryLimit", SqlDbType.Int).Value = up.CategoryLimit ?? (object)DBNull.Value;
                    command.Parameters.Add("@ExpireDateLimit", SqlDbType.Int).Value = up.ExpireDateLimit ?? (object)DBNull.Value;
                    object retVal = command.ExecuteScalar();
                    if (retVal != null)
                    {
                        UserPermissionSettingsID = Convert.ToInt32(retVal);
                    }
                }
            }
            return UserPermissionSettingsID;
        }

        /// <summary>
        /// Adds a category link for a role settings row with the same SQL as the user variant. The
        /// empty catch drops every exception without logging, so a failed insert is invisible to
        /// both the caller and the log.
        /// </summary>
        public static void InsertRoleShowCategoryPermission(int PremissionSettingsID, int CategoryID)
        {
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[CategoryPermissions] (PremissionSettingsID ,Cat_CategoryID) VALUES (@PremissionSettingsID ,@CategoryID)", connection))
                    {
                        command.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                        command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes every category link of the settings ID and returns nothing. Exceptions reach the
        /// caller. The SQL matches the other three delete methods, so it also clears links that
        /// were added through the AddTo variant.
        /// </summary>
        public static void DeleteRoleShowCategoryPermission(int PremissionSettingsID)
        {
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[CategoryPermissions] WHERE PremissionSettingsID = @PremissionSettingsID", connection))
                {
                    command.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The same INSERT as InsertRoleShowCategoryPermission, with exceptions likewise caught and
        /// dropped without logging.
        /// </summary>
        public static void InsertRoleAddToCategoryPermission(int PremissionSettingsID, int CategoryID)
        {
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[CategoryPermissions] (PremissionSettingsID ,Cat_CategoryID) VALUES (@PremissionSettingsID ,@CategoryID)", connection))
                    {
                        command.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                        command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The same DELETE as DeleteRoleShowCategoryPermission; all category links of the settings
        /// ID are removed, and errors propagate.
        /// </summary>
        public static void DeleteRoleAddToCategoryPermission(int PremissionSettingsID)
        {
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[CategoryPermissions] WHERE PremissionSettingsID = @PremissionSettingsID", connection))
                {
                    command.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Lists the role settings rows in scope, excluding the role passed as AdminRoleID and with
        /// each row's RoleName, together with the unregistered-visitor rows in a table named
        /// Permissions. Both listing columns are then added exactly as in GetPremissionsForUsers.
        /// CustomRoles changes only the SQL text. Errors are logged and the DataSet is returned as
        /// far as it got.
        /// </summary>
        public static DataSet GetRolePermissionAndUnregistredsSettings(int PortalID, int? ModuleID, int AdminRoleID, bool CustomRoles)
        {
            DataSet ds = new DataSet();
            string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // When CustomRoles is true, the portal-wide branch keeps only roles with
                    // IsSystemRole = 0. The module branch gets a test that is true for either
                    // value, so it filters nothing beyond a non-null IsSystemRole. When
                    // CustomRoles is false, both tests are omitted.
                    using (SqlCommand command = new SqlCommand(""
                        + " SELECT PS.*, R.RoleName FROM " + OwnerPlusQualifier + "[PermissionSettings] PS INNER JOIN "
                        + OwnerPlusQualifier + "[Roles] R ON R.RoleID = PS.RoleID "
                        + " WHERE PS.PortalID = @PortalID AND PS.RoleID <> @RoleID AND "
                        + " ((@ModuleID IS NULL AND " + (CustomRoles ? "R.IsSystemRole = 0 AND " : "") + " IsNewPermission = 1) OR (" + (CustomRoles ? "(R.IsSystemRole = 1 OR R.IsSystemRole = 0) AND " : "") + " @ModuleID IS NOT NULL AND IsNewPermission = 0 AND ModuleID = @ModuleID)) "
                        + " UNION SELECT PS.*, '******" + HttpContext.GetGlobalResourceObject("DNNspecific", "Unregistered") + "******' AS RoleName FROM " + OwnerPlusQualifier + "[PermissionSettings] PS "
                        + " WHERE PS.PortalID = @PortalID AND PS.Anonymous = 1 AND PS.RoleID IS NULL AND "
                        + " ((@ModuleID IS NULL AND IsNewPermission = 1) OR (@ModuleID IS NOT NULL AND IsNewPermission = 0 AND ModuleID = @ModuleID)) "
                        , connection))
                    {
                        // Rows with RoleID NULL drop out of the first half, through the inner join
                        // and the <> test. They come back only through the second half, which
                        // requires Anonymous = 1. Their RoleName is the global resource
                        // Unregistered of the DNNspecific class, wrapped in six asterisks on each
                        // side.
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        // AdminRoleID is excluded from the list but is still counted by
                        // FirstTimePermissionsLoad.
                        command.Parameters.Add("@RoleID", SqlDbType.Int).Value = AdminRoleID;

                        if (ModuleID == null)
                        {
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                            command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 1;
                        }
                        else
                        {
                            command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                            command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 0;
                        }

                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            da.Fill(ds, "Permissions");
                        }
                    }
                }

                // The decoration below matches GetPremissionsForUsers case for case. A flag or
                // limit column added to one list needs the same change in the other, or the two
                // pages will show different values.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    ds.Tables[0].Columns.Add("ChangeVluesStr", typeof(string));
                    ds.Tables[0].Columns.Add("JsonRowValues", typeof(string));

                    foreach (DataRow userPremRow in ds.Tables[0].Rows)
                    {
                        Dictionary<string, int> jsonRowValueObj = new Dictionary<string, int>();

                        foreach (DataColumn premCol in ds.Tables[0].Columns)
                        {
                            switch (premCol.ColumnName)
                            {
                                case "Prem_AddEditCategories":
                                case "Prem_DocumentDownload":
                                case "Prem_DocumentUpload":
                                case "Prem_AllowToComment":
                                case "Prem_ApproveArticles":
                                case "Prem_ApproveComments":
                                case "Prem_ViewPaidContent":
                                case "Prem_AddArticleToAll":
                                case "Prem_ShowAllCategories":
                                case "Prem_SEO":
                                case "Prem_SubTitle":
                                case "Prem_Summary":
                                case "Prem_Text":
                                case "Prem_Video":
                                case "Prem_Page":
                                case "Prem_File":
                                case "Prem_Link":
                                case "Prem_ShowSharedGallery":
                                case "Prem_ShowCustomGallery":
                                case "Prem_ArticleGallery":
                                case "Prem_Featured":
                                case "Prem_PublishExpire":
                                case "Prem_AddPerArticle":
                                case "Prem_PostToSocialNetwork":
                                case "Prem_GoogleMap":
                                case "Prem_Events":
                                // As in the user listing, Prem_ExpireDateLimit is treated as a
                                // flag, so any nonzero limit marks it as on and the number itself
                                // is not put in the JSON.
                                case "Prem_ExpireDateLimit":
                                case "Prem_EnabledEventRegistration":
                                case "Prem_ViewEventRegistrations":
                                case "Prem_None":
                                case "Prem_Tags":
                                case "Prem_Tags_RequireComma":
                                case "Prem_Tags_InsertComma":
                                case "Prem_Tags_HoverComma":
                                case "Prem_ChangeTemplate":
                                case "Prem_ContactEmail":
                                case "Prem_AuthorAlias":
                                case "Prem_AllowComments":
                                case "Prem_CustomFields":
                                case "Prem_Links":
                                    // A DBNull flag throws here; the catch below logs it and
                                    // returns the DataSet, with only the earlier rows decorated.
                                    if (!Convert.ToBoolean(userPremRow[premCol.ColumnName])) continue;

                                    userPremRow["ChangeVluesStr"] += "," + premCol.ColumnName;
                                    continue;
                                case "Prem_ArticleLimit":
                                case "Prem_ImageLimit":
                                case "Prem_VideoLimit":
                                case "Prem_AudioLimit":
                                case "Prem_DocumentLimit":
                                case "Prem_LinkLimit":
                                case "Prem_CategoryLimit":
                                case "Prem_TagLimit":                                
                                    // Add limits
                                    if (userPremRow[premCol] != DBNull.Value)
                                    {
                                        jsonRowValueObj[premCol.ColumnName] = Convert.ToInt32(userPremRow[premCol]);
                                    }
                                    else
                                    {
                                        // A NULL limit is written as -1, the same marker the user
                                        // listing uses.
                                        jsonRowValueObj[premCol.ColumnName] = -1;
                                    }

                                    break;
                                default:
                                    continue;
                            }
                        }

                        if (!string.IsNullOrEmpty(userPremRow["ChangeVluesStr"].ToString())) userPremRow["ChangeVluesStr"] += ",";
                        userPremRow["JsonRowValues"] = JsonConvert.SerializeObject(jsonRowValueObj);
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.GetRolePermissionSettings", 1, PortalSettings.Current);
            }
            return ds;
        }

        /// <summary>
        /// Deletes the role settings rows in scope whose RoleID is not in the comma-separated keep
        /// list. Rows with RoleID NULL, meaning user rows and unregistered-visitor rows, are never
        /// deleted here. There is no catch, so errors reach the caller.
        /// </summary>
        public static void DeleteRolesIfCustomRolesEnabled(int PortalID, int? ModuleID, string RoleIdListNotToDelete)
        {
            List<string> roleIds = new List<string>();
            // Each item is parsed with int.TryParse and written back in invariant form. The IN
            // list then holds only integers; anything that does not parse is dropped. For example,
            // "3, 5,abc,-1" becomes "3,5,-1", since leading spaces are allowed by the default
            // parse.
            foreach (string roleId in (RoleIdListNotToDelete ?? string.Empty).Split(','))
            {
                int parsedRoleId;
                if (int.TryParse(roleId, out parsedRoleId)) roleIds.Add(parsedRoleId.ToString(CultureInfo.InvariantCulture));
            }
            // Callers need to pass at least one parseable ID. With none, the text becomes NOT IN
            // (), which SQL Server rejects, and the SqlException reaches the caller.
            string safeRoleIdList = string.Join(",", roleIds);

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[PermissionSettings] "
                    + " WHERE PortalID = @PortalID AND RoleID IS NOT NULL AND RoleID NOT IN (" + safeRoleIdList + ") AND "
                        + " ((@ModuleID IS NULL AND IsNewPermission = 1) OR (@ModuleID IS NOT NULL AND IsNewPermission = 0 AND ModuleID = @ModuleID))", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    if (ModuleID == null)
                    {
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 0;
                    }
                    // The affected row count is discarded, so callers cannot tell how many roles
                    // were removed.
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the settings rows of every module that PermissionSettingsModules lists with
        /// Feature = 1 under one of the three module names. There is no PortalID filter, so it acts
        /// across all portals in one statement. It is harmless to repeat, since a second call finds
        /// nothing to delete.
        /// </summary>
        public static void DeleteSocialGroupsIfExist()
        {
            string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + OwnerPlusQualifier + "PermissionSettings "
                    + " WHERE ModuleID IN (SELECT ID FROM " + OwnerPlusQualifier + "PermissionSettingsModules WHERE Feature = 1 AND ModuleName IN "
                    + "('Social Group Module Module', 'Social Group Discussions Module', 'Post (Social Groups)'))", connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns true only when exactly one settings row in scope belongs to the admin role or
        /// has RoleID NULL. User rows and the anonymous row both have RoleID NULL, so they count
        /// too. For example, only the admin row gives 1 and true, while the admin row plus an
        /// anonymous row gives 2 and false, and so does no row at all.
        /// </summary>
        public static bool FirstTimePermissionsLoad(int PortalID, int? ModuleID, int AdminRoleID)
        {
            bool FirstTime = false;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[PermissionSettings] "
                    + "WHERE PortalID = @PortalID AND ((@ModuleID IS NULL AND IsNewPermission = 1) OR (@ModuleID IS NOT NULL AND IsNewPermission = 0 AND ModuleID = @ModuleID)) "
                    + "AND (RoleID = @AdminRoleID OR RoleID IS NULL) "
                    , connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    if (ModuleID == null)
                    {
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        command.Parameters.Add("@IsNewPermission", SqlDbType.Int).Value = 0;
                    }
                    command.Parameters.Add("@AdminRoleID", SqlDbType.Int).Value = AdminRoleID;
                    // COUNT(*) always returns one int row, so the cast cannot see null. Connection
                    // or SQL errors are not caught and reach the caller.
                    int retVal = (int)command.ExecuteScalar();
                    FirstTime = retVal == 1;
                }
            }
            return FirstTime;
        }

        /// <summary>
        /// Decides whether the user may see an article's event registrations by reading
        /// Prem_ViewEventRegistrations from three sources joined by UNION. First, settings rows
        /// linked to the article through ArticlePermissions, for this user or, with UserID -1, for
        /// anonymous rows. Second, the portal-level settings row with ModuleID -1, when the
        /// article's author or anonymous and portal-specific rules match. Third, the settings rows
        /// of the article's author. Errors are logged and give false.
        /// </summary>
        public static bool HasRegistrationPermissionsByArtilcePermissions(int PortalID, int ArticleID, int UserID)
        {
            bool HasPermission = false;
            try
            {
                string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The first branch also accepts settings rows with PortalID -1 and ModuleID
                    // -1, so those rows apply to every portal. Because UNION removes duplicates
                    // from a single bit column, at most two distinct rows come back, one true and
                    // one false.
                    using (SqlCommand command = new SqlCommand("SELECT Prem_ViewEventRegistrations FROM " + OwnerPlusQualifier + "[PermissionSettings] INNER JOIN "
                        + OwnerPlusQualifier
                        + "[ArticlePermissions] ON [PermissionSettings].[PremissionSettingsID] = [ArticlePermissions].[PremissionSettingsID] "
                        + " INNER JOIN " + OwnerPlusQualifier + "[Users] ON [PermissionSettings].UserID = [Users].UserID "
                        + " WHERE ([PermissionSettings].PortalID = @PortalID OR ([PermissionSettings].PortalID = -1 AND [PermissionSettings].ModuleID = -1)) AND Art_ArticleID = @ArticleID AND ((Anonymous = 1 AND @UserID = -1) OR ((Anonymous = 0) AND (Users.UserID = @UserID))) "
                        + " UNION "
                        + " SELECT Prem_ViewEventRegistrations FROM " + OwnerPlusQualifier + "[Articles] INNER JOIN " + OwnerPlusQualifier + "Users ON " + OwnerPlusQualifier + "Users.UserID = " + OwnerPlusQualifier + "Articles.UserID, "
                        + "(SELECT Prem_ViewEventRegistrations FROM " + OwnerPlusQualifier + "[PermissionSettings] WHERE PortalID = @PortalID AND ModuleID = -1) AS PortalPermissions "
                        + " WHERE ArticleID = @ArticleID AND Published = 1 AND Deleted = 0 AND ((PortalSpecific = 0 AND " + OwnerPlusQualifier + "Users.UserID = @UserID) OR ((PortalSpecific = 1 OR Anonymous = 1) AND @UserID = -1)) "
                        + " UNION SELECT Prem_ViewEventRegistrations FROM " + OwnerPlusQualifier + "[Articles] "
                        + " INNER JOIN " + OwnerPlusQualifier + "[PermissionSettings] ON [PermissionSettings].UserID = [Articles].UserID "
                        + " WHERE [Articles].[PortalID] = @PortalID and (Articles.Anonymous = 1 OR (Articles.Anonymous = 0 AND [PermissionSettings].UserID = @UserID)) AND [ArticleID] = @ArticleID ORDER BY Prem_ViewEventRegistrations DESC", connection))
                    {
                        // UserID -1 stands for the unregistered visitor and selects the rows
                        // marked Anonymous in each branch.
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                        // ExecuteScalar takes the first column of the first row of the UNION only.
                        // The ORDER BY puts a true row first, so any source that grants the
                        // permission grants it. With no rows the cast of null throws, which is
                        // caught and yields false.
                        HasPermission = (bool)command.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.HasRegistrationPermissionsByArtilcePermissions", 1, PortalSettings.Current);
            }
            return HasPermission;
        }

        /// <summary>
        /// The document download version of the article check. Admins return true before any query
        /// runs. Everyone else goes through the same three UNION sources as
        /// HasRegistrationPermissionsByArtilcePermissions, reading Prem_DocumentDownload instead.
        /// Exceptions, including the empty result, are logged and give false.
        /// </summary>
        public static bool HasDocumentDownloadPermissionsByArtilcePermissions(int PortalID, int ArticleID, int UserID, bool isAdmin)
        {
            bool HasPermission = false;

            // This early return happens outside the try block, so admins never touch the database
            // and never reach the logging path.
            if (isAdmin) return true;

            try
            {
                string OwnerPlusQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The three branches match the registration check except for the column they
                    // read. A change to the rules in one method usually belongs in the other as
                    // well.
                    using (SqlCommand command = new SqlCommand("SELECT Prem_DocumentDownload FROM " + OwnerPlusQualifier + "[PermissionSettings] INNER JOIN "
                        + OwnerPlusQualifier
                        + "[ArticlePermissions] ON [PermissionSettings].[PremissionSettingsID] = [ArticlePermissions].[PremissionSettingsID] "
                        + " INNER JOIN " + OwnerPlusQualifier + "[Users] ON [PermissionSettings].UserID = [Users].UserID "
                        + " WHERE ([PermissionSettings].PortalID = @PortalID OR ([PermissionSettings].PortalID = -1 AND [PermissionSettings].ModuleID = -1)) AND Art_ArticleID = @ArticleID AND ((Anonymous = 1 AND @UserID = -1) OR ((Anonymous = 0) AND (Users.UserID = @UserID))) "
                        + " UNION "
                        + " SELECT Prem_DocumentDownload FROM " + OwnerPlusQualifier + "[Articles] INNER JOIN " + OwnerPlusQualifier + "[Users] ON " + OwnerPlusQualifier 
                        + "[Users].UserID = " + OwnerPlusQualifier + "[Articles].UserID, "
                        + "(SELECT Prem_DocumentDownload FROM " + OwnerPlusQualifier + "[PermissionSettings] WHERE PortalID = @PortalID AND ModuleID = -1) AS PortalPermissions "
                        + " WHERE ArticleID = @ArticleID AND Published = 1 AND Deleted = 0 AND ((PortalSpecific = 0 AND " + OwnerPlusQualifier + "Users.UserID = @UserID) OR ((PortalSpecific = 1 OR Anonymous = 1) AND @UserID = -1)) "
                        + " UNION SELECT Prem_DocumentDownload FROM " + OwnerPlusQualifier + "[Articles] "
                        + " INNER JOIN " + OwnerPlusQualifier + "[PermissionSettings] ON [PermissionSettings].UserID = [Articles].UserID "
                        + " WHERE [Articles].[PortalID] = @PortalID and (Articles.Anonymous = 1 OR (Articles.Anonymous = 0 AND [PermissionSettings].UserID = @UserID)) AND [ArticleID] = @ArticleID ORDER BY Prem_DocumentDownload DESC", connection))
                    {
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                        // Only the first row of the UNION decides the answer, and the ORDER BY
                        // puts a true row first, so any source that grants it wins. No rows means
                        // the null cast throws, and the catch turns that into false.
                        HasPermission = (bool)command.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "PermissionsDB.HasDocumentDownloadPermissionsByArtilcePermissions", 1, PortalSettings.Current);
            }
            return HasPermission;
        }
    }
}
