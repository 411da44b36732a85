/*
 * Turns news-module, tag-cloud and calendar settings, together with the caller's user, group and
 * category filters, into parameter objects and hands each one to a single NewsDataDB query,
 * returning that query's result unchanged. Each public method builds a fresh parameter object, so
 * the methods need no call order. They share only the controller's portal settings, current user,
 * locale, daylight-saving flag and time-zone offset. DisplayListByTagId picks one of three query
 * shapes by list type. The tag and calendar methods repeat one mapping: a numeric permission
 * source becomes none, portal or module, and module falls back to portal when no usable module id
 * is set.
 */
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using System;
using System.Collections.Generic;

using DotNetNuke.Entities.Portals;

using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews.Calendar;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class NewsDataController
    {
        /// <summary>
        /// Returns one page of items that carry the given tag, choosing the article, event or
        /// mixed-content query by displayListType. The three branches copy the same module settings
        /// and permissions. Only the event and mixed branches apply the date-range rules taken from
        /// eventsFilterType and eventsLimitByDays. The articles branch ignores both of those
        /// arguments.
        /// </summary>
        public NewsArticles DisplayListByTagId(SettingsController.NewsModuleSettings newsModuleSettings, PermissionsController.Permissions userPermissions, int itemsFrom, int itemsTo, int dnnUserId, int dnnGroupId, int outerModuleId, bool showAllAuthors, bool onlyLocalized, int categoryFilterType, int tagId, DisplayListType displayListType, EventsFilterType eventsFilterType, int? eventsLimitByDays)
        {
            // Articles and Events have their own cases. Every other DisplayListType value goes to
            // the mixed-content query in the default branch.
            switch (displayListType)
            {
                case DisplayListType.Articles:
                    // The constructor receives the portal settings and current user, so the
                    // remaining assignments only add filters, paging, ordering and permission
                    // options on top of that context.
                    Params_GetArticles paramsGetArticles = new Params_GetArticles(this.objPortalSettings, this.objCurrentUser);
                    // Custom-field filtering is switched on only when both module flags are true.
                    // Otherwise the property keeps whatever default Params_GetArticles gives it.
                    if(newsModuleSettings.OverrideOnlyFiltersPassedByQueryString && newsModuleSettings.FilterByCustomFields)
                    {
                        paramsGetArticles.FilterByCustomFields = true;
                    }
                    // outerModuleId and tagId come from the caller rather than the settings, so
                    // the same module can list items for any tag passed in.
                    paramsGetArticles.OuterModuleID = outerModuleId;
                    paramsGetArticles.FilterByTagID = tagId;
                    paramsGetArticles.CategoryFilterType = categoryFilterType;
                    paramsGetArticles.ShowAllAuthors = showAllAuthors;
                    paramsGetArticles.EditOnlyAsOwner = newsModuleSettings.UserCanEditOnlyTheirArticles;
                    paramsGetArticles.UserCanApprove = userPermissions.ApproveArticles;
                    paramsGetArticles.FillterSettingsSource = newsModuleSettings.ArticlePMSource;
                    paramsGetArticles.FilterByDNNGroupID = dnnGroupId;
                    paramsGetArticles.FilterByDNNUserID = dnnUserId;
                    paramsGetArticles.IsSocialInstance = newsModuleSettings.IsSocialInstance;
                    // ItemsFrom and ItemsTo are passed through unchecked and define the window of
                    // rows the list query returns.
                    paramsGetArticles.ItemsFrom = itemsFrom;
                    paramsGetArticles.ItemsTo = itemsTo;
                    paramsGetArticles.LocaleCode = this.strLocale;
                    paramsGetArticles.ModuleID = newsModuleSettings.ModuleID;
                    // A configured custom-field sort outranks every OrderPosts value. The column
                    // name is cleared so the custom field alone decides the order, while
                    // OrderPostsType still supplies the direction.
                    if (newsModuleSettings.OrderByCustomFieldID != null)
                    {
                        paramsGetArticles.OrderByCustomFieldID = newsModuleSettings.OrderByCustomFieldID;
                        paramsGetArticles.OrderByColumnName = string.Empty;
                        paramsGetArticles.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    else if (newsModuleSettings.OrderPosts.Contains("$") && !newsModuleSettings.OrderPosts.Contains("$$"))
                    {
                        // Any OrderPosts value that contains "$" but not "$$" ends here and sorts by
                        // CreatedDate in the configured direction.
                        paramsGetArticles.OrderByColumnName = "CreatedDate";
                        paramsGetArticles.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    else if (newsModuleSettings.OrderPosts.Contains("$$"))
                    {
                        // A "$$" marker selects random order. The direction is blanked because it
                        // has no meaning for a random sort.
                        paramsGetArticles.OrderByColumnName = "$Random";
                        paramsGetArticles.OrderByDirection = string.Empty;
                    }
                    else if(String.IsNullOrEmpty(newsModuleSettings.OrderPosts))
                    {
                        // With no sort column configured the list falls back to creation date, for
                        // example newest first when OrderPostsType is descending.
                        paramsGetArticles.OrderByColumnName = "CreatedDate";
                        paramsGetArticles.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    else
                    {
                        // Any other OrderPosts value is passed through as the column name to sort
                        // by.
                        paramsGetArticles.OrderByColumnName = newsModuleSettings.OrderPosts;
                        paramsGetArticles.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    paramsGetArticles.Perm_EditAllCategores = userPermissions.AddArticleToAll;
                    paramsGetArticles.Perm_ViewAllCategores = userPermissions.ShowAllCategories;
                    paramsGetArticles.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;
                    // Hiding unlocalized items only makes sense when a locale is set. With an
                    // empty locale the flag is forced to false whatever onlyLocalized says.
                    paramsGetArticles.HideUnlocalizedItems = String.IsNullOrEmpty(this.strLocale) ? false : onlyLocalized;
                    paramsGetArticles.DaylightSavingTime = this.DaylightSavingTime;
                    paramsGetArticles.IsPortalSharing = newsModuleSettings.IsPortalSharing;
                    paramsGetArticles.QueryPermissionsPerArticles = newsModuleSettings.QueryPermissionsPerArticles;
                    paramsGetArticles.QueryModulePermissions = newsModuleSettings.QueryModulePermissions;

                    // The portal settings are passed again alongside the parameter object, which
                    // already carries them from its constructor.
                    return NewsDataDB.GetArticlesListData(paramsGetArticles, this.objPortalSettings);
                // Same population as the articles branch, plus the event date-range filter further
                // down.
                case DisplayListType.Events:
                    // Params_GetEvents takes the same portal and user context as the article
                    // parameters.
                    Params_GetEvents paramsGetEvents = new Params_GetEvents(this.objPortalSettings, this.objCurrentUser);
                    if (newsModuleSettings.OverrideOnlyFiltersPassedByQueryString && newsModuleSettings.FilterByCustomFields)
                    {
                        paramsGetEvents.FilterByCustomFields = true;
                    }
                    paramsGetEvents.OuterModuleID = outerModuleId;
                    paramsGetEvents.FilterByTagID = tagId;
                    paramsGetEvents.CategoryFilterType = categoryFilterType;
                    paramsGetEvents.ShowAllAuthors = showAllAuthors;
                    paramsGetEvents.EditOnlyAsOwner = newsModuleSettings.UserCanEditOnlyTheirArticles;
                    paramsGetEvents.UserCanApprove = userPermissions.ApproveArticles;
                    paramsGetEvents.FillterSettingsSource = newsModuleSettings.ArticlePMSource;
                    paramsGetEvents.FilterByDNNGroupID = dnnGroupId;
                    paramsGetEvents.FilterByDNNUserID = dnnUserId;
                    paramsGetEvents.IsSocialInstance = newsModuleSettings.IsSocialInstance;
                    paramsGetEvents.ItemsFrom = itemsFrom;
                    paramsGetEvents.ItemsTo = itemsTo;
                    paramsGetEvents.LocaleCode = this.strLocale;
                    paramsGetEvents.ModuleID = newsModuleSettings.ModuleID;
                    if (newsModuleSettings.OrderByCustomFieldID != null)
                    {
                        paramsGetEvents.OrderByCustomFieldID = newsModuleSettings.OrderByCustomFieldID;
                        paramsGetEvents.OrderByColumnName = string.Empty;
                        paramsGetEvents.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    else if (newsModuleSettings.OrderPosts.Contains("$$"))
                    {
                        // Unlike the articles branch, this branch has no separate case for an
                        // OrderPosts value with a single "$". Such a value reaches the final else
                        // and is passed through as the column name.
                        paramsGetEvents.OrderByColumnName = "$Random";
                        paramsGetEvents.OrderByDirection = string.Empty;
                    }
                    else if (String.IsNullOrEmpty(newsModuleSettings.OrderPosts))
                    {
                        paramsGetEvents.OrderByColumnName = "CreatedDate";
                        paramsGetEvents.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    else
                    {
                        // The column name comes straight from the module's OrderPosts setting.
                        paramsGetEvents.OrderByColumnName = newsModuleSettings.OrderPosts;
                        paramsGetEvents.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    paramsGetEvents.Perm_EditAllCategores = userPermissions.AddArticleToAll;
                    paramsGetEvents.Perm_ViewAllCategores = userPermissions.ShowAllCategories;
                    paramsGetEvents.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;
                    paramsGetEvents.HideUnlocalizedItems = String.IsNullOrEmpty(this.strLocale) ? false : onlyLocalized;
                    paramsGetEvents.DaylightSavingTime = this.DaylightSavingTime;
                    // Only two filter types change the date range. For any other value
                    // EventsDateRangeType and StartDate keep the defaults of Params_GetEvents.
                    if(eventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
                    {
                        if(eventsLimitByDays.HasValue)
                        {
                            // A caller-supplied day count takes precedence over the module
                            // setting. The start date is built from that count using the portal
                            // settings and the controller's time-zone offset.
                            paramsGetEvents.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                            paramsGetEvents.StartDate = DateTimeHelper.CreateStartDate(eventsLimitByDays.Value, this.objPortalSettings, this.timeZoneOffset);
                        }
                        else
                        {
                            // With no caller value, the module's PastEventsLimitDays setting
                            // supplies the day count for the same kind of start date.
                            paramsGetEvents.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                            paramsGetEvents.StartDate = DateTimeHelper.CreateStartDate(newsModuleSettings.PastEventsLimitDays, this.objPortalSettings, this.timeZoneOffset);
                        }
                    }
                    else if (eventsFilterType == EventsFilterType.ShowOnlyPastEvents)
                    {
                        // Past-only listing sets just the range type. No start date is computed
                        // here.
                        paramsGetEvents.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
                    }
                    paramsGetEvents.IsPortalSharing = newsModuleSettings.IsPortalSharing;
                    paramsGetEvents.QueryPermissionsPerArticles = newsModuleSettings.QueryPermissionsPerArticles;
                    paramsGetEvents.QueryModulePermissions = newsModuleSettings.QueryModulePermissions;

                    return NewsDataDB.GetEventsListData(paramsGetEvents, this.objPortalSettings);
                // The default branch handles mixed articles and events with the same ordering and
                // date-range rules as the events branch.
                default:
                    // Params_GetAllContent is built with the same portal and user context as the
                    // other two parameter types.
                    Params_GetAllContent paramsGetAllContent = new Params_GetAllContent(this.objPortalSettings, this.objCurrentUser);
                    if (newsModuleSettings.OverrideOnlyFiltersPassedByQueryString && newsModuleSettings.FilterByCustomFields)
                    {
                        paramsGetAllContent.FilterByCustomFields = true;
                    }
                    paramsGetAllContent.OuterModuleID = outerModuleId;
                    paramsGetAllContent.FilterByTagID = tagId;
                    paramsGetAllContent.CategoryFilterType = categoryFilterType;
                    paramsGetAllContent.ShowAllAuthors = showAllAuthors;
                    paramsGetAllContent.EditOnlyAsOwner = newsModuleSettings.UserCanEditOnlyTheirArticles;
                    paramsGetAllContent.UserCanApprove = userPermissions.ApproveArticles;
                    paramsGetAllContent.FillterSettingsSource = newsModuleSettings.ArticlePMSource;
                    paramsGetAllContent.FilterByDNNGroupID = dnnGroupId;
                    paramsGetAllContent.FilterByDNNUserID = dnnUserId;
                    paramsGetAllContent.IsSocialInstance = newsModuleSettings.IsSocialInstance;
                    paramsGetAllContent.ItemsFrom = itemsFrom;
                    paramsGetAllContent.ItemsTo = itemsTo;
                    paramsGetAllContent.LocaleCode = this.strLocale;
                    paramsGetAllContent.ModuleID = newsModuleSettings.ModuleID;
                    if (newsModuleSettings.OrderByCustomFieldID != null)
                    {
                        paramsGetAllContent.OrderByCustomFieldID = newsModuleSettings.OrderByCustomFieldID;
                        paramsGetAllContent.OrderByColumnName = string.Empty;
                        paramsGetAllContent.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    else if (newsModuleSettings.OrderPosts.Contains("$$"))
                    {
                        paramsGetAllContent.OrderByColumnName = "$Random";
                        paramsGetAllContent.OrderByDirection = string.Empty;
                    }
                    else if (String.IsNullOrEmpty(newsModuleSettings.OrderPosts))
                    {
                        paramsGetAllContent.OrderByColumnName = "CreatedDate";
                        paramsGetAllContent.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    else
                    {
                        paramsGetAllContent.OrderByColumnName = newsModuleSettings.OrderPosts;
                        paramsGetAllContent.OrderByDirection = newsModuleSettings.OrderPostsType;
                    }
                    paramsGetAllContent.Perm_EditAllCategores = userPermissions.AddArticleToAll;
                    paramsGetAllContent.Perm_ViewAllCategores = userPermissions.ShowAllCategories;
                    paramsGetAllContent.PermissionSettingsSource = newsModuleSettings.PermissionsPMSource;
                    paramsGetAllContent.HideUnlocalizedItems = String.IsNullOrEmpty(this.strLocale) ? false : onlyLocalized;
                    paramsGetAllContent.DaylightSavingTime = this.DaylightSavingTime;
                    // This repeats the event date-range rules, so a mixed list limits its events
                    // the same way the events list does.
                    if (eventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
                    {
                        if (eventsLimitByDays.HasValue)
                        {
                            paramsGetAllContent.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                            paramsGetAllContent.StartDate = DateTimeHelper.CreateStartDate(eventsLimitByDays.Value, this.objPortalSettings, this.timeZoneOffset);
                        }
                        else
                        {
                            paramsGetAllContent.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                            paramsGetAllContent.StartDate = DateTimeHelper.CreateStartDate(newsModuleSettings.PastEventsLimitDays, this.objPortalSettings, this.timeZoneOffset);
                        }
                    }
                    else if (eventsFilterType == EventsFilterType.ShowOnlyPastEvents)
                    {
                        paramsGetAllContent.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
                    }
                    paramsGetAllContent.IsPortalSharing = newsModuleSettings.IsPortalSharing;
                    paramsGetAllContent.QueryPermissionsPerArticles = newsModuleSettings.QueryPermissionsPerArticles;
                    paramsGetAllContent.QueryModulePermissions = newsModuleSettings.QueryModulePermissions;

                    // The mixed-content query returns the same NewsArticles type as the other two
                    // branches, so callers need not know which branch ran.
                    return NewsDataDB.GetAllContentListData(paramsGetAllContent, this.objPortalSettings);
            }
        }

        /// <summary>
        /// Convenience overload that applies no category filter by passing null as the category id.
        /// </summary>
        public List<AtricleTag> GetTags(TagCloudController.TagCloudSettings tagCloudSettings, int dnnUserId, int dnnGroupId)
        {
            return GetTags(tagCloudSettings, dnnUserId, dnnGroupId, null);
        }

        /// <summary>
        /// Builds tag-cloud query parameters from the cloud's own settings rather than from a news
        /// module's settings, then returns the tags NewsDataDB finds.
        /// </summary>
        public List<AtricleTag> GetTags(TagCloudController.TagCloudSettings tagCloudSettings, int dnnUserId, int dnnGroupId, int? categoryId)
        {
            Params_TagCloud paramsTagCloud = new Params_TagCloud(this.objPortalSettings, this.objCurrentUser);
            paramsTagCloud.TagModuleID = tagCloudSettings.ModuleID;
            paramsTagCloud.IsSocialInstance = tagCloudSettings.IsSocialInstance;
            // Zero or negative user and group ids mean "no filter", so the property is left unset
            // in those cases.
            if (dnnUserId > 0)
            {
                paramsTagCloud.FilterByDnnUserId = dnnUserId;
            }
            if(dnnGroupId > 0)
            {
                paramsTagCloud.FilterByDnnGroupId = dnnGroupId;
            }
            paramsTagCloud.LocaleCode = this.strLocale;
            // A category filter applies only for a positive id. Both null and 0 leave the cloud
            // unfiltered by category.
            if (categoryId.HasValue && categoryId.Value > 0)
            {
                paramsTagCloud.FilterByCategoryId = categoryId;
            }

            // The comparison is exact and case-sensitive. "A-Z" sorts by tag name, and any other
            // value, including "a-z" or null, sorts by article count with the most used tags
            // first.
            paramsTagCloud.OrderBy = tagCloudSettings.Sorting == "A-Z" ? "at.[Name]" : "[ArticleCount] DESC";
            // NumberOfTags caps how many rows the tag query returns.
            paramsTagCloud.RowCount = tagCloudSettings.NumberOfTags;

            // Source values other than 0, 1 or 2 match no case and leave the default
            // PermissionSettingsSource of Params_TagCloud in place.
            switch (tagCloudSettings.PermissionSource)
            {
                case 0:
                    paramsTagCloud.PermissionSettingsSource = ArticlePermissionsSource.None;
                    break;
                case 1:
                    paramsTagCloud.PermissionSettingsSource = ArticlePermissionsSource.Portal;
                    break;
                case 2:
                    paramsTagCloud.PermissionSettingsSource = ArticlePermissionsSource.Module;
                    // Module source needs a module id. Any non-zero id, negative ones included, is
                    // used as the permissions module, while 0 switches the source to portal
                    // permissions.
                    if (tagCloudSettings.PermissionSourceID != 0)
                        paramsTagCloud.PermissionsModuleID = tagCloudSettings.PermissionSourceID;
                    else
                        paramsTagCloud.PermissionSettingsSource = ArticlePermissionsSource.Portal;
                    break;
            }

            // The tag cloud's own settings decide the author and category scope, independent of
            // any news module.
            paramsTagCloud.ShowAllAuthors = tagCloudSettings.DisplayAllAuthors;
            // The category scope is stored as a plain number: 0 for all categories, 2 when child
            // categories are added automatically, and 1 for the selected categories only.
            if (tagCloudSettings.ShowAllCategories)
            {
                paramsTagCloud.CategoryFilterType = 0;
            }
            else if (tagCloudSettings.AutoAddChildCategories)
            {
                paramsTagCloud.CategoryFilterType = 2;
            }
            else
            {
                paramsTagCloud.CategoryFilterType = 1;
            }
            // True only when a locale is set and the setting asks to hide unlocalized items.
            paramsTagCloud.HideUnlocalizedItems = (!String.IsNullOrEmpty(this.strLocale) && tagCloudSettings.HideUnlocalizedItems);
            paramsTagCloud.FilterByArticles = tagCloudSettings.FilterByArticles;
            paramsTagCloud.FilterByEvents = tagCloudSettings.FilterByEvents;

            // FilterByArticles and FilterByEvents are both copied through unchanged, so the query
            // decides how a combination of the two flags is handled.
            return NewsDataDB.GetTags(paramsTagCloud);
        }

        /// <summary>
        /// Collects the next events for a calendar module. Unlike the tag-cloud parameters, this
        /// object is built empty and filled with portal, user and module ids explicitly. The
        /// optional iCal flag is passed through to the query.
        /// </summary>
        public List<UpcomingEvent> CalendarGetUpcomingEvents(int portalId, int moduleId, CalendarSettings calSettings, int dnnUserId, int dnnGroupId, int? filterCategoryId, bool IsIcalUpcomingOccurrences = false)
        {
            Params_CalendarUpcomingEvents paramsCUE = new Params_CalendarUpcomingEvents();
            paramsCUE.PortalId = portalId;
            // The id and admin flag of the current user let the query apply permissions without
            // the portal settings object.
            paramsCUE.UserId = this.objCurrentUser.UserID;
            paramsCUE.ModuleId = moduleId;
            // A user counts as admin when they are a host user or belong to the portal's
            // administrator role.
            paramsCUE.AdminOrSuperUser = this.objCurrentUser.IsSuperUser || this.objCurrentUser.IsInRole(this.objPortalSettings.AdministratorRoleName);
            paramsCUE.IsSocialInstance = calSettings.IsSocialInstance;
            if (dnnUserId > 0)
            {
                paramsCUE.FilterByDnnUserId = dnnUserId;
            }
            if (dnnGroupId > 0)
            {
                paramsCUE.FilterByDnnGroupId = dnnGroupId;
            }
            paramsCUE.LocaleCode = this.strLocale;
            // NumberOfEventsToShow limits how many upcoming events come back.
            paramsCUE.RowCount = calSettings.NumberOfEventsToShow;

            // Same mapping as in GetTags, except that module permissions need a positive
            // PermissionSourceID. Zero or a negative id falls back to portal permissions.
            switch (calSettings.PermissionSource)
            {
                case 0:
                    paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.None;
                    break;
                case 1:
                    paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
                case 2:
                    paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.Module;
                    if (calSettings.PermissionSourceID > 0)
                        paramsCUE.PermissionsModuleId = calSettings.PermissionSourceID;
                    else
                        paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
            }

            paramsCUE.ShowAllAuthors = calSettings.DisplayAllAuthors;
            // When all categories are shown, CategoryFilterType is not assigned and keeps the
            // default of Params_CalendarUpcomingEvents.
            if (!calSettings.ShowAllCategories)
            {
                if (calSettings.AutoAddChildCategories)
                {
                    paramsCUE.CategoryFilterType = CategoryFilterType.AutoSubCategoriesSelection;
                }
                else
                {
                    paramsCUE.CategoryFilterType = CategoryFilterType.Selection;
                }
            }
            paramsCUE.HideUnlocalizedItems = (!String.IsNullOrEmpty(this.strLocale) && calSettings.HideUnlocalizedItems);
            // A null category id leaves FilterCategoryId unassigned. Unlike GetTags, a value of 0
            // is still passed on here.
            if (filterCategoryId != null) paramsCUE.FilterCategoryId = filterCategoryId;

            paramsCUE.IsPortalSharing = calSettings.IsPortalSharing;

            // Both ids start at 0 and stay 0 when TryParse fails, so a part that is not numeric
            // yields 0 rather than an exception.
            int defaultLinkTabId = 0, defaultLinkModuleId = 0;
            // OpenEventDetails holds "tab:module". The text before the first colon is the tab id,
            // so "52:410" gives tab 52.
            int.TryParse(calSettings.OpenEventDetails.Substring(0, calSettings.OpenEventDetails.IndexOf(":")), out defaultLinkTabId);
            // The text after the first colon is the module id. For "52:410" this gives 410.
            // Further colons would stay in this part and make the parse fail, leaving 0.
            int.TryParse(calSettings.OpenEventDetails.Substring(calSettings.OpenEventDetails.IndexOf(":") + 1), out defaultLinkModuleId);
            paramsCUE.DefaultLinkTabId = defaultLinkTabId;
            paramsCUE.DefaultLinkModuleId = defaultLinkModuleId;

            // The flag is stored as received. Without it the default false is used.
            paramsCUE.IsIcalUpcomingOccurrences = IsIcalUpcomingOccurrences;

            // The call is fully qualified with the NewsDataDB namespace, and the portal settings
            // are passed beside the parameters.
            return EvriRen.Modules.LanraVexNews.NewsDataDB.CalendarGetUpcomingEvents(paramsCUE, this.objPortalSettings);
        }

        /// <summary>
        /// Builds the same parameters as CalendarGetUpcomingEvents, except that no row count or
        /// iCal flag is set, and asks NewsDataDB for a single date rather than a list. The result
        /// is nullable.
        /// </summary>
        public DateTime? CalendarGetLastUpcomingEvent(int portalId, int moduleId, CalendarSettings calSettings, int dnnUserId, int dnnGroupId, int? filterCategoryId)
        {
            Params_CalendarUpcomingEvents paramsCUE = new Params_CalendarUpcomingEvents();
            paramsCUE.PortalId = portalId;
            paramsCUE.UserId = this.objCurrentUser.UserID;
            paramsCUE.ModuleId = moduleId;
            paramsCUE.AdminOrSuperUser = this.objCurrentUser.IsSuperUser || this.objCurrentUser.IsInRole(this.objPortalSettings.AdministratorRoleName);
            paramsCUE.IsSocialInstance = calSettings.IsSocialInstance;
            if (dnnUserId > 0)
            {
                paramsCUE.FilterByDnnUserId = dnnUserId;
            }
            if (dnnGroupId > 0)
            {
                paramsCUE.FilterByDnnGroupId = dnnGroupId;
            }
            paramsCUE.LocaleCode = this.strLocale;

            // Same permission-source mapping as CalendarGetUpcomingEvents, including the portal
            // fallback when PermissionSourceID is not positive.
            switch (calSettings.PermissionSource)
            {
                case 0:
                    paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.None;
                    break;
                case 1:
                    paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
                case 2:
                    paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.Module;
                    if (calSettings.PermissionSourceID > 0)
                        paramsCUE.PermissionsModuleId = calSettings.PermissionSourceID;
                    else
                        paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
            }

            // Author and category scope follow the calendar settings exactly as in the other
            // calendar queries.
            paramsCUE.ShowAllAuthors = calSettings.DisplayAllAuthors;
            if (!calSettings.ShowAllCategories)
            {
                if (calSettings.AutoAddChildCategories)
                {
                    paramsCUE.CategoryFilterType = CategoryFilterType.AutoSubCategoriesSelection;
                }
                else
                {
                    paramsCUE.CategoryFilterType = CategoryFilterType.Selection;
                }
            }
            paramsCUE.HideUnlocalizedItems = (!String.IsNullOrEmpty(this.strLocale) && calSettings.HideUnlocalizedItems);
            if (filterCategoryId != null) paramsCUE.FilterCategoryId = filterCategoryId;

            paramsCUE.IsPortalSharing = calSettings.IsPortalSharing;

            // The same "tab:module" split of OpenEventDetails as in CalendarGetUpcomingEvents,
            // with 0 for any part that fails to parse.
            int defaultLinkTabId = 0, defaultLinkModuleId = 0;
            int.TryParse(calSettings.OpenEventDetails.Substring(0, calSettings.OpenEventDetails.IndexOf(":")), out defaultLinkTabId);
            int.TryParse(calSettings.OpenEventDetails.Substring(calSettings.OpenEventDetails.IndexOf(":") + 1), out defaultLinkModuleId);
            paramsCUE.DefaultLinkTabId = defaultLinkTabId;
            paramsCUE.DefaultLinkModuleId = defaultLinkModuleId;

            // Returns whatever date NewsDataDB yields for these filters.
            return EvriRen.Modules.LanraVexNews.NewsDataDB.CalendarGetLastUpcomingEvent(paramsCUE, this.objPortalSettings);
        }

        /// <summary>
        /// Another upcoming-events query that returns NewsArticles instead of a list of
        /// UpcomingEvent. It sets the daylight-saving flag, and it leaves out the default link ids
        /// and the iCal flag used by CalendarGetUpcomingEvents.
        /// </summary>
        public NewsArticles CalendarGetUpcomingEventsNEW(int portalId, int moduleId, CalendarSettings calSettings, int dnnUserId, int dnnGroupId, int? filterCategoryId)
        {
            Params_CalendarUpcomingEvents paramsCUE = new Params_CalendarUpcomingEvents();
            paramsCUE.PortalId = portalId;
            paramsCUE.UserId = this.objCurrentUser.UserID;
            paramsCUE.ModuleId = moduleId;
            paramsCUE.AdminOrSuperUser = this.objCurrentUser.IsSuperUser || this.objCurrentUser.IsInRole(this.objPortalSettings.AdministratorRoleName);
            paramsCUE.IsSocialInstance = calSettings.IsSocialInstance;
            if (dnnUserId > 0)
            {
                paramsCUE.FilterByDnnUserId = dnnUserId;
            }
            if (dnnGroupId > 0)
            {
                paramsCUE.FilterByDnnGroupId = dnnGroupId;
            }
            paramsCUE.LocaleCode = this.strLocale;
            paramsCUE.RowCount = calSettings.NumberOfEventsToShow;

            switch (calSettings.PermissionSource)
            {
                case 0:
                    paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.None;
                    break;
                case 1:
                    paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
                case 2:
                    paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.Module;
                    if (calSettings.PermissionSourceID > 0)
                        paramsCUE.PermissionsModuleId = calSettings.PermissionSourceID;
                    else
                        paramsCUE.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
            }

            paramsCUE.ShowAllAuthors = calSettings.DisplayAllAuthors;
            if (!calSettings.ShowAllCategories)
            {
                if (calSettings.AutoAddChildCategories)
                {
                    paramsCUE.CategoryFilterType = CategoryFilterType.AutoSubCategoriesSelection;
                }
                else
                {
                    paramsCUE.CategoryFilterType = CategoryFilterType.Selection;
                }
            }
            paramsCUE.HideUnlocalizedItems = (!String.IsNullOrEmpty(this.strLocale) && calSettings.HideUnlocalizedItems);
            if (filterCategoryId != null) paramsCUE.FilterCategoryId = filterCategoryId;

            // The controller's daylight-saving flag is passed here, as in the list queries of
            // DisplayListByTagId. The other calendar methods do not set it.
            paramsCUE.DaylightSavingTime = this.DaylightSavingTime;

            paramsCUE.IsPortalSharing = calSettings.IsPortalSharing;

            // The query receives the filled parameters plus the portal settings.
            return EvriRen.Modules.LanraVexNews.NewsDataDB.CalendarGetUpcomingEventsNEW(paramsCUE, this.objPortalSettings);
        }

        /// <summary>
        /// Builds the parameters for the calendar archive, which is returned as a list of
        /// ArticlesArchiveMonth, from the calendar's module id and filters.
        /// </summary>
        public List<ArticlesArchiveMonth> CalendarGetArchive(CalendarSettings calendarSettings, int dnnUserId, int dnnGroupId, int? filterCategoryId)
        {
            Params_CalendarArchive paramsCalendarArchive = new Params_CalendarArchive(this.objPortalSettings, this.objCurrentUser);
            paramsCalendarArchive.ModuleId = calendarSettings.ModuleID;
            paramsCalendarArchive.IsSocialInstance = calendarSettings.IsSocialInstance;
            if (dnnUserId > 0)
            {
                paramsCalendarArchive.FilterByDnnUserId = dnnUserId;
            }
            if (dnnGroupId > 0)
            {
                paramsCalendarArchive.FilterByDnnGroupId = dnnGroupId;
            }
            paramsCalendarArchive.LocaleCode = this.strLocale;

            // Computes the portal's current UTC offset by converting the present UTC time into the
            // portal time zone, so daylight saving in effect now is included. Hours keeps only the
            // hour part: +05:30 gives 5 and -03:00 gives -3.
            paramsCalendarArchive.DateTimeOffset = this.objPortalSettings.TimeZone.GetUtcOffset(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, this.objPortalSettings.TimeZone)).Hours;

            switch (calendarSettings.PermissionSource)
            {
                case 0:
                    paramsCalendarArchive.SatellitePermissionsSource = SatellitePermissionsSource.None;
                    break;
                case 1:
                    paramsCalendarArchive.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
                case 2:
                    paramsCalendarArchive.SatellitePermissionsSource = SatellitePermissionsSource.Module;
                    if (calendarSettings.PermissionSourceID > 0)
                        paramsCalendarArchive.PermissionsModuleId = calendarSettings.PermissionSourceID;
                    else
                        paramsCalendarArchive.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
            }

            paramsCalendarArchive.ShowAllAuthors = calendarSettings.DisplayAllAuthors;
            if (!calendarSettings.ShowAllCategories)
            {
                if (calendarSettings.AutoAddChildCategories)
                {
                    paramsCalendarArchive.CategoryFilterType = CategoryFilterType.AutoSubCategoriesSelection;
                }
                else
                {
                    paramsCalendarArchive.CategoryFilterType = CategoryFilterType.Selection;
                }
            }
            paramsCalendarArchive.HideUnlocalizedItems = (!String.IsNullOrEmpty(this.strLocale) && calendarSettings.HideUnlocalizedItems);
            // Both archive flags are copied as configured, so the query decides what happens when
            // both or neither are set.
            paramsCalendarArchive.OnlyArticles = calendarSettings.ArchiveOnlyArticles;
            paramsCalendarArchive.OnlyEvents = calendarSettings.ArchiveOnlyEvents;
            if (filterCategoryId != null) paramsCalendarArchive.FilterCategoryId = filterCategoryId;

            paramsCalendarArchive.IsPortalSharing = calendarSettings.IsPortalSharing;

            // Unlike the upcoming-events calls, no portal settings are passed alongside the
            // archive parameters.
            return NewsDataDB.CalendarGetArchive(paramsCalendarArchive);
        }

        /// <summary>
        /// Gathers the calendar items between the given dates. Separate ranges are kept for
        /// articles (fromDate to toDate) and events (eFromDate to eToDate). The calendar settings
        /// decide how events are matched and which content types appear, and forceOnlyArticles is
        /// passed on for the query to use.
        /// </summary>
        public List<CalendarArticle> GetCalendarData(CalendarSettings calendarSettings, DateTime fromDate, DateTime toDate, DateTime eFromDate, DateTime eToDate, int dnnUserId, int dnnGroupId, bool forceOnlyArticles, int? filterCategoryId)
        {
            Params_CalendarData paramsCalendarData = new Params_CalendarData(this.objPortalSettings, this.objCurrentUser);
            paramsCalendarData.ModuleId = calendarSettings.ModuleID;
            paramsCalendarData.IsSocialInstance = calendarSettings.IsSocialInstance;
            if (dnnUserId > 0)
            {
                paramsCalendarData.FilterByDnnUserId = dnnUserId;
            }
            if (dnnGroupId > 0)
            {
                paramsCalendarData.FilterByDnnGroupId = dnnGroupId;
            }
            paramsCalendarData.LocaleCode = this.strLocale;

            switch (calendarSettings.PermissionSource)
            {
                case 0:
                    paramsCalendarData.SatellitePermissionsSource = SatellitePermissionsSource.None;
                    break;
                case 1:
                    paramsCalendarData.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
                case 2:
                    paramsCalendarData.SatellitePermissionsSource = SatellitePermissionsSource.Module;
                    if (calendarSettings.PermissionSourceID > 0)
                        paramsCalendarData.PermissionsModuleId = calendarSettings.PermissionSourceID;
                    else
                        paramsCalendarData.SatellitePermissionsSource = SatellitePermissionsSource.Portal;
                    break;
            }

            paramsCalendarData.ShowAllAuthors = calendarSettings.DisplayAllAuthors;
            if (!calendarSettings.ShowAllCategories)
            {
                if (calendarSettings.AutoAddChildCategories)
                {
                    paramsCalendarData.CategoryFilterType = CategoryFilterType.AutoSubCategoriesSelection;
                }
                else
                {
                    paramsCalendarData.CategoryFilterType = CategoryFilterType.Selection;
                }
            }
            // Neither range is validated here, so reversed or empty ranges reach the query as
            // given.
            paramsCalendarData.FromDate = fromDate;
            paramsCalendarData.ToDate = toDate;
            // Event dates are filtered by their own range, independent of the article range above.
            paramsCalendarData.EventFromDate = eFromDate;
            paramsCalendarData.EventToDate = eToDate;
            // With both flags on, events match by start date or publish date. With only the
            // publish-date flag they match by publish date. In every other case, including both
            // flags off, they match by start date.
            if (calendarSettings.ShowEventsBypublishDate && calendarSettings.ShowEventsInCalendar)
            {
                paramsCalendarData.CalendarEventsWhereType = CalendarEventsWhereType.ByStartDateOrPublishDate;
            }
            else if (calendarSettings.ShowEventsBypublishDate)
            {
                paramsCalendarData.CalendarEventsWhereType = CalendarEventsWhereType.ByPublishDate;
            }
            else
            {
                paramsCalendarData.CalendarEventsWhereType = CalendarEventsWhereType.ByStartDate;
            }
            // All content is shown when articles are on together with either event flag. For
            // example, ShowArticlesInCalendar with ShowEventsBypublishDate and events otherwise
            // off still gives AllContent.
            if ((calendarSettings.ShowEventsInCalendar && calendarSettings.ShowArticlesInCalendar) ||
                (calendarSettings.ShowArticlesInCalendar && calendarSettings.ShowEventsBypublishDate))
            {
                paramsCalendarData.CalendarDisplayDataType = CalendarDisplayDataType.AllContent;
            }
            else if (calendarSettings.ShowEventsInCalendar || calendarSettings.ShowEventsBypublishDate)
            {
                // Events alone are shown when either event flag is on but articles are off.
                paramsCalendarData.CalendarDisplayDataType = CalendarDisplayDataType.Events;
            }
            else if (calendarSettings.ShowArticlesInCalendar)
            {
                // If no display flag is set at all, CalendarDisplayDataType is never assigned and
                // keeps the default of Params_CalendarData.
                paramsCalendarData.CalendarDisplayDataType = CalendarDisplayDataType.Articles;
            }
            paramsCalendarData.HideUnlocalizedItems = (!String.IsNullOrEmpty(this.strLocale) && calendarSettings.HideUnlocalizedItems);
            if (filterCategoryId != null) paramsCalendarData.FilterCategoryId = filterCategoryId;

            paramsCalendarData.IsPortalSharing = calendarSettings.IsPortalSharing;

            // DetailsModule uses the same "tab:module" form as OpenEventDetails, so "52:410"
            // yields tab 52 and module 410, and any part that fails to parse stays 0.
            int defaultLinkTabId = 0, defaultLinkModuleId = 0;
            int.TryParse(calendarSettings.DetailsModule.Substring(0, calendarSettings.DetailsModule.IndexOf(":")), out defaultLinkTabId);
            int.TryParse(calendarSettings.DetailsModule.Substring(calendarSettings.DetailsModule.IndexOf(":") + 1), out defaultLinkModuleId);
            paramsCalendarData.DefaultLinkTabId = defaultLinkTabId;
            paramsCalendarData.DefaultLinkModuleId = defaultLinkModuleId;

            // Stored as received so the query can restrict the result to articles.
            paramsCalendarData.ForceOnlyArticles = forceOnlyArticles;

            // Only the past-only setting is copied. Every other EventsFilterType leaves the
            // parameter at its default.
            if (calendarSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents) paramsCalendarData.EventsFilterType = calendarSettings.EventsFilterType;

            // The controller's time-zone offset goes to the query along with the portal settings.
            return NewsDataDB.GetCalendarDataDB(paramsCalendarData, this.objPortalSettings, this.timeZoneOffset);
        }

    }
}
