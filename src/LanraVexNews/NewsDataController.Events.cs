/*
 * Translates module settings, search settings and the current user's permissions into parameter
 * objects for the news and events data layer, and returns whatever the matching NewsDataDB call
 * produces. Each method creates a fresh Params_SearchArticles, Params_GetEvents or
 * Params_SearchEvents from the shared objPortalSettings and objCurrentUser, then fills it step by
 * step. They also read the controller-wide strLocale, DaylightSavingTime and timeZoneOffset, so
 * those must be set before any method here is called. The same category-filter precedence and
 * ordering rules are repeated in every method, so a change to one should usually be copied to the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews.CustomFields;
using EvriRen.Modules.LanraVexNews.ListContent;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class NewsDataController
    {
        /// <summary>
        ///     Fill Site Letters which contain news
        /// </summary>
        private List<SearchLetter> SearchLettersList(int tabModuleId,
                                                        SettingsController.NewsModuleSettings newsSettings,
                                                        PermissionsController.Permissions userPermissions,
                                                        SearchController.SearchSettings searchSettings,
                                                        CustomFieldsFilter customFieldFilters,
                                                        CustomFieldsDB.CustomFieldsSearchOptions advancedSearch)
        {
            // Builds the query that lists the letters under which matching articles exist, using
            // the same filters as a full article search; the DB call returns only the letter list,
            // not the articles.
            var searchParameters = new Params_SearchArticles(objPortalSettings, objCurrentUser);
            // AutoAddChildCategories is checked first, so when both it and ShowAllCategories are
            // true the filter is Cascade. ShowAll applies only when child categories are off, and
            // NoneCascade is the fallback when neither flag is set.
            if (searchSettings.AutoAddChildCategories)
            {
                searchParameters.CategoryFilterType = (int) CategoryFilterType.Cascade;
            }
            else if (searchSettings.ShowAllCategories)
            {
                searchParameters.CategoryFilterType = (int) CategoryFilterType.ShowAll;
            }
            else
            {
                searchParameters.CategoryFilterType = (int) CategoryFilterType.NoneCascade;
            }
            searchParameters.OuterModuleID = searchSettings.ModuleID;
            searchParameters.ShowAllAuthors = searchSettings.DisplayAllAuthors;
            // Advanced search takes its category, author, group, map, custom field and date
            // filters from the submitted filter objects; any other search type only picks which
            // article fields the free-text condition is matched against.
            if (searchSettings.SearchType == SearchType.Advanced)
            {
                if (!string.IsNullOrEmpty(customFieldFilters.ByCategoryIDList))
                {
                    searchParameters.NewsFilterCategories = customFieldFilters.ByCategoryIDList;
                    // A category list typed into the advanced form is always combined with AND, so
                    // an article must belong to every listed category, not just one of them.
                    searchParameters.UseAndOperator = true;
                }
                if (!string.IsNullOrEmpty(customFieldFilters.ByAuthorIDList))
                {
                    searchParameters.NewsFilterAuthors = customFieldFilters.ByAuthorIDList;
                }
                if (!string.IsNullOrEmpty(customFieldFilters.ByAuthorGroupIDList))
                {
                    searchParameters.NewsFilterGroups = customFieldFilters.ByAuthorGroupIDList;
                }
                searchParameters.GoogleMapsFilter = advancedSearch.GoogleMapsFilter;
                searchParameters.FieldsTemplateID = advancedSearch.QueryStringLoadFieldsTemplateID;
                searchParameters.SearchOnlySelectedCFGroup = searchSettings.SearchOnlySelectedCFGroup;
                searchParameters.CFGeneratedSQL = advancedSearch.ArticlesQuery;
                // The publish, expire and changed date limits come from the filter form and are
                // turned into a where-condition by a helper in another part of this partial class.
                searchParameters.SysDatesWhereCondition = GetPublishExpireChangedDateCondition(customFieldFilters);
                // OrderByID is copied only when the form supplied one; otherwise the parameter
                // object keeps whatever value its constructor gave it.
                if (customFieldFilters.OrderByID != null)
                {
                    searchParameters.OrderByID = customFieldFilters.OrderByID.Value;
                }
                // A configured custom field takes precedence over OrderPosts for sorting. The
                // column name is cleared so that only the custom field drives the order, while
                // OrderPostsType still gives the direction.
                if (newsSettings.OrderByCustomFieldID != null)
                {
                    searchParameters.OrderByCustomFieldID = newsSettings.OrderByCustomFieldID;
                    searchParameters.OrderByColumnName = string.Empty;
                    searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                }
                else
                {
                    // Any OrderPosts value containing "mprank" sorts by EntryDate with an empty
                    // direction. An empty OrderPosts fails this test and reaches the CreatedDate
                    // branch, and any other value is passed through unchanged as the column name.
                    if (newsSettings.OrderPosts.Contains("mprank"))
                    {
                        searchParameters.OrderByColumnName = "NewsArchive.EntryDate";
                        searchParameters.OrderByDirection = string.Empty;
                    }
                    else if (string.IsNullOrEmpty(newsSettings.OrderPosts))
                    {
                        searchParameters.OrderByColumnName = "NewsArchive.CreatedDate";
                        searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                    }
                    else
                    {
                        searchParameters.OrderByColumnName = newsSettings.OrderPosts;
                        searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                    }
                }
            }
            else
            {
                // SearchWay codes map to searched fields: "TSC" to TitleSubtitle, "C" to Article
                // and "TSCDL" to TitleSubtitleArticleDocumentsLinks. Any other code, including an
                // empty one, falls back to TitleSubtitleArticle.
                switch (searchSettings.SearchWay)
                {
                    case "TSC":
                        searchParameters.SearchNewsFields = SearchNewsFields.TitleSubtitle;
                        break;
                    case "C":
                        searchParameters.SearchNewsFields = SearchNewsFields.Article;
                        break;
                    case "TSCDL":
                        searchParameters.SearchNewsFields = SearchNewsFields.TitleSubtitleArticleDocumentsLinks;
                        break;
                    default:
                        searchParameters.SearchNewsFields = SearchNewsFields.TitleSubtitleArticle;
                        break;
                }
            }
            // The free-text value is passed for every search type, so advanced searches can
            // combine text with their field filters.
            searchParameters.SimpleSearchFindCondition = customFieldFilters.SearchFieldValue;
            searchParameters.EditOnlyAsOwner = newsSettings.UserCanEditOnlyTheirArticles;
            // Search queries always use false for FillterSettingsSource, whereas the list and
            // event methods below take it from ArticlePMSource.
            searchParameters.FillterSettingsSource = false;
            searchParameters.ItemsFrom = advancedSearch.ItemsFrom;
            searchParameters.ItemsTo = advancedSearch.ItemsTo;
            searchParameters.LocaleCode = strLocale;
            searchParameters.ModuleID = newsSettings.ModuleID;
            // This block runs after the search-type branch for every search type, so the sort
            // values assigned here are the ones sent to the query. Unlike the advanced branch, it
            // also maps "mostviewed" to CreatedDate with the configured direction, and it tests
            // "mostviewed" before "mprank".
            if (newsSettings.OrderByCustomFieldID != null)
            {
                searchParameters.OrderByCustomFieldID = newsSettings.OrderByCustomFieldID;
                searchParameters.OrderByColumnName = string.Empty;
                searchParameters.OrderByDirection = newsSettings.OrderPostsType;
            }
            else
            {
                if (newsSettings.OrderPosts.Contains("mostviewed"))
                {
                    searchParameters.OrderByColumnName = "NewsArchive.CreatedDate";
                    searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                }
                else if (newsSettings.OrderPosts.Contains("mprank"))
                {
                    searchParameters.OrderByColumnName = "NewsArchive.EntryDate";
                    searchParameters.OrderByDirection = string.Empty;
                }
                else if (string.IsNullOrEmpty(newsSettings.OrderPosts))
                {
                    searchParameters.OrderByColumnName = "NewsArchive.CreatedDate";
                    searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                }
                else
                {
                    searchParameters.OrderByColumnName = newsSettings.OrderPosts;
                    searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                }
            }
            searchParameters.Perm_EditAllCategores = userPermissions.AddArticleToAll;
            searchParameters.Perm_ViewAllCategores = userPermissions.ShowAllCategories;
            searchParameters.PermissionSettingsSource = newsSettings.PermissionsPMSource;
            searchParameters.UserCanApprove = userPermissions.ApproveArticles;
            // Hiding unlocalized items needs both the setting and a non-empty locale; with no
            // locale there is nothing to compare against, so every item stays visible.
            searchParameters.HideUnlocalizedItems = !string.IsNullOrEmpty(strLocale) &&
                                                    newsSettings.HideUnlocalizedItems;
            searchParameters.DaylightSavingTime = DaylightSavingTime;

            // Social settings
            if (newsSettings.IsSocialInstance)
            {
                // On a social instance the group filter wins over the user filter. When both IDs
                // are 0 the method returns an empty letter list at once and never calls the
                // database.
                if (advancedSearch.DNNGroupID != 0)
                    searchParameters.FilterByDNNGroupID = advancedSearch.DNNGroupID;

                else if (advancedSearch.DNNUserID != 0)
                    searchParameters.FilterByDNNUserID = advancedSearch.DNNUserID;

                else
                    return new List<SearchLetter>();

                // Reaching here means one of the two filters was just assigned a non-zero ID, so
                // this sets IsSocialInstance true whenever that ID carried through to the
                // parameter object.
                searchParameters.IsSocialInstance = ((searchParameters.FilterByDNNGroupID != 0) ||
                                                    (searchParameters.FilterByDNNUserID != 0));
            }

            // Portal sharing
            searchParameters.IsPortalSharing = newsSettings.IsPortalSharing;
            
            // Permission sharing
            searchParameters.QueryPermissionsPerArticles = newsSettings.QueryPermissionsPerArticles;
            searchParameters.QueryModulePermissions = newsSettings.QueryModulePermissions;

            // ByLetter, Alphabet and PartialSql come straight from the filter object and are
            // passed on unchanged for the letter query to use.
            searchParameters.ByLetter = customFieldFilters.ByLetter;
            searchParameters.Alphabet = customFieldFilters.Alphabet;
            searchParameters.PartialSql = customFieldFilters.PartialSql;

            // The result comes from the letter search in NewsDataDB, fed with the fully built
            // parameters and the portal settings.
            return NewsDataDB.SearchArticlesByLetter(searchParameters, objPortalSettings);
        }

        /// <summary>
        ///     Display List Of Events
        /// </summary>
        public NewsArticles DisplayListOnlyEvents(int PortalID,
                                                  SettingsController.NewsModuleSettings NewsSettings,
                                                  PermissionsController.Permissions UserPermissions, int itemsFrom,
                                                  int itemsTo, int DNNUserID, int DNNGroupID)
        {
            // Params
            var parameters = new Params_GetEvents(objPortalSettings, objCurrentUser);

            // Builds the events list for a module page, taking filters, paging and sort from the
            // module settings. The category precedence is the same as in the search methods: child
            // categories, then show-all, then no cascade.
            if (NewsSettings.AutoAddChildCategories)
            {
                parameters.CategoryFilterType = (int) CategoryFilterType.Cascade;
            }
            else if (NewsSettings.ShowAllCategories)
            {
                parameters.CategoryFilterType = (int) CategoryFilterType.ShowAll;
            }
            else
            {
                parameters.CategoryFilterType = (int) CategoryFilterType.NoneCascade;
            }

            // When AND matching by category is on, the filter is not taken from a form. It is
            // rebuilt here from the categories the module is assigned to.
            if (NewsSettings.UseANDOperatorByCategory)
            {
                parameters.UseAndOperator = NewsSettings.UseANDOperatorByCategory;

                #region Generate categories string for query
                // Categories are read for the given portal and module, with children included when
                // AutoAddChildCategories is set, so cascaded children also have to match under
                // AND.
                var categories = new CategoryController().GetCategories(PortalID, "", NewsSettings.ModuleID, NewsSettings.AutoAddChildCategories);

                // The category IDs are joined into a comma-separated string; for example, IDs 3, 7
                // and 12 give "3,7,12". A module with no categories produces an empty string.
                parameters.NewsFilterCategories = string.Join(",", categories.Select(i => i.CategoryID).ToArray());
                #endregion
            }

            parameters.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            parameters.FillterSettingsSource = NewsSettings.ArticlePMSource;
            parameters.ShowAllAuthors = NewsSettings.ShowAllAuthors;
            // The article, group, user and tag filters, together with the featured flag, come from
            // the module settings and the caller's DNN IDs, not from user input.
            parameters.FilterByArticles = NewsSettings.FilterByArticleID;
            parameters.FilterByDNNGroupID = DNNGroupID;
            parameters.FilterByDNNUserID = DNNUserID;
            parameters.FilterByTags = NewsSettings.FilterByTags;
            parameters.Featured = NewsSettings.FeaturedArticles;
            // FirstOrderBy is set only when FeaturedOnTop is on, so featured items sort ahead of
            // the main ordering. Otherwise it keeps the constructor's value.
            if (NewsSettings.FeaturedOnTop)
            {
                parameters.FirstOrderBy = "featured";
            }

            parameters.IsSocialInstance = NewsSettings.IsSocialInstance;
            // ItemsFrom and ItemsTo give the page window the caller asked for, and they are passed
            // to the data layer unchanged.
            parameters.ItemsFrom = itemsFrom;
            parameters.ItemsTo = itemsTo;
            parameters.LocaleCode = strLocale;
            parameters.ModuleID = NewsSettings.ModuleID;

            // The sort rules match the advanced search: a custom field first, then "mprank" mapped
            // to EntryDate, then CreatedDate for an empty value, and otherwise the OrderPosts
            // value as given. There is no "mostviewed" case here.
            if (NewsSettings.OrderByCustomFieldID != null)
            {
                parameters.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                parameters.OrderByColumnName = string.Empty;
                parameters.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else
            {
                if (NewsSettings.OrderPosts.Contains("mprank"))
                {
                    parameters.OrderByColumnName = "NewsArchive.EntryDate";
                    parameters.OrderByDirection = string.Empty;
                }
                else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
                {
                    parameters.OrderByColumnName = "NewsArchive.CreatedDate";
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else
                {
                    parameters.OrderByColumnName = NewsSettings.OrderPosts;
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
            }

            parameters.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            parameters.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            parameters.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            parameters.UserCanApprove = UserPermissions.ApproveArticles;
            // Unlocalized items are hidden only when a locale is set and the module asks for it.
            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(strLocale) && NewsSettings.HideUnlocalizedItems;
            parameters.RestrictionByDateRange = NewsSettings.RestrictionByDateRange;
            // Future posts are shown only when the setting is on and the parameter object marks
            // the current user as admin or superuser, so ordinary users never get them from this
            // flag.
            parameters.AdminFuturePostsVisible = NewsSettings.AdminFuturePostsVisible && parameters.AdminOrSuperUser;
            parameters.DaylightSavingTime = DaylightSavingTime;
            parameters.FilterByCustomFields = NewsSettings.FilterByCustomFields;
            // Only two filter types change the event range here. LimitToNumberOfDaysInPast starts
            // the range a number of days back, computed by DateTimeHelper from the portal's time
            // zone offset, and ShowOnlyPastEvents is set below. Any other type leaves
            // EventsDateRangeType at its constructor value.
            if (NewsSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
            {
                parameters.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                parameters.StartDate = DateTimeHelper.CreateStartDate(NewsSettings.PastEventsLimitDays, objPortalSettings, timeZoneOffset);
            }
            if (NewsSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                parameters.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
            }
                       
            // Portal sharing
            parameters.IsPortalSharing = NewsSettings.IsPortalSharing;

            // Permission sharing
            parameters.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            parameters.QueryModulePermissions = NewsSettings.QueryModulePermissions;
            
            // The event list is built in NewsDataDB from these parameters and the portal settings.
            return NewsDataDB.GetEventsListData(parameters, objPortalSettings);            
        }

        /// <summary>
        ///     Show events
        /// </summary>
        public NewsArticles GetEvents(int portalId, SettingsController.NewsModuleSettings newsModuleSettings,
                                      PermissionsController.Permissions permissions,
                                      CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo,int dnnUserId,int dnnGroupId)
        {
            // Builds an events query for a consuming module. Its display options come from
            // commonModuleParameters, while the module ID and the permission sources come from the
            // news module settings.
            var parameters = new Params_GetEvents(objPortalSettings, objCurrentUser);
            parameters.OuterModuleID = commonModuleParameters.ModuleId;
            // Unlike the other event queries, this one always asks only for events that have
            // registration.
            parameters.OnlyEventsWithRegistration = true;

            // The category mode is mapped from the ListContent enum onto the data-layer enum:
            // Cascade to Cascade, AllCategories to ShowAll, and anything else to NoneCascade.
            if (commonModuleParameters.CategoryFilterType  == ListContent.CategoryFilterType.Cascade)
            {
                parameters.CategoryFilterType = (int)CategoryFilterType.Cascade;
            }
            else if (commonModuleParameters.CategoryFilterType == ListContent.CategoryFilterType.AllCategories)
            {
                parameters.CategoryFilterType = (int)CategoryFilterType.ShowAll;
            }
            else
            {
                parameters.CategoryFilterType = (int)CategoryFilterType.NoneCascade;
            }

            parameters.ShowAllAuthors = commonModuleParameters.DisplayAllAuthors;
            parameters.FilterByDNNGroupID = dnnGroupId;
            parameters.FilterByDNNUserID = dnnUserId;
            parameters.ItemsFrom = itemsFrom;
            parameters.ItemsTo = itemsTo;
            parameters.LocaleCode = strLocale;
            parameters.ModuleID = newsModuleSettings.ModuleID;
            // Column and direction come verbatim from commonModuleParameters, so the "mprank",
            // custom-field and empty-value rules used elsewhere do not apply here.
            parameters.OrderByColumnName = commonModuleParameters.OrderBy;
            parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            parameters.Perm_EditAllCategores = permissions.AddArticleToAll;
            parameters.Perm_ViewAllCategores = permissions.ShowAllCategories;
            parameters.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;
            parameters.UserCanApprove = permissions.ApproveArticles;
            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(strLocale) &&
                                              commonModuleParameters.HideUnlocalizedItems;
            parameters.RestrictionByDateRange = commonModuleParameters.RestrictionByDateRange;
            parameters.DaylightSavingTime = DaylightSavingTime;
            // Only AllEvents lifts the date limit. Every other filter type, including the
            // past-events ones, becomes CurrentAndUpcoming.
            if (commonModuleParameters.EventsFilterType == EventsFilterType.AllEvents)
            {
                parameters.EventsDateRangeType = EventsDateRangeType.AllEvents;
            }
            else
            {
                parameters.EventsDateRangeType = EventsDateRangeType.CurrentAndUpcoming;
            }

            // Portal sharing
            parameters.IsPortalSharing = commonModuleParameters.IsPortalSharing;
            
            // Permission sharing
            parameters.QueryPermissionsPerArticles = newsModuleSettings.QueryPermissionsPerArticles;
            // Portal sharing above follows commonModuleParameters, while both permission-sharing
            // flags follow the news module settings.
            parameters.QueryModulePermissions = newsModuleSettings.QueryModulePermissions;

            // The events come from NewsDataDB.GetEvents using these parameters and the portal
            // settings.
            return NewsDataDB.GetEvents(parameters, objPortalSettings);
        }

        /// <summary>
        ///     Fill Next Previous collection
        /// </summary>
        public List<ArticleLinkData> GetOnlyEventsNextPrevious(int ArticleID, int? RecurringID, int PortalID,
                                                           SettingsController.NewsModuleSettings NewsSettings,
                                                           PermissionsController.Permissions UserPermissions, int DNNUserID, int DNNGroupID, int? CategoryID)
        {
            // Builds the same filters as DisplayListOnlyEvents so the previous and next links
            // follow the order of the visible event list. It sets no paging window, since the data
            // layer finds the neighbours of the given article.
            var parameters = new Params_GetEvents(objPortalSettings, objCurrentUser);

            if (NewsSettings.AutoAddChildCategories)
            {
                parameters.CategoryFilterType = (int)CategoryFilterType.Cascade;
            }
            else if (NewsSettings.ShowAllCategories)
            {
                parameters.CategoryFilterType = (int)CategoryFilterType.ShowAll;
            }
            else
            {
                parameters.CategoryFilterType = (int)CategoryFilterType.NoneCascade;
            }

            parameters.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            parameters.FillterSettingsSource = NewsSettings.ArticlePMSource;
            parameters.ShowAllAuthors = NewsSettings.ShowAllAuthors;
            parameters.FilterByArticles = NewsSettings.FilterByArticleID;
            parameters.FilterByDNNGroupID = DNNGroupID;
            parameters.FilterByDNNUserID = DNNUserID;
            parameters.FilterByTags = NewsSettings.FilterByTags;
            parameters.Featured = NewsSettings.FeaturedArticles;
            if (NewsSettings.FeaturedOnTop)
            {
                parameters.FirstOrderBy = "featured";
            }

            // IsSocialInstance is copied from the settings as given. Unlike the search methods,
            // there is no early return when both DNN IDs are 0.
            parameters.IsSocialInstance = NewsSettings.IsSocialInstance;
            parameters.LocaleCode = strLocale;
            parameters.ModuleID = NewsSettings.ModuleID;

            if (NewsSettings.OrderByCustomFieldID != null)
            {
                parameters.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                parameters.OrderByColumnName = string.Empty;
                parameters.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else
            {
                if (NewsSettings.OrderPosts.Contains("mprank"))
                {
                    parameters.OrderByColumnName = "NewsArchive.EntryDate";
                    parameters.OrderByDirection = string.Empty;
                }
                else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
                {
                    parameters.OrderByColumnName = "NewsArchive.CreatedDate";
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else
                {
                    parameters.OrderByColumnName = NewsSettings.OrderPosts;
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
            }

            parameters.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            parameters.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            parameters.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            parameters.UserCanApprove = UserPermissions.ApproveArticles;
            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(strLocale) && NewsSettings.HideUnlocalizedItems;
            parameters.RestrictionByDateRange = NewsSettings.RestrictionByDateRange;
            parameters.AdminFuturePostsVisible = NewsSettings.AdminFuturePostsVisible && parameters.AdminOrSuperUser;
            parameters.DaylightSavingTime = DaylightSavingTime;
            parameters.FilterByCustomFields = NewsSettings.FilterByCustomFields;
            // When a category ID is supplied, navigation is limited to that one category; a null
            // value leaves OnlyOneCategory untouched.
            if (CategoryID.HasValue)
            {
                parameters.OnlyOneCategory = CategoryID;
            }
            // The same two event filter types as in the list are applied, so the navigation window
            // matches the displayed events.
            if (NewsSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
            {
                parameters.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                parameters.StartDate = DateTimeHelper.CreateStartDate(NewsSettings.PastEventsLimitDays, objPortalSettings,
                                                                      timeZoneOffset);
            }
            if (NewsSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                parameters.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
            }

            // Portal sharing
            parameters.IsPortalSharing = NewsSettings.IsPortalSharing;
           
            // Permission sharing
            parameters.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            parameters.QueryModulePermissions = NewsSettings.QueryModulePermissions;
                        
            // ArticleID and RecurringID tell the data layer which item the neighbours are counted
            // from; RecurringID may be null.
            return NewsDataDB.GetEventsNextPrevious(ArticleID, RecurringID, parameters, objPortalSettings);
        }

        /// <summary>
        ///     Fill SearchEvents collection for module settings with id tabModuleId
        /// </summary>
        private NewsArticles SearchEventsList(int tabModuleId, SettingsController.NewsModuleSettings newsSettings,
                                         PermissionsController.Permissions userPermissions,
                                         SearchController.SearchSettings searchSettings,
                                         CustomFieldsFilter customFieldFilters,
                                         CustomFieldsDB.CustomFieldsSearchOptions advancedSearch)
        {
            // Builds an event search. The explicit start-date filter, the configured past or
            // limited ranges, the search type and the social scope together decide the query, and
            // a social search with no group or user returns empty without touching the database.
            var searchParameters = new Params_SearchEvents(objPortalSettings, objCurrentUser);
            if (searchSettings.AutoAddChildCategories)
            {
                searchParameters.CategoryFilterType = (int)CategoryFilterType.Cascade;
            }
            else if (searchSettings.ShowAllCategories)
            {
                searchParameters.CategoryFilterType = (int)CategoryFilterType.ShowAll;
            }
            else
            {
                searchParameters.CategoryFilterType = (int)CategoryFilterType.NoneCascade;
            }

            searchParameters.OuterModuleID = searchSettings.ModuleID;
            searchParameters.ShowAllAuthors = searchSettings.DisplayAllAuthors;
            //EventsDate filter
            if (!searchSettings.SearchEvents && customFieldFilters.ByEventStartDate)
            {
                // An event start-date filter from the form is cancelled when the search settings
                // do not enable event search, so the configured EventsFilterType applies instead.
                customFieldFilters.ByEventStartDate = false;
            }
            // An explicit date filter outranks the configured EventsFilterType; the else-if chain
            // below runs only when no date filter is active.
            if (customFieldFilters.ByEventStartDate)
            {
                searchParameters.EventsDateRangeType = EventsDateRangeType.FromToDateTime;
                // With both bounds present, the range is used exactly as entered.
                if ((customFieldFilters.EventFromDateTime != null) && (customFieldFilters.EventToDateTime != null))
                {
                    searchParameters.FromDate = customFieldFilters.EventFromDateTime.Value;
                    searchParameters.ToDate = customFieldFilters.EventToDateTime.Value;
                }
                else if (customFieldFilters.EventFromDateTime != null)
                {
                    // When only a start is given, the end is the largest value SqlDateTime allows,
                    // so the range stays open-ended without going past what a SQL datetime can
                    // hold.
                    searchParameters.FromDate = customFieldFilters.EventFromDateTime.Value;
                    searchParameters.ToDate = System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
                }
                else
                {
                    // This branch also covers a filter with neither bound set. The start drops to
                    // the smallest SqlDateTime value, and the end is the given date or, if absent,
                    // the largest value.
                    searchParameters.FromDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                    searchParameters.ToDate = customFieldFilters.EventToDateTime ?? System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
                }

            }
            else if (searchSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                // The past-only range applies when no explicit date filter is active.
                searchParameters.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
            }
            else if (
                (searchSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast) &&
                (searchSettings.SearchEventsLimitByDays != null))
            {
                // The limit-by-days range is applied only when a day count is configured; with a
                // null count none of these branches sets the range, and the constructor's value
                // stays.
                searchParameters.EventsDateRangeType = EventsDateRangeType.FromDateTime;

                searchParameters.StartDate = DateTimeHelper.CreateStartDate(
                    searchSettings.SearchEventsLimitByDays.Value, objPortalSettings, timeZoneOffset);

            }
            // Advanced search sets the form filters and the sort. The sort here has no
            // "mostviewed" case and, unlike the letter search, is not set again later.
            if (searchSettings.SearchType == SearchType.Advanced)
            {
                if (!string.IsNullOrEmpty(customFieldFilters.ByCategoryIDList))
                {
                    searchParameters.NewsFilterCategories = customFieldFilters.ByCategoryIDList;
                    searchParameters.UseAndOperator = true;
                }
                if (!string.IsNullOrEmpty(customFieldFilters.ByAuthorIDList))
                {
                    searchParameters.NewsFilterAuthors = customFieldFilters.ByAuthorIDList;
                }
                if (!string.IsNullOrEmpty(customFieldFilters.ByAuthorGroupIDList))
                {
                    searchParameters.NewsFilterGroups = customFieldFilters.ByAuthorGroupIDList;
                }
                searchParameters.GoogleMapsFilter = advancedSearch.GoogleMapsFilter;
                searchParameters.FieldsTemplateID = advancedSearch.QueryStringLoadFieldsTemplateID;
                searchParameters.SearchOnlySelectedCFGroup = searchSettings.SearchOnlySelectedCFGroup;
                searchParameters.CFGeneratedSQL = advancedSearch.ArticlesQuery;
                searchParameters.SysDatesWhereCondition = GetPublishExpireChangedDateCondition(customFieldFilters);
                if (customFieldFilters.OrderByID != null)
                {
                    searchParameters.OrderByID = customFieldFilters.OrderByID.Value;
                }
                if (newsSettings.OrderByCustomFieldID != null)
                {
                    searchParameters.OrderByCustomFieldID = newsSettings.OrderByCustomFieldID;
                    searchParameters.OrderByColumnName = string.Empty;
                    searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                }
                else
                {
                    if (newsSettings.OrderPosts.Contains("mprank"))
                    {
                        searchParameters.OrderByColumnName = "NewsArchive.EntryDate";
                        searchParameters.OrderByDirection = string.Empty;
                    }
                    else if (string.IsNullOrEmpty(newsSettings.OrderPosts))
                    {
                        searchParameters.OrderByColumnName = "NewsArchive.CreatedDate";
                        searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                    }
                    else
                    {
                        searchParameters.OrderByColumnName = newsSettings.OrderPosts;
                        searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                    }
                }
            }
            else if (searchSettings.SearchType == SearchType.ByLetter)
            {
                // Search by letter adds no extra filters here; it sets only the sort, following
                // the same custom-field and OrderPosts rules.
                if (newsSettings.OrderByCustomFieldID != null)
                {
                    searchParameters.OrderByCustomFieldID = newsSettings.OrderByCustomFieldID;
                    searchParameters.OrderByColumnName = string.Empty;
                    searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                }
                else
                {
                    if (newsSettings.OrderPosts.Contains("mprank"))
                    {
                        searchParameters.OrderByColumnName = "NewsArchive.EntryDate";
                        searchParameters.OrderByDirection = string.Empty;
                    }
                    else if (string.IsNullOrEmpty(newsSettings.OrderPosts))
                    {
                        searchParameters.OrderByColumnName = "NewsArchive.CreatedDate";
                        searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                    }
                    else
                    {
                        searchParameters.OrderByColumnName = newsSettings.OrderPosts;
                        searchParameters.OrderByDirection = newsSettings.OrderPostsType;
                    }
                }
            }
            else
            {
                // Simple search only chooses the text fields through the SearchWay codes. It sets
                // no sort, so ordering stays at the parameter object's defaults.
                switch (searchSettings.SearchWay)
                {
                    case "TSC":
                        searchParameters.SearchNewsFields = SearchNewsFields.TitleSubtitle;
                        break;
                    case "C":
                        searchParameters.SearchNewsFields = SearchNewsFields.Article;
                        break;
                    case "TSCDL":
                        searchParameters.SearchNewsFields = SearchNewsFields.TitleSubtitleArticleDocumentsLinks;
                        break;
                    default:
                        searchParameters.SearchNewsFields = SearchNewsFields.TitleSubtitleArticle;
                        break;
                }
            }
            // From here on the settings apply to every search type, whichever branch ran above.
            searchParameters.SimpleSearchFindCondition = customFieldFilters.SearchFieldValue;
            searchParameters.EditOnlyAsOwner = newsSettings.UserCanEditOnlyTheirArticles;
            searchParameters.FillterSettingsSource = false;
            searchParameters.LocaleCode = strLocale;
            searchParameters.ModuleID = newsSettings.ModuleID;
            searchParameters.Perm_EditAllCategores = userPermissions.AddArticleToAll;
            searchParameters.Perm_ViewAllCategores = userPermissions.ShowAllCategories;
            searchParameters.PermissionSettingsSource = newsSettings.PermissionsPMSource;
            searchParameters.UserCanApprove = userPermissions.ApproveArticles;
            searchParameters.HideUnlocalizedItems = !string.IsNullOrEmpty(strLocale) &&
                                                    newsSettings.HideUnlocalizedItems;
            searchParameters.DaylightSavingTime = DaylightSavingTime;
            // The page window comes from the advanced search options even for simple and letter
            // searches.
            searchParameters.ItemsFrom = advancedSearch.ItemsFrom;
            searchParameters.ItemsTo = advancedSearch.ItemsTo;

            // Social settings
            if (newsSettings.IsSocialInstance)
            {
                // Group takes precedence over user. With neither ID set the method returns an
                // empty collection before building the rest of the query.
                if (advancedSearch.DNNGroupID != 0)
                    searchParameters.FilterByDNNGroupID = advancedSearch.DNNGroupID;

                else if (advancedSearch.DNNUserID != 0)
                    searchParameters.FilterByDNNUserID = advancedSearch.DNNUserID;

                else
                    return new NewsArticles(); // The results will be empty so we don't need to waste the resources on execing the stored procedure

                // IsSocialInstance becomes true whenever the group or user filter carries a
                // non-zero ID after the assignment above.
                searchParameters.IsSocialInstance = ((searchParameters.FilterByDNNGroupID != 0) ||
                                                    (searchParameters.FilterByDNNUserID != 0));
            }

            // Portal sharing
            searchParameters.IsPortalSharing = newsSettings.IsPortalSharing;

            // Permission sharing
            searchParameters.QueryPermissionsPerArticles = newsSettings.QueryPermissionsPerArticles;
            searchParameters.QueryModulePermissions = newsSettings.QueryModulePermissions;
            // ByLetter and Alphabet are passed through so a letter search can narrow events by the
            // chosen initial letter.
            searchParameters.ByLetter = customFieldFilters.ByLetter;
            searchParameters.Alphabet = customFieldFilters.Alphabet;
            
            // The event search runs in NewsDataDB.SearchEventsListData with the assembled
            // parameters and the portal settings.
            return NewsDataDB.SearchEventsListData(searchParameters, objPortalSettings);
        }
    }
}
