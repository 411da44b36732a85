/*
 * Assembles a query parameter object for a page of news articles and returns whatever
 * NewsDataDB.GetAllContentListData produces for it. The values come from the module settings, the
 * user's permissions and the requested item range, plus instance state on the partial class:
 * objPortalSettings, objCurrentUser, strLocale and DaylightSavingTime. That state must be set
 * before the method is called. Branches decide the category filter type and which ordering fields
 * are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using QQKYBPFMK8s7faZhd6;
using System.Data.SqlClient;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Search;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class NewsDataController
    {
        #region "Data"

        #region "Articles - List"

        /// <summary>
        /// itemsFrom and itemsTo are copied to ItemsFrom and ItemsTo unchanged, with no range
        /// checks here.
        /// </summary>
        public NewsArticles NewsArticlesForDisplayListFilterByArticleIDs(int PortalID, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions,
                                                                         int itemsFrom, int itemsTo)
        {
            var data = new Params_GetAllContent(this.objPortalSettings, this.objCurrentUser);
            //category filter
            if (NewsSettings.AutoAddChildCategories)
            {
                // AutoAddChildCategories is checked before ShowAllCategories, so when both are
                // true the type is 2, not 0.
                data.CategoryFilterType = 2;
            }
            else if (NewsSettings.ShowAllCategories)
            {
                data.CategoryFilterType = 0;
            }
            else
            {
                data.CategoryFilterType = 1;
            }

            data.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            data.FillterSettingsSource = NewsSettings.ArticlePMSource;
            data.ShowAllAuthors = NewsSettings.ShowAllAuthors;
            data.FilterByArticles = NewsSettings.FilterByArticleID;
            // Group and user filters are always 0 in this listing, whatever the settings hold.
            data.FilterByDNNGroupID = 0;
            data.FilterByDNNUserID = 0;
            data.FilterByTags = NewsSettings.FilterByTags;
            data.Featured = NewsSettings.FeaturedArticles;
            if (NewsSettings.FeaturedOnTop)
            {
                // FirstOrderBy is set only when FeaturedOnTop is true; otherwise it keeps the
                // value the constructor gave it.
                data.FirstOrderBy = AjL7UYIEu5oa05paU3.ssU9ILleUQ(313786);
            }
            data.IsSocialInstance = NewsSettings.IsSocialInstance;
            data.ItemsFrom = itemsFrom;
            data.ItemsTo = itemsTo;
            data.LocaleCode = this.strLocale;
            data.ModuleID = NewsSettings.ModuleID;
            //orderby
            if (NewsSettings.OrderByCustomFieldID.HasValue)
            {
                // A custom field order takes precedence over OrderPosts, and the column name is
                // cleared so only the field id drives sorting.
                data.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                data.OrderByColumnName = string.Empty;
                data.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else if (NewsSettings.OrderPosts != null && NewsSettings.OrderPosts.Contains(AjL7UYIEu5oa05paU3.ssU9ILleUQ(827900)))
            {
                // When OrderPosts contains the given text, a fixed column is used and the
                // direction is blanked, so OrderPostsType is ignored.
                data.OrderByColumnName = AjL7UYIEu5oa05paU3.ssU9ILleUQ(827916);
                data.OrderByDirection = string.Empty;
            }
            else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
            {
                // A null OrderPosts skips the branch above and lands here with the default column.
                data.OrderByColumnName = AjL7UYIEu5oa05paU3.ssU9ILleUQ(313704);
                data.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else
            {
                // Any other OrderPosts value is passed through verbatim as the column name.
                data.OrderByColumnName = NewsSettings.OrderPosts;
                data.OrderByDirection = NewsSettings.OrderPostsType;
            }
            data.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            data.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            data.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            data.UserCanApprove = UserPermissions.ApproveArticles;
            // With an empty locale this is false even if the setting is on.
            data.HideUnlocalizedItems = !string.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
            data.DaylightSavingTime = this.DaylightSavingTime;
            data.IsPortalSharing = NewsSettings.IsPortalSharing;
            data.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            data.QueryModulePermissions = NewsSettings.QueryModulePermissions;

            return NewsDataDB.GetAllContentListData(data, this.objPortalSettings);
        }

        #endregion

        #endregion
    }
}
