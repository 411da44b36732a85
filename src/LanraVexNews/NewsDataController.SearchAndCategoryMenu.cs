/*
 * Builds query parameter objects from module settings, user permissions and search filters, then
 * makes one NewsDataDB call per request and returns its result. SearchNewsContent and
 * SearchByLetter choose a search path from the SearchArticles and SearchEvents flags; the combined
 * by-letter path is built here in SearchGroupedLettr. DisplayListByCategoryMenu loads articles,
 * events or all content limited to one category, with an optional event date window. Every method
 * reads shared controller state (objPortalSettings, objCurrentUser, strLocale, timeZoneOffset,
 * DaylightSavingTime), so that state must be set before any of these methods is called.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using DotNetNuke.Entities.Portals;
using System.Web;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews.CustomFields;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews
{
    #region NewsDataController -------------------------------------------------------

    /// <summary>
    /// NewsDataController
    /// </summary>
    public sealed partial class NewsDataController
    {
        #region Search

        /// <summary>
        /// Builds the by-letter search over articles and events together, used by SearchByLetter
        /// when both SearchArticles and SearchEvents are on. The steps are: category mode, date
        /// window, advanced or simple search fields, shared permission and paging values, the
        /// social filter, then the letter filter. For a social instance with neither a group nor a
        /// user ID, it returns an empty list without querying the database.
        /// </summary>
        private List<SearchLetter> SearchGroupedLettr(int portalId, SettingsController.NewsModuleSettings newsSettings, PermissionsController.Permissions permissions, SearchController.SearchSettings searchSettings, CustomFieldsFilter customFieldsFilter, CustomFieldsDB.CustomFieldsSearchOptions searchOptions)
        {
            // The parameter object is built from the controller's current portal settings and
            // user; every later assignment only adds filters on top of it.
            Params_SearchEvents oParams = new Params_SearchEvents(objPortalSettings, objCurrentUser);
            // AutoAddChildCategories takes precedence over ShowAllCategories, so a module with
            // both switched on still gets type 2; only when neither is set does it get type 1.
            if (searchSettings.AutoAddChildCategories) { oParams.CategoryFilterType = 2; }
            else if (searchSettings.ShowAllCategories) { oParams.CategoryFilterType = 0; }
            else { oParams.CategoryFilterType = 1; }
            // OuterModuleID is the module that hosts the search, while ModuleID (set further down)
            // comes from the news module settings being searched.
            oParams.OuterModuleID = searchSettings.ModuleID;
            oParams.ShowAllAuthors = searchSettings.DisplayAllAuthors;

            #region Set Date Filter

            // An event start-date filter only makes sense when events are searched, so it is
            // switched off here. Because this writes to the filter that was passed in, the
            // caller's ByEventStartDate reads false afterwards.
            if (!searchSettings.SearchEvents && customFieldsFilter.ByEventStartDate) { customFieldsFilter.ByEventStartDate = false; }

            if (customFieldsFilter.ByEventStartDate)
            {
                // Example: only EventToDateTime is set, so the last branch applies. FromDate
                // becomes the SQL minimum, and ToDate keeps the given end.
                oParams.EventsDateRangeType = EventsDateRangeType.FromToDateTime;
                // With both bounds given, the range is used as is. With only a start, the end is
                // widened to the largest SQL Server datetime. Otherwise the start is set to the
                // smallest SQL Server datetime, and a missing end to the largest. The SqlDateTime limits are used rather than
                // DateTime.MinValue and MaxValue because the database's datetime range is
                // narrower, starting at 1753 rather than year 1.
                if (customFieldsFilter.EventFromDateTime != null && customFieldsFilter.EventToDateTime != null)
                {
                    oParams.FromDate = customFieldsFilter.EventFromDateTime.Value;
                    oParams.ToDate = customFieldsFilter.EventToDateTime.Value;
                }
                else if (customFieldsFilter.EventFromDateTime != null) { oParams.FromDate = customFieldsFilter.EventFromDateTime.Value; oParams.ToDate = SqlDateTime.MaxValue.Value; }
                else { oParams.FromDate = SqlDateTime.MinValue.Value; oParams.ToDate = customFieldsFilter.EventToDateTime ?? SqlDateTime.MaxValue.Value; }
            }
            else if (searchSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
                oParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
            else if (searchSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
            {
                // When no day limit is configured, EventsDateRangeType is left at the parameter
                // object's default and no start date is applied. DisplayListByCategoryMenu behaves
                // differently: there it falls back to the module's PastEventsLimitDays.
                if (searchSettings.SearchEventsLimitByDays != null)
                {
                    oParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                    // The start date is derived from the day count, the portal settings and the
                    // controller's time-zone offset, so results depend on timeZoneOffset being set
                    // for the current request.
                    oParams.StartDate = DateTimeHelper.CreateStartDate(searchSettings.SearchEventsLimitByDays.Value, objPortalSettings, timeZoneOffset);
                }
            }
            #endregion
            // Advanced search sets category, author, custom-field and ordering filters. Simple
            // search only chooses which text fields to match. Both paths then share the settings
            // that follow the if/else.
            if (searchSettings.SearchType == SearchType.Advanced)
            {
                if (!string.IsNullOrEmpty(customFieldsFilter.ByCategoryIDList))
                {
                    oParams.NewsFilterCategories = customFieldsFilter.ByCategoryIDList;
                    // The AND operator is switched on only when a category list is given, so the
                    // query has to match against all of those categories rather than any one of
                    // them.
                    oParams.UseAndOperator = true;
                }

                if (!string.IsNullOrEmpty(customFieldsFilter.ByAuthorIDList)) { oParams.NewsFilterAuthors = customFieldsFilter.ByAuthorIDList; }
                if (!string.IsNullOrEmpty(customFieldsFilter.ByAuthorGroupIDList)) { oParams.NewsFilterGroups = customFieldsFilter.ByAuthorGroupIDList; }

                // Custom-field filtering reaches the query as pre-generated SQL (ArticlesQuery)
                // together with the fields template taken from the query string.
                oParams.GoogleMapsFilter = searchOptions.GoogleMapsFilter;
                oParams.FieldsTemplateID = searchOptions.QueryStringLoadFieldsTemplateID;
                oParams.SearchOnlySelectedCFGroup = searchSettings.SearchOnlySelectedCFGroup;
                oParams.CFGeneratedSQL = searchOptions.ArticlesQuery;
                // Publish, expire and changed-date limits are turned into one WHERE fragment from
                // the same filter by GetPublishExpireChangedDateCondition.
                oParams.SysDatesWhereCondition = GetPublishExpireChangedDateCondition(customFieldsFilter);

                // An explicit OrderByID from the filter is copied on its own. The column ordering
                // below is still chosen from the module settings in every case.
                if (customFieldsFilter.OrderByID != null) { oParams.OrderByID = customFieldsFilter.OrderByID.Value; }
                // The ordering rules are, in order: a custom field ID wins and clears the column
                // name; an OrderPosts value containing "n.ModuleID" is mapped to the localized
                // title with no direction; an empty value falls back to "date_time"; any other
                // value is passed on as it is. The same rules are repeated in each branch of
                // DisplayListByCategoryMenu.
                if (newsSettings.OrderByCustomFieldID != null)
                {
                    oParams.OrderByCustomFieldID = newsSettings.OrderByCustomFieldID;
                    oParams.OrderByColumnName = string.Empty;
                    oParams.OrderByDirection = newsSettings.OrderPostsType;
                }
                else if (newsSettings.OrderPosts.Contains("n.ModuleID")) { oParams.OrderByColumnName = "LocalizedContentItems.title"; oParams.OrderByDirection = string.Empty; }
                else if (string.IsNullOrEmpty(newsSettings.OrderPosts)) { oParams.OrderByColumnName = "date_time"; oParams.OrderByDirection = newsSettings.OrderPostsType; }
                else { oParams.OrderByColumnName = newsSettings.OrderPosts; oParams.OrderByDirection = newsSettings.OrderPostsType; }
            }
            else
            {
                // SearchWay is compared as a string. For example, "2" searches only the article
                // body, while null, an empty string or any value other than "1" to "3" searches
                // title, subtitle and article.
                switch (searchSettings.SearchWay)
                {
                    case "1":
                        {
                            oParams.SearchNewsFields = SearchNewsFields.TitleSubtitle;
                            break;
                        }
                    case "2":
                        {
                            oParams.SearchNewsFields = SearchNewsFields.Article;
                            break;
                        }
                    case "3":
                        {
                            oParams.SearchNewsFields = SearchNewsFields.TitleSubtitleArticleDocumentsLinks;
                            break;
                        }
                    default:
                        {
                            oParams.SearchNewsFields = SearchNewsFields.TitleSubtitleArticle;
                            break;
                        }
                }
            }

            // The search text is set for both advanced and simple searches; in simple mode,
            // SearchNewsFields decides which columns it is matched against.
            oParams.SimpleSearchFindCondition = customFieldsFilter.SearchFieldValue;
            oParams.EditOnlyAsOwner = newsSettings.UserCanEditOnlyTheirArticles;
            // Search always passes false here, whereas DisplayListByCategoryMenu passes the
            // module's ArticlePMSource.
            oParams.FillterSettingsSource = false;
            // ItemsFrom and ItemsTo set the paging window for the result list and come straight
            // from the search options.
            oParams.ItemsFrom = searchOptions.ItemsFrom;
            oParams.ItemsTo = searchOptions.ItemsTo;

            oParams.LocaleCode = strLocale;
            // Settings
            oParams.ModuleID = newsSettings.ModuleID;
            oParams.Perm_EditAllCategores = permissions.AddArticleToAll;
            oParams.Perm_ViewAllCategores = permissions.ShowAllCategories;
            oParams.PermissionSettingsSource = newsSettings.PermissionsPMSource;
            oParams.UserCanApprove = permissions.ApproveArticles;
            // Unlocalized items can only be hidden when a locale is known. With an empty strLocale
            // this is false, whatever the module setting says.
            oParams.HideUnlocalizedItems = !string.IsNullOrEmpty(strLocale) && newsSettings.HideUnlocalizedItems;
            oParams.DaylightSavingTime = DaylightSavingTime;
            // On a social instance a group ID takes precedence over a user ID, so only one of the
            // two filters is set. For example, a group of 7 and a user of 3 filters by group 7
            // alone.
            if (newsSettings.IsSocialInstance)
            {
                if (searchOptions.DNNGroupID != 0)
                {
                    oParams.FilterByDNNGroupID = searchOptions.DNNGroupID;
                }
                else if (searchOptions.DNNUserID != 0)
                {
                    oParams.FilterByDNNUserID = searchOptions.DNNUserID;
                }
                else
                {
                    // With neither ID present there is nothing to scope the social search to, so
                    // an empty result is returned and the database is not queried.
                    return new List<SearchLetter>();
                }
                // Once this point is reached one of the two IDs has just been set to a non-zero
                // value, so this evaluates to true. On non-social instances the flag is left at
                // its default.
                oParams.IsSocialInstance = oParams.FilterByDNNGroupID != 0 || oParams.FilterByDNNUserID != 0;
            }
            oParams.IsPortalSharing = newsSettings.IsPortalSharing;
            oParams.QueryPermissionsPerArticles = newsSettings.QueryPermissionsPerArticles;
            oParams.QueryModulePermissions = newsSettings.QueryModulePermissions;
            // The letter filter, the alphabet it belongs to and any partial SQL are passed through
            // unchanged for SearchAllContentByLetter to apply.
            oParams.ByLetter = customFieldsFilter.ByLetter;
            oParams.Alphabet = customFieldsFilter.Alphabet;
            oParams.PartialSql = customFieldsFilter.PartialSql;
            return NewsDataDB.SearchAllContentByLetter(oParams, objPortalSettings);
        }

        /// <summary>
        /// Searches articles, events or both, depending on the search settings.
        /// </summary>
        /// <returns>NewsArticles</returns>
        public NewsArticles SearchNewsContent(int PortalID, SettingsController.NewsModuleSettings CombinedNewsSettings, PermissionsController.Permissions UserPermissions, SearchController.SearchSettings searchSettings, CustomFieldsFilter customFieldsFilter, CustomFieldsDB.CustomFieldsSearchOptions CustomFieldsSearchOptions)
        {

            // Both flags on leads to the combined search. Events alone leads to the events list.
            // Any other combination, including both flags off, falls through to the article
            // search.
            if (searchSettings.SearchArticles && searchSettings.SearchEvents)
            {
                return SearchAllContent(PortalID, CombinedNewsSettings, UserPermissions, searchSettings, customFieldsFilter, CustomFieldsSearchOptions);
            }
            if (searchSettings.SearchEvents) { return SearchEventsList(PortalID, CombinedNewsSettings, UserPermissions, searchSettings, customFieldsFilter, CustomFieldsSearchOptions); }
            return SearchArticles(PortalID, CombinedNewsSettings, UserPermissions, searchSettings, customFieldsFilter, CustomFieldsSearchOptions);
        }

        /// <summary>
        /// Returns search results grouped by letter. It dispatches the same way as
        /// SearchNewsContent: both flags lead to SearchGroupedLettr, events only to
        /// SearchEventsByLetters, and anything else, including both flags off, to
        /// SearchLettersList.
        /// </summary>
        public List<SearchLetter> SearchByLetter(int portalId, SettingsController.NewsModuleSettings combinedNewsSettings,
                                         PermissionsController.Permissions permissions, SearchController.SearchSettings searchSettings,
                                         CustomFieldsFilter customFieldsFilter, CustomFieldsDB.CustomFieldsSearchOptions customFieldsSearchOptions)
        {
            if (searchSettings.SearchArticles && searchSettings.SearchEvents)
            {
                return SearchGroupedLettr(portalId, combinedNewsSettings, permissions, searchSettings, customFieldsFilter, customFieldsSearchOptions);
            }
            if (searchSettings.SearchEvents)
            {
                return SearchEventsByLetters(portalId, combinedNewsSettings, permissions, searchSettings, customFieldsFilter, customFieldsSearchOptions);
            }
            return SearchLettersList(portalId, combinedNewsSettings, permissions, searchSettings, customFieldsFilter, customFieldsSearchOptions);
        }


        #endregion

        #region Other

        #region Get Articles

        /// <summary>
        /// Loads one page of content limited to the single category categoryId. displayListType
        /// picks the parameter type and query: Articles, Events, or all content for any other
        /// value. The three branches copy the same module settings. Only Events and the default
        /// branch apply the event date window, and eventsLimitByDays, when given, overrides the
        /// module's PastEventsLimitDays. onlyLocalized is not read in any branch; hiding
        /// unlocalized items follows strLocale and the module setting instead.
        /// </summary>
        public NewsArticles DisplayListByCategoryMenu(
            SettingsController.NewsModuleSettings newsModuleSettings, PermissionsController.Permissions UserPermissions,
            int itemsFrom, int itemsTo, int dnnUserId, int dnnGroupId, bool onlyLocalized, int categoryId,
            DisplayListType displayListType, EventsFilterType eventsFilterType, int? eventsLimitByDays)
        {

            switch (displayListType)
            {
                case DisplayListType.Articles:
                    {
                        Params_GetArticles oParams = new Params_GetArticles(objPortalSettings, objCurrentUser);
                        // Custom-field filtering is forced on only when both module flags are set;
                        // otherwise FilterByCustomFields keeps the parameter object's default.
                        if (newsModuleSettings.OverrideOnlyFiltersPassedByQueryString && newsModuleSettings.FilterByCustomFields)
                        {
                            oParams.FilterByCustomFields = true;
                        }
                        // Same category-mode order as in search: AutoAddChildCategories gives 2,
                        // then ShowAllCategories gives 0, and otherwise 1.
                        if (newsModuleSettings.AutoAddChildCategories) { oParams.CategoryFilterType = 2; }
                        else if (newsModuleSettings.ShowAllCategories) { oParams.CategoryFilterType = 0; }
                        else { oParams.CategoryFilterType = 1; }

                        oParams.EditOnlyAsOwner = newsModuleSettings.UserCanEditOnlyTheirArticles;
                        oParams.FillterSettingsSource = newsModuleSettings.ArticlePMSource;
                        oParams.ShowAllAuthors = newsModuleSettings.ShowAllAuthors;
                        oParams.FilterByArticles = newsModuleSettings.FilterByArticleID;
                        // Both IDs are copied as soon as either is positive, so a group of 5 with
                        // a user of 0 sets FilterByDNNGroupID to 5 and FilterByDNNUserID to 0. If
                        // neither is positive, no social filter is set, but IsSocialInstance is
                        // still copied from the settings below.
                        if (newsModuleSettings.IsSocialInstance)
                        {
                            if (dnnGroupId > 0 || dnnUserId > 0)
                            {
                                oParams.FilterByDNNGroupID = dnnGroupId;
                                oParams.FilterByDNNUserID = dnnUserId;
                            }
                        }
                        oParams.FilterByTags = newsModuleSettings.FilterByTags;
                        oParams.Featured = newsModuleSettings.FeaturedArticles;
                        // With FeaturedOnTop, "AddDateTimeDesc" is set as a first ordering ahead
                        // of the column ordering chosen below.
                        if (newsModuleSettings.FeaturedOnTop) { oParams.FirstOrderBy = "AddDateTimeDesc"; }
                        oParams.IsSocialInstance = newsModuleSettings.IsSocialInstance;
                        oParams.ItemsFrom = itemsFrom;
                        oParams.ItemsTo = itemsTo;
                        oParams.LocaleCode = strLocale;
                        oParams.ModuleID = newsModuleSettings.ModuleID;
                        // Ordering follows the same rules as the advanced search: custom field,
                        // then the "n.ModuleID" title mapping, then "date_time" for an empty
                        // value, then the raw OrderPosts value.
                        if (newsModuleSettings.OrderByCustomFieldID != null)
                        {
                            oParams.OrderByCustomFieldID = newsModuleSettings.OrderByCustomFieldID;
                            oParams.OrderByColumnName = string.Empty;
                            oParams.OrderByDirection = newsModuleSettings.OrderPostsType;
                        }
                        else if (newsModuleSettings.OrderPosts.Contains("n.ModuleID")) { oParams.OrderByColumnName = "LocalizedContentItems.title"; oParams.OrderByDirection = string.Empty; }
                        else if (string.IsNullOrEmpty(newsModuleSettings.OrderPosts)) { oParams.OrderByColumnName = "date_time"; oParams.OrderByDirection = newsModuleSettings.OrderPostsType; }
                        else { oParams.OrderByColumnName = newsModuleSettings.OrderPosts; oParams.OrderByDirection = newsModuleSettings.OrderPostsType; }
                        oParams.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
                        oParams.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
                        oParams.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;
                        oParams.UserCanApprove = UserPermissions.ApproveArticles;
                        oParams.HideUnlocalizedItems = !string.IsNullOrEmpty(strLocale) && newsModuleSettings.HideUnlocalizedItems;
                        // OnlyOneCategory is what restricts this list to the menu's selected
                        // category.
                        oParams.OnlyOneCategory = categoryId;
                        oParams.DaylightSavingTime = DaylightSavingTime;
                        oParams.IsPortalSharing = newsModuleSettings.IsPortalSharing;
                        oParams.QueryPermissionsPerArticles = newsModuleSettings.QueryPermissionsPerArticles;
                        oParams.QueryModulePermissions = newsModuleSettings.QueryModulePermissions;
                        // Article lists get no event date window; the eventsFilterType and
                        // eventsLimitByDays arguments are ignored in this branch.
                        return NewsDataDB.GetArticlesListData(oParams, objPortalSettings);
                    }
                // The events branch repeats the article setup with Params_GetEvents and then adds
                // the event date window before querying.
                case DisplayListType.Events:
                    {
                        Params_GetEvents oParams = new Params_GetEvents(objPortalSettings, objCurrentUser);
                        if (newsModuleSettings.OverrideOnlyFiltersPassedByQueryString && newsModuleSettings.FilterByCustomFields)
                        {
                            oParams.FilterByCustomFields = true;
                        }
                        if (newsModuleSettings.AutoAddChildCategories) { oParams.CategoryFilterType = 2; }
                        else if (newsModuleSettings.ShowAllCategories) { oParams.CategoryFilterType = 0; }
                        else { oParams.CategoryFilterType = 1; }

                        oParams.EditOnlyAsOwner = newsModuleSettings.UserCanEditOnlyTheirArticles;
                        oParams.FillterSettingsSource = newsModuleSettings.ArticlePMSource;
                        oParams.ShowAllAuthors = newsModuleSettings.ShowAllAuthors;
                        oParams.FilterByArticles = newsModuleSettings.FilterByArticleID;
                        if (newsModuleSettings.IsSocialInstance)
                        {
                            if (dnnGroupId > 0 || dnnUserId > 0)
                            {
                                oParams.FilterByDNNGroupID = dnnGroupId;
                                oParams.FilterByDNNUserID = dnnUserId;
                            }
                        }
                        oParams.FilterByTags = newsModuleSettings.FilterByTags;
                        oParams.Featured = newsModuleSettings.FeaturedArticles;
                        if (newsModuleSettings.FeaturedOnTop) { oParams.FirstOrderBy = "AddDateTimeDesc"; }
                        oParams.IsSocialInstance = newsModuleSettings.IsSocialInstance;
                        oParams.ItemsFrom = itemsFrom;
                        oParams.ItemsTo = itemsTo;
                        oParams.LocaleCode = strLocale;
                        oParams.ModuleID = newsModuleSettings.ModuleID;
                        if (newsModuleSettings.OrderByCustomFieldID != null)
                        {
                            oParams.OrderByCustomFieldID = newsModuleSettings.OrderByCustomFieldID;
                            oParams.OrderByColumnName = string.Empty;
                            oParams.OrderByDirection = newsModuleSettings.OrderPostsType;
                        }
                        else if (newsModuleSettings.OrderPosts.Contains("n.ModuleID")) { oParams.OrderByColumnName = "LocalizedContentItems.title"; oParams.OrderByDirection = string.Empty; }
                        else if (string.IsNullOrEmpty(newsModuleSettings.OrderPosts)) { oParams.OrderByColumnName = "date_time"; oParams.OrderByDirection = newsModuleSettings.OrderPostsType; }
                        else { oParams.OrderByColumnName = newsModuleSettings.OrderPosts; oParams.OrderByDirection = newsModuleSettings.OrderPostsType; }
                        oParams.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
                        oParams.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
                        oParams.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;
                        oParams.UserCanApprove = UserPermissions.ApproveArticles;
                        oParams.HideUnlocalizedItems = !string.IsNullOrEmpty(strLocale) && newsModuleSettings.HideUnlocalizedItems;

                        // For a past-days limit, the argument takes precedence over the module
                        // setting. Example: eventsLimitByDays is null and PastEventsLimitDays is
                        // 30, so the start date is built from 30 days. Passing 7 would use 7
                        // instead. Filter types other than the two handled here leave the date
                        // range at its default.
                        if (eventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
                        {
                            if (eventsLimitByDays != null)
                            {
                                oParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                                oParams.StartDate = DateTimeHelper.CreateStartDate(eventsLimitByDays.Value, objPortalSettings, timeZoneOffset);
                            }
                            else
                            {
                                oParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                                oParams.StartDate = DateTimeHelper.CreateStartDate(newsModuleSettings.PastEventsLimitDays, objPortalSettings, timeZoneOffset);
                            }
                        }
                        else if (eventsFilterType == EventsFilterType.ShowOnlyPastEvents)
                        {
                            // Only past events are returned, and no start date is set.
                            oParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
                        }

                        // The category restriction is applied after the date window; the order of
                        // these assignments does not matter, because all values are read together
                        // by GetEventsListData.
                        oParams.OnlyOneCategory = categoryId;
                        oParams.DaylightSavingTime = DaylightSavingTime;
                        oParams.IsPortalSharing = newsModuleSettings.IsPortalSharing;
                        oParams.QueryPermissionsPerArticles = newsModuleSettings.QueryPermissionsPerArticles;
                        oParams.QueryModulePermissions = newsModuleSettings.QueryModulePermissions;
                        return NewsDataDB.GetEventsListData(oParams, objPortalSettings);
                    }
                // Any display type other than Articles and Events lands here and queries articles
                // and events together through Params_GetAllContent.
                default:
                    {
                        Params_GetAllContent oParams = new Params_GetAllContent(objPortalSettings, objCurrentUser);
                        if (newsModuleSettings.OverrideOnlyFiltersPassedByQueryString && newsModuleSettings.FilterByCustomFields)
                        {
                            oParams.FilterByCustomFields = true;
                        }
                        // The same category-mode order as the other two branches.
                        if (newsModuleSettings.AutoAddChildCategories) { oParams.CategoryFilterType = 2; }
                        else if (newsModuleSettings.ShowAllCategories) { oParams.CategoryFilterType = 0; }
                        else { oParams.CategoryFilterType = 1; }
                        oParams.EditOnlyAsOwner = newsModuleSettings.UserCanEditOnlyTheirArticles;
                        oParams.FillterSettingsSource = newsModuleSettings.ArticlePMSource;
                        oParams.ShowAllAuthors = newsModuleSettings.ShowAllAuthors;
                        oParams.FilterByArticles = newsModuleSettings.FilterByArticleID;
                        // The same social rule as the other branches: both IDs are copied if
                        // either is positive.
                        if (newsModuleSettings.IsSocialInstance)
                        {
                            if (dnnGroupId > 0 || dnnUserId > 0)
                            {
                                oParams.FilterByDNNGroupID = dnnGroupId;
                                oParams.FilterByDNNUserID = dnnUserId;
                            }
                        }
                        oParams.FilterByTags = newsModuleSettings.FilterByTags;
                        oParams.Featured = newsModuleSettings.FeaturedArticles;
                        if (newsModuleSettings.FeaturedOnTop) { oParams.FirstOrderBy = "AddDateTimeDesc"; }
                        oParams.IsSocialInstance = newsModuleSettings.IsSocialInstance;
                        oParams.ItemsFrom = itemsFrom;
                        oParams.ItemsTo = itemsTo;
                        oParams.LocaleCode = strLocale;
                        oParams.ModuleID = newsModuleSettings.ModuleID;
                        // The same ordering rules as the articles and events branches.
                        if (newsModuleSettings.OrderByCustomFieldID != null)
                        {
                            oParams.OrderByCustomFieldID = newsModuleSettings.OrderByCustomFieldID;
                            oParams.OrderByColumnName = string.Empty;
                            oParams.OrderByDirection = newsModuleSettings.OrderPostsType;
                        }
                        else if (newsModuleSettings.OrderPosts.Contains("n.ModuleID")) { oParams.OrderByColumnName = "LocalizedContentItems.title"; oParams.OrderByDirection = string.Empty; }
                        else if (string.IsNullOrEmpty(newsModuleSettings.OrderPosts)) { oParams.OrderByColumnName = "date_time"; oParams.OrderByDirection = newsModuleSettings.OrderPostsType; }
                        else { oParams.OrderByColumnName = newsModuleSettings.OrderPosts; oParams.OrderByDirection = newsModuleSettings.OrderPostsType; }
                        oParams.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
                        oParams.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
                        oParams.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;
                        oParams.UserCanApprove = UserPermissions.ApproveArticles;

                        // The same event date window as the events branch: the eventsLimitByDays
                        // argument first, then the module's PastEventsLimitDays, or past events
                        // only.
                        if (eventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
                        {
                            if (eventsLimitByDays != null)
                            {
                                oParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                                oParams.StartDate = DateTimeHelper.CreateStartDate(eventsLimitByDays.Value, objPortalSettings, timeZoneOffset);
                            }
                            else
                            {
                                oParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                                oParams.StartDate = DateTimeHelper.CreateStartDate(newsModuleSettings.PastEventsLimitDays, objPortalSettings, timeZoneOffset);
                            }
                        }
                        else if (eventsFilterType == EventsFilterType.ShowOnlyPastEvents)
                        {
                            oParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
                        }

                        // Here HideUnlocalizedItems is set after the date window rather than
                        // before it; the condition is the same as in the other branches, needing a
                        // non-empty strLocale.
                        oParams.HideUnlocalizedItems = !string.IsNullOrEmpty(strLocale) && newsModuleSettings.HideUnlocalizedItems;
                        oParams.OnlyOneCategory = categoryId;
                        oParams.IsPortalSharing = newsModuleSettings.IsPortalSharing;
                        oParams.QueryPermissionsPerArticles = newsModuleSettings.QueryPermissionsPerArticles;
                        oParams.QueryModulePermissions = newsModuleSettings.QueryModulePermissions;
                        // Returns the combined list for the single category, paged by itemsFrom
                        // and itemsTo.
                        return NewsDataDB.GetAllContentListData(oParams, objPortalSettings);
                    }
            }
        }

        #endregion

        #endregion
    }

    #endregion
}
