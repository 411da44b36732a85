/*
 * Builds parameter objects for the article data layer and hands them to NewsDataDB for four
 * queries: a letter-grouped event search, a paged list of all content, previous and next article
 * links, and a full article search. Each method starts a new Params object from the shared
 * objPortalSettings and objCurrentUser fields. It then copies module settings, user permissions
 * and, for the searches, the search settings, custom-field filter and search options onto that
 * object. The shared strLocale and DaylightSavingTime fields are applied on every call;
 * timeZoneOffset is used only when a days-in-past event start date is computed. Category filter
 * type, event date range and sort order follow the same precedence rules wherever a method sets
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Web;
using System.Linq;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;

namespace EvriRen.Modules.LanraVexNews
{
	public sealed partial class NewsDataController
	{
		#region Search

        /// <summary>
        /// Builds a Params_SearchEvents from the search settings, custom-field filter and search
        /// options, then asks NewsDataDB.SearchEventsByLetter for a list of SearchLetter results.
        /// Any search type other than Advanced goes to the simple-search branch, which maps
        /// SearchWay to the fields searched. When a social instance has neither a group nor a user
        /// filter, an empty list is returned without querying.
        /// </summary>
        private List<SearchLetter> SearchEventsByLetters(int PortalID, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions, SearchController.SearchSettings searchSettings, CustomFields.CustomFieldsFilter cFilter, CustomFields.CustomFieldsDB.CustomFieldsSearchOptions cfso)
        {
            var strParams = new Params_SearchEvents(objPortalSettings, objCurrentUser);

            // AutoAddChildCategories takes precedence over ShowAllCategories: auto-add gives 2,
            // otherwise show-all gives 0, and anything else gives 1. For example,
            // AutoAddChildCategories true with ShowAllCategories true still yields 2.
            if (searchSettings.AutoAddChildCategories)
            {
                strParams.CategoryFilterType = 2;
            }
            else
            {
                if (searchSettings.ShowAllCategories)
                {
                    strParams.CategoryFilterType = 0;
                }
                else
                {
                    strParams.CategoryFilterType = 1;
                }
            }

            // OuterModuleID comes from the search settings, while ModuleID, set further down,
            // comes from NewsSettings, so the two are taken from different sources.
            strParams.OuterModuleID = searchSettings.ModuleID;
            strParams.ShowAllAuthors = searchSettings.DisplayAllAuthors;

            // When event searching is switched off in the search settings, an event start-date
            // filter is cleared. The explicit date-range branch below then cannot run, and the
            // EventsFilterType rules decide instead.
            if (!searchSettings.SearchEvents)
            {
                if (cFilter.ByEventStartDate)
                {
                    cFilter.ByEventStartDate = false;
                }
            }

            // An explicit event start-date filter wins over EventsFilterType. If no branch
            // matches, EventsDateRangeType keeps whatever value the Params constructor gave it.
            if (cFilter.ByEventStartDate)
            {
                strParams.EventsDateRangeType = EventsDateRangeType.FromToDateTime;

                // A missing bound is widened to the SQL Server datetime limits instead of
                // DateTime.MinValue or MaxValue, because those fall outside the range the database
                // type accepts. If both bounds are null, the whole supported range is used.
                if (cFilter.EventFromDateTime != null && cFilter.EventToDateTime != null)
                {
                    strParams.FromDate = (DateTime)cFilter.EventFromDateTime;
                    strParams.ToDate = (DateTime)cFilter.EventToDateTime;
                }
                else if (cFilter.EventFromDateTime != null)
                {
                    strParams.FromDate = (DateTime)cFilter.EventFromDateTime;
                    strParams.ToDate = SqlDateTime.MaxValue.Value;
                }
                else
                {
                    strParams.FromDate = SqlDateTime.MinValue.Value;
                    // This branch is reached whenever the lower bound is missing, and the
                    // null-coalescing keeps any upper bound that was supplied. For example, with
                    // only EventToDateTime set, FromDate becomes SqlDateTime.MinValue and ToDate
                    // becomes that value.
                    strParams.ToDate = cFilter.EventToDateTime ?? SqlDateTime.MaxValue.Value;
                }
            }
            else if (searchSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                strParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
            }
            else if (searchSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast && searchSettings.SearchEventsLimitByDays != null)
            {
                strParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                // The int cast is guarded by the null check in the condition above. The start date
                // is derived from the day count, the portal settings and the shared
                // timeZoneOffset.
                strParams.StartDate = CommonHelper.DateTimeHelper.CreateStartDate((int)searchSettings.SearchEventsLimitByDays, objPortalSettings, timeZoneOffset);
            }

            #region advanced search

            // Only advanced searches apply the category, author and group lists, custom-field SQL,
            // map filter, system-date condition and sort order. Simple searches leave all of these
            // at their Params defaults.
            if (searchSettings.SearchType == SearchType.Advanced)
            {
                // Empty lists are skipped so the Params defaults stay in place; a non-empty
                // category list also switches on UseAndOperator.
                if (!string.IsNullOrEmpty(cFilter.ByCategoryIDList))
                {
                    strParams.NewsFilterCategories = cFilter.ByCategoryIDList;
                    strParams.UseAndOperator = true;
                }

                if (!string.IsNullOrEmpty(cFilter.ByAuthorIDList))
                {
                    strParams.NewsFilterAuthors = cFilter.ByAuthorIDList;
                }

                if (!string.IsNullOrEmpty(cFilter.ByAuthorGroupIDList))
                {
                    strParams.NewsFilterGroups = cFilter.ByAuthorGroupIDList;
                }

                strParams.GoogleMapsFilter = cfso.GoogleMapsFilter;
                strParams.FieldsTemplateID = cfso.QueryStringLoadFieldsTemplateID;
                strParams.SearchOnlySelectedCFGroup = searchSettings.SearchOnlySelectedCFGroup;
                strParams.CFGeneratedSQL = cfso.ArticlesQuery;
                // The publish, expire and changed-date condition is built by
                // GetPublishExpireChangedDateCondition from the same filter.
                strParams.SysDatesWhereCondition = GetPublishExpireChangedDateCondition(cFilter);

                // ordering by a specific CF in the GridView for Edit mode.
                if (cFilter.OrderByID != null)
                {
                    // OrderByID is set independently of the column ordering chosen below, so both
                    // values can reach the data layer together.
                    strParams.OrderByID = cFilter.OrderByID;
                }

                // order by custom field
                if (NewsSettings.OrderByCustomFieldID != null)
                {
                    // A custom-field order wins over OrderPosts. The column name is cleared here,
                    // while the direction still comes from OrderPostsType.
                    strParams.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                    strParams.OrderByColumnName = string.Empty;
                    strParams.OrderByDirection = NewsSettings.OrderPostsType;
                }

                // order by random
                else if (NewsSettings.OrderPosts.Contains("Random"))
                {
                    // Contains is a substring test, so any OrderPosts value that includes "Random"
                    // selects this branch, and no direction is sent with it.
                    strParams.OrderByColumnName = "Random";
                    strParams.OrderByDirection = string.Empty;
                }
                else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
                {
                    // An empty OrderPosts falls back to CreatedDate. For example, "" fails the
                    // Random test, matches here, and keeps the configured direction.
                    strParams.OrderByColumnName = "CreatedDate";
                    strParams.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else
                {
                    // Any other value is passed through unchanged as the column name.
                    strParams.OrderByColumnName = NewsSettings.OrderPosts;
                    strParams.OrderByDirection = NewsSettings.OrderPostsType;
                }
            }
            else
            {
                // An unrecognised or null SearchWay falls to the default, which searches title,
                // subtitle and article.
                switch (searchSettings.SearchWay)
                {
                    case "Title" : strParams.SearchNewsFields = SearchNewsFields.TitleSubtitle;
                        break;

                    case "Article":strParams.SearchNewsFields = SearchNewsFields.Article;
                        break;

                    case "All":strParams.SearchNewsFields = SearchNewsFields.TitleSubtitleArticleDocumentsLinks;
                        break;

                    default:strParams.SearchNewsFields = SearchNewsFields.TitleSubtitleArticle;
                        break;
                }
            }
            #endregion

            // The free-text condition is sent for every search type, not only for the simple
            // branch.
            strParams.SimpleSearchFindCondition = cFilter.SearchFieldValue;
            strParams.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            // The searches always send false here, while both list methods take this value from
            // NewsSettings.ArticlePMSource.
            strParams.FillterSettingsSource = false;
            strParams.ItemsFrom = cfso.ItemsFrom;
            strParams.ItemsTo = cfso.ItemsTo;
            strParams.LocaleCode = strLocale;
            strParams.ModuleID = NewsSettings.ModuleID;
            strParams.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            strParams.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            strParams.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            strParams.UserCanApprove = UserPermissions.ApproveArticles;
            // Hiding unlocalised items needs both the setting and a non-empty strLocale; with no
            // locale, the flag is sent as false.
            strParams.HideUnlocalizedItems = NewsSettings.HideUnlocalizedItems && !string.IsNullOrEmpty(strLocale);
            strParams.DaylightSavingTime = DaylightSavingTime;

            // Social Groups
            if (NewsSettings.IsSocialInstance)
            {
                // A group filter takes precedence over a user filter, so at most one of the two is
                // set here.
                if (cfso.DNNGroupID != 0)
                {
                    strParams.FilterByDNNGroupID = cfso.DNNGroupID;
                }
                else if (cfso.DNNUserID != 0)
                {
                    strParams.FilterByDNNUserID = cfso.DNNUserID;
                }
                else
                // social instance, but no user or group filter. this module should not display any article.
                {
                    return new List<SearchLetter>();
                }

                // At this point one of the two filters has just been set to a non-zero value, so
                // this is true. Outside a social instance, IsSocialInstance keeps its Params
                // default.
                strParams.IsSocialInstance = strParams.FilterByDNNGroupID != 0 || strParams.FilterByDNNUserID != 0;
            }

            strParams.IsPortalSharing = NewsSettings.IsPortalSharing;
            strParams.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            strParams.QueryModulePermissions = NewsSettings.QueryModulePermissions;

            // Letters
            strParams.ByLetter = cFilter.ByLetter;
            strParams.Alphabet = cFilter.Alphabet;
            
            // Only this method sends PartialSql from the filter; SearchAllContent does not.
            strParams.PartialSql = cFilter.PartialSql;

            // The SearchLetter list is returned exactly as the data layer produced it.
            return NewsDataDB.SearchEventsByLetter(strParams, objPortalSettings);
        }

		#endregion

		#region List All Content

		/// <summary>
		/// Builds a Params_GetAllContent from module settings and permissions and returns one page
		/// of articles from NewsDataDB.GetAllContentListData, using itemsFrom and itemsTo as the
		/// window. The user and group IDs are passed through as given, whereas the search methods
		/// pick one and stop early when neither is set. PortalID is used only to load categories
		/// for the AND category filter.
		/// </summary>
		public NewsArticles DisplayListAllContent(int PortalID, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions, int itemsFrom, int itemsTo, int DNNUserID, int DNNGroupID)
		{
            var strParams = new Params_GetAllContent(objPortalSettings, objCurrentUser);

            // This uses the same precedence as the searches but reads from NewsSettings:
            // AutoAddChildCategories gives 2, otherwise ShowAllCategories gives 0, otherwise 1.
            if (NewsSettings.AutoAddChildCategories){
                strParams.CategoryFilterType = 2;
            }
			else{
                if (NewsSettings.ShowAllCategories){
                    strParams.CategoryFilterType = 0;
                }
                else{
                    strParams.CategoryFilterType = 1;
                }
			}

			// With the AND operator, this module's categories are loaded through
			// CategoryController and joined into a comma-separated ID list. For example, IDs 3, 7
			// and 12 give "3,7,12". The assigned flag is always true inside this block.
			if (NewsSettings.UseANDOperatorByCategory) {
                strParams.UseAndOperator = NewsSettings.UseANDOperatorByCategory;
				var lstCategories = new Categories.CategoryController().GetCategories(PortalID, "", NewsSettings.ModuleID, NewsSettings.AutoAddChildCategories);
                strParams.NewsFilterCategories = string.Join(",", lstCategories.Select(c => c.CategoryID).ToArray());
			}

            strParams.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            strParams.FillterSettingsSource = NewsSettings.ArticlePMSource;
            strParams.ShowAllAuthors = NewsSettings.ShowAllAuthors;
            strParams.FilterByArticles = NewsSettings.FilterByArticleID;
            strParams.FilterByDNNGroupID = DNNGroupID;
            strParams.FilterByDNNUserID = DNNUserID;
            strParams.FilterByTags = NewsSettings.FilterByTags;
            strParams.Featured = NewsSettings.FeaturedArticles;

            // FirstOrderBy is set only for FeaturedOnTop; otherwise it keeps the Params default.
            if (NewsSettings.FeaturedOnTop)
            {
                strParams.FirstOrderBy = "Featured";
            }

            strParams.IsSocialInstance = NewsSettings.IsSocialInstance;
            strParams.ItemsFrom = itemsFrom;
            strParams.ItemsTo = itemsTo;
            strParams.LocaleCode = strLocale;
            strParams.ModuleID = NewsSettings.ModuleID;

            // order by custom field
            if (NewsSettings.OrderByCustomFieldID != null)
            {
                // The ordering chain matches the advanced search: custom field first, then any
                // OrderPosts value containing "Random", then CreatedDate for an empty value, and
                // otherwise the value itself.
                strParams.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                strParams.OrderByColumnName = string.Empty;
                strParams.OrderByDirection = NewsSettings.OrderPostsType;
            }
            // order by random
            else if (NewsSettings.OrderPosts.Contains("Random"))
            {
                strParams.OrderByColumnName = "Random";
                strParams.OrderByDirection = string.Empty;
            }
            else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
            {
                strParams.OrderByColumnName = "CreatedDate";
                strParams.OrderByDirection = NewsSettings.OrderPostsType;
            }
			else
			{
                strParams.OrderByColumnName = NewsSettings.OrderPosts;
                strParams.OrderByDirection = NewsSettings.OrderPostsType;
			}

            strParams.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            strParams.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            strParams.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            strParams.UserCanApprove = UserPermissions.ApproveArticles;

            // events
            if (NewsSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
            {
                // This uses PastEventsLimitDays with no null check, while the search requires
                // SearchEventsLimitByDays to have a value. Other EventsFilterType values leave the
                // event range at its Params default.
                strParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                strParams.StartDate = CommonHelper.DateTimeHelper.CreateStartDate(NewsSettings.PastEventsLimitDays, objPortalSettings, timeZoneOffset);
            }
            else if (NewsSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                strParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
            }

            strParams.HideUnlocalizedItems = NewsSettings.HideUnlocalizedItems && !string.IsNullOrEmpty(strLocale);
            strParams.RestrictionByDateRange = NewsSettings.RestrictionByDateRange;
            // Future posts are made visible only when the setting is on and AdminOrSuperUser, read
            // back from strParams itself, is true.
            strParams.AdminFuturePostsVisible = NewsSettings.AdminFuturePostsVisible && strParams.AdminOrSuperUser;
            strParams.DaylightSavingTime = DaylightSavingTime;

            // CF
            strParams.FilterByCustomFields = NewsSettings.FilterByCustomFields;

            strParams.IsPortalSharing = NewsSettings.IsPortalSharing;
            strParams.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            strParams.QueryModulePermissions = NewsSettings.QueryModulePermissions;

            // The page of articles is returned exactly as the data layer produced it.
            return NewsDataDB.GetAllContentListData(strParams, objPortalSettings);
		}

        /// <summary>
        /// Builds the same filter and ordering as DisplayListAllContent, then passes ArticleID and
        /// RecurringID with them to NewsDataDB.GetAllContentNextPrevious. It differs from the list
        /// by sending no paging window, skipping the AND category list, and adding OnlyOneCategory
        /// when a CategoryID is given.
        /// </summary>
        public List<ArticleLinkData> GetAllContentNextPrevious(int ArticleID, int? RecurringID, int PortalID, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions, int DNNUserID, int DNNGroupID, int? CategoryID)
        {
            var strParams = new Params_GetAllContent(objPortalSettings, objCurrentUser);

            if (NewsSettings.AutoAddChildCategories)
            {
                strParams.CategoryFilterType = 2;
            }
            else
            {
                if (NewsSettings.ShowAllCategories)
                {
                    strParams.CategoryFilterType = 0;
                }
                else
                {
                    strParams.CategoryFilterType = 1;
                }
            }

            // Permission and filter fields are copied in the same way as in DisplayListAllContent,
            // with the user and group IDs passed through unchanged.
            strParams.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            strParams.FillterSettingsSource = NewsSettings.ArticlePMSource;
            strParams.ShowAllAuthors = NewsSettings.ShowAllAuthors;
            strParams.FilterByArticles = NewsSettings.FilterByArticleID;
            strParams.FilterByDNNGroupID = DNNGroupID;
            strParams.FilterByDNNUserID = DNNUserID;
            strParams.FilterByTags = NewsSettings.FilterByTags;
            strParams.Featured = NewsSettings.FeaturedArticles;

            if (NewsSettings.FeaturedOnTop)
            {
                strParams.FirstOrderBy = "Featured";
            }

            strParams.IsSocialInstance = NewsSettings.IsSocialInstance;
            strParams.LocaleCode = strLocale;
            strParams.ModuleID = NewsSettings.ModuleID;

            // order by custom field
            if (NewsSettings.OrderByCustomFieldID != null)
            {
                strParams.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                strParams.OrderByColumnName = string.Empty;
                strParams.OrderByDirection = NewsSettings.OrderPostsType;
            }
            // order by random
            else if (NewsSettings.OrderPosts.Contains("Random"))
            {
                strParams.OrderByColumnName = "Random";
                strParams.OrderByDirection = string.Empty;
            }
            else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
            {
                strParams.OrderByColumnName = "CreatedDate";
                strParams.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else
            {
                strParams.OrderByColumnName = NewsSettings.OrderPosts;
                strParams.OrderByDirection = NewsSettings.OrderPostsType;
            }

            strParams.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            strParams.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            strParams.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            strParams.UserCanApprove = UserPermissions.ApproveArticles;

            // events
            if (NewsSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
            {
                strParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                // This applies the same event rules as the list, with PastEventsLimitDays used
                // without a null check.
                strParams.StartDate = CommonHelper.DateTimeHelper.CreateStartDate(NewsSettings.PastEventsLimitDays, objPortalSettings, timeZoneOffset);
            }
            else if (NewsSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                strParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
            }

            strParams.HideUnlocalizedItems = NewsSettings.HideUnlocalizedItems && !string.IsNullOrEmpty(strLocale);

            strParams.RestrictionByDateRange = NewsSettings.RestrictionByDateRange;
            // As in the list, future posts need both the setting and the AdminOrSuperUser value
            // read back from strParams.
            strParams.AdminFuturePostsVisible = NewsSettings.AdminFuturePostsVisible && strParams.AdminOrSuperUser;
            strParams.DaylightSavingTime = DaylightSavingTime;

            // CF
            strParams.FilterByCustomFields = NewsSettings.FilterByCustomFields;

            // get only one, when user filter by category.
            if(CategoryID != null){
                // A null CategoryID leaves OnlyOneCategory at its Params default.
                strParams.OnlyOneCategory = CategoryID;
            }

            strParams.IsPortalSharing = NewsSettings.IsPortalSharing;
            strParams.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            strParams.QueryModulePermissions = NewsSettings.QueryModulePermissions;

            // The link data is returned exactly as the data layer produced it.
            return NewsDataDB.GetAllContentNextPrevious(ArticleID, RecurringID, strParams, objPortalSettings);
        }

		#endregion



        #region Private Methods

        /// <summary>
        /// Runs the full article search using the same rules as SearchEventsByLetters and returns
        /// NewsArticles from NewsDataDB.SearchAllContentListData. It adds a ByLetter search type
        /// that only sets the ordering, and it sends IsOrBetweenElements but not PartialSql. When a
        /// social instance has no group or user filter, an empty NewsArticles is returned.
        /// </summary>
        private NewsArticles SearchAllContent(int PortalID, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions, SearchController.SearchSettings searchSettings, CustomFields.CustomFieldsFilter cFilter, CustomFields.CustomFieldsDB.CustomFieldsSearchOptions cfso)
        {
            var strParams = new Params_SearchEvents(objPortalSettings, objCurrentUser);

            // This uses the same category precedence as the other search: auto-add gives 2, then
            // show-all gives 0, then 1.
            if (searchSettings.AutoAddChildCategories)
            {
                strParams.CategoryFilterType = 2;
            }
            else
            {
                if (searchSettings.ShowAllCategories)
                {
                    strParams.CategoryFilterType = 0;
                }
                else
                {
                    strParams.CategoryFilterType = 1;
                }
            }

            strParams.OuterModuleID = searchSettings.ModuleID;
            strParams.ShowAllAuthors = searchSettings.DisplayAllAuthors;

            // Clearing the flag when event search is off makes the EventsFilterType rules below
            // apply instead of an explicit date range.
            if (!searchSettings.SearchEvents)
            {
                if (cFilter.ByEventStartDate)
                {
                    cFilter.ByEventStartDate = false;
                }
            }

            #region Search Events

            // An explicit date filter wins, and the days-in-past limit applies only when
            // SearchEventsLimitByDays has a value.
            if (cFilter.ByEventStartDate)
            {
                strParams.EventsDateRangeType = EventsDateRangeType.FromToDateTime;

                // A missing bound is widened to the SQL Server datetime limits instead of
                // DateTime.MinValue or MaxValue, because those fall outside the range the database
                // type accepts. If both bounds are null, the whole supported range is used.
                if (cFilter.EventFromDateTime != null && cFilter.EventToDateTime != null)
                {
                    strParams.FromDate = (DateTime)cFilter.EventFromDateTime;
                    strParams.ToDate = (DateTime)cFilter.EventToDateTime;
                }
                else if (cFilter.EventFromDateTime != null)
                {
                    strParams.FromDate = (DateTime)cFilter.EventFromDateTime;
                    strParams.ToDate = SqlDateTime.MaxValue.Value;
                }
                else
                {
                    strParams.FromDate = SqlDateTime.MinValue.Value;
                    strParams.ToDate = cFilter.EventToDateTime ?? SqlDateTime.MaxValue.Value;
                }
            }
            else if (searchSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                strParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
            }
            else if (searchSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast && searchSettings.SearchEventsLimitByDays != null)
            {
                strParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                strParams.StartDate = CommonHelper.DateTimeHelper.CreateStartDate((int)searchSettings.SearchEventsLimitByDays, objPortalSettings, timeZoneOffset);
            }

            #endregion

            #region advanced search

            // Only advanced searches carry the category, author and group lists, custom-field SQL,
            // map filter and system-date condition.
            if (searchSettings.SearchType == SearchType.Advanced)
            {
                if (!string.IsNullOrEmpty(cFilter.ByCategoryIDList))
                {
                    strParams.NewsFilterCategories = cFilter.ByCategoryIDList;
                    strParams.UseAndOperator = true;
                }

                if (!string.IsNullOrEmpty(cFilter.ByAuthorIDList))
                {
                    strParams.NewsFilterAuthors = cFilter.ByAuthorIDList;
                }

                if (!string.IsNullOrEmpty(cFilter.ByAuthorGroupIDList))
                {
                    strParams.NewsFilterGroups = cFilter.ByAuthorGroupIDList;
                }

                strParams.GoogleMapsFilter = cfso.GoogleMapsFilter;
                strParams.FieldsTemplateID = cfso.QueryStringLoadFieldsTemplateID;
                strParams.SearchOnlySelectedCFGroup = searchSettings.SearchOnlySelectedCFGroup;
                strParams.CFGeneratedSQL = cfso.ArticlesQuery;
                strParams.SysDatesWhereCondition = GetPublishExpireChangedDateCondition(cFilter);

                // ordering by a specific CF in the GridView for Edit mode.
                if (cFilter.OrderByID != null)
                {
                    strParams.OrderByID = cFilter.OrderByID;
                }

                // order by custom field
                if (NewsSettings.OrderByCustomFieldID != null)
                {
                    strParams.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                    strParams.OrderByColumnName = string.Empty;
                    strParams.OrderByDirection = NewsSettings.OrderPostsType;
                }
                // order by random
                else if (NewsSettings.OrderPosts.Contains("Random"))
                {
                    strParams.OrderByColumnName = "Random";
                    strParams.OrderByDirection = string.Empty;
                }
                else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
                {
                    strParams.OrderByColumnName = "CreatedDate";
                    strParams.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else
                {
                    strParams.OrderByColumnName = NewsSettings.OrderPosts;
                    strParams.OrderByDirection = NewsSettings.OrderPostsType;
                }
            }
            else if (searchSettings.SearchType == SearchType.ByLetter)
            {
                // order by custom field
                if (NewsSettings.OrderByCustomFieldID != null)
                {
                    // For ByLetter searches only the ordering is set, so SearchNewsFields and the
                    // advanced filters keep their Params defaults.
                    strParams.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                    strParams.OrderByColumnName = string.Empty;
                    strParams.OrderByDirection = NewsSettings.OrderPostsType;
                }
                // order by random
                else if (NewsSettings.OrderPosts.Contains("Random"))
                {
                    strParams.OrderByColumnName = "Random";
                    strParams.OrderByDirection = string.Empty;
                }
                else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
                {
                    strParams.OrderByColumnName = "CreatedDate";
                    strParams.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else
                {
                    strParams.OrderByColumnName = NewsSettings.OrderPosts;
                    strParams.OrderByDirection = NewsSettings.OrderPostsType;
                }
            }
            else
            {
                // This is reached only for search types other than Advanced and ByLetter, and an
                // unmatched SearchWay gets title, subtitle and article.
                switch (searchSettings.SearchWay)
                {
                    case "Title":
                        strParams.SearchNewsFields = SearchNewsFields.TitleSubtitle;
                        break;

                    case "Article":
                        strParams.SearchNewsFields = SearchNewsFields.Article;
                        break;

                    case "All":
                        strParams.SearchNewsFields = SearchNewsFields.TitleSubtitleArticleDocumentsLinks;
                        break;

                    default:
                        strParams.SearchNewsFields = SearchNewsFields.TitleSubtitleArticle;
                        break;
                }
            }
            #endregion

            strParams.SimpleSearchFindCondition = cFilter.SearchFieldValue;
            strParams.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            // As in the other search, false is sent here instead of NewsSettings.ArticlePMSource.
            strParams.FillterSettingsSource = false;
            strParams.LocaleCode = strLocale;
            strParams.ModuleID = NewsSettings.ModuleID;
            strParams.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            strParams.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            strParams.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            strParams.UserCanApprove = UserPermissions.ApproveArticles;
            strParams.HideUnlocalizedItems = NewsSettings.HideUnlocalizedItems && !string.IsNullOrEmpty(strLocale);
            strParams.DaylightSavingTime = DaylightSavingTime;
            strParams.ItemsFrom = cfso.ItemsFrom;
            strParams.ItemsTo = cfso.ItemsTo;

            // Social Groups
            if (NewsSettings.IsSocialInstance)
            {
                // The group filter wins over the user filter, and with neither set the method
                // returns before any query runs.
                if (cfso.DNNGroupID != 0)
                {
                    strParams.FilterByDNNGroupID = cfso.DNNGroupID;
                }
                else if (cfso.DNNUserID != 0)
                {
                    strParams.FilterByDNNUserID = cfso.DNNUserID;
                }
                else
                {
                    return new NewsArticles();
                    // social instance, but no user or group filter. this module should not display any article.
                }

                // One of the two filters is non-zero when this line is reached, so the flag ends
                // up true.
                strParams.IsSocialInstance = strParams.FilterByDNNGroupID != 0 || strParams.FilterByDNNUserID != 0;
            }

            strParams.IsPortalSharing = NewsSettings.IsPortalSharing;
            strParams.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            strParams.QueryModulePermissions = NewsSettings.QueryModulePermissions;

            // Letters
            strParams.ByLetter = cFilter.ByLetter;
            strParams.Alphabet = cFilter.Alphabet;

            // Only this search sends IsOrBetweenElements from the search options to the data
            // layer.
            strParams.IsOrBetweenElements = cfso.IsOrBetweenElements;

            // The article list is returned exactly as the data layer produced it.
            return NewsDataDB.SearchAllContentListData(strParams, objPortalSettings);
        }

        #endregion
    }
}
