/*
 * Builds list pages of news articles and events. ListContentController copies module settings and
 * call arguments into a parameter object and passes it to one static repository, which returns a
 * page of items or a count. ListContent takes a list that has already been fetched. Its
 * constructor picks the language and the resource files, then fills HtmlTemplateMeta with the
 * finished HTML, so the result can be read as soon as construction returns. The HTML is an
 * optional header taken from the template, one rendered entry per article, and an optional footer.
 * The header and footer share one list of gallery ids.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Url.FriendlyUrl;
using DotNetNuke.Security;
using DotNetNuke.Entities.Users.Social;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Host;
using EvriRen.Modules.LanraVexNews.Tokens;

namespace EvriRen.Modules.LanraVexNews.ListContent
{

    /// <summary>
    /// Stateless apart from the static repository, so one instance can serve any number of calls.
    /// Each query method sets different fields on its parameter object, so compare them before
    /// copying a setting from one to another.
    /// </summary>
    public class ListContentController
    {

        /// <summary>
        /// Convenience overload that passes null for the user, group, category and multi-category
        /// filters, so none of them is applied.
        /// </summary>
        public IList<Article> GetArticles_NoPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo)
        {
            return GetArticles_NoPermissions(portalSettings, userInfo, commonModuleParameters, itemsFrom, itemsTo, null, null, null, null);
        }

        /// <summary>
        /// Same as the full overload below with the user, group and category filters left null.
        /// Unlike the underscore variants, this path has no multi-category argument.
        /// </summary>
        public PageContentListData GetArticlesNoPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo
             )
        {
            return GetArticlesNoPermissions(portalSettings, userInfo, commonModuleParameters, itemsFrom, itemsTo, null, null, null);
        }

        /// <summary>
        /// Returns the repository's paged result wrapped in PageContentListData.
        /// FilterByMultiCategoryId is never set on this path.
        /// </summary>
        public PageContentListData GetArticlesNoPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
           DotNetNuke.Entities.Users.UserInfo userInfo,
           CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo, int? dnnUserId,
            int? dnnGroupId, int? filterByCategoryId)
        {
            // The constructor receives portalSettings, and LocaleCode (read further down) is taken
            // from this object as construction leaves it.
            var parameters = new Params_GetArticles(portalSettings);
            parameters.ModuleId = commonModuleParameters.ModuleId;
            parameters.CategoryFilterType = commonModuleParameters.CategoryFilterType;
            parameters.ShowAllAuthors = commonModuleParameters.DisplayAllAuthors;
            parameters.FilterOnlyFeatured = commonModuleParameters.FilterOnlyFeatured;
            parameters.FirstOrderBy = commonModuleParameters.FirstOrderBy;
            parameters.IsSocialInstance = commonModuleParameters.IsSocialInstance;
            parameters.RestrictionByDateRange = commonModuleParameters.RestrictionByDateRange;

            // The user and group filters reach the query only for social instances. In any other
            // instance the dnnUserId and dnnGroupId arguments are ignored.
            if (commonModuleParameters.IsSocialInstance)
            {
                parameters.FilterByDnnGroupId = dnnGroupId;
                parameters.FilterByDnnUserId = dnnUserId;
            }

            // A custom-field sort takes priority over every OrderBy value. The column name is
            // cleared so that only the custom field decides the order.
            if (commonModuleParameters.OrderByCustomFieldID != null)
            {
                parameters.OrderByCustomFieldId = commonModuleParameters.OrderByCustomFieldID;
                parameters.OrderByColumnName = string.Empty;
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else if (commonModuleParameters.OrderBy.Contains("Title"))
            {
                // Contains is ordinal and case-sensitive, so any OrderBy that includes "Title",
                // for example "TitleDesc", sorts on the title column.
                parameters.OrderByColumnName = "a.Title";
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else if (commonModuleParameters.OrderBy.Contains("Datecreated"))
            {
                // Only the exact casing "Datecreated" reaches this branch. The direction is
                // blanked here, so the configured direction is not passed on for creation-date
                // sorting.
                parameters.OrderByColumnName = "a.DateCreated";
                parameters.OrderByDirection = string.Empty;
            }
            else if (string.IsNullOrEmpty(commonModuleParameters.OrderBy))
            {
                // An empty OrderBy contains neither keyword, so it falls through to here and sorts
                // by publish date.
                parameters.OrderByColumnName = "a.DatePublish";
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else
            {
                // Any other value is passed to the repository as the column name without change.
                parameters.OrderByColumnName = commonModuleParameters.OrderBy;
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }

            // Unlocalized items are hidden only when the module asks for it and the parameters
            // carry a non-empty locale. With an empty LocaleCode the setting has no effect.
            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(parameters.LocaleCode) && commonModuleParameters.HideUnlocalizedItems;

            parameters.PortalId = portalSettings.PortalId;
            parameters.UserId = userInfo.UserID;
            parameters.ItemsFrom = itemsFrom;
            parameters.ItemsTo = itemsTo;

            // When no category id is given, FilterByCategoryId keeps whatever value the parameter
            // constructor set.
            if (filterByCategoryId != null)
            {
                parameters.FilterByCategoryId = (int)filterByCategoryId;
            }

            parameters.IsPortalSharing = commonModuleParameters.IsPortalSharing;
            // All controller instances share this one repository, which is created in the static
            // constructor.
            return listContentRepository.GetArticlesNoPermissions(parameters);

        }


        /// <summary>
        /// List variant that returns plain articles. ANDCategoryList is passed to the repository
        /// unchanged as FilterByMultiCategoryId.
        /// </summary>
        public IList<Article> GetArticles_NoPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo,
            int? dnnUserId, int? dnnGroupId, int? filterByCategoryId, string ANDCategoryList)
        {
            var parameters = new Params_GetArticles(portalSettings);
            parameters.ModuleId = commonModuleParameters.ModuleId;
            parameters.CategoryFilterType = commonModuleParameters.CategoryFilterType;
            parameters.ShowAllAuthors = commonModuleParameters.DisplayAllAuthors;
            parameters.FilterOnlyFeatured = commonModuleParameters.FilterOnlyFeatured;
            parameters.FirstOrderBy = commonModuleParameters.FirstOrderBy;
            parameters.IsSocialInstance = commonModuleParameters.IsSocialInstance;
            parameters.RestrictionByDateRange = commonModuleParameters.RestrictionByDateRange;

            parameters.FilterByMultiCategoryId = ANDCategoryList;


            if (commonModuleParameters.IsSocialInstance)
            {
                parameters.FilterByDnnGroupId = dnnGroupId;
                parameters.FilterByDnnUserId = dnnUserId;
            }

            if (commonModuleParameters.OrderByCustomFieldID != null)
            {
                parameters.OrderByCustomFieldId = commonModuleParameters.OrderByCustomFieldID;
                parameters.OrderByColumnName = string.Empty;
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else if (commonModuleParameters.OrderBy.Contains("Title"))
            {
                parameters.OrderByColumnName = "a.Title";
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else if (commonModuleParameters.OrderBy.Contains("Datecreated"))
            {
                parameters.OrderByColumnName = "a.DateCreated";
                parameters.OrderByDirection = string.Empty;
            }
            else if (string.IsNullOrEmpty(commonModuleParameters.OrderBy))
            {
                parameters.OrderByColumnName = "a.DatePublish";
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else
            {
                parameters.OrderByColumnName = commonModuleParameters.OrderBy;
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }

            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(parameters.LocaleCode) &&
                                              commonModuleParameters.HideUnlocalizedItems;

            parameters.PortalId = portalSettings.PortalId;
            parameters.UserId = userInfo.UserID;
            parameters.ItemsFrom = itemsFrom;
            parameters.ItemsTo = itemsTo;

            if (filterByCategoryId != null)
            {
                parameters.FilterByCategoryId = (int)filterByCategoryId;
            }

            parameters.IsPortalSharing = commonModuleParameters.IsPortalSharing;
            // Same parameter mapping as GetArticlesNoPermissions, plus the multi-category filter,
            // but it calls the list-returning repository method.
            return listContentRepository.GetArticles_NoPermissions(parameters);
        }


        /// <summary>
        /// Convenience overload that passes null for all four optional filters.
        /// </summary>
        public IList<Article> GetEvents_NoPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
           DotNetNuke.Entities.Users.UserInfo userInfo,
           CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo)
        {
            return GetEvents_NoPermissions(portalSettings, userInfo, commonModuleParameters, itemsFrom, itemsTo, null, null, null, null);
        }

        /// <summary>
        /// Event listing. Its sort mapping has no Title branch, so an OrderBy such as "Title" is
        /// passed to the repository as a raw column name.
        /// </summary>
        public IList<Article> GetEvents_NoPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
          DotNetNuke.Entities.Users.UserInfo userInfo,
          CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo,
          int? dnnUserId, int? dnnGroupId, int? filterByCategoryId, string ANDCategoryList)
        {
            // Uses the event parameter type, which also carries the past-events and day-window
            // filters set near the end of this method.
            var parameters = new Params_GetEvents(portalSettings);
            parameters.ModuleId = commonModuleParameters.ModuleId;
            parameters.CategoryFilterType = commonModuleParameters.CategoryFilterType;
            parameters.ShowAllAuthors = commonModuleParameters.DisplayAllAuthors;
            parameters.FilterOnlyFeatured = commonModuleParameters.FilterOnlyFeatured;
            parameters.FirstOrderBy = commonModuleParameters.FirstOrderBy;
            parameters.IsSocialInstance = commonModuleParameters.IsSocialInstance;
            parameters.RestrictionByDateRange = commonModuleParameters.RestrictionByDateRange;
            parameters.FilterByMultiCategoryId = ANDCategoryList;

            if (commonModuleParameters.IsSocialInstance)
            {
                parameters.FilterByDnnGroupId = dnnGroupId;
                parameters.FilterByDnnUserId = dnnUserId;
            }
            if (commonModuleParameters.OrderByCustomFieldID != null)
            {
                parameters.OrderByCustomFieldId = commonModuleParameters.OrderByCustomFieldID;
                parameters.OrderByColumnName = string.Empty;
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else if (commonModuleParameters.OrderBy.Contains("Datecreated"))
            {
                // Only the exact casing "Datecreated" matches. As in the article mapping, the
                // direction is cleared for this sort.
                parameters.OrderByColumnName = "a.DateCreated";
                parameters.OrderByDirection = string.Empty;
            }
            else if (string.IsNullOrEmpty(commonModuleParameters.OrderBy))
            {
                parameters.OrderByColumnName = "a.DatePublish";
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else
            {
                parameters.OrderByColumnName = commonModuleParameters.OrderBy;
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }

            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(parameters.LocaleCode) && commonModuleParameters.HideUnlocalizedItems;

            parameters.PortalId = portalSettings.PortalId;
            parameters.UserId = userInfo.UserID;
            parameters.ItemsFrom = itemsFrom;
            parameters.ItemsTo = itemsTo;

            if (filterByCategoryId != null)
            {
                parameters.FilterByCategoryId = (int)filterByCategoryId;
            }

            parameters.IsPortalSharing = commonModuleParameters.IsPortalSharing;

            // Showing only past events takes priority. When it is chosen, any
            // FilterByEventsLimitByDays setting is ignored.
            if (commonModuleParameters.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                parameters.EventsFilterType = EventsFilterType.ShowOnlyPastEvents;
            }
            else if (commonModuleParameters.FilterByEventsLimitByDays != null)
            {
                // Applied only when past-only is not selected and a day limit is configured.
                // Otherwise the parameter keeps its constructed value.
                parameters.FilterByEventsLimitByDays = (int)commonModuleParameters.FilterByEventsLimitByDays;
            }


            // Returns whatever the repository returns. Paging is passed as the ItemsFrom and
            // ItemsTo range.
            return listContentRepository.GetEvents_NoPermissions(parameters);
        }


        /// <summary>
        /// Convenience overload with every optional filter null.
        /// </summary>
        public IList<Article> GetAll_NoPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo)
        {
            return GetAll_NoPermissions(portalSettings, userInfo, commonModuleParameters, itemsFrom, itemsTo, null, null, null, null);
        }

        /// <summary>
        /// Mixed listing. It fills the same Params_GetEvents object with the same rules as
        /// GetEvents_NoPermissions and differs only in the repository method it calls.
        /// </summary>
        public IList<Article> GetAll_NoPermissions(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo,
            int? dnnUserId, int? dnnGroupId, int? filterByCategoryId, string ANDCategoryList)
        {
            // Uses the event parameter type here as well, so the event filters below are also sent
            // for the mixed listing.
            var parameters = new Params_GetEvents(portalSettings);
            parameters.ModuleId = commonModuleParameters.ModuleId;
            parameters.CategoryFilterType = commonModuleParameters.CategoryFilterType;
            parameters.ShowAllAuthors = commonModuleParameters.DisplayAllAuthors;
            parameters.FilterOnlyFeatured = commonModuleParameters.FilterOnlyFeatured;
            parameters.FirstOrderBy = commonModuleParameters.FirstOrderBy;
            parameters.IsSocialInstance = commonModuleParameters.IsSocialInstance;
            parameters.RestrictionByDateRange = commonModuleParameters.RestrictionByDateRange;
            parameters.FilterByMultiCategoryId = ANDCategoryList;

            if (commonModuleParameters.IsSocialInstance)
            {
                parameters.FilterByDnnGroupId = dnnGroupId;
                parameters.FilterByDnnUserId = dnnUserId;
            }

            if (commonModuleParameters.OrderByCustomFieldID != null)
            {
                parameters.OrderByCustomFieldId = commonModuleParameters.OrderByCustomFieldID;
                parameters.OrderByColumnName = string.Empty;
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else if (commonModuleParameters.OrderBy.Contains("Datecreated"))
            {
                parameters.OrderByColumnName = "a.DateCreated";
                parameters.OrderByDirection = string.Empty;
            }
            else if (string.IsNullOrEmpty(commonModuleParameters.OrderBy))
            {
                parameters.OrderByColumnName = "a.DatePublish";
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }
            else
            {
                parameters.OrderByColumnName = commonModuleParameters.OrderBy;
                parameters.OrderByDirection = commonModuleParameters.OrderByDirection;
            }

            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(parameters.LocaleCode) && commonModuleParameters.HideUnlocalizedItems;

            parameters.PortalId = portalSettings.PortalId;
            parameters.UserId = userInfo.UserID;
            parameters.ItemsFrom = itemsFrom;
            parameters.ItemsTo = itemsTo;

            if (filterByCategoryId != null)
            {
                parameters.FilterByCategoryId = (int)filterByCategoryId;
            }

            parameters.IsPortalSharing = commonModuleParameters.IsPortalSharing;

            if (commonModuleParameters.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                parameters.EventsFilterType = EventsFilterType.ShowOnlyPastEvents;
            }
            else if (commonModuleParameters.FilterByEventsLimitByDays != null)
            {
                parameters.FilterByEventsLimitByDays = (int)commonModuleParameters.FilterByEventsLimitByDays;
            }

            // The repository alone decides how the mixed results are combined.
            return listContentRepository.GetAll_NoPermissions(parameters);
        }


        /// <summary>
        /// Convenience overload with every optional filter null.
        /// </summary>
        public int GetArticles_NoPermissions_Count(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters)
        {
            return GetArticles_NoPermissions_Count(portalSettings, userInfo, commonModuleParameters, null, null, null, null);
        }
        /// <summary>
        /// Count query that matches GetArticles_NoPermissions. No paging or ordering is set,
        /// because a total needs neither.
        /// </summary>
        public int GetArticles_NoPermissions_Count(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters,
            int? dnnUserId, int? dnnGroupId, int? filterByCategoryId, string ANDCategoryList)
        {
            // Unlike the list methods, this reads IsSocialInstance back from the parameter object.
            // The value was copied from commonModuleParameters just above, so the result is the
            // same.
            var parameters = new Params_GetArticles_Count(portalSettings);
            parameters.ModuleId = commonModuleParameters.ModuleId;
            parameters.CategoryFilterType = commonModuleParameters.CategoryFilterType;
            parameters.ShowAllAuthors = commonModuleParameters.DisplayAllAuthors;
            parameters.FilterOnlyFeatured = commonModuleParameters.FilterOnlyFeatured;
            parameters.IsSocialInstance = commonModuleParameters.IsSocialInstance;
            parameters.RestrictionByDateRange = commonModuleParameters.RestrictionByDateRange;
            parameters.FilterByMultiCategoryId = ANDCategoryList;

            // The user and group filters are applied only to social instances, exactly as in the
            // list queries, so counts and pages stay in step.
            if (parameters.IsSocialInstance)
            {
                parameters.FilterByDnnGroupId = dnnGroupId;
                parameters.FilterByDnnUserId = dnnUserId;
            }

            parameters.PortalId = portalSettings.PortalId;
            parameters.UserId = userInfo.UserID;
            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(parameters.LocaleCode) && commonModuleParameters.HideUnlocalizedItems;

            if (filterByCategoryId != null)
            {
                parameters.FilterByCategoryId = (int)filterByCategoryId;
            }

            parameters.IsPortalSharing = commonModuleParameters.IsPortalSharing;
            // Keep these filters in step with the list methods, or the total can disagree with the
            // pages it is used to size.
            return listContentRepository.GetArticles_NoPermissions_Count(parameters);
        }

        /// <summary>
        /// Convenience overload with every optional filter null.
        /// </summary>
        public int GetEvents_NoPermissions_Count(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters)
        {
            return GetEvents_NoPermissions_Count(portalSettings, userInfo, commonModuleParameters, null, null, null, null);
        }
        /// <summary>
        /// Count that matches GetEvents_NoPermissions, with the same past-events and day-window
        /// priority.
        /// </summary>
        public int GetEvents_NoPermissions_Count(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters,
            int? dnnUserId, int? dnnGroupId, int? filterByCategoryId, string ANDCategoryList)
        {
            // Event count parameters. The past-only and day-limit fields are set below with the
            // same precedence as in the list query.
            var parameters = new Params_GetEvents_Count(portalSettings);
            parameters.ModuleId = commonModuleParameters.ModuleId;
            parameters.CategoryFilterType = commonModuleParameters.CategoryFilterType;
            parameters.ShowAllAuthors = commonModuleParameters.DisplayAllAuthors;
            parameters.FilterOnlyFeatured = commonModuleParameters.FilterOnlyFeatured;
            parameters.IsSocialInstance = commonModuleParameters.IsSocialInstance;
            parameters.RestrictionByDateRange = commonModuleParameters.RestrictionByDateRange;
            parameters.FilterByMultiCategoryId = ANDCategoryList;

            if (parameters.IsSocialInstance)
            {
                parameters.FilterByDnnGroupId = dnnGroupId;
                parameters.FilterByDnnUserId = dnnUserId;
            }

            parameters.PortalId = portalSettings.PortalId;
            parameters.UserId = userInfo.UserID;
            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(parameters.LocaleCode) && commonModuleParameters.HideUnlocalizedItems;

            if (filterByCategoryId != null)
            {
                parameters.FilterByCategoryId = (int)filterByCategoryId;
            }

            parameters.IsPortalSharing = commonModuleParameters.IsPortalSharing;

            if (commonModuleParameters.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                parameters.EventsFilterType = EventsFilterType.ShowOnlyPastEvents;
            }
            else if (commonModuleParameters.FilterByEventsLimitByDays != null)
            {
                parameters.FilterByEventsLimitByDays = (int)commonModuleParameters.FilterByEventsLimitByDays;
            }
            // Returns the number of events matching the same filters the event list uses, without
            // paging.
            return listContentRepository.GetEvents_NoPermissions_Count(parameters);
        }

        /// <summary>
        /// Convenience overload with every optional filter null.
        /// </summary>
        public int GetAll_NoPermissions_Count(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters)
        {
            return GetAll_NoPermissions_Count(portalSettings, userInfo, commonModuleParameters, null, null, null, null);
        }
        /// <summary>
        /// Count for the mixed listing. It uses the event count parameters, as GetAll_NoPermissions
        /// uses the event list parameters.
        /// </summary>
        public int GetAll_NoPermissions_Count(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
            DotNetNuke.Entities.Users.UserInfo userInfo,
            CommonModuleParameters commonModuleParameters,
            int? dnnUserId, int? dnnGroupId, int? filterByCategoryId, string ANDCategoryList)
        {
            // Same mapping as GetEvents_NoPermissions_Count, except that the multi-category list
            // is assigned just before the call instead of at the top.
            var parameters = new Params_GetEvents_Count(portalSettings);
            parameters.ModuleId = commonModuleParameters.ModuleId;
            parameters.CategoryFilterType = commonModuleParameters.CategoryFilterType;
            parameters.ShowAllAuthors = commonModuleParameters.DisplayAllAuthors;
            parameters.FilterOnlyFeatured = commonModuleParameters.FilterOnlyFeatured;
            parameters.IsSocialInstance = commonModuleParameters.IsSocialInstance;
            parameters.RestrictionByDateRange = commonModuleParameters.RestrictionByDateRange;

            if (parameters.IsSocialInstance)
            {
                parameters.FilterByDnnGroupId = dnnGroupId;
                parameters.FilterByDnnUserId = dnnUserId;
            }

            parameters.PortalId = portalSettings.PortalId;
            parameters.UserId = userInfo.UserID;
            parameters.HideUnlocalizedItems = !string.IsNullOrEmpty(parameters.LocaleCode) && commonModuleParameters.HideUnlocalizedItems;

            if (filterByCategoryId != null)
            {
                parameters.FilterByCategoryId = (int)filterByCategoryId;
            }

            parameters.IsPortalSharing = commonModuleParameters.IsPortalSharing;

            if (commonModuleParameters.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
            {
                parameters.EventsFilterType = EventsFilterType.ShowOnlyPastEvents;
            }
            else if (commonModuleParameters.FilterByEventsLimitByDays != null)
            {
                parameters.FilterByEventsLimitByDays = (int)commonModuleParameters.FilterByEventsLimitByDays;
            }

            // Assigned last in this method. It is still set before the repository call, so the
            // result is unaffected.
            parameters.FilterByMultiCategoryId = ANDCategoryList;
            return listContentRepository.GetAll_NoPermissions_Count(parameters);
        }



        /// <summary>
        /// Runs once per AppDomain, before first use of the type, so every call goes through the
        /// same ListContentDB instance.
        /// </summary>
        static ListContentController()
        {
            listContentRepository = new Repositories.ListContentDB();
        }

        #region "Access to DB"

        /// <summary>
        /// Declared as the interface, so the queries above depend only on IListContentRepository.
        /// </summary>
        private static readonly Repositories.IListContentRepository listContentRepository;

        #endregion

        #region Nested type: ListContent

        /// <summary>
        /// Renders one list from settings and an already fetched article list. All work happens in
        /// the constructor, and callers read HtmlTemplateMeta afterwards.
        /// </summary>
        public class ListContent
        {
            private readonly DotNetNuke.Entities.Portals.PortalSettings portalSettings;
            private readonly DotNetNuke.Entities.Users.UserInfo userInfo;

            private readonly SettingsController.NewsPortalSettings newsPortalSettings;
            private readonly SettingsController.NewsModuleSettings newsModuleSettings;
            private readonly PermissionsController.Permissions userPermissions;

            private readonly UrlMeta urlMeta;
            private readonly RequestControlMeta requestControlMeta;

            private readonly HttpRequest request;
            private readonly string newsModuleControlPath;
            private readonly IList<Article> articlesList;

            private readonly string languageCode;
            private readonly string pageSpecificLanguageTxt;

            private readonly string socialQueryString;
            private readonly string listLocalResourceFile;
            private readonly string displayLocalResourceFile;
            private readonly string contactFormLocalResourceFile;
            private readonly string authorFullInfoLocalResourceFile;
            private readonly string addthisLocalResourceFile;

            /// <summary>
            /// Used only for its Title, which is passed to each article render.
            /// </summary>
            private readonly CDefault page = new CDefault();
            private readonly string htmlTemplate;

            /// <summary>
            /// Passed by reference to the banner token replacement in both the header and the
            /// footer, so ids collected while building the header are still there when the footer
            /// is built.
            /// </summary>
            private List<int> GalleryIds = new List<int>();

            /// <summary>
            /// Filled at the end of GenerateListHTML. It holds the final HTML and flags telling the
            /// host which extra features the rendered entries need.
            /// </summary>
            public HtmlTemplateMeta HtmlTemplateMeta { get; private set; }

            /// <summary>
            /// Builds the full list with header and footer, using the current thread culture to
            /// choose the language.
            /// </summary>
            public ListContent(HttpRequest request, PortalSettings portalSettings, UserInfo userInfo,
                               SettingsController.NewsPortalSettings newsPortalSettings,
                               SettingsController.NewsModuleSettings newsModuleSettings,
                               PermissionsController.Permissions userPermissions, UrlMeta urlMeta,
                               RequestControlMeta requestControlMeta, IList<Article> articlesList,
                               string newsModuleControlPath, string localResourceFile, string htmlTemplate)
                : this(request, portalSettings, userInfo, newsPortalSettings, newsModuleSettings, userPermissions, urlMeta,
                               requestControlMeta, articlesList, newsModuleControlPath, localResourceFile, htmlTemplate,
                               false, "")
            {

            }

            /// <summary>
            /// onlyListItems leaves out the header and footer HTML. A non-empty passedLanguageCode
            /// overrides the language taken from the thread culture.
            /// </summary>
            public ListContent(HttpRequest request, PortalSettings portalSettings, UserInfo userInfo,
                               SettingsController.NewsPortalSettings newsPortalSettings,
                               SettingsController.NewsModuleSettings newsModuleSettings,
                               PermissionsController.Permissions userPermissions, UrlMeta urlMeta,
                               RequestControlMeta requestControlMeta, IList<Article> articlesList,
                               string newsModuleControlPath, string localResourceFile, string htmlTemplate, bool onlyListItems, string passedLanguageCode="")
            {
                // These base names are only partial paths. Culture suffixes may be added below,
                // and localResourceFile is put in front of each at the end of the constructor.
                this.listLocalResourceFile = "Configuration/ResourceFiles/Support_List";
                this.displayLocalResourceFile = "Configuration/ResourceFiles/Support_Display";
                this.contactFormLocalResourceFile = "Configuration/ResourceFiles/Support_ContactAuthor";
                this.authorFullInfoLocalResourceFile = "Configuration/ResourceFiles/Support_AuthorFullInfo";
                this.addthisLocalResourceFile = "Configuration/ResourceFiles/Support_AddThis";

                this.request = request;
                this.portalSettings = portalSettings;
                this.userInfo = userInfo;
                this.newsPortalSettings = newsPortalSettings;
                this.newsModuleSettings = newsModuleSettings;
                this.urlMeta = urlMeta;
                this.requestControlMeta = requestControlMeta;
                this.userPermissions = userPermissions;
                this.newsModuleControlPath = newsModuleControlPath;
                this.articlesList = articlesList;
                // Query-string expressions are replaced once here, so the header, footer,
                // secondary list and every article all see the same expanded template.
                this.htmlTemplate = TokenReplace.QueryStringExpressionReplacer(htmlTemplate, request.QueryString);

                // A language code is taken from the thread only when the current culture differs
                // from the portal default and the portal has more than one locale. Otherwise it
                // stays empty and the default-language path below is used.
                if (string.IsNullOrEmpty(passedLanguageCode))
                {
                    // Despite its name, this is true when the current culture differs from the
                    // portal's default language.
                    var isCurrentCultureOfSite = portalSettings.DefaultLanguage != Thread.CurrentThread.CurrentCulture.Name;
                    // A portal with a single locale always ends up with an empty languageCode,
                    // whatever the thread culture is.
                    var moreThanOneLanguage = (new LocaleController().GetLocales(portalSettings.PortalId).Count > 1);
                    if (isCurrentCultureOfSite && moreThanOneLanguage)
                    {
                        this.languageCode = Thread.CurrentThread.CurrentCulture.Name;
                    }
                    else
                    {
                        this.languageCode = string.Empty;
                    }
                }
                else
                {
                    this.languageCode = passedLanguageCode;
                }
                // Passed to ArticleList and added to RSS links, so links from the list keep the
                // social context.
                this.socialQueryString = Common.View.CommonView.GetSocialQueryString(request);


                // The starting value for the page-specific resource file. It is replaced below
                // only when a localized variant exists on disk.
                this.pageSpecificLanguageTxt = requestControlMeta.LocalizationFileLocation;

                // The File.Exists checks below look only inside this folder. The final paths are
                // built later from localResourceFile instead.
                var newsModuleSourceLanguageFilesFolder = "/DesktopModules/LanraVexNews/App_LocalResources/";

                var cultureWasFound = false;
                // An empty language code skips this block, so cultureWasFound stays false and the
                // default-language branch below runs.
                if (!string.IsNullOrEmpty(this.languageCode))
                {
                    var allCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
                    // Only specific cultures count. A neutral code such as "de" is not in the
                    // list, so it is handled like an unknown code and the portal default is used.
                    if (allCultures.Any(ci => ci.Name == this.languageCode))
                    {
                        cultureWasFound = true;
                        // Changes the culture of the current thread. The change stays in effect
                        // after the constructor returns, for any later code on the same thread.
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(this.languageCode);
                        // Each resource file prefers the requested language, then the portal
                        // default, then the bare name. For example, with "de-DE" and an existing
                        // Support_List.de-DE.resx, the list file becomes
                        // "Configuration/ResourceFiles/Support_List.de-DE.resx".
                        if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + listLocalResourceFile + "." + this.languageCode + ".resx"))
                        {
                            listLocalResourceFile = listLocalResourceFile + "." + this.languageCode + ".resx";
                        }
                        else if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + listLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx"))
                        {
                            listLocalResourceFile = listLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx";
                        }


                        if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + displayLocalResourceFile + "." + this.languageCode + ".resx"))
                        {
                            displayLocalResourceFile = displayLocalResourceFile + "." + this.languageCode + ".resx";
                        }
                        else if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + displayLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx"))
                        {
                            displayLocalResourceFile = displayLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx";
                        }


                        if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + contactFormLocalResourceFile + "." + this.languageCode + ".resx"))
                        {
                            contactFormLocalResourceFile = contactFormLocalResourceFile + "." + this.languageCode + ".resx";
                        }
                        else if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + contactFormLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx"))
                        {
                            contactFormLocalResourceFile = contactFormLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx";
                        }

                        if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + authorFullInfoLocalResourceFile + "." + this.languageCode + ".resx"))
                        {
                            authorFullInfoLocalResourceFile = authorFullInfoLocalResourceFile + "." + this.languageCode + ".resx";
                        }
                        else if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + authorFullInfoLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx"))
                        {
                            authorFullInfoLocalResourceFile = authorFullInfoLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx";
                        }


                        if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + addthisLocalResourceFile + "." + this.languageCode + ".resx"))
                        {
                            addthisLocalResourceFile = addthisLocalResourceFile + "." + this.languageCode + ".resx";
                        }
                        else if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + addthisLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx"))
                        {
                            addthisLocalResourceFile = addthisLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx";
                        }



                        // The page-specific file follows the same order, with the culture inserted
                        // before ".resx" in LocalizationFileName. If neither variant exists, the
                        // LocalizationFileLocation value set above is kept.
                        if (!string.IsNullOrEmpty(requestControlMeta.LocalizationFileLocation))
                        {

                            // The file is looked for under LocalizationFilePath, not the module
                            // folder used for the other five files.
                            if (File.Exists(
                            Globals.ApplicationMapPath + requestControlMeta.LocalizationFilePath +
                            requestControlMeta.LocalizationFileName.Replace(".resx", "." + this.languageCode + ".resx")))
                            {
                                this.pageSpecificLanguageTxt = requestControlMeta.LocalizationFilePath +
                                    requestControlMeta.LocalizationFileName.Replace(".resx", "." + this.languageCode + ".resx");
                            }
                            else if (File.Exists(
                            Globals.ApplicationMapPath + requestControlMeta.LocalizationFilePath +
                            requestControlMeta.LocalizationFileName.Replace(".resx", "." + portalSettings.DefaultLanguage + ".resx")))
                            {
                                this.pageSpecificLanguageTxt = requestControlMeta.LocalizationFilePath +
                                    requestControlMeta.LocalizationFileName.Replace(".resx", "." + portalSettings.DefaultLanguage + ".resx");
                            }
                        }
                    }
                }

                // Also reached for an empty language code, for a code that is not a specific
                // culture, and for a passed code that did not match.
                if (!cultureWasFound)
                {
                    // This also resets the thread culture to the portal default, even if the
                    // thread came in with another culture.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);

                    // Only the list, display and contact-form files get the default-language
                    // suffix here. The author-info and AddThis files keep their bare names on this
                    // path.
                    if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + listLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx"))
                    {
                        listLocalResourceFile = listLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx";
                    }
                    if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + displayLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx"))
                    {
                        displayLocalResourceFile = displayLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx";
                    }
                    if (File.Exists(Globals.ApplicationMapPath + newsModuleSourceLanguageFilesFolder + contactFormLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx"))
                    {
                        contactFormLocalResourceFile = contactFormLocalResourceFile + "." + portalSettings.DefaultLanguage + ".resx";
                    }
                }

                // Each name gets localResourceFile in front and is resolved by GetResxFile, which
                // also receives the module's CustomResxFolder. These final paths are the ones used
                // for rendering.
                this.listLocalResourceFile = FrameworkHelpers.LocalizationHelper.GetResxFile(localResourceFile + listLocalResourceFile, this.newsModuleSettings.CustomResxFolder);
                this.displayLocalResourceFile = FrameworkHelpers.LocalizationHelper.GetResxFile(localResourceFile + displayLocalResourceFile, this.newsModuleSettings.CustomResxFolder);
                this.contactFormLocalResourceFile = FrameworkHelpers.LocalizationHelper.GetResxFile(localResourceFile + contactFormLocalResourceFile, this.newsModuleSettings.CustomResxFolder);
                this.authorFullInfoLocalResourceFile = FrameworkHelpers.LocalizationHelper.GetResxFile(localResourceFile + authorFullInfoLocalResourceFile, this.newsModuleSettings.CustomResxFolder);
                this.addthisLocalResourceFile = FrameworkHelpers.LocalizationHelper.GetResxFile(localResourceFile + addthisLocalResourceFile, this.newsModuleSettings.CustomResxFolder);

                // Must exist before GenerateListHTML runs, because that method and
                // TemplateLayoutControlSecondary write into it.
                HtmlTemplateMeta = new HtmlTemplateMeta();
                
                //now build the list using the settings above
                GenerateListHTML(onlyListItems);
            }

            /// <summary>
            /// Builds the header, one rendered block per article, the optional no-events message
            /// and the footer, in that order. It then stores the HTML and the feature flags in
            /// HtmlTemplateMeta.
            /// </summary>
            private void GenerateListHTML(bool onlyListItems)
            {

                var htmlGenerated = new StringBuilder();
                // The false argument marks this as the main list. The secondary list in
                // TemplateLayoutControlSecondary passes true with otherwise identical arguments.
                var articlesView = new ArticleList(this.request, this.portalSettings, this.userInfo, this.newsPortalSettings,
                                                     this.newsModuleSettings, this.userPermissions, this.urlMeta,
                                                     this.requestControlMeta, this.newsModuleSettings.TokenAnalizerOptions(), string.Empty,
                                                     this.newsModuleControlPath, articlesList.Count,
                                                     this.languageCode, this.socialQueryString, this.displayLocalResourceFile,
                                                     this.contactFormLocalResourceFile, this.listLocalResourceFile,
                                                     this.addthisLocalResourceFile, false, this.htmlTemplate);


                // The zero-based position of each article, passed to the renderer along with the
                // article.
                var i = 0;
                var entriesAreBeingShown = false;

                // The header is built even when only items are wanted, because it sets
                // entriesAreBeingShown, which controls the back-link row and the closing tag
                // below.
                if (!onlyListItems)
                {
					htmlGenerated.Append(SetListHeaderReturnIfEntriesWereFound(ref entriesAreBeingShown));
                }
                else
                {
                    // Output is discarded. The call still sets the flag and can add gallery ids
                    // through GalleryIds.
                    SetListHeaderReturnIfEntriesWereFound(ref entriesAreBeingShown);
                }


                // The flag is set only when the header contains [STATICLISTASSIGNSTART]. If there
                // is no such header, or no header at all, this row is added, holding the literal
                // text ${lblDisplayFilteredResultsBack}.
                if (!entriesAreBeingShown)
                {
                    htmlGenerated.Append("<div class=\"lanravexNormalRow\"><div class=\"lanravexseven columns \"></div>" + "<div class=\"lanravexfive columns \" style=\"float:right;text-align:right;\"><a href=\"" + requestControlMeta.ModuleId + "\">${lblDisplayFilteredResultsBack}</a></div></div>");
                }

                // An empty list adds nothing here. The message below covers the empty case only
                // for the MyEvents control type.
                foreach (Article a in articlesList)
                {
                    htmlGenerated.Append(articlesView.GetHTMLDisplayListBySettings(a, i, this.userInfo, page.Title,
                                                                               this.portalSettings,
                                                                               false));
                    i++;
                }
                // The message text is looked up in the page-specific resource file chosen in the
                // constructor.
                if (articlesList.Count == 0 &&
                    this.requestControlMeta.NewsControlType == NewsControlType.MyEvents)
                {
                    htmlGenerated.Append("<div>" +
                                         Localization.GetString("NoEventsOwnByCurrentUser", this.pageSpecificLanguageTxt) +
                                         "</div>");
                }
                // Guarded by the same flag as the back-link row above, so the two are added
                // together or not at all.
                if (!entriesAreBeingShown)
                {
                    htmlGenerated.Append("</div>");
                }

                // The footer is built only for full output. When onlyListItems is set,
                // SetListFooter is never called.
                if (!onlyListItems)
                {
                    htmlGenerated.Append(SetListFooter());

                }

                // Read only after the header, the list and the footer have been built, so the
                // values are the renderer's state at the end of the whole run.
                HtmlTemplateMeta.IncludeContactForm = articlesView.initContactForm;
                HtmlTemplateMeta.IncludeAuthorFullInfo = articlesView.initAuthorFullInfo;
                HtmlTemplateMeta.IncludeAddThis = articlesView.includeAddThis;
                HtmlTemplateMeta.IncludeGravityGallery = articlesView.initGravityGallery;
                HtmlTemplateMeta.TemplateHtml = htmlGenerated.ToString();
            }

            /// <summary>
            /// Replaces [SecondaryList] in the given fragment. When the full template has a
            /// [SecondaryListStart]…[SecondaryListEnd] pair, the replacement is that template text
            /// followed by every article rendered in secondary mode. Otherwise the token is simply
            /// removed.
            /// </summary>
            private string TemplateLayoutControlSecondary(string templateHTML)
            {
                // Markers are looked up in the whole template, not in the fragment passed in. A
                // fragment can therefore pick up a secondary section defined elsewhere in the
                // template.
                var templateSecondaryStartIndex = htmlTemplate.IndexOf("[SecondaryListStart]");

                // The end marker must come after the start marker. A lone start marker, or an end
                // marker placed before the start, goes to the else branch.
                if (templateSecondaryStartIndex != -1 && htmlTemplate.IndexOf("[SecondaryListEnd]", templateSecondaryStartIndex) > templateSecondaryStartIndex)
                {
                    HtmlTemplateMeta.IncludeSecondaryList = true;
                    var sbSecondaryList = new StringBuilder();
                    // The start marker is included in the copied text and the end marker is left
                    // out. For example, "[SecondaryListStart]AB[SecondaryListEnd]" appends
                    // "[SecondaryListStart]AB".
                    var templateSecondaryListStartIndex = htmlTemplate.IndexOf("[SecondaryListStart]");
                    var templateSecondaryListEndIndex = -1;
                    if (templateSecondaryListStartIndex != -1)
                    {
                        templateSecondaryListEndIndex = htmlTemplate.IndexOf("[SecondaryListEnd]",
                                                                             templateSecondaryListStartIndex);
                        if (templateSecondaryListEndIndex != -1)
                            sbSecondaryList.Append(htmlTemplate.Substring(templateSecondaryListStartIndex,
                                                                          templateSecondaryListEndIndex -
                                                                          templateSecondaryListStartIndex));
                    }
                    // A second renderer with the secondary flag set to true. It has its own
                    // counters and flags, and its feature flags are not copied into
                    // HtmlTemplateMeta.
                    var articleListSecondaryView = new ArticleList(this.request, this.portalSettings, this.userInfo,
                                                                   this.newsPortalSettings,
                                                                   this.newsModuleSettings, this.userPermissions, this.urlMeta,
                                                                   this.requestControlMeta,
                                                                   this.newsModuleSettings.TokenAnalizerOptions(), string.Empty,
                                                                   this.newsModuleControlPath, articlesList.Count,
                                                                   this.languageCode, this.socialQueryString,
                                                                   this.displayLocalResourceFile,
                                                                   this.contactFormLocalResourceFile,
                                                                   this.listLocalResourceFile,
                                                                   this.addthisLocalResourceFile, true, this.htmlTemplate);

                    // The secondary list starts counting positions again from zero.
                    var j = 0;
                    foreach (var a in articlesList)
                    {
                        sbSecondaryList.Append(articleListSecondaryView.GetHTMLDisplayListBySettings(a, j, this.userInfo,
                                                                                                page.Title,
                                                                                                this.portalSettings,
                                                                                                false));
                        j++;
                    }
                    // The optional contents section is copied the same way, with its start marker
                    // included and its end marker left out, and is placed after the rendered
                    // articles.
                    templateSecondaryListStartIndex = htmlTemplate.IndexOf("[SecondaryListContentsStart]");
                    if (templateSecondaryListStartIndex != -1)
                    {
                        templateSecondaryListEndIndex = htmlTemplate.IndexOf("[SecondaryListContentsEnd]",
                                                                             templateSecondaryListStartIndex);
                        if (templateSecondaryListEndIndex != -1)
                            sbSecondaryList.Append(htmlTemplate.Substring(templateSecondaryListStartIndex,
                                                                          templateSecondaryListEndIndex -
                                                                          templateSecondaryListStartIndex));
                    }

                    // Every occurrence of [SecondaryList] in the fragment gets the same generated
                    // text.
                    templateHTML = templateHTML
                        .Replace("[SecondaryList]", sbSecondaryList.ToString());
                }
                else
                {
                    // With no valid secondary section in the template, any [SecondaryList] token
                    // in the fragment disappears.
                    templateHTML = templateHTML
                        .Replace("[SecondaryList]", string.Empty);
                }

                return templateHTML;
            }
            /// <summary>
            /// Returns the header HTML taken from the template and sets showingEntries to true when
            /// the header holds the module-assign marker. An empty template, or one with neither
            /// header format, returns an empty string and leaves the flag unchanged.
            /// </summary>
            private string SetListHeaderReturnIfEntriesWereFound(ref bool showingEntries)
            {
                // A missing template means no header, and the caller's flag stays false.
                if (string.IsNullOrEmpty(htmlTemplate)) return string.Empty;

                // Decides whether the RSS link block is kept or removed below.
                var entriesWereFound = articlesList.Count > 0;
                var isFriendlyUrls = Host.UseFriendlyUrls;

                var templateStaticListHtml = string.Empty;

                // The bracketed format wins when it is present. The comment-marker format below is
                // used only when no "[StaticListMaskStart:" appears.
                if (htmlTemplate.Contains("[StaticListMaskStart:"))
                {
                    // The text before the first marker is also a split piece. Pieces without a
                    // [StaticListMaskEnd] are skipped; every other piece must contain "]" with at
                    // least 13 characters after it, or Substring throws.
                    var templateStaticListHtmls =
                        htmlTemplate.Split(new[] { "[StaticListMaskStart:" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var staticListHtml in templateStaticListHtmls)
                    {
                        if (!staticListHtml.Contains("[StaticListMaskEnd]")) continue;
                        // The id is the text from 13 characters past the first "]" in the piece up
                        // to the end marker. Only pieces whose id contains
                        // "lblDisplayFilteredResults" are selected.
                        var staticListHtmlId = staticListHtml.Substring(staticListHtml.IndexOf("]") + 13);
                        staticListHtmlId = staticListHtmlId.Substring(0, staticListHtmlId.IndexOf("[StaticListMaskEnd]"));
                        // The first matching piece is used, and all of it is kept, including the
                        // end marker and any text after it.
                        if (staticListHtmlId.Contains("lblDisplayFilteredResults"))
                        {
                            templateStaticListHtml = staticListHtml;
                            break;
                        }
                    }
                }
                else if (htmlTemplate.Contains("<!--StaticListMaskStart-->")
                         && htmlTemplate.Contains("<!--StaticListMaskEnd-->"))
                {
                    // The start comment is kept and the end comment is left out. Both markers must
                    // exist, or this branch is skipped.
                    templateStaticListHtml = htmlTemplate.Substring(
                        htmlTemplate.IndexOf("<!--StaticListMaskStart-->"));
                    // The end marker is searched only after the start, so an end marker placed
                    // before the start makes IndexOf return -1 and Substring throw.
                    templateStaticListHtml = templateStaticListHtml.Substring(0,
                        templateStaticListHtml.IndexOf("<!--StaticListMaskEnd-->"));
                }
                else
                {
                    // A template with neither header format has no header, and showingEntries
                    // stays false.
                    return string.Empty;
                }


                // A piece found but empty after extraction is returned as an empty string without
                // further processing.
                if (!string.IsNullOrEmpty(templateStaticListHtml))
                {

                    // This marker is the only thing that sets showingEntries, which controls the
                    // back-link row and the closing tag in GenerateListHTML.
                    if (templateStaticListHtml.Contains("[STATICLISTASSIGNSTART]"))
                    {
                        // The marker becomes an HTML comment that carries the module id.
                        templateStaticListHtml = templateStaticListHtml.Replace("[STATICLISTASSIGNSTART]", "<!-- dnn:moduleassign(" + requestControlMeta.ModuleId + ") -->");
                        showingEntries = true;
                    }

                    // Static localizations come from the display resource file. Custom portal
                    // tokens are replaced next, before the RSS block is examined.
                    StringHelpers.TemplateReplaceStaticLocalizations(ref templateStaticListHtml, this.displayLocalResourceFile);
                    StringHelpers.TemplateReplaceCustomTokens(ref templateStaticListHtml, this.portalSettings.PortalId);
                    // The RSS block is handled only when the feed marker, a bare "<div>", a closing
                    // div and the alternate-link tag are all present. Its start is then taken from
                    // the first "<div>".
                    if (templateStaticListHtml.Contains("[StaticRSSFeedStart]") && templateStaticListHtml.Contains("<div>") &&
                       templateStaticListHtml.Contains("</div>") && templateStaticListHtml.Contains("<link type=\"application/rss+xml\" rel=\"alternate\" "))
                    {
                        // The block runs from the first "<div>" in the header, not necessarily the
                        // one around the link.
                        var templateAlternateLinkHtml = templateStaticListHtml.Substring(
                       templateStaticListHtml.IndexOf("<div>"));

                        // It ends at the first "</div>" after that point and includes the 23
                        // characters that start there.
                        templateAlternateLinkHtml = templateAlternateLinkHtml.Substring(0,
                            templateAlternateLinkHtml.IndexOf("</div>") + 23);

                        // The link is kept only when the list has entries and the module setting
                        // allows it. Otherwise the whole block is removed.
                        if (entriesWereFound && this.newsModuleSettings.ShowRSSLink)
                        {
                            var templateAlternateLinkHtml2 = templateAlternateLinkHtml;

                            // All div tags in the block are removed, so the link is no longer
                            // wrapped.
                            templateAlternateLinkHtml = templateAlternateLinkHtml.Replace("<div>", "")
                                .Replace("</div>", "");

                            // Only the exact opening text with two spaces before href is replaced
                            // by the feed URL. Any other spacing leaves the link tag as it is.
                            if (isFriendlyUrls)
                            {
                                templateAlternateLinkHtml = templateAlternateLinkHtml
                                .Replace("<link type=\"application/rss+xml\" rel=\"alternate\"  href=\"",
                                         FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(this.urlMeta.NewsModuleTabId, this.portalSettings.PortalId, false),
                                            "/tabId/" + this.urlMeta.NewsModuleTabId + "/ctl/RSSFeed/mid/" + newsModuleSettings.ModuleID +
                                             (string.IsNullOrEmpty(this.socialQueryString) ? "" : "?" + this.socialQueryString)));
                            }
                            else
                            {
                                // Without friendly URLs, the feed URL comes from NavigateURL with
                                // the module id and the social query string as extra parameters.
                                templateAlternateLinkHtml = templateAlternateLinkHtml
                                    .Replace("<link type=\"application/rss+xml\" rel=\"alternate\"  href=\"",
                                             Globals.NavigateURL(this.urlMeta.NewsModuleTabId, "RSSFeed", new[] { "mid=" + this.newsModuleSettings.ModuleID, this.socialQueryString }));
                            }

                            // The original block text is the search key, so every identical copy
                            // of the block in the header is replaced.
                            templateStaticListHtml = templateStaticListHtml.Replace(templateAlternateLinkHtml2,
                                                                                templateAlternateLinkHtml);
                        }
                        else
                        {
                            // Every copy of the block text is removed, so no RSS link is left in
                            // the header.
                            templateStaticListHtml = templateStaticListHtml.Replace(templateAlternateLinkHtml,
                                                                                    string.Empty);

                        }

                    }

                    // The secondary list is processed only when the header contains the mask
                    // marker. TemplateLayoutControlSecondary itself looks for the [SecondaryList]
                    // token.
                    if (templateStaticListHtml.Contains("[SecondaryListMaskStart]"))
                    {
                        templateStaticListHtml = TemplateLayoutControlSecondary(templateStaticListHtml);
                    }

                    if (templateStaticListHtml.Contains("[NEWSMODULEURL]"))
                    {
                        // The application path has its trailing slash removed, so "/" becomes ""
                        // and "/site/" becomes "/site".
                        templateStaticListHtml = templateStaticListHtml.Replace("[NEWSMODULEURL]",
                                                                            this.request.ApplicationPath.TrimEnd('/'));
                    }

                    if (templateStaticListHtml.Contains("[NEWSMODULEID]"))
                    {
                        // Replaced with the id of the module serving the request, not the settings
                        // module id used in the RSS link.
                        templateStaticListHtml = templateStaticListHtml
                            .Replace("[NEWSMODULEID]", this.requestControlMeta.ModuleId.ToString());
                    }

                    // Runs for every non-empty header, with or without banner tokens. Gallery ids
                    // are collected into the shared field.
                    templateStaticListHtml = BannersModuleIntegration.BannersController.ReplaceBannersModuleToken
                        (                                   this.request, this.portalSettings.PortalId, 
                                                            this.requestControlMeta.ModuleId,
                                                            this.portalSettings.HomeDirectory, templateStaticListHtml, 0,
                                                            ref GalleryIds);
                }


                // An empty header is returned as it is, without any of the replacements above.
                return templateStaticListHtml;
            }

            /// <summary>
            /// Builds the footer from the no-entries mask sections. The RSS link, the has-entries
            /// blocks and the no-entries blocks are each kept, unwrapped or removed depending on
            /// whether the list has any articles.
            /// </summary>
            private string SetListFooter()
            {
                if (string.IsNullOrEmpty(htmlTemplate)) return string.Empty;

                var entriesWereFound = articlesList.Count > 0;
                var isFriendlyUrls = Host.UseFriendlyUrls;

                var templateStaticListHtml = string.Empty;

                // The bracketed format is chosen first. The comment-marker format is used only
                // when no "[StaticListNoEntriesMaskStart:" is present.
                if (htmlTemplate.Contains("[StaticListNoEntriesMaskStart:"))
                {
                    // The text before the first marker is also a split piece. Pieces without a
                    // [StaticListNoEntriesMaskEnd] are skipped; every other piece must contain "]"
                    // with at least 13 characters after it, or Substring throws.
                    var templateStaticListHtmls =
                        htmlTemplate.Split(new[] { "[StaticListNoEntriesMaskStart:" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var staticListHtml in templateStaticListHtmls)
                    {
                        if (!staticListHtml.Contains("[StaticListNoEntriesMaskEnd]")) continue;
                        // The id runs from 13 characters past the first "]" up to the end marker.
                        // The footer piece is the first one whose id contains
                        // "lblDisplayAllResults3".
                        var staticListHtmlId = staticListHtml.Substring(staticListHtml.IndexOf("]") + 13);
                        staticListHtmlId = staticListHtmlId.Substring(0, staticListHtmlId.IndexOf("[StaticListNoEntriesMaskEnd]"));
                        if (staticListHtmlId.Contains("lblDisplayAllResults3"))
                        {
                            templateStaticListHtml = staticListHtml;
                            break;
                        }
                    }
                }
                else if (htmlTemplate.Contains("<!--StaticListNoEntriesMaskStart-->")
                         && htmlTemplate.Contains("<!--StaticListNoEntriesMaskEnd-->"))
                {
                    // The start comment is included and the end comment is left out, as in the
                    // header.
                    templateStaticListHtml = htmlTemplate.Substring(
                        htmlTemplate.IndexOf("<!--StaticListNoEntriesMaskStart-->"));
                    templateStaticListHtml = templateStaticListHtml.Substring(0,
                        templateStaticListHtml.IndexOf("<!--StaticListNoEntriesMaskEnd-->"));
                }
                else
                {
                    return string.Empty;
                }


                // The footer has no module-assign marker handling, so it never changes
                // showingEntries.
                if (!string.IsNullOrEmpty(templateStaticListHtml))
                {
					StringHelpers.TemplateReplaceStaticLocalizations(ref templateStaticListHtml, this.displayLocalResourceFile);
                    StringHelpers.TemplateReplaceCustomTokens(ref templateStaticListHtml, this.portalSettings.PortalId);
                    // Same RSS block rule as the header. The block starts at the first "<div>" and
                    // ends 23 characters into the first following "</div>".
                    if (templateStaticListHtml.Contains("[StaticRSSFeedStart]") && templateStaticListHtml.Contains("<div>") &&
                       templateStaticListHtml.Contains("</div>") && templateStaticListHtml.Contains("<link type=\"application/rss+xml\" rel=\"alternate\" "))
                    {
                        var templateAlternateLinkHtml = templateStaticListHtml.Substring(
                       templateStaticListHtml.IndexOf("<div>"));

                        templateAlternateLinkHtml = templateAlternateLinkHtml.Substring(0,
                            templateAlternateLinkHtml.IndexOf("</div>") + 23);

                        // The link is kept only when there are entries and ShowRSSLink is on.
                        // Otherwise every copy of the block is removed.
                        if (entriesWereFound && this.newsModuleSettings.ShowRSSLink)
                        {
                            var templateAlternateLinkHtml2 = templateAlternateLinkHtml;

                            templateAlternateLinkHtml = templateAlternateLinkHtml.Replace("<div>", "")
                                .Replace("</div>", "");

                            if (isFriendlyUrls)
                            {
                                templateAlternateLinkHtml = templateAlternateLinkHtml
                                .Replace("<link type=\"application/rss+xml\" rel=\"alternate\"  href=\"",
                                         FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(this.urlMeta.NewsModuleTabId, this.portalSettings.PortalId, false),
                                            "/tabId/" + this.urlMeta.NewsModuleTabId + "/ctl/RSSFeed/mid/" + newsModuleSettings.ModuleID +
                                             (string.IsNullOrEmpty(this.socialQueryString) ? "" : "?" + this.socialQueryString)));
                            }
                            else
                            {
                                templateAlternateLinkHtml = templateAlternateLinkHtml
                                    .Replace("<link type=\"application/rss+xml\" rel=\"alternate\"  href=\"",
                                             Globals.NavigateURL(this.urlMeta.NewsModuleTabId, "RSSFeed", new[] { "mid=" + this.newsModuleSettings.ModuleID, this.socialQueryString }));
                            }

                            templateStaticListHtml = templateStaticListHtml.Replace(templateAlternateLinkHtml2,
                                                                                templateAlternateLinkHtml);
                        }
                        else
                        {
                            templateStaticListHtml = templateStaticListHtml.Replace(templateAlternateLinkHtml,
                                                                                    string.Empty);

                        }

                    }

                    // Content meant for lists that have entries. Both markers must be present for
                    // this step to run.
                    if (templateStaticListHtml.Contains("<!--StaticListHasEntriesStart-->") &&
                        templateStaticListHtml.Contains("<!--StaticListHasEntriesEnd-->"))
                    {
                        // The block runs from its start marker to the first end marker after it.
                        var templateEntriesFoundHtml = templateStaticListHtml.Substring(
                            templateStaticListHtml.IndexOf("<!--StaticListHasEntriesStart-->"));

                        // 30 is the length of "<!--StaticListHasEntriesEnd-->", so the cut keeps
                        // the end marker inside the block.
                        templateEntriesFoundHtml = templateEntriesFoundHtml.Substring(0,
                            templateEntriesFoundHtml.IndexOf("<!--StaticListHasEntriesEnd-->") + 30);

                        // With entries, only the markers are removed and the content stays. With
                        // no entries, the whole block is deleted.
                        if (entriesWereFound)
                        {
                            var templateEntriesFoundHtml2 = templateEntriesFoundHtml;

                            templateEntriesFoundHtml = templateEntriesFoundHtml.Replace("<!--StaticListHasEntriesStart-->", "")
                                .Replace("<!--StaticListHasEntriesEnd-->", "");

                            templateStaticListHtml = templateStaticListHtml.Replace(templateEntriesFoundHtml2,
                                                                                    templateEntriesFoundHtml);
                        }
                        else
                        {
                            // Every identical copy of the block is deleted.
                            templateStaticListHtml = templateStaticListHtml.Replace(templateEntriesFoundHtml,
                                                                                    string.Empty);
                        }
                    }

                    // The no-entries block also ends at the first "<!--StaticListHasEntriesEnd-->"
                    // after its own start marker. The condition therefore checks for that marker,
                    // not a separate no-entries end marker.
                    if (templateStaticListHtml.Contains("<!--StaticListHasNoEntriesStart-->") &&
                        templateStaticListHtml.Contains("<!--StaticListHasEntriesEnd-->"))
                    {
                        var templateNoEntriesHtml = templateStaticListHtml.Substring(
                            templateStaticListHtml.IndexOf("<!--StaticListHasNoEntriesStart-->"));

                        // The same 30-character end-marker length keeps that marker inside the cut
                        // block.
                        templateNoEntriesHtml = templateNoEntriesHtml.Substring(0,
                            templateNoEntriesHtml.IndexOf("<!--StaticListHasEntriesEnd-->") + 30);

                        // This is the reverse of the step above: the block is removed when there
                        // are entries and unwrapped when there are none.
                        if (entriesWereFound)
                        {
                            templateStaticListHtml = templateStaticListHtml.Replace(templateNoEntriesHtml,
                                                                                    string.Empty);
                        }
                        else
                        {
                            // Both the start marker and the shared end marker are removed from the
                            // kept text.
                            var templateNoEntriesHtml2 = templateNoEntriesHtml;

                            templateNoEntriesHtml = templateNoEntriesHtml.Replace("<!--StaticListHasNoEntriesStart-->", "")
                                .Replace("<!--StaticListHasEntriesEnd-->", "");

                            templateStaticListHtml = templateStaticListHtml.Replace(templateNoEntriesHtml2,
                                                                                    templateNoEntriesHtml);
                        }
                    }

                    // The secondary list runs after the conditional blocks, so a [SecondaryList]
                    // token inside a removed block is never expanded.
                    if (templateStaticListHtml.Contains("[SecondaryListMaskStart]"))
                    {
                        templateStaticListHtml = TemplateLayoutControlSecondary(templateStaticListHtml);
                    }

                    // The same replacements as in the header. The application path loses its
                    // trailing slash, and [NEWSMODULEID] becomes the id of the requesting module.
                    if (templateStaticListHtml.Contains("[NEWSMODULEURL]"))
                    {
                        templateStaticListHtml = templateStaticListHtml.Replace("[NEWSMODULEURL]",
                                                                            this.request.ApplicationPath.TrimEnd('/'));
                    }

                    if (templateStaticListHtml.Contains("[NEWSMODULEID]"))
                    {
                        templateStaticListHtml = templateStaticListHtml
                            .Replace("[NEWSMODULEID]", this.requestControlMeta.ModuleId.ToString());
                    }

                    // Uses the same GalleryIds list as the header call, so ids from both calls end
                    // up in the same field.
                    templateStaticListHtml = BannersModuleIntegration.BannersController.ReplaceBannersModuleToken
                        (this.request, this.portalSettings.PortalId,
                                                            this.requestControlMeta.ModuleId,
                                                            this.portalSettings.HomeDirectory, templateStaticListHtml, 0,
                                                            ref GalleryIds);
                }


                // Returns an empty string when no footer section was found or the found section
                // was empty.
                return templateStaticListHtml;
            }

            
        }

        #endregion
    }
}
