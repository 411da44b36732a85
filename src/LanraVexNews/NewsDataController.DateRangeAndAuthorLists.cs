/*
 * Builds query parameter objects for news list queries and hands them to NewsDataDB. Two methods
 * fetch articles, events or all content inside a from/to date window, one fetches articles related
 * by tags, and two fetch all content for a single author or an author group. Each method creates a
 * fresh Params_* object, fills it from the module settings and the caller's resolved permissions,
 * picks a sort column, and returns the result of the matching NewsDataDB call unchanged. All five
 * methods read the instance field strLocale, and all but the related-articles method also read
 * DaylightSavingTime, so both should hold the intended values before any call. No state is kept
 * between calls, because each parameter object is built and used within a single call.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class NewsDataController
    {

        /// <summary>
        /// Returns one page of items dated within DateFrom..DateTo and chooses the query by
        /// displayListType. Articles and Events each get their own parameter type and data-layer
        /// call, and any other value goes to the default branch, which queries all content.
        /// itemsFrom and itemsTo pass straight through as the page window. CategoryFilterType comes
        /// from the caller here, whereas the author methods derive it from settings. The PortalID
        /// argument is passed to nothing in this method, because each parameter object takes its
        /// portal from objPortalSettings.
        /// </summary>
        public NewsArticles DisplayListByCalendarDateRange(int PortalID, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions,
             int itemsFrom, int itemsTo,
            int DNNUserID, int DNNGroupID,
            int OuterModuleID, bool ShowAllAuthors, bool OnlyLocalized, int CategoryFilterType,
            DateTime DateFrom, DateTime DateTo,
            DisplayListType displayListType, int? EventsLimitByDays)
        {

            // The three branches assign the same fields and differ only in their parameter type,
            // their data-layer call and their sort selection. Keeping them in step means editing
            // each branch, and also the matching branches of DisplayListByArchiveDateRange.
            switch (displayListType)
            {
                case DisplayListType.Articles:
                    // Seeded from the controller's own portal settings and current user rather
                    // than from any argument.
                    var paramsArticles = new Params_GetArticles(this.objPortalSettings, this.objCurrentUser);

                    // Custom-field filtering is switched on only when the module both overrides to
                    // query-string-only filters and has custom-field filtering enabled. Otherwise
                    // the flag keeps whatever value the constructor gave it, because nothing here
                    // sets it to false.
                    if (NewsSettings.OverrideOnlyFiltersPassedByQueryString && NewsSettings.FilterByCustomFields)
                        paramsArticles.FilterByCustomFields = true;


                    paramsArticles.OuterModuleID = OuterModuleID;
                    paramsArticles.ModuleID = NewsSettings.ModuleID;
                    // Selects the explicit FromDate/ToDate range mode, which matches the two
                    // assignments that follow.
                    paramsArticles.EventsDateRangeType = EventsDateRangeType.FromToDateTime;
                    paramsArticles.FromDate = DateFrom;
                    paramsArticles.ToDate = DateTo;
                    paramsArticles.CategoryFilterType = (int)CategoryFilterType;
                    paramsArticles.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
                    // FillterSettingsSource takes ArticlePMSource, while PermissionSettingsSource
                    // further down takes the separate PermissionsPMSource, so the two settings can
                    // point at different sources.
                    paramsArticles.FillterSettingsSource = NewsSettings.ArticlePMSource; //source/owner of the permission
                    paramsArticles.ShowAllAuthors = ShowAllAuthors;

                    // The DNN user and group filters are copied only for social instances, and
                    // only when at least one ID is non-zero. For example, DNNGroupID 0 with
                    // DNNUserID 12 copies both, so the group filter becomes 0 and the user filter
                    // 12. When the instance is not social, or both IDs are 0, the two filter
                    // fields keep their constructor values.
                    if (NewsSettings.IsSocialInstance == true && (DNNGroupID != 0 || DNNUserID != 0))
                    {
                        paramsArticles.FilterByDNNGroupID = DNNGroupID;
                        paramsArticles.FilterByDNNUserID = DNNUserID;
                    }


                    paramsArticles.IsSocialInstance = NewsSettings.IsSocialInstance;
                    paramsArticles.ItemsFrom = itemsFrom;
                    paramsArticles.ItemsTo = itemsTo;

                    paramsArticles.LocaleCode = this.strLocale;

                    // Sort selection works by first match. A configured custom field beats
                    // everything, and the column name is blanked so that only the field drives
                    // order. An OrderPosts containing PublishedOnDate is normalised to
                    // aPublishedOnDate, and aRank is sent without a direction. An empty OrderPosts
                    // defaults to aPublishedOnDate, and any other value is passed through verbatim
                    // together with OrderPostsType.
                    if (NewsSettings.OrderByCustomFieldID != null)
                    {
                        paramsArticles.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                        paramsArticles.OrderByColumnName = string.Empty;
                        paramsArticles.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else if (NewsSettings.OrderPosts.Contains("PublishedOnDate"))
                    {
                        // Any setting containing PublishedOnDate, such as "PublishedOnDate",
                        // becomes the prefixed column aPublishedOnDate. This test runs before the
                        // aRank test, so a value containing both strings ends up here.
                        paramsArticles.OrderByColumnName = "aPublishedOnDate";
                        paramsArticles.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else if (NewsSettings.OrderPosts.Contains("aRank"))
                    {
                        paramsArticles.OrderByColumnName = "aRank";
                        // Rank ordering is sent with an empty direction, so OrderPostsType has no
                        // effect when sorting by rank.
                        paramsArticles.OrderByDirection = "";
                    }
                    else if (String.IsNullOrEmpty(NewsSettings.OrderPosts))
                    {
                        // An empty OrderPosts reaches this point because "" contains neither
                        // search string, which makes both Contains checks above false.
                        paramsArticles.OrderByColumnName = "aPublishedOnDate";
                        paramsArticles.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else
                    {
                        // The raw setting becomes the sort column name as is, so it has to name
                        // something the list query can sort by.
                        paramsArticles.OrderByColumnName = NewsSettings.OrderPosts;
                        paramsArticles.OrderByDirection = NewsSettings.OrderPostsType;
                    }


                    // The permission flags come from the caller's already-resolved Permissions
                    // object, not from settings. AddArticleToAll feeds the edit-all-categories
                    // flag, ShowAllCategories feeds view-all, and ApproveArticles feeds
                    // UserCanApprove.
                    paramsArticles.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
                    paramsArticles.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
                    paramsArticles.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
                    paramsArticles.UserCanApprove = UserPermissions.ApproveArticles;

                    // Hiding unlocalised items needs both a current locale and the setting. When
                    // strLocale is null or "", this is false even if HideUnlocalizedItems is on.
                    paramsArticles.HideUnlocalizedItems = !String.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
                    paramsArticles.DaylightSavingTime = this.DaylightSavingTime;
                    paramsArticles.IsPortalSharing = NewsSettings.IsPortalSharing;
                    paramsArticles.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
                    paramsArticles.QueryModulePermissions = NewsSettings.QueryModulePermissions;

                    // The data layer's result is returned directly, with no extra filtering or
                    // paging done here.
                    return NewsDataDB.GetArticlesListData(paramsArticles, this.objPortalSettings);

                // Events are built the same way as articles but into Params_GetEvents, and they
                // are sent to the events query.
                case DisplayListType.Events:
                    var paramsEvents = new Params_GetEvents(this.objPortalSettings, this.objCurrentUser);

                    if (NewsSettings.OverrideOnlyFiltersPassedByQueryString && NewsSettings.FilterByCustomFields)
                        paramsEvents.FilterByCustomFields = true;

                    paramsEvents.OuterModuleID = OuterModuleID;
                    paramsEvents.ModuleID = NewsSettings.ModuleID;
                    paramsEvents.EventsDateRangeType = EventsDateRangeType.FromToDateTime;
                    paramsEvents.FromDate = DateFrom;
                    paramsEvents.ToDate = DateTo;
                    paramsEvents.CategoryFilterType = (int)CategoryFilterType;
                    paramsEvents.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
                    paramsEvents.FillterSettingsSource = NewsSettings.ArticlePMSource; //source/owner of the permission
                    paramsEvents.ShowAllAuthors = ShowAllAuthors;

                    if (NewsSettings.IsSocialInstance == true && (DNNGroupID != 0 || DNNUserID != 0))
                    {
                        paramsEvents.FilterByDNNGroupID = DNNGroupID;
                        paramsEvents.FilterByDNNUserID = DNNUserID;

                    }


                    paramsEvents.IsSocialInstance = NewsSettings.IsSocialInstance;
                    paramsEvents.ItemsFrom = itemsFrom;
                    paramsEvents.ItemsTo = itemsTo;

                    paramsEvents.LocaleCode = this.strLocale;

                    // Unlike the Articles branch, there is no PublishedOnDate test here. An
                    // OrderPosts of "PublishedOnDate" therefore passes the rank and empty checks
                    // and reaches the last branch, where it is sent unchanged as the column name.
                    if (NewsSettings.OrderByCustomFieldID != null)
                    {
                        paramsEvents.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                        paramsEvents.OrderByColumnName = string.Empty;
                        paramsEvents.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else if (NewsSettings.OrderPosts.Contains("aRank"))
                    {
                        paramsEvents.OrderByColumnName = "aRank";
                        paramsEvents.OrderByDirection = "";
                    }
                    else if (String.IsNullOrEmpty(NewsSettings.OrderPosts))
                    {
                        paramsEvents.OrderByColumnName = "aPublishedOnDate";
                        paramsEvents.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else
                    {
                        paramsEvents.OrderByColumnName = NewsSettings.OrderPosts;
                        paramsEvents.OrderByDirection = NewsSettings.OrderPostsType;
                    }


                    paramsEvents.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
                    paramsEvents.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
                    paramsEvents.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
                    paramsEvents.UserCanApprove = UserPermissions.ApproveArticles;

                    // The same locale rule as for articles: there is no hiding without a non-empty
                    // strLocale.
                    paramsEvents.HideUnlocalizedItems = !String.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
                    paramsEvents.DaylightSavingTime = this.DaylightSavingTime;
                    paramsEvents.IsPortalSharing = NewsSettings.IsPortalSharing;
                    paramsEvents.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
                    paramsEvents.QueryModulePermissions = NewsSettings.QueryModulePermissions;

                    // Goes to the events list query instead of the articles one. Paging and range
                    // values are the ones copied above.
                    return NewsDataDB.GetEventsListData(paramsEvents, this.objPortalSettings);

                // Every displayListType other than Articles and Events lands here and queries all
                // content through Params_GetAllContent.
                default:
                    var paramsAllContent = new Params_GetAllContent(this.objPortalSettings, this.objCurrentUser);

                    if (NewsSettings.OverrideOnlyFiltersPassedByQueryString && NewsSettings.FilterByCustomFields)
                        paramsAllContent.FilterByCustomFields = true;

                    paramsAllContent.OuterModuleID = OuterModuleID;
                    paramsAllContent.ModuleID = NewsSettings.ModuleID;
                    paramsAllContent.EventsDateRangeType = EventsDateRangeType.FromToDateTime;

                    paramsAllContent.FromDate = DateFrom;
                    paramsAllContent.ToDate = DateTo;
                    paramsAllContent.CategoryFilterType = (int)CategoryFilterType;
                    paramsAllContent.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
                    paramsAllContent.FillterSettingsSource = NewsSettings.ArticlePMSource; //source/owner of the permission
                    paramsAllContent.ShowAllAuthors = ShowAllAuthors;



                    if (NewsSettings.IsSocialInstance == true && (DNNGroupID != 0 || DNNUserID != 0))
                    {
                        paramsAllContent.FilterByDNNGroupID = DNNGroupID;
                        paramsAllContent.FilterByDNNUserID = DNNUserID;

                    }

                    paramsAllContent.IsSocialInstance = NewsSettings.IsSocialInstance;
                    paramsAllContent.ItemsFrom = itemsFrom;
                    paramsAllContent.ItemsTo = itemsTo;

                    paramsAllContent.LocaleCode = this.strLocale;

                    // The sort selection is the same as in the Events branch, so PublishedOnDate
                    // is not normalised here either.
                    if (NewsSettings.OrderByCustomFieldID != null)
                    {
                        paramsAllContent.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                        paramsAllContent.OrderByColumnName = string.Empty;
                        paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else if (NewsSettings.OrderPosts.Contains("aRank"))
                    {
                        paramsAllContent.OrderByColumnName = "aRank";
                        paramsAllContent.OrderByDirection = "";
                    }
                    else if (String.IsNullOrEmpty(NewsSettings.OrderPosts))
                    {
                        paramsAllContent.OrderByColumnName = "aPublishedOnDate";
                        paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else
                    {
                        paramsAllContent.OrderByColumnName = NewsSettings.OrderPosts;
                        paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
                    }


                    paramsAllContent.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
                    paramsAllContent.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
                    paramsAllContent.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
                    paramsAllContent.UserCanApprove = UserPermissions.ApproveArticles;

                    paramsAllContent.HideUnlocalizedItems = !String.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
                    paramsAllContent.DaylightSavingTime = this.DaylightSavingTime;
                    paramsAllContent.IsPortalSharing = NewsSettings.IsPortalSharing;
                    paramsAllContent.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
                    paramsAllContent.QueryModulePermissions = NewsSettings.QueryModulePermissions;

                    // Returns the all-content result from the data layer unchanged.
                    return NewsDataDB.GetAllContentListData(paramsAllContent, this.objPortalSettings);
            }
        }



        /// <summary>
        /// Takes the same inputs and follows the same branching as DisplayListByCalendarDateRange.
        /// In the code, the only difference is that the Events and default branches also set
        /// ListArchive to true. The Articles branch does not set it, so an archive article query
        /// receives the same parameters as a calendar article query.
        /// </summary>
        public NewsArticles DisplayListByArchiveDateRange(int PortalID, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions, int itemsFrom, int itemsTo,
            int DNNUserID, int DNNGroupID,
            int OuterModuleID, bool ShowAllAuthors, bool OnlyLocalized, int CategoryFilterType,
            DateTime DateFrom, DateTime DateTo,
            DisplayListType displayListType, int? EventsLimitByDays)
        {

            switch (displayListType)
            {
                case DisplayListType.Articles:
                    // Builds the same article parameters as the calendar method, field for field.
                    var paramsArticles = new Params_GetArticles(this.objPortalSettings, this.objCurrentUser);

                    if (NewsSettings.OverrideOnlyFiltersPassedByQueryString && NewsSettings.FilterByCustomFields)
                        paramsArticles.FilterByCustomFields = true;

                    paramsArticles.OuterModuleID = OuterModuleID;
                    paramsArticles.ModuleID = NewsSettings.ModuleID;
                    paramsArticles.EventsDateRangeType = EventsDateRangeType.FromToDateTime;
                    paramsArticles.FromDate = DateFrom;
                    paramsArticles.ToDate = DateTo;
                    paramsArticles.CategoryFilterType = (int)CategoryFilterType;
                    paramsArticles.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
                    paramsArticles.FillterSettingsSource = NewsSettings.ArticlePMSource; //source/owner of the permission
                    paramsArticles.ShowAllAuthors = ShowAllAuthors;

                    // The same social-instance guard applies: the IDs are copied only when at
                    // least one of them is non-zero.
                    if (NewsSettings.IsSocialInstance == true && (DNNGroupID != 0 || DNNUserID != 0))
                    {
                        paramsArticles.FilterByDNNGroupID = DNNGroupID;
                        paramsArticles.FilterByDNNUserID = DNNUserID;
                    }


                    paramsArticles.IsSocialInstance = NewsSettings.IsSocialInstance;
                    paramsArticles.ItemsFrom = itemsFrom;
                    paramsArticles.ItemsTo = itemsTo;

                    paramsArticles.LocaleCode = this.strLocale;

                    // The Articles branch keeps the PublishedOnDate normalisation, exactly as in
                    // the calendar method.
                    if (NewsSettings.OrderByCustomFieldID != null)
                    {
                        paramsArticles.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                        paramsArticles.OrderByColumnName = string.Empty;
                        paramsArticles.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else if (NewsSettings.OrderPosts.Contains("PublishedOnDate"))
                    {
                        paramsArticles.OrderByColumnName = "aPublishedOnDate";
                        paramsArticles.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else if (NewsSettings.OrderPosts.Contains("aRank"))
                    {
                        paramsArticles.OrderByColumnName = "aRank";
                        paramsArticles.OrderByDirection = "";
                    }
                    else if (String.IsNullOrEmpty(NewsSettings.OrderPosts))
                    {
                        paramsArticles.OrderByColumnName = "aPublishedOnDate";
                        paramsArticles.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else
                    {
                        paramsArticles.OrderByColumnName = NewsSettings.OrderPosts;
                        paramsArticles.OrderByDirection = NewsSettings.OrderPostsType;
                    }


                    paramsArticles.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
                    paramsArticles.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
                    paramsArticles.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
                    paramsArticles.UserCanApprove = UserPermissions.ApproveArticles;

                    // Hiding requires both a non-empty strLocale and the module setting.
                    paramsArticles.HideUnlocalizedItems = !String.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
                    paramsArticles.DaylightSavingTime = this.DaylightSavingTime;
                    paramsArticles.IsPortalSharing = NewsSettings.IsPortalSharing;
                    paramsArticles.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
                    paramsArticles.QueryModulePermissions = NewsSettings.QueryModulePermissions;


                    // ListArchive is never set on this path, so the articles query cannot tell an
                    // archive request from a calendar one.
                    return NewsDataDB.GetArticlesListData(paramsArticles, this.objPortalSettings);

                case DisplayListType.Events:
                    // The events parameters match the calendar version up to the ListArchive flag
                    // set further down.
                    var paramsEvents = new Params_GetEvents(this.objPortalSettings, this.objCurrentUser);

                    if (NewsSettings.OverrideOnlyFiltersPassedByQueryString && NewsSettings.FilterByCustomFields)
                        paramsEvents.FilterByCustomFields = true;

                    paramsEvents.OuterModuleID = OuterModuleID;
                    paramsEvents.ModuleID = NewsSettings.ModuleID;
                    paramsEvents.EventsDateRangeType = EventsDateRangeType.FromToDateTime;
                    paramsEvents.FromDate = DateFrom;
                    paramsEvents.ToDate = DateTo;
                    paramsEvents.CategoryFilterType = (int)CategoryFilterType;
                    paramsEvents.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
                    paramsEvents.FillterSettingsSource = NewsSettings.ArticlePMSource; //source/owner of the permission
                    paramsEvents.ShowAllAuthors = ShowAllAuthors;

                    if (NewsSettings.IsSocialInstance == true && (DNNGroupID != 0 || DNNUserID != 0))
                    {
                        paramsEvents.FilterByDNNGroupID = DNNGroupID;
                        paramsEvents.FilterByDNNUserID = DNNUserID;

                    }


                    paramsEvents.IsSocialInstance = NewsSettings.IsSocialInstance;
                    paramsEvents.ItemsFrom = itemsFrom;
                    paramsEvents.ItemsTo = itemsTo;

                    paramsEvents.LocaleCode = this.strLocale;

                    // Events sorting has no PublishedOnDate branch, the same as in the calendar
                    // method.
                    if (NewsSettings.OrderByCustomFieldID != null)
                    {
                        paramsEvents.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                        paramsEvents.OrderByColumnName = string.Empty;
                        paramsEvents.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else if (NewsSettings.OrderPosts.Contains("aRank"))
                    {
                        paramsEvents.OrderByColumnName = "aRank";
                        paramsEvents.OrderByDirection = "";
                    }
                    else if (String.IsNullOrEmpty(NewsSettings.OrderPosts))
                    {
                        paramsEvents.OrderByColumnName = "aPublishedOnDate";
                        paramsEvents.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else
                    {
                        paramsEvents.OrderByColumnName = NewsSettings.OrderPosts;
                        paramsEvents.OrderByDirection = NewsSettings.OrderPostsType;
                    }


                    paramsEvents.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
                    paramsEvents.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
                    paramsEvents.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
                    paramsEvents.UserCanApprove = UserPermissions.ApproveArticles;

                    paramsEvents.HideUnlocalizedItems = !String.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
                    // This flag is the one field that sets this call apart from the calendar-range
                    // events query.
                    paramsEvents.ListArchive = true;
                    paramsEvents.DaylightSavingTime = this.DaylightSavingTime;
                    paramsEvents.IsPortalSharing = NewsSettings.IsPortalSharing;
                    paramsEvents.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
                    paramsEvents.QueryModulePermissions = NewsSettings.QueryModulePermissions;


                    // Sent to the same events query as the calendar method, now with ListArchive
                    // set.
                    return NewsDataDB.GetEventsListData(paramsEvents, this.objPortalSettings);

                default:
                    // Any display type other than Articles or Events falls through to all content,
                    // as in the calendar method.
                    var paramsAllContent = new Params_GetAllContent(this.objPortalSettings, this.objCurrentUser);

                    if (NewsSettings.OverrideOnlyFiltersPassedByQueryString && NewsSettings.FilterByCustomFields)
                        paramsAllContent.FilterByCustomFields = true;

                    paramsAllContent.OuterModuleID = OuterModuleID;
                    paramsAllContent.ModuleID = NewsSettings.ModuleID;
                    paramsAllContent.EventsDateRangeType = EventsDateRangeType.FromToDateTime;

                    paramsAllContent.FromDate = DateFrom;
                    paramsAllContent.ToDate = DateTo;
                    paramsAllContent.CategoryFilterType = (int)CategoryFilterType;
                    paramsAllContent.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
                    paramsAllContent.FillterSettingsSource = NewsSettings.ArticlePMSource; //source/owner of the permission
                    paramsAllContent.ShowAllAuthors = ShowAllAuthors;

                    if (NewsSettings.IsSocialInstance == true && (DNNGroupID != 0 || DNNUserID != 0))
                    {
                        paramsAllContent.FilterByDNNGroupID = DNNGroupID;
                        paramsAllContent.FilterByDNNUserID = DNNUserID;

                    }

                    paramsAllContent.IsSocialInstance = NewsSettings.IsSocialInstance;
                    paramsAllContent.ItemsFrom = itemsFrom;
                    paramsAllContent.ItemsTo = itemsTo;

                    paramsAllContent.LocaleCode = this.strLocale;

                    // The same four-way sort selection as the Events branch.
                    if (NewsSettings.OrderByCustomFieldID != null)
                    {
                        paramsAllContent.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                        paramsAllContent.OrderByColumnName = string.Empty;
                        paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else if (NewsSettings.OrderPosts.Contains("aRank"))
                    {
                        paramsAllContent.OrderByColumnName = "aRank";
                        paramsAllContent.OrderByDirection = "";
                    }
                    else if (String.IsNullOrEmpty(NewsSettings.OrderPosts))
                    {
                        paramsAllContent.OrderByColumnName = "aPublishedOnDate";
                        paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else
                    {
                        paramsAllContent.OrderByColumnName = NewsSettings.OrderPosts;
                        paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
                    }


                    paramsAllContent.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
                    paramsAllContent.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
                    paramsAllContent.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
                    paramsAllContent.UserCanApprove = UserPermissions.ApproveArticles;

                    paramsAllContent.HideUnlocalizedItems = !String.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
                    // As in the Events branch, ListArchive is the only field that differs from the
                    // calendar-range all-content query.
                    paramsAllContent.ListArchive = true;
                    paramsAllContent.DaylightSavingTime = this.DaylightSavingTime;
                    paramsAllContent.IsPortalSharing = NewsSettings.IsPortalSharing;
                    paramsAllContent.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
                    paramsAllContent.QueryModulePermissions = NewsSettings.QueryModulePermissions;

                    // Returns the all-content result unchanged.
                    return NewsDataDB.GetAllContentListData(paramsAllContent, this.objPortalSettings);
            }

        }



        /// <summary>
        /// Fetches the articles related to articleId, with the count taken from
        /// NumberOfRelatedArticles and the relation criterion from FilterRelatedArticlesBy. Its
        /// parameter object is built without constructor arguments, so portal, user, locale and
        /// admin status are filled in explicitly. It returns a List&lt;RelatedArticle&gt; rather
        /// than NewsArticles, and it reads neither DaylightSavingTime nor the portal-sharing
        /// settings.
        /// </summary>
        public List<RelatedArticle> NewsArticlesRelatedByArticleTags(int portalId, int articleId, SettingsController.NewsModuleSettings newsModuleSettings, PermissionsController.Permissions userPermissions)
        {
            var paramsRelatedArticlesData = new Params_ArticlesRelatedByArticleTags();

            paramsRelatedArticlesData.PortalID = portalId;
            paramsRelatedArticlesData.ArticleID = articleId;
            // The user ID and the admin flag both come from objCurrentUser, so the controller
            // needs a current user object before this runs.
            paramsRelatedArticlesData.UserID = this.objCurrentUser.UserID;
            paramsRelatedArticlesData.LocaleCode = this.strLocale;
            // A user counts as admin if they are a superuser or belong to the role named by the
            // portal's AdministratorRoleName.
            paramsRelatedArticlesData.AdminOrSuperUser = (this.objCurrentUser.IsSuperUser || this.objCurrentUser.IsInRole(this.objPortalSettings.AdministratorRoleName));
            paramsRelatedArticlesData.ModuleID = newsModuleSettings.ModuleID;
            // The configured sort always gets "aPublishedOnDate desc" appended as a second key.
            // For example, a RelatedArticlesSorting of "aRank" becomes "aRank, aPublishedOnDate
            // desc", so items that tie on rank are ordered newest first.
            paramsRelatedArticlesData.OrderBy = newsModuleSettings.RelatedArticlesSorting + ", aPublishedOnDate desc"; ;
            paramsRelatedArticlesData.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;

            // The category mode is derived from settings by first match. AutoAddChildCategories
            // gives IgnoreCategory, otherwise ShowAllCategories gives FilterByModuleSettings, and
            // otherwise results are limited to the article's categories. With both flags true, the
            // result is IgnoreCategory.
            if (newsModuleSettings.AutoAddChildCategories)
                paramsRelatedArticlesData.CategoryFilterType = (int)CategoryFilterType.IgnoreCategory;
            else if (newsModuleSettings.ShowAllCategories)
                paramsRelatedArticlesData.CategoryFilterType = (int)CategoryFilterType.FilterByModuleSettings;
            else
                paramsRelatedArticlesData.CategoryFilterType = (int)CategoryFilterType.FilterByArticlesCategories;


            paramsRelatedArticlesData.FillterSettingsSource = newsModuleSettings.ArticlePMSource; //source/owner of the permission

            // The same locale rule as the list methods: an empty strLocale never hides anything.
            paramsRelatedArticlesData.HideUnlocalizedItems = !String.IsNullOrEmpty(this.strLocale) && newsModuleSettings.HideUnlocalizedItems;
            paramsRelatedArticlesData.NumberOfItems = newsModuleSettings.NumberOfRelatedArticles;
            paramsRelatedArticlesData.FilterRelatedArticlesBy = newsModuleSettings.FilterRelatedArticlesBy;
            // Approval and view-all rights come from the caller's resolved permissions. No
            // edit-all flag is set for related articles.
            paramsRelatedArticlesData.UserCanApprove = userPermissions.ApproveArticles;
            paramsRelatedArticlesData.Perm_ViewAllCategores = userPermissions.ShowAllCategories;

            // The data layer receives only the parameter object here, without the portal settings
            // argument the list queries take.
            return NewsDataDB.NewsArticlesRelatedByArticleTags(paramsRelatedArticlesData);

        }



        /// <summary>
        /// Returns one page of all content by AuthorID. Unlike the date-range methods, it derives
        /// the category mode from settings and takes ShowAllAuthors from settings instead of from a
        /// parameter. It also applies the article, tag and featured filters from settings and sets
        /// no date range. The DNN user and group IDs are copied without the social-instance check.
        /// </summary>
        public NewsArticles NewsArticlesByAuthor(int PortalID, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions, int itemsFrom, int itemsTo,
            int DNNUserID, int DNNGroupID, int AuthorID)
        {

            // Always queries all content, because this method has no displayListType to choose
            // between articles and events.
            Params_GetAllContent paramsAllContent = new Params_GetAllContent(this.objPortalSettings, this.objCurrentUser);

            if (NewsSettings.OverrideOnlyFiltersPassedByQueryString && NewsSettings.FilterByCustomFields)
                paramsAllContent.FilterByCustomFields = true;


            // Uses the same first-match category derivation as the related-articles method:
            // auto-added child categories beat ShowAllCategories, which beats article categories.
            if (NewsSettings.AutoAddChildCategories)
                paramsAllContent.CategoryFilterType = (int)CategoryFilterType.IgnoreCategory;
            else if (NewsSettings.ShowAllCategories)
                paramsAllContent.CategoryFilterType = (int)CategoryFilterType.FilterByModuleSettings;
            else
                paramsAllContent.CategoryFilterType = (int)CategoryFilterType.FilterByArticlesCategories;


            paramsAllContent.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            paramsAllContent.FillterSettingsSource = NewsSettings.ArticlePMSource; //source/owner of the permission
            // Taken from the module setting. The date-range methods instead take this value from
            // their ShowAllAuthors argument.
            paramsAllContent.ShowAllAuthors = NewsSettings.ShowAllAuthors;
            paramsAllContent.FilterByArticles = NewsSettings.FilterByArticleID;
            // The author filter is the caller's AuthorID, copied as is, including 0 or negative
            // values.
            paramsAllContent.FilterByAuthor = AuthorID;
            // Copied unconditionally, so zeros are sent as zeros instead of leaving the fields at
            // their constructor values as the social-instance guard elsewhere does.
            paramsAllContent.FilterByDNNGroupID = DNNGroupID;
            paramsAllContent.FilterByDNNUserID = DNNUserID;
            paramsAllContent.FilterByTags = NewsSettings.FilterByTags;
            paramsAllContent.Featured = NewsSettings.FeaturedArticles;

            // FeaturedOnTop adds "aIsFeatured DESC" as a leading sort key ahead of the column
            // chosen below. When it is off, FirstOrderBy keeps its constructor value.
            if (NewsSettings.FeaturedOnTop)
                paramsAllContent.FirstOrderBy = "aIsFeatured DESC";

            paramsAllContent.IsSocialInstance = NewsSettings.IsSocialInstance;
            paramsAllContent.ItemsFrom = itemsFrom;
            paramsAllContent.ItemsTo = itemsTo;

            paramsAllContent.LocaleCode = this.strLocale;
            paramsAllContent.ModuleID = NewsSettings.ModuleID;

            // The same sort selection as the events and all-content branches, so an OrderPosts of
            // "PublishedOnDate" is passed through unnormalised.
            if (NewsSettings.OrderByCustomFieldID != null)
            {
                paramsAllContent.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                paramsAllContent.OrderByColumnName = string.Empty;
                paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else if (NewsSettings.OrderPosts.Contains("aRank"))
            {
                paramsAllContent.OrderByColumnName = "aRank";
                paramsAllContent.OrderByDirection = "";
            }
            else if (String.IsNullOrEmpty(NewsSettings.OrderPosts))
            {
                paramsAllContent.OrderByColumnName = "aPublishedOnDate";
                paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else
            {
                paramsAllContent.OrderByColumnName = NewsSettings.OrderPosts;
                paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
            }

            // Permissions are mapped the same way as in the date-range methods.
            paramsAllContent.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            paramsAllContent.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            paramsAllContent.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            paramsAllContent.UserCanApprove = UserPermissions.ApproveArticles;


            // Hiding unlocalised items needs both a current locale and the setting.
            paramsAllContent.HideUnlocalizedItems = !String.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
            paramsAllContent.DaylightSavingTime = this.DaylightSavingTime;
            paramsAllContent.IsPortalSharing = NewsSettings.IsPortalSharing;
            paramsAllContent.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            paramsAllContent.QueryModulePermissions = NewsSettings.QueryModulePermissions;

            // Returns the all-content page for the author directly from the data layer.
            return NewsDataDB.GetAllContentListData(paramsAllContent, this.objPortalSettings);
        }

        /// <summary>
        /// Works like NewsArticlesByAuthor but filters by FilterByGroupID instead of an author. It
        /// sets neither DNN user nor group filters, so those keep their constructor values, and it
        /// takes no DNN IDs as arguments.
        /// </summary>
        public NewsArticles NewsArticlesByAuthorGroup(int PortalID, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions,
            int itemsFrom, int itemsTo, int AuthorGroupID)
        {

            Params_GetAllContent paramsAllContent = new Params_GetAllContent(this.objPortalSettings, this.objCurrentUser);

            if (NewsSettings.OverrideOnlyFiltersPassedByQueryString && NewsSettings.FilterByCustomFields)
                paramsAllContent.FilterByCustomFields = true;

            // The same first-match category derivation as NewsArticlesByAuthor.
            if (NewsSettings.AutoAddChildCategories)
                paramsAllContent.CategoryFilterType = (int)CategoryFilterType.IgnoreCategory;
            else if (NewsSettings.ShowAllCategories)
                paramsAllContent.CategoryFilterType = (int)CategoryFilterType.FilterByModuleSettings;
            else
                paramsAllContent.CategoryFilterType = (int)CategoryFilterType.FilterByArticlesCategories;


            paramsAllContent.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            paramsAllContent.FillterSettingsSource = NewsSettings.ArticlePMSource; //source/owner of the permission

            paramsAllContent.ShowAllAuthors = NewsSettings.ShowAllAuthors;
            paramsAllContent.FilterByArticles = NewsSettings.FilterByArticleID;
            // The group filter is the only author-related filter set on this path. FilterByAuthor
            // keeps its constructor value.
            paramsAllContent.FilterByGroupID = AuthorGroupID;
            paramsAllContent.FilterByTags = NewsSettings.FilterByTags;
            paramsAllContent.Featured = NewsSettings.FeaturedArticles;

            // Featured items can be forced to the top here as well, by the same leading sort key.
            if (NewsSettings.FeaturedOnTop)
                paramsAllContent.FirstOrderBy = "aIsFeatured DESC";


            paramsAllContent.IsSocialInstance = NewsSettings.IsSocialInstance;
            paramsAllContent.ItemsFrom = itemsFrom;
            paramsAllContent.ItemsTo = itemsTo;

            paramsAllContent.LocaleCode = this.strLocale;
            paramsAllContent.ModuleID = NewsSettings.ModuleID;

            // The same four-way sort selection as NewsArticlesByAuthor, with the custom field
            // first and aRank sent without a direction.
            if (NewsSettings.OrderByCustomFieldID != null)
            {
                paramsAllContent.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                paramsAllContent.OrderByColumnName = string.Empty;
                paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else if (NewsSettings.OrderPosts.Contains("aRank"))
            {
                paramsAllContent.OrderByColumnName = "aRank";
                paramsAllContent.OrderByDirection = "";
            }
            else if (String.IsNullOrEmpty(NewsSettings.OrderPosts))
            {
                paramsAllContent.OrderByColumnName = "aPublishedOnDate";
                paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else
            {
                paramsAllContent.OrderByColumnName = NewsSettings.OrderPosts;
                paramsAllContent.OrderByDirection = NewsSettings.OrderPostsType;
            }

            paramsAllContent.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            paramsAllContent.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            paramsAllContent.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            paramsAllContent.UserCanApprove = UserPermissions.ApproveArticles;


            // The locale rule matches the other methods: an empty strLocale disables hiding.
            paramsAllContent.HideUnlocalizedItems = !String.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
            paramsAllContent.DaylightSavingTime = this.DaylightSavingTime;
            paramsAllContent.IsPortalSharing = NewsSettings.IsPortalSharing;
            paramsAllContent.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            paramsAllContent.QueryModulePermissions = NewsSettings.QueryModulePermissions;

            // Returns the group's page of all content unchanged.
            return NewsDataDB.GetAllContentListData(paramsAllContent, this.objPortalSettings);
        }

    }
}
