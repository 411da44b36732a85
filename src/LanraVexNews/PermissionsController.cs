/*
 * Works out the news module's permission set for a portal, module and user, and passes edits to
 * role, user and category permissions straight through to PermissionsDB. The settings-based
 * GetPermissions overload returns an empty Permissions when there are no module settings. For
 * anonymous users (UserID -1) it serves results from the DataCache, keyed per portal or per
 * module; everyone else goes through an uncached lookup. The id-based overload gives super users
 * every flag without reading the database, loads admins from the database and then widens their
 * flags and clears their limits, and returns the stored permissions unchanged for everyone else.
 * When a portal-wide source is selected, ModuleID is passed as null, so lookups and cache keys are
 * per portal rather than per module.
 */
using DotNetNuke.Entities.Host;
using System;
using System.Data;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed class PermissionsController
    {
        [Serializable()]
        public sealed class DashBoardPermissions
        {
            public DashBoardPermissions()
            { }

            public bool HasEditCategories { get; set; }
            public bool ExistsEventWithRegistration { get; set; }
        }

        [Serializable()]
        public sealed class Permissions : System.ICloneable
        {
            /// <summary>
            /// For the anonymous id -1, only DocumentDownload is switched on. Every other flag
            /// starts false and every limit starts null.
            /// </summary>
            public Permissions(int userID)
            {
                UserID = userID;
                if (UserID == -1)
                {
                    DocumentDownload = true;
                }
            }

            /// <summary>
            /// Leaves every flag false, PortalID and UserID at 0, and every nullable member null.
            /// GetPermissions returns this shape when the module settings are missing.
            /// </summary>
            public Permissions()
            { }

            public int PremissionSettingsID { get; set; }
            public int PortalID { get; set; }
            /// <summary>
            /// Null means the permissions were resolved for the whole portal rather than for one
            /// module. The super-user path copies a module id here only when one was given.
            /// </summary>
            public int? ModuleID { get; set; }
            public int? RoleID { get; set; }
            public int UserID { get; set; }
            public bool ApproveArticles { get; set; }
            public bool DocumentUpload { get; set; }
            public bool DocumentDownload { get; set; }
            public bool AddEditCategories { get; set; }
            public bool AllowToComment { get; set; }
            public bool ApproveComments { get; set; }
            public bool ViewPaidContent { get; set; }
            public bool ShowSharedGallery { get; set; }
            public bool ShowCustomGallery { get; set; }
            public bool AddPerArticle { get; set; }
            public bool PostToSocialNetwork { get; set; }
            public bool AddArticleToAll { get; set; }
            public bool ShowAllCategories { get; set; }
            public bool AddCustomFields { get; set; }
            public bool ShowCustomFields { get; set; }

            //ADD A ARTICLE
            public bool SubTitle { get; set; }
            public bool SEO { get; set; }
            public bool Summary { get; set; }
            public bool Text { get; set; }
            public bool Page { get; set; }
            public bool File { get; set; }
            public bool Link { get; set; }
            public bool None { get; set; }
            public bool Tags { get; set; }
            public bool ArticleGallery { get; set; }
            public bool GoogleMap { get; set; }
            public bool Events { get; set; }
            public bool Featured { get; set; }
            public bool PublishExpire { get; set; }
            public bool ChangeTemplate { get; set; }
            public bool ContactEmail { get; set; }
            public bool AuthorAlias { get; set; }
            public bool AllowComments { get; set; }
            public bool CustomFields { get; set; }
            public bool Links { get; set; }
            public bool EnabledEventRegistration { get; set; }
            public bool EventRegistration { get; set; }

            /// <summary>
            /// The admin path in GetPermissions resets all nine of these limits to null, whatever
            /// the database held.
            /// </summary>
            public int? ArticleLimit { get; set; }
            public int? ImageLimit { get; set; }
            public int? VideoLimit { get; set; }
            public int? AudioLimit { get; set; }
            public int? DocumentLimit { get; set; }
            public int? LinkLimit { get; set; }
            public int? TagLimit { get; set; }
            public int? CategoryLimit { get; set; }
            public int? ExpireDateLimit { get; set; }

            /// <summary>
            /// MemberwiseClone is enough for a full copy because every member is a value type.
            /// Cached results from GetPermissions are returned as stored, so a caller that changes
            /// a result can work on a clone instead.
            /// </summary>
            public Permissions Clone()
            { return (Permissions)MemberwiseClone(); }

            /// <summary>
            /// Satisfies the untyped ICloneable contract by forwarding to the typed Clone above.
            /// </summary>
            object System.ICloneable.Clone()
            { return Clone(); }

            /// <summary>
            /// Switches on all 22 article-field flags of the instance passed in, not of the
            /// instance the method is called on.
            /// </summary>
            public void PermissionsPerArticle(Permissions Permissions)
            {
                Permissions.SubTitle = true;
                Permissions.SEO = true;
                Permissions.Summary = true;
                Permissions.Text = true;
                Permissions.Page = true;
                Permissions.File = true;
                Permissions.Link = true;
                Permissions.None = true;
                Permissions.Tags = true;
                Permissions.ArticleGallery = true;
                Permissions.GoogleMap = true;
                Permissions.Events = true;
                Permissions.Featured = true;
                Permissions.PublishExpire = true;
                Permissions.ChangeTemplate = true;
                Permissions.ContactEmail = true;
                Permissions.AuthorAlias = true;
                Permissions.AllowComments = true;
                Permissions.CustomFields = true;
                Permissions.Links = true;
                Permissions.EnabledEventRegistration = true;
                Permissions.EventRegistration = true;
            }
        }

        /// <summary>
        /// Plain role-and-portal id pair, stored in private backing fields.
        /// </summary>
        public sealed class NewsPortalRoles
        {
            private int roleid;
            private int portalid;

            public int RoleID { get { return roleid; } set { roleid = value; } }
            public int PortalID { get { return portalid; } set { portalid = value; } }
        }

        public Permissions GetPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo, SettingsController.NewsModuleSettings newsModuleSettings)
        {
            // Defaults to the cached path, which only takes effect for anonymous users.
            return GetPermissions(portalSettings, userInfo, newsModuleSettings, true);
        }
        public Permissions GetPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo, SettingsController.NewsModuleSettings newsModuleSettings, bool cached)
        {
            //CHECK IF NEWS MODULE IN THAT PORTAL EXISTS
            if (newsModuleSettings == null)
            {
                // Without module settings there is no module to read, so the caller gets the
                // all-false instance from the parameterless constructor.
                return new Permissions();
            }

            // Only anonymous results are cached. They are the same for every visitor, whereas
            // signed-in results depend on the individual user id.
            if (userInfo.UserID == -1)
            {
                // If cached is false, an anonymous user falls through to the uncached lookup at
                // the end of the method.
                if (cached)
                {
                    if (newsModuleSettings.PermissionsPMSource)
                    {
                        // One entry per portal; for example, portal 3 gives the key
                        // "edsNews-3-AllSettingsModule".
                        var cacheKey = "edsNews-" + portalSettings.PortalId + "-AllSettingsModule";
                        var obj = DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                        if (obj == null)
                        {
                            // A null ModuleID asks for the portal-wide permissions.
                            var perms = GetPermissions(portalSettings.PortalId, null, userInfo, portalSettings);
                            edsCacheManager.SetCache(cacheKey, perms);
                            return perms;
                        }
                        // The "as" cast yields null if something other than a Permissions instance
                        // is stored under this key.
                        return obj as Permissions;
                    }

                    // One entry per portal and module pair; for example, portal 3 with module 412
                    // gives "edsNews-3-Settings_412-ByMod".
                    var cacheKeyMod = "edsNews-" + portalSettings.PortalId + "-Settings_" + newsModuleSettings.ModuleID + "-ByMod";
                    var objMod = DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKeyMod);
                    if (objMod == null)
                    {
                        var perms = GetPermissions(portalSettings.PortalId, newsModuleSettings.ModuleID, userInfo, portalSettings);
                        edsCacheManager.SetCache(cacheKeyMod, perms);
                        return perms;
                    }
                    return objMod as Permissions;
                }
            }

            // Reached by signed-in users, and by anonymous users when cached is false. The lookup
            // is portal-wide when PermissionsPMSource is set and per module otherwise.
            return userInfo.UserID != -1
                ? GetPermissions(portalSettings.PortalId, newsModuleSettings.PermissionsPMSource ? (int?)null : newsModuleSettings.ModuleID, userInfo, portalSettings)
                : GetPermissions(portalSettings.PortalId, newsModuleSettings.PermissionsPMSource ? (int?)null : newsModuleSettings.ModuleID, userInfo, portalSettings);
        }
        public Permissions GetPermissions(int PortalID, int? ModuleID, DotNetNuke.Entities.Users.UserInfo ui, DotNetNuke.Entities.Portals.PortalSettings _ps)
        {
            // Turns the user object into three plain values: its id, its super-user flag, and
            // whether it belongs to the portal's administrator role, found by role name.
            return GetPermissions(PortalID, ModuleID, ui.UserID, ui.IsSuperUser, ui.IsInRole(_ps.AdministratorRoleName));
        }
        public Permissions GetPermissions(int PortalID, int? ModuleID, int UserID, bool IsSuperUser, bool IsInAdminRole)
        {
            // Precedence runs super user first, then admin role, then the stored permissions. A
            // super user who is also an admin therefore takes this branch.
            if (IsSuperUser)
            {
                // Built in memory with no database read. UserID stays 0 and every limit stays
                // null.
                var allPermissionsPortal = new Permissions();
                allPermissionsPortal.PortalID = PortalID;
                if (ModuleID.HasValue)
                {
                    allPermissionsPortal.ModuleID = ModuleID;
                }
                allPermissionsPortal.ApproveArticles = true;
                allPermissionsPortal.DocumentUpload = true;
                allPermissionsPortal.DocumentDownload = true;
                allPermissionsPortal.AddEditCategories = true;
                allPermissionsPortal.AllowToComment = true;
                allPermissionsPortal.ApproveComments = true;
                allPermissionsPortal.ViewPaidContent = true;
                allPermissionsPortal.ShowSharedGallery = true;
                allPermissionsPortal.ShowCustomGallery = true;
                allPermissionsPortal.AddPerArticle = true;
                allPermissionsPortal.PostToSocialNetwork = true;
                allPermissionsPortal.AddArticleToAll = true;
                allPermissionsPortal.ShowAllCategories = true;
                allPermissionsPortal.AddCustomFields = true;
                allPermissionsPortal.ShowCustomFields = true;
                allPermissionsPortal.SubTitle = true;
                allPermissionsPortal.SEO = true;
                allPermissionsPortal.Summary = true;
                allPermissionsPortal.Text = true;
                allPermissionsPortal.Page = true;
                allPermissionsPortal.File = true;
                allPermissionsPortal.Link = true;
                allPermissionsPortal.None = true;
                allPermissionsPortal.Tags = true;
                allPermissionsPortal.ArticleGallery = true;
                allPermissionsPortal.GoogleMap = true;
                allPermissionsPortal.Events = true;
                allPermissionsPortal.Featured = true;
                allPermissionsPortal.PublishExpire = true;
                allPermissionsPortal.ChangeTemplate = true;
                allPermissionsPortal.ContactEmail = true;
                allPermissionsPortal.AuthorAlias = true;
                allPermissionsPortal.AllowComments = true;
                allPermissionsPortal.CustomFields = true;
                allPermissionsPortal.Links = true;
                allPermissionsPortal.EnabledEventRegistration = true;
                allPermissionsPortal.EventRegistration = true;
                return allPermissionsPortal;
            }
            if (IsInAdminRole)
            {
                // Admins start from their stored permissions. Flags not forced below, such as
                // DocumentUpload or the gallery and article-field flags, keep their stored values.
                var allPermissionsByAdmin = PermissionsDB.GetPermissions(PortalID, ModuleID, UserID);

                allPermissionsByAdmin.ApproveArticles = true;
                allPermissionsByAdmin.ViewPaidContent = true;
                allPermissionsByAdmin.DocumentDownload = true;
                allPermissionsByAdmin.AllowToComment = true;
                allPermissionsByAdmin.ShowAllCategories = true;
                allPermissionsByAdmin.AddArticleToAll = true;
                allPermissionsByAdmin.ApproveComments = true;
                allPermissionsByAdmin.AddEditCategories = true;
                allPermissionsByAdmin.EventRegistration = true;

                // Clearing every limit means no stored quota carries over to admins.
                allPermissionsByAdmin.ArticleLimit = null;
                allPermissionsByAdmin.ImageLimit = null;
                allPermissionsByAdmin.VideoLimit = null;
                allPermissionsByAdmin.AudioLimit = null;
                allPermissionsByAdmin.DocumentLimit = null;
                allPermissionsByAdmin.LinkLimit = null;
                allPermissionsByAdmin.TagLimit = null;
                allPermissionsByAdmin.CategoryLimit = null;
                allPermissionsByAdmin.ExpireDateLimit = null;

                return allPermissionsByAdmin;
            }
            // Users who are neither super users nor admins get the database result unchanged.
            return PermissionsDB.GetPermissions(PortalID, ModuleID, UserID);
        }

        public DataSet GetShowCategories(int PortalID, bool PortalSettings, int? ModuleID, int UserID)
        {
            // Selecting portal-wide settings drops the module, so categories are read for the
            // whole portal.
            if (PortalSettings)
            {
                ModuleID = null;
            }

            return PermissionsDB.GetShowCategoriesByPermissions(PortalID, ModuleID, UserID);
        }

        /// <summary>
        /// Static, unlike the other members, so it can be called without an instance. ModuleID is
        /// dropped for portal-wide settings, as in GetShowCategories.
        /// </summary>
        public static DashBoardPermissions GetCanAddEditArticles(int PortalID, bool PortalSettings, int? ModuleID, int UserID, bool IsAdminOrSuperUser, bool AddArticleToAll, bool UserCanEditOnlyTheirArticles)
        {
            if (PortalSettings)
            {
                ModuleID = null;
            }
            if (UserID == -1)
            {
                // A null ModuleID is replaced by 0 so the key always ends in a number; for
                // example, portal 3 with portal-wide settings gives
                // "edsNews-3-DashboardSettings_0".
                var cacheKey = string.Concat("edsNews-", PortalID, "-DashboardSettings_", ModuleID.HasValue ? ModuleID : (int?)0);
                var result = DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey) as DashBoardPermissions;
                // A cache miss, or an entry of another type, triggers a fresh database read that
                // is then stored under the same key.
                if (result == null)
                {
                    result = PermissionsDB.GetCanAddEditArticles(PortalID, ModuleID, UserID, IsAdminOrSuperUser, AddArticleToAll, UserCanEditOnlyTheirArticles);
                    edsCacheManager.SetCache(cacheKey, result);
                }
                return result;
            }
            // Signed-in users are always read straight from the database.
            return PermissionsDB.GetCanAddEditArticles(PortalID, ModuleID, UserID, IsAdminOrSuperUser, AddArticleToAll, UserCanEditOnlyTheirArticles);
        }

        public bool HasUserEditPermissionsByArticleID(int PortalID, int ModuleID, int UserID, int ArticleID, bool Perm_EditAllCategores, bool AdminOrSuperUser, bool EditOnlyAsOwner, bool PermissionSettingsSource)
        {
            // Each argument is forwarded as given; the ownership, category, admin and source flags
            // are all decided in PermissionsDB.
            return PermissionsDB.HasUserEditPermissionsByArticleID(PortalID, ModuleID, UserID, ArticleID, Perm_EditAllCategores, AdminOrSuperUser, EditOnlyAsOwner, PermissionSettingsSource);
        }

        public DataSet GetRolePermissionAndUnregistredsSettings(Int32 PortalID, Int32? ModuleID, Int32 AdminRoleID, bool CustomRoles)
        {
            // AdminRoleID and CustomRoles are passed through as given; PermissionsDB decides which
            // roles are included.
            return PermissionsDB.GetRolePermissionAndUnregistredsSettings(PortalID, ModuleID, AdminRoleID, CustomRoles);
        }

        public DataSet GetPremissionsForUsers(Int32 PortalID, Int32? ModuleID)
        {
            return PermissionsDB.GetPremissionsForUsers(PortalID, ModuleID);
        }

        /// <summary>
        /// Returns the Int32 that PermissionsDB.InsertUpdateRolesPermission produces for the saved
        /// role permissions.
        /// </summary>
        public Int32 InsertUpdateRolesPermission(Permissions permissions)
        {
            return PermissionsDB.InsertUpdateRolesPermission(permissions);
        }

        /// <summary>
        /// Adds one category to a role's show list, keyed by the permission-settings id and the
        /// category id.
        /// </summary>
        public void InsertRoleShowCategoryPermission(Int32 PremissionSettingsID, Int32 CategoryID)
        {
            PermissionsDB.InsertRoleShowCategoryPermission(PremissionSettingsID, CategoryID);
        }

        public void DeleteRoleShowCategoryPermission(Int32 PremissionSettingsID)
        {
            PermissionsDB.DeleteRoleShowCategoryPermission(PremissionSettingsID);
        }

        /// <summary>
        /// Adds one category to a role's add-to list, keyed by the permission-settings id and the
        /// category id.
        /// </summary>
        public void InsertRoleAddToCategoryPermission(Int32 PremissionSettingsID, Int32 CategoryID)
        {
            PermissionsDB.InsertRoleAddToCategoryPermission(PremissionSettingsID, CategoryID);
        }

        public void DeleteRoleAddToCategoryPermission(Int32 PremissionSettingsID)
        {
            PermissionsDB.DeleteRoleAddToCategoryPermission(PremissionSettingsID);
        }

        /// <summary>
        /// Returns the Int32 that PermissionsDB.InsertUpdateUserPermission produces for the saved
        /// user permissions.
        /// </summary>
        public Int32 InsertUpdateUserPremissions(Permissions permissions)
        {
            return PermissionsDB.InsertUpdateUserPermission(permissions);
        }

        /// <summary>
        /// Adds one category to a user's show list, keyed by the same id pair as the role version.
        /// </summary>
        public void InsertUserShowCategoryPermission(Int32 PremissionSettingsID, Int32 CategoryID)
        {
            PermissionsDB.InsertUserShowCategoryPermission(PremissionSettingsID, CategoryID);
        }

        public void DeleteUserShowCategoryPermission(Int32 PremissionSettingsID)
        {
            PermissionsDB.DeleteUserShowCategoryPermission(PremissionSettingsID);
        }

        /// <summary>
        /// Adds one category to a user's add-to list, keyed by the permission-settings id and the
        /// category id.
        /// </summary>
        public void InsertUserAddToCategoryPermission(Int32 PremissionSettingsID, Int32 CategoryID)
        {
            PermissionsDB.InsertUserAddToCategoryPermission(PremissionSettingsID, CategoryID);
        }

        public void DeleteUserAddToCategoryPermission(Int32 PremissionSettingsID)
        {
            PermissionsDB.DeleteUserAddToCategoryPermission(PremissionSettingsID);
        }

        public void DeleteSocialGroupsIfExist()
        {
            // Takes no portal or module argument and forwards the call directly.
            PermissionsDB.DeleteSocialGroupsIfExist();
        }
    }
}
