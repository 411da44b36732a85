/*
 * Builds one page of recent comments for a news module. The constructor turns widget, module and
 * permission settings into a SqlParams_Events object, then passes the whole instance to a
 * repository shared by every instance. It then sets where each returned comment's article link
 * opens. The list must already be assigned when that call returns, because the constructor reads
 * RecentCommentList straight afterwards. All the work runs in the constructor, so each page needs
 * a new instance.
 */
namespace EvriRen.Modules.LanraVexNews.Comments
{
    using EvriRen.Modules.LanraVexNews.Widgets.RecentComments;
    using System;
    using System.Collections.Generic;

    public class CommentsByAllContent : ICommentsPage
    {
        /// <summary>
        /// Created once in the static constructor and shared by every instance, so each page load
        /// queries through the same RecentCommentsDB object.
        /// </summary>
        private static readonly IRecentCommentsRepository recentCommentsRepository;
        /// <summary>
        /// Holds the full query description. It is public so the repository, which receives this
        /// object, can read the paging and filter values.
        /// </summary>
        public readonly SqlParams_Events sqlParams;
        private int allCount;
        /// <summary>
        /// Assigned through the RecentCommentList property, which the repository reaches through
        /// the ICommentsPage interface.
        /// </summary>
        private List<RecentComment> recentCommentList;

        public int AllCount
        {
            get
            {
                return allCount;
            }
            set
            {
                allCount = value;
            }
        }

        public List<RecentComment> RecentCommentList
        {
            get
            {
                return recentCommentList;
            }
            set
            {
                recentCommentList = value;
            }
        }

        static CommentsByAllContent() {
            recentCommentsRepository = new RecentCommentsDB();
        }

        public CommentsByAllContent(DotNetNuke.Entities.Portals.PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo, RecentCommentsSettings recentCommentsSettings, SettingsController.NewsModuleSettings newsModuleSettings, PermissionsController.Permissions permissions, int contentPage)
        {
            WhereToOpen whereToOpen;
            this.sqlParams = new SqlParams_Events(portalSettings, userInfo)
            {
                ModuleId = recentCommentsSettings.ModuleId,
                CommentsSelectType = recentCommentsSettings.CommentsSelectType
            };
            // Page numbers below 1 count as page 1, so page 0 or a negative page still gives rows
            // 1 to ItemsPerPage.
            if (contentPage < 1)
            {
                contentPage = 1;
            }
            // Rows are numbered from 1 and the range includes both ends. With 10 items per page,
            // page 3 gives ItemsFrom 21 and ItemsTo 30.
            this.sqlParams.ItemsFrom = (recentCommentsSettings.ItemsPerPage * (contentPage - 1)) + 1;
            this.sqlParams.ItemsTo = recentCommentsSettings.ItemsPerPage * contentPage;
            // Category, author, group, custom-field and search filters are set empty, so only the
            // settings below narrow the result.
            this.sqlParams.NewsFilterCategories = string.Empty;
            this.sqlParams.NewsFilterAuthors = string.Empty;
            this.sqlParams.NewsFilterGroups = string.Empty;
            this.sqlParams.CFGeneratedSQL = string.Empty;
            this.sqlParams.SimpleSearchFindCondition = string.Empty;
            this.sqlParams.SysDatesWhereCondition = string.Empty;
            this.sqlParams.SimpleSearchType = new byte?(3);
            // AutoAddChildCategories is checked first, so it wins even when ShowAllCategories is
            // also set.
            if (recentCommentsSettings.AutoAddChildCategories)
            {
                this.sqlParams.CategoryFilterType = 2;
            }
            else if (recentCommentsSettings.ShowAllCategories)
            {
                this.sqlParams.CategoryFilterType = 0;
            }
            else
            {
                this.sqlParams.CategoryFilterType = 1;
            }
            this.sqlParams.EditOnlyAsOwner = newsModuleSettings.UserCanEditOnlyTheirArticles;
            this.sqlParams.FillterSettingsSource = false;
            this.sqlParams.ShowAllAuthors = recentCommentsSettings.DisplayAllAuthors;
            this.sqlParams.FilterByArticles = false;
            this.sqlParams.FilterByTags = false;
            this.sqlParams.IsSocialInstance = recentCommentsSettings.IsSocialInstance;
            this.sqlParams.Perm_EditAllCategores = permissions.AddArticleToAll;
            this.sqlParams.Perm_ViewAllCategores = permissions.ShowAllCategories;
            this.sqlParams.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;
            this.sqlParams.UserCanApprove = permissions.ApproveArticles;
            // Hiding unlocalized items applies only when the query already has a locale code; with
            // no locale the setting is ignored.
            this.sqlParams.HideUnlocalizedItems = !string.IsNullOrEmpty(this.sqlParams.LocaleCode) && recentCommentsSettings.HideUnlocalizedItems;
            this.sqlParams.RestrictionByDateRange = recentCommentsSettings.RestrictionByDateRange;
            int? filterByEventsLimitByDays = recentCommentsSettings.FilterByEventsLimitByDays;
            // A day limit applies only when a day count is set. If LimitToNumberOfDaysInPast has
            // no count, or the filter is any other type except past-only, EventsDateRangeType
            // keeps the value SqlParams_Events gave it.
            if (recentCommentsSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast && filterByEventsLimitByDays.HasValue)
            {
                this.sqlParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                this.sqlParams.StartDate = new DateTime?(CommonHelper.DateTimeHelper.CreateStartDate(filterByEventsLimitByDays.Value, portalSettings, new int?()));
            }
            else if (recentCommentsSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                this.sqlParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
            }

            this.sqlParams.IsPortalSharing = recentCommentsSettings.IsPortalSharing;
            this.sqlParams.QueryPermissionsPerArticles = newsModuleSettings.QueryPermissionsPerArticles;
            this.sqlParams.QueryModulePermissions = newsModuleSettings.QueryModulePermissions;
            // Fills RecentCommentList on this instance and returns nothing, so the results are
            // read from the properties.
            recentCommentsRepository.GetReacentComments(this);
            // With no comments there are no links to set.
            if (this.RecentCommentList.Count <= 0)
            {
                return;
            }
            // With all categories shown, every link goes to the one configured tab and module, and
            // no lookup per article is made.
            if (recentCommentsSettings.ShowAllCategories)
            {
                foreach (RecentComment recentComment in this.RecentCommentList)
                {
                    recentComment.ArticleLink.LinkTabId = recentCommentsSettings.OpenInTabId;
                    recentComment.ArticleLink.LinkModuleId = recentCommentsSettings.OpenInModuleId;
                }
                return;
            }
            // Otherwise each article's target is looked up on its own, one SettingsDB call per
            // comment, with the configured tab and module passed in.
            foreach (RecentComment recentComment1 in this.RecentCommentList)
            {
                whereToOpen = SettingsDB.GetWhereToOpen(recentComment1.ArticleID, portalSettings.PortalId, recentCommentsSettings.OpenInTabId, recentCommentsSettings.OpenInModuleId, recentCommentsSettings.ModuleId);
                recentComment1.ArticleLink.LinkTabId = whereToOpen.TabId;
                recentComment1.ArticleLink.LinkModuleId = whereToOpen.ModuleId;
            }
        }
    }
}
