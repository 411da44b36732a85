/*
 * Runs a simple article search and loads single articles, and defines the result and parameter
 * types those calls use. SimpleSearchContent picks a group, user or unfiltered scope and hands it
 * to GetSimpleSearchContentByDnnGroup. That method fills a Params_Search and passes it to
 * NewsDataDB.SearchArticlesAndEventsWithoutRecurring. The GetArticle overloads check the cache
 * first when the result cannot depend on who is asking, and otherwise call NewsDataDB with a
 * Params_GetItemByPermission. All of these rely on the controller's shared objCurrentUser,
 * strLocale, objPortalSettings and DaylightSavingTime fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Caching;

using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews.Common;
using EvriRen.Modules.LanraVexNews.Categories;

using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class NewsDataController
    {
        #region Search

            /// <summary>
            /// Holds a list of ID and title pairs plus a separate paging total.
            /// </summary>
            public class ArticleFilterData
            {
               public List<ArticleFilter> articleFilterList;
               public int AllItemsCountForPageing;

               public ArticleFilterData()
                {
                   // The list is created here, so callers can add entries without a null check.
                   this.articleFilterList = new List<ArticleFilter>();
               }
            }

            public class ArticleFilter
            {
               public int ArticleID { get; set; }
               public string Title { get; set; }

               public ArticleFilter()
                {
               }
            }

        #endregion

        /// <summary>
        /// Returns a NewsArticles whose listArticle holds the rows from ItemsFrom to ItemsTo and
        /// whose AllItemsCountForPageing comes from the search call.
        /// </summary>
        public NewsDataController.NewsArticles SimpleSearchContent(
            int PortalID
            , SettingsController.NewsModuleSettings CombinedNewsSettings
            , PermissionsController.Permissions Permissions
            , int ItemsFrom
            , int ItemsTo
            , int DNNUserID
            , int DNNGroupID
            , int SourceModuleID
            , bool ShowAllAuthors
            , int CategoryFilterType
            , int SearchType
            , string SearchCondition
            , DisplayListType displayListType
            , int? EventsLimitByDays
        )
        {

            // On a social instance a search must be scoped to a group or a user. A non-zero group
            // wins over the user: with DNNGroupID 5 and DNNUserID 7, the search runs with group 5
            // and user 0.
            if (CombinedNewsSettings.IsSocialInstance)
            {
                if (DNNGroupID != 0)
                    return GetSimpleSearchContentByDnnGroup(PortalID, CombinedNewsSettings, Permissions, ItemsFrom, ItemsTo, 0, DNNGroupID, SourceModuleID, ShowAllAuthors, CategoryFilterType, SearchType, SearchCondition, displayListType, EventsLimitByDays);
                else if (DNNUserID != 0)
                    return GetSimpleSearchContentByDnnGroup(PortalID, CombinedNewsSettings, Permissions, ItemsFrom, ItemsTo, DNNUserID, 0, SourceModuleID, ShowAllAuthors, CategoryFilterType, SearchType, SearchCondition, displayListType, EventsLimitByDays);

                // When both IDs are zero, no query runs and the result has an empty list and a
                // count of 0.
                return new NewsArticles();
            }

            // Outside social instances both scope filters are passed as 0, so neither filter
            // applies.
            return GetSimpleSearchContentByDnnGroup(PortalID, CombinedNewsSettings, Permissions, ItemsFrom, ItemsTo, 0, 0, SourceModuleID, ShowAllAuthors, CategoryFilterType, SearchType, SearchCondition, displayListType, EventsLimitByDays);
        }

        /// <summary>
        /// When called from SimpleSearchContent, at most one of DNNUserID and DNNGroupID is
        /// non-zero.
        /// </summary>
        private NewsDataController.NewsArticles GetSimpleSearchContentByDnnGroup(
          int PortalID
          , SettingsController.NewsModuleSettings CombinedNewsSettings
          , PermissionsController.Permissions Permissions
          , int ItemsFrom
          , int ItemsTo
          , int DNNUserID
          , int DNNGroupID
          , int SourceModuleID
          , bool ShowAllAuthors
          , int CategoryFilterType
          , int SearchType
          , string SearchCondition
          , DisplayListType displayListType
          , int? EventsLimitByDays
        )
        {
            var PP1 = new NewsDataController.Params_Search();
            PP1.PortalID = PortalID;
            PP1.ModuleID = CombinedNewsSettings.ModuleID;
            // UserID is always the signed-in user, used for permission checks. The DNNUserID
            // argument only feeds FilterByDNNUserID.
            PP1.UserID = objCurrentUser.UserID;
            // This search always uses the "newest" ordering; no caller argument changes it.
            PP1.OrderBy = "newest";

            PP1.ItemsFrom = ItemsFrom;
            PP1.ItemsTo = ItemsTo;
            PP1.ShowAllAuthors = ShowAllAuthors;
            PP1.FilterByDNNGroupID = DNNGroupID;
            PP1.FilterByDNNUserID = DNNUserID;
            PP1.EditOnlyAsOwner = CombinedNewsSettings.UserCanEditOnlyTheirArticles;
            PP1.UserCanApprove = Permissions.ApproveArticles;
            PP1.Perm_ViewAllCategores = Permissions.ShowAllCategories;
            PP1.LocaleCode = this.strLocale;
            PP1.IsSocialInstance = CombinedNewsSettings.IsSocialInstance;
            // Counts as admin when the user is a superuser or holds the portal's administrator
            // role.
            PP1.AdminOrSuperUser = objCurrentUser.IsSuperUser || objCurrentUser.IsInRole(this.objPortalSettings.AdministratorRoleName);

            PP1.CategoryFilterType = CategoryFilterType;
            PP1.SearchType = SearchType;
            PP1.SearchCondition = SearchCondition;
            PP1.OuterModuleID = SourceModuleID;
            // Fixed at false for every simple search.
            PP1.SearchModulePermissions = false;
            PP1.HideUnlocalizedItems = CombinedNewsSettings.HideUnlocalizedItems;
            PP1.DaylightSavingTime = this.DaylightSavingTime;
            PP1.PermissionSettingsSource = CombinedNewsSettings.PermissionsPMSource;

            // Only the presence of EventsLimitByDays matters here. The start date is computed from
            // the module's PastEventsLimitDays setting together with the portal's settings and
            // time zone offset.
            if (EventsLimitByDays != null && EventsLimitByDays.HasValue)
            {
                PP1.DateRangeType = 2;
                PP1.StartDate = DateTimeHelper.CreateStartDate(CombinedNewsSettings.PastEventsLimitDays, this.objPortalSettings, this.timeZoneOffset);
            }

            return NewsDataDB.SearchArticlesAndEventsWithoutRecurring(PP1, this.objPortalSettings);
        }

        /// <summary>
        /// Reads straight from the data layer with no permission parameters and no cache lookup.
        /// The module's portal-sharing flag and the controller's locale are passed along.
        /// </summary>
        public Article GetArticle( SettingsController.NewsModuleSettings newsModuleSettings, int articleId )
        {
            return NewsDataDB.GetArticle(newsModuleSettings.ModuleID, articleId, this.strLocale, newsModuleSettings.IsPortalSharing, this.objPortalSettings, this.DaylightSavingTime);
        }
        
        /// <summary>
        /// Delegates with a null RecurringID, so the cache lookup uses the key without a
        /// recurrence.
        /// </summary>
        public Article GetArticle(
            int PortalID, SettingsController.NewsModuleSettings NewsSettings,
            PermissionsController.Permissions UserPermissions, int ArticleID
        )
        {
            return GetArticle(PortalID, NewsSettings, UserPermissions, ArticleID, null);
        }

        /// <summary>
        /// Returns null when neither the cache nor the data layer yields an article.
        /// </summary>
        public Article GetArticle(
            int PortalID, SettingsController.NewsModuleSettings NewsSettings,
            PermissionsController.Permissions UserPermissions, int ArticleID, int? RecurringID
        )
        {
            Article varArticle = null;

            // The cache is read only for anonymous users (UserID -1) or when the module queries
            // neither module nor per-article permissions. In those cases one cached entry serves
            // every such request.
            if (objCurrentUser.UserID == -1 || (!NewsSettings.QueryModulePermissions && !NewsSettings.QueryPermissionsPerArticles))
            {
                // A missing RecurringID selects the plain cache key, and a present one selects the
                // key that includes the recurrence.
                if (RecurringID == null || !RecurringID.HasValue)
                    varArticle = DataCache.GetCache(Article.CacheKey(
                            PortalID, NewsSettings.ModuleID, ArticleID, this.strLocale)) as Article;
                else
                    varArticle = DataCache.GetCache(
                        Article.CacheKey(PortalID, NewsSettings.ModuleID, ArticleID, this.strLocale, RecurringID)) as Article;

                // A cache hit returns at once. A miss falls through to the data layer.
                if (varArticle != null)
                    return varArticle;
            }

            // The parameter object is built on every path but is read only by the permission-aware
            // query below.
            var PP1 = new NewsDataController.Params_GetItemByPermission();
            PP1.LocaleCode = this.strLocale;
            PP1.PortalID = PortalID;
            PP1.ModuleID = NewsSettings.ModuleID;
            PP1.UserID = objCurrentUser.UserID;
            PP1.ArticleID = ArticleID;
            PP1.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            PP1.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            PP1.UserCanApprove = UserPermissions.ApproveArticles;
            PP1.AdminOrSuperUser = objCurrentUser.IsSuperUser || objCurrentUser.IsInRole(this.objPortalSettings.AdministratorRoleName);
            PP1.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            PP1.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            PP1.IsPortalSharing = NewsSettings.IsPortalSharing;
            PP1.QueryModulePermissions = NewsSettings.QueryModulePermissions;
            PP1.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;

            // Without permission queries, the settings-only overload loads the article with no
            // per-user filtering. Otherwise the data layer gets the full permission parameters.
            if (!NewsSettings.QueryModulePermissions && !NewsSettings.QueryPermissionsPerArticles)
            {
                varArticle = GetArticle(NewsSettings, ArticleID);
            }
            else {
                varArticle = NewsDataDB.GetArticle(PP1, this.objPortalSettings, this.DaylightSavingTime);
            }

            // A null result is not cached, so a missing article is queried again on each request.
            if (varArticle != null)
            {
                if (objCurrentUser.UserID == -1 || (!NewsSettings.QueryModulePermissions && !NewsSettings.QueryPermissionsPerArticles))
                {
                    // Writes go through edsCacheManager while reads use DataCache. The entry is
                    // stored under the key built without RecurringID.
                    edsCacheManager.SetCache(Article.CacheKey(PortalID,
                        NewsSettings.ModuleID, ArticleID, this.strLocale), varArticle);
                }
            }
            
            return varArticle;
        }

        #region Public static methods from API
        /// <summary>
        /// These API overloads skip module settings and permissions entirely. The two-argument
        /// forms pass false for DaylightSavingTime.
        /// </summary>
        public static Article GetArticle(int ArticleID, int PortalID, PortalSettings portalSettings)
        {
            return NewsDataDB.GetArticle(ArticleID, PortalID, portalSettings, false);
        }

        /// <summary>
        /// Same as the static overload but takes portal settings from this controller instance.
        /// </summary>
        public Article GetArticle(int ArticleID, int PortalID) 
        {
            return NewsDataDB.GetArticle(ArticleID, PortalID, this.objPortalSettings, false);
        }

        public static Article GetArticle(int ArticleID, int PortalID, PortalSettings portalSettings, bool DaylightSavingTime)
        {
            return NewsDataDB.GetArticle(ArticleID, PortalID, portalSettings, DaylightSavingTime);
        }
        #endregion Public static methods from API

        /// <summary>
        /// One archive entry: a month and year, how many articles fall in it, and its display text
        /// and link.
        /// </summary>
        public sealed class ArticlesArchiveMonth
        {
            public int Month { get; set; }
            public int Year { get; set; }
            public int ArticlesCount { get; set; }
            public string MonthText { get; set; }
            public string MonthLink { get; set; }
        }

        /// <summary>
        /// ToString joins the recurrence ID and the publish, end and start dates into one
        /// semicolon-separated line.
        /// </summary>
        public sealed class UpcomingEvent: CalendarArticleMeta
        {
            public string CustomSummary { get; set; }
            public override string ToString()
            {
                return "RecurringID:" + this.RecurringID
                    + "; PublishDate:" + this.PublishDate
                    + "; EndDate:" + this.EndDate
                    + "; StartDate:" + this.StartDate
                ;
            }
        }

        /// <summary>
        /// CombinedOrderBy holds a single date used as a sort key.
        /// </summary>
        public sealed class CalendarArticle:CalendarArticleMeta
        {
            public DateTime CombinedOrderBy { get; set; }
            public override string ToString()
            {
                return "EventArticle:" + this.EventArticle
                    + "; PublishDate:" + this.PublishDate
                    + "; EndDate:" + this.EndDate
                    + "; StartDate:" + this.StartDate;
            }
        }

        /// <summary>
        /// Serializable, and its values are set only through the constructor because the setters
        /// are private.
        /// </summary>
        [Serializable()]
        public sealed class AtricleTag
        {
            public AtricleTag(int tagId, int tagCount, string name)
            {
                this.TagId = tagId;
                this.TagCount = tagCount;
                this.Name = name;
            }

            public int TagId { get; private set; }
            public int TagCount { get; private set; }
            public string Name { get; private set; }
        }

        /// <summary>
        /// Result of the search and list calls: one page of articles plus the total count used for
        /// paging.
        /// </summary>
        public sealed class NewsArticles
        {
            public NewsArticles()
            {
                // The list starts empty, so a result with no query behind it still enumerates
                // safely. The count defaults to 0.
                this.listArticle = new List<Article>();
            }

            public List<Article> listArticle  { get; set; }
            public int AllItemsCountForPageing { get; set; }
        }

        #region Params
        public partial class Params_GetArticles
        {
            /// <summary>
            /// Fills defaults so a caller gets a working first page without setting anything else.
            /// With no changes, the query returns items 1 to 5 by newest, descending, from all
            /// authors, with category filter type 1 and every event range.
            /// </summary>
            public Params_GetArticles(PortalSettings portalSettings,UserInfo userInfo)
            {
                this.PortalID = portalSettings.PortalId;
                this.UserID = userInfo.UserID;
                this.AdminOrSuperUser = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);

                this.OrderByColumnName = "newest";
                this.OrderByDirection = "DESC";
                this.ItemsFrom = 1;
                this.ItemsTo = 5;
                this.ShowAllAuthors = true;
                this.CategoryFilterType = 1;
                this.PermissionSettingsSource = true;
                this.FillterSettingsSource = true;

                // Filter and SQL fragments start as empty strings rather than null.
                this.NewsFilterCategories = string.Empty;
                this.NewsFilterAuthors = string.Empty;
                this.NewsFilterGroups = string.Empty;
                this.CFGeneratedSQL = string.Empty;
                this.SimpleSearchFindCondition = string.Empty;
                this.SysDatesWhereCondition = string.Empty;
                this.SearchNewsFields = SearchNewsFields.TitleSubtitleArticle;
                this.EventsDateRangeType = EventsDateRangeType.AllEvents;
            }

            public int ViewType { get; set; }
            /// <summary>
            /// PortalID and UserID can only be set from the constructor's portal settings and user.
            /// </summary>
            public int PortalID { get; private set; }
            public int ModuleID { get; set; }
            public int UserID { get; private set; }
            public string OrderByColumnName { get; set; }
            public string OrderByDirection { get; set; }
            public int? OrderByCustomFieldID { get; set; }
            public int ItemsFrom { get; set; }
            public int ItemsTo { get; set; }
            public int? OnlyOneCategory { get; set; }
            public bool Featured { get; set; }

            public bool ShowAllAuthors { get; set; }
        }

        /// <summary>
        /// Only LocaleCode (empty string) and PermissionSettingsSource (true) get non-default
        /// values. Every other flag starts false and every ID starts at 0 until the caller sets it,
        /// as GetArticle does.
        /// </summary>
        public sealed class Params_GetItemByPermission
        {
            public Params_GetItemByPermission()
            {
                this.LocaleCode = string.Empty;
                this.PermissionSettingsSource = true;
            }

            public int ViewType { get; set; }
            public int PortalID { get; set; }
            public int ModuleID { get; set; }
            public int UserID { get; set; }
            public bool Perm_ViewAllCategores { get; set; }
            public bool Perm_EditAllCategores { get; set; }
            public bool AdminOrSuperUser { get; set; }
            public bool EditOnlyAsOwner { get; set; }
            public bool UserCanApprove { get; set; }
            public string LocaleCode { get; set; }
            public bool PermissionSettingsSource { get; set; }            
            public int ArticleID { get; set; }
            public bool IsPortalSharing { get; set; }
            public bool QueryPermissionsPerArticles { get; set; }
            public bool QueryModulePermissions { get; set; }
        }
        #endregion Params
    }
}
