/*
 * A session-aware HTTP handler that builds a paged list of news content. This part holds the
 * handler's request state as fields and exposes some of them under other property names. It reads
 * the list's category or tag filter from the query string, and it loads one page of articles,
 * events or both. The loader relies on NewsModuleSettings, permissions and the social ids being
 * set first. It writes contentLimitInfo as a side effect and logs failures instead of throwing
 * them.
 */
using System;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using System.Web.SessionState;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Categories;
using System.Collections.Generic;
using System.Web.Security;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.ListContent.Services
{
    public partial class GetContentList : HttpHandlerBase, IRequiresSessionState
    {
        private string mEditHtmlTemplate;
        private string mNoComponentsFound;
        private string masterTemplatePath;
        private string viewTypeFileName;
        private string mExtraWhere;
        private string mOrderBy;
        private int mMaxResults;
        /// <summary>
        /// Written by GetPaginatedArticles from the past-events settings; in some setting
        /// combinations it is left holding its earlier value.
        /// </summary>
        private string contentLimitInfo;
        private string tabNamesAndURLs;
        private bool mShowEditInstructions;
        private int mCategoryId;
        private int? optionalFilterId;
        private SettingsController settingsController;
        private int listModuleId;
        private string extraWhere;
        /// <summary>
        /// Zero means unset; GetPaginatedArticles tests the group id before the user id.
        /// </summary>
        private int socialGroupId;
        private int socialUserId;
        private string mActionString;
        private bool addLinksToDetailItems;
        private int pageIndex;
        private NewsControlType newsControlType;
        private SettingsController settings;
        private NewsControlType controlType;
        private int currentModuleId;
        private int portalTabModuleId;
        private int itemsFrom;
        private int articleId;
        private int eventId;
        private int iArticleId;
        private int? excludedRecurringId;
        private int EntryNumber;
        private string ShowDescriptionMode;
        private int? ci_TimeZoneID;
        private string currentCulture = string.Empty;
        private string extraParams = string.Empty;
        private string cacheKey;
        private bool cacheResult;
        private string baseUrl = string.Empty;
        /// <summary>
        /// Both image roots start as the same relative module folder, but they are separate fields
        /// and differ once either is reassigned.
        /// </summary>
        private string imagesRootRedirectPath = "DesktopModules/LanraVexNews/";
        private string imagesRootDisplayPath = "DesktopModules/LanraVexNews/";
        private string localResourceFile = string.Empty;
        private string requestFiltering = string.Empty;
        private string filterQuery = string.Empty;
        private string listOptions = string.Empty;
        private int filterCategoryId;
        private int filterTagId;
        private string appLocalResourcesFolder;
        private string contentListResourcesFolder;
        private string successResxFile;
        private string warningResxFile;
        private string errorResxFile;
        private string AkMYNiYbA5;
        private string OAGYe6urrS;
        private string RtIxUNngpd;
        private bool useFriendlyUrls;

        // The other files of this class name some of these fields differently.
        private int ItemsFrom { get => itemsFrom; set => itemsFrom = value; }
        /// <summary>
        /// Read-only and backed by iArticleId, not articleId; the two fields are independent and
        /// can hold different values.
        /// </summary>
        private int CurrentArticleId => iArticleId;
        private int? ExcludedRecurringId { get => excludedRecurringId; set => excludedRecurringId = value; }
        private string CultureName { get => currentCulture; set => currentCulture = value; }
        private string LocalResourceFile { get => localResourceFile; set => localResourceFile = value; }
                
        #region Properties

        /// <summary>
        /// Gets or sets the (portal) settings.
        /// </summary>
        /// <value>
        /// The NewsPortalSettings object.
        /// </value>
        private SettingsController.NewsPortalSettings NewsPortalSettings { get; set; }


        /// <summary>
        /// Gets or sets the module settings.
        /// </summary>
        /// <value>
        /// The NewsModuleSettings object.
        /// </value>
        private SettingsController.NewsModuleSettings NewsModuleSettings { get; set; }

        /// <summary>
        /// Passed unchanged to every DisplayList call in GetPaginatedArticles.
        /// </summary>
        private PermissionsController.Permissions permissions { get; set; }

        /// <summary>
        /// The list's category or tag filter: the request's "catid", else its "tagid", the ids
        /// that also key the cache.
        /// </summary>
        private void SetFilterBy(string filterBy)
        {
            // HttpContext.Current is null outside a web request, so calling this from a background
            // thread throws.
            var queryString = HttpContext.Current.Request.QueryString;
            // The tag id is read only when catid is absent or not an integer. For example,
            // ?catid=5&tagid=3 sets filterCategoryId to 5 and leaves filterTagId as it was, while
            // ?catid=x&tagid=3 sets filterCategoryId to 0 and filterTagId to 3.
            if (!int.TryParse(queryString["catid"], out filterCategoryId))
                int.TryParse(queryString["tagid"], out filterTagId);
        }

        #endregion
        /// <summary>
        /// Gets a page of articles, events or both, depending on the module settings.
        /// </summary>
        private void GetPaginatedArticles(NewsDataController LanraVexNewsController, ref NewsDataController.NewsArticles allArticles, ref int startRow, ref int pageSize)
        {
            // Any exception, including a null NewsModuleSettings, is caught below, so allArticles
            // keeps whatever the caller passed in.
            try
            {
                // When both flags are set, contentLimitInfo changes only for the "Unlimited"
                // limit; any other limit leaves the previous value in place.
                if (NewsModuleSettings.ShowArticles && NewsModuleSettings.ShowOnlyEvents)
                {
                    if (NewsModuleSettings.PastEventsLimit == "Unlimited")
                    {
                        contentLimitInfo = "PastEventsLimitTime"
                            + " " + NewsModuleSettings.PastEventsLimitDays;
                    }
                }
                else if (NewsModuleSettings.ShowOnlyEvents)
                {
                    if (NewsModuleSettings.PastEventsLimit == "Unlimited")
                    {
                        contentLimitInfo = "Fs59ThApwCv4tua6mRQbDgcA4enx" + " " + NewsModuleSettings.PastEventsLimitDays;
                    }
                    else
                    {
                        contentLimitInfo = "d5YCVNsfOaZW";
                    }
                }
                else
                {
                    contentLimitInfo = "GS4337bTw1D8";
                }
                // Choice of query: articles only when ShowArticles is true and ShowOnlyEvents is
                // false, events only for the reverse, and all content when both flags are true or
                // both are false. Each query asks for the inclusive row range startRow to startRow
                // + pageSize - 1; for example, startRow 11 with pageSize 10 gives rows 11 to 20.
                // The ref parameters are read here but never changed.
                if (NewsModuleSettings.ShowArticles && !NewsModuleSettings.ShowOnlyEvents)
                {
                    // In a social instance the user id goes in the second-to-last argument and the
                    // group id in the last. The group id takes precedence when both are set. If
                    // both are zero, no query runs and allArticles is left unchanged.
                    if (NewsModuleSettings.IsSocialInstance) { 
                    if (socialGroupId != 0)
                        allArticles = LanraVexNewsController.DisplayListOnlyArticles(portalSettings.PortalId, NewsModuleSettings, permissions, startRow, startRow + pageSize - 1, 0, socialGroupId);
                    else if (socialUserId != 0)
                        allArticles = LanraVexNewsController.DisplayListOnlyArticles(portalSettings.PortalId, NewsModuleSettings, permissions, startRow, startRow + pageSize - 1, socialUserId, 0);
                    }else allArticles = LanraVexNewsController.DisplayListOnlyArticles(portalSettings.PortalId, NewsModuleSettings, permissions, startRow, startRow + pageSize - 1, 0, 0);
                }
                else if (!NewsModuleSettings.ShowArticles && NewsModuleSettings.ShowOnlyEvents)
                {
                    if (NewsModuleSettings.IsSocialInstance) { 
                    if (socialGroupId != 0)
                        allArticles = LanraVexNewsController.DisplayListOnlyEvents(portalSettings.PortalId, NewsModuleSettings, permissions, startRow, startRow + pageSize - 1, 0, socialGroupId);
                    else if (socialUserId != 0)
                        allArticles = LanraVexNewsController.DisplayListOnlyEvents(portalSettings.PortalId, NewsModuleSettings, permissions, startRow, startRow + pageSize - 1, socialUserId, 0);
                    }
                    else  allArticles = LanraVexNewsController.DisplayListOnlyEvents(portalSettings.PortalId, NewsModuleSettings, permissions, startRow, startRow + pageSize - 1, 0, 0);
                }
                else
                    if (NewsModuleSettings.IsSocialInstance)
                {
                    if (socialGroupId != 0)
                        allArticles = LanraVexNewsController.DisplayListAllContent(portalSettings.PortalId, NewsModuleSettings, permissions, startRow, startRow + pageSize - 1, 0, socialGroupId);
                    else if (socialUserId != 0)
                        allArticles = LanraVexNewsController.DisplayListAllContent(portalSettings.PortalId, NewsModuleSettings, permissions, startRow, startRow + pageSize - 1, socialUserId, 0);
                }
                else allArticles = LanraVexNewsController.DisplayListAllContent(portalSettings.PortalId, NewsModuleSettings, permissions, startRow, startRow + pageSize - 1, 0, 0);
                    

            }
            catch (Exception exc)
            {
                // module failed to load
                DataAccess.LogMessage("Error - " + exc.Message + " - Inner exception - " + exc.InnerException + " - Stack trace - ",
                   "Kg80V1IW25En",
                   userInfo.UserID, tabId, portalSettings);
            }
        }
    }
}
