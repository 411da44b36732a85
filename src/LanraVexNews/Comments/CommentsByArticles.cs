/*
 * Builds the query parameters for one page of recent article comments from the widget settings,
 * the module settings and the current user's permissions. It runs the query through a shared
 * repository and then sets the tab and module that each comment's article link opens in. All the
 * work happens in the constructor. The parameters are set first. The repository call then receives
 * the whole instance, so it can read sqlParams and write the results. Link targets are resolved
 * from the returned list only after that call.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Widgets.RecentComments;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.Comments
{
    /// <summary>
    /// Results are ready as soon as the constructor returns; there is no separate load call.
    /// </summary>
    public class CommentsByArticles : ICommentsPage
    {
        /// <summary>
        /// Static, so one repository instance is shared by every CommentsByArticles object.
        /// </summary>
        private static readonly IRecentCommentsRepository RecentCommentsRepository = new RecentCommentsDB();
        /// <summary>
        /// Built once in the constructor; the repository reads it when it is handed this instance.
        /// </summary>
        public readonly SqlParams_Articles sqlParams;

        #region Public Properties
        // Output
        public int AllCount { get; set; }

        public List<RecentComment> RecentCommentList { get; set; }
        #endregion

        #region Constructor
        public CommentsByArticles(PortalSettings portalSettings, UserInfo userInfo, RecentCommentsSettings recentCommentsSettings, SettingsController.NewsModuleSettings newsModuleSettings, PermissionsController.Permissions permissions, int contentPage)
        {
            this.sqlParams = new SqlParams_Articles(portalSettings, userInfo);

            // Visibility
            this.sqlParams.ModuleId = recentCommentsSettings.ModuleId;
            this.sqlParams.CommentsSelectType = recentCommentsSettings.CommentsSelectType;

            // Pagination
            if (contentPage < 1) contentPage = 1;
            // Page numbers below 1 are treated as the first page. Rows are 1-based and inclusive:
            // with 10 items per page, page 3 gives ItemsFrom 21 and ItemsTo 30, and page 1 gives 1
            // to 10.
            this.sqlParams.ItemsFrom = recentCommentsSettings.ItemsPerPage * (contentPage - 1) + 1;
            this.sqlParams.ItemsTo = recentCommentsSettings.ItemsPerPage * contentPage;

            // Filter
            this.sqlParams.NewsFilterCategories = string.Empty;
            // Text filters are set to empty strings rather than left null, and the search type is
            // fixed at 3.
            this.sqlParams.NewsFilterAuthors = string.Empty;
            this.sqlParams.NewsFilterGroups = string.Empty;
            this.sqlParams.CFGeneratedSQL = string.Empty;
            this.sqlParams.SimpleSearchFindCondition = string.Empty;
            this.sqlParams.SysDatesWhereCondition = string.Empty;
            this.sqlParams.SimpleSearchType = 3;

            // AutoAddChildCategories is checked first, so it wins over ShowAllCategories when both
            // are on.
            if (recentCommentsSettings.AutoAddChildCategories)
            {
                // show all categories selected. We are adding all child categories to the list of shown categories
                this.sqlParams.CategoryFilterType = 2;
            }
            else if (recentCommentsSettings.ShowAllCategories)
            {
                // show all categories selected
                this.sqlParams.CategoryFilterType = 0;
            }
            else
            {
                // only selected categories
                this.sqlParams.CategoryFilterType = 1;
            }

            // General Settings
            this.sqlParams.EditOnlyAsOwner = newsModuleSettings.UserCanEditOnlyTheirArticles;
            this.sqlParams.FillterSettingsSource = false;

            // only for articles and events
            this.sqlParams.ShowAllAuthors = recentCommentsSettings.DisplayAllAuthors;

            // Article, tag and featured filtering are switched off for this listing.
            this.sqlParams.FilterByArticles = false;
            this.sqlParams.FilterByTags = false;
            this.sqlParams.Featured = false;
            this.sqlParams.IsSocialInstance = recentCommentsSettings.IsSocialInstance;
            // this.sqlParams.LocaleCode is set in the constructor of SqlParams_Articles
            this.sqlParams.Perm_EditAllCategores = permissions.AddArticleToAll;
            this.sqlParams.Perm_ViewAllCategores = permissions.ShowAllCategories;
            this.sqlParams.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;
            this.sqlParams.UserCanApprove = permissions.ApproveArticles;

            // Hiding unlocalized items only takes effect when LocaleCode was set. The
            // SqlParams_Articles constructor sets it only for a non-default culture on a portal
            // with several locales.
            this.sqlParams.HideUnlocalizedItems = !string.IsNullOrEmpty(this.sqlParams.LocaleCode) && recentCommentsSettings.HideUnlocalizedItems;

            #region PORTAL SHARING
            this.sqlParams.IsPortalSharing = recentCommentsSettings.IsPortalSharing;
            #endregion PORTAL SHARING

            this.sqlParams.QueryPermissionsPerArticles = newsModuleSettings.QueryPermissionsPerArticles;
            this.sqlParams.QueryModulePermissions = newsModuleSettings.QueryModulePermissions;

            // =======================
            // Get Comments
            // =======================
            RecentCommentsRepository.GetReacentComments(this);

            // The repository call must leave RecentCommentList set, since it is read here. An
            // empty list skips link resolution.
            if (RecentCommentList.Count > 0)
            {
                // set article links
                WhereToOpen whereToOpen;
                // This branch tests ShowAllCategories alone, so with AutoAddChildCategories on and
                // ShowAllCategories off, the per-article lookup below is used.
                if (recentCommentsSettings.ShowAllCategories)
                {
                    // no need to check every article, because they can live in any category that the module shows
                    foreach (RecentComment comment in RecentCommentList)
                    {
                        comment.ArticleLink.LinkTabId = recentCommentsSettings.OpenInTabId;
                        comment.ArticleLink.LinkModuleId = recentCommentsSettings.OpenInModuleId;
                    }
                }
                else
                {
                    // each article can belong to different categories and to a module instance that are in different pages and in different portal instances. We have to check all
                    foreach (RecentComment comment in RecentCommentList)
                    {
                        // One settings lookup per comment picks where that article opens. It uses
                        // the article id, the portal, the widget's configured tab and module, and
                        // this module's id.
                        whereToOpen = SettingsDB.GetWhereToOpen(comment.ArticleID, portalSettings.PortalId, recentCommentsSettings.OpenInTabId, recentCommentsSettings.OpenInModuleId, recentCommentsSettings.ModuleId);
                        comment.ArticleLink.LinkTabId = whereToOpen.TabId;
                        comment.ArticleLink.LinkModuleId = whereToOpen.ModuleId;
                    }
                }
            }
        }
        #endregion
    }
    #pragma warning restore 1591
}
