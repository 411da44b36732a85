/*
 * Builds an HTML anchor for a category and caches it by category ID. The constructor works out the
 * target tab and module once from the module settings. GetCategoryFullLink then chooses among
 * three kinds of link. A category with no URL links to the details view, either through a friendly
 * URL or through NavigateURL. A numeric URL links to that tab, and any other URL becomes the href
 * after attribute encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common;
using DotNetNuke.Services.Url.FriendlyUrl;
using DotNetNuke.Entities.Tabs;

namespace EvriRen.Modules.LanraVexNews.Categories
{

    public sealed class CategoryLink
    {
        #region Constructor

        /// <summary>
        /// The settings OpenLinksInPage and OpenInTab are read as "-1" or "tab:module". For
        /// example, "57:412" gives tab 57 and module 412.
        /// </summary>
        public CategoryLink(PortalSettings portalSettings, SettingsController.NewsModuleSettings newsModuleSettings,
                            int ModuleId, int TabId, bool UseFriendlyUrls, string SocialParameters, string ContentFilterQueryString, Dictionary<string, string> diReplaceChar)
        {
            dictCategoryLinks = new Dictionary<int, string>();

            xNewsModuleSettings = newsModuleSettings;

            // "-1" means links open in the current module and tab; any other value is expected in
            // "tab:module" form, of which the tab and module parts are used here.
            if (newsModuleSettings.OpenLinksInPage == "-1")
            {
                CategoryDetailsModuleID = ModuleId;
                CategoryDetailsTabId = TabId;
            }
            else
            {
                // The details module ID is 100 whenever OpenLinksInPage is not "-1", unless the
                // module part of the setting is numeric.
                CategoryDetailsModuleID = 100;
                // With "57:abc" the module stays 100 and the tab is 57. With "abc", which has no
                // colon, the module is 100 and the tab is the current TabId.
                if (newsModuleSettings.OpenLinksInPage.Contains(':'))
                {
                    int parsedModuleId;
                    if (int.TryParse(newsModuleSettings.OpenLinksInPage.Substring(newsModuleSettings.OpenLinksInPage.IndexOf(':') + 1), out parsedModuleId))
                    {
                        CategoryDetailsModuleID = parsedModuleId;
                    }
                    // A failed TryParse writes 0 through out, so the fallback to the current TabId
                    // is needed to avoid linking to tab 0.
                    if (!int.TryParse(newsModuleSettings.OpenLinksInPage.Substring(0, newsModuleSettings.OpenLinksInPage.IndexOf(':')), out CategoryDetailsTabId))
                    {
                        CategoryDetailsTabId = TabId;
                    }
                }
                else
                {
                    CategoryDetailsTabId = TabId;
                }
            }

            // Unlike OpenLinksInPage, this setting is parsed with Convert.ToInt32. A value with no
            // colon makes Substring throw ArgumentOutOfRangeException, and a non-numeric part
            // throws FormatException.
            if (newsModuleSettings.OpenInTab != "-1")
            {
                TabIdToOpenIn = Convert.ToInt32(newsModuleSettings.OpenInTab.Substring(0, newsModuleSettings.OpenInTab.IndexOf(':')));

                ModuleIdToOpenIn = Convert.ToInt32(newsModuleSettings.OpenInTab.Substring(newsModuleSettings.OpenInTab.IndexOf(':') + 1));
            }
            else
            {
                TabIdToOpenIn = TabId;

                ModuleIdToOpenIn = ModuleId;
            }

            useFriendlyUrls = UseFriendlyUrls;
            portalId = portalSettings.PortalId;
            moduleId = ModuleId;
            tabId = TabId;
            socialParameters = SocialParameters;
            diCategoryReplaceChar = diReplaceChar;
            contentFilterQueryString = ContentFilterQueryString;
        }
        #endregion

        #region Private Properties

        private readonly int portalId;
        private readonly bool useFriendlyUrls;
        private readonly int moduleId;
        private readonly int tabId;
        private readonly string socialParameters;
        private readonly string contentFilterQueryString;
        private readonly int CategoryDetailsModuleID;
        private readonly int CategoryDetailsTabId;
        private readonly Dictionary<string, string> diCategoryReplaceChar;
        /// <summary>
        /// This holds the settings object itself, since ShowAllCategories and GetWhereToOpen are
        /// read on every uncached call.
        /// </summary>
        private SettingsController.NewsModuleSettings xNewsModuleSettings;
        /// <summary>
        /// The cache lives for the lifetime of this instance and is keyed only by category ID.
        /// </summary>
        private Dictionary<int, string> dictCategoryLinks;

        private readonly int TabIdToOpenIn;
        private readonly int ModuleIdToOpenIn;
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the full category link.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="showImage">if set to <c>true</c> [show image].</param>
        /// <param name="showImageTemplate">The show image template.</param>
        /// <returns></returns>
        public string GetCategoryFullLink(Article.Category category, bool showImage = false, string showImageTemplate = "")
        {
            // Because the key ignores showImage and showImageTemplate, later calls for the same ID
            // get the markup built on the first call, image or not.
            if (dictCategoryLinks.ContainsKey(category.Id))
            {
                return dictCategoryLinks[category.Id];
            }
            string categoryName = category.Name;
            // Color and name are encoded for HTML output, but the raw name still feeds the CSS
            // class and the URL slug.
            string color = System.Web.HttpUtility.HtmlAttributeEncode(category.Color);
            string categoryNameHtml = System.Web.HttpUtility.HtmlEncode(categoryName);
            string url = category.URL;
            string link = string.Empty;

            if (string.IsNullOrEmpty(url))
            {
                string categoryNameLink = categoryName;

                // Replacements run in dictionary enumeration order, and each one works on the
                // result of the previous ones. With a map of "&" to "and", "News & Events" becomes
                // "News and Events" before CleanNameForURLQuery.
                foreach (KeyValuePair<string, string> kvp in diCategoryReplaceChar)
                {
                    if (categoryNameLink.Contains(kvp.Key))
                    {
                        categoryNameLink = categoryNameLink.Replace(kvp.Key, kvp.Value);
                    }
                }

                categoryNameLink = StringHelpers.CleanNameForURLQuery(categoryNameLink);

                // With ShowAllCategories, every category links to the one details tab and module
                // fixed in the constructor. Otherwise GetWhereToOpen picks a target per category,
                // starting from the OpenInTab defaults.
                if (xNewsModuleSettings.ShowAllCategories)
                {
                    // For tab 57, module 412, category 9 and slug "sports", the path is
                    // "~/tabid/57/ArticleID/412/Cat/9/sports". The content filter string is
                    // inserted raw before "/Cat/".
                    if (useFriendlyUrls)
                    {
                        
                            // The friendly path places the social parameters after a "?" that
                            // follows the "/Cat/" path segments, so the order of these pieces
                            // shapes the final address.
                            link =
                      "<a href='" +
                      FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(CategoryDetailsTabId, portalId, false), "~/tabid/" + CategoryDetailsTabId + "/ArticleID/" + CategoryDetailsModuleID + contentFilterQueryString + "/Cat/" + category.Id + "/" + categoryNameLink + (string.IsNullOrEmpty(socialParameters) ? "" : "?" + socialParameters)) +
                      "' class='" + StringHelpers.CleanCssClassName(categoryName) + "' style='background-color:" + color + "' " + (showImage && string.IsNullOrEmpty(showImageTemplate) ? "" : "") + ">" + categoryNameHtml + (showImage ? showImageTemplate : "") + "</a>";
                    }
                    else
                    {
                        // NavigateURL takes each query pair as a separate argument, so the leading
                        // "?" is stripped from the content filter string.
                        link =
                        "<a href='" +
                        Globals.NavigateURL(CategoryDetailsTabId, "", "ArticleID=" + CategoryDetailsModuleID, string.IsNullOrEmpty(contentFilterQueryString) ? "" : contentFilterQueryString.Replace("?", ""), socialParameters, "Cat=" + category.Id, "CategoryName=" + categoryNameLink) +
                        "' class='" + StringHelpers.CleanCssClassName(categoryName) + "' style='background-color:" + color + "' " + ">" + categoryNameHtml + (showImage ? showImageTemplate : "") + "</a>";
                    }
                }
                else
                {
                    WhereToOpen objOpen;
                    // GetWhereToOpen receives the category ID, so different categories may resolve
                    // to different tabs and modules.
                    objOpen = xNewsModuleSettings.GetWhereToOpen(portalId, category.Id, TabIdToOpenIn, ModuleIdToOpenIn);
                    if (useFriendlyUrls)
                    {
                        link =
                    "<a href='" +
                    FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(objOpen.TabId, portalId, false), "~/tabid/" + objOpen.TabId + "/ArticleID/" + objOpen.ModuleId + contentFilterQueryString + "/Cat/" + category.Id + "/" + categoryNameLink + (string.IsNullOrEmpty(socialParameters) ? "" : "?" + socialParameters)) +
                    "' class='" + StringHelpers.CleanCssClassName(categoryName) + "' style='background-color:" + color + "' " + ">" + categoryNameHtml + (showImage ? showImageTemplate : "") + "</a>";
                    }
                    else
                    {
                        // This branch builds the same query pairs as the ShowAllCategories branch,
                        // but targets the tab and module returned by GetWhereToOpen.
                        link =
                        "<a href='" +
                        Globals.NavigateURL(objOpen.TabId, "", "ArticleID=" + objOpen.ModuleId, string.IsNullOrEmpty(contentFilterQueryString) ? "" : contentFilterQueryString.Replace("?", ""), socialParameters, "Cat=" + category.Id, "CategoryName=" + categoryNameLink) +
                        "' class='" + StringHelpers.CleanCssClassName(categoryName) + "' style='background-color:" + color + "' " + ">" + categoryNameHtml + (showImage ? showImageTemplate : "") + "</a>";
                    }
                }
            }
            else
            {
                int TabID = 0;
                //If url contains a number only, create a local link instead
                if (Int32.TryParse(url, out TabID))
                {
                    if (useFriendlyUrls)
                    {
                        // Numeric-URL links carry no ArticleID or Cat segments; they only open the
                        // tab with the filter and social parameters.
                        link = "<a href='" + FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabID, portalId, false), "~/tabid/" + TabID.ToString() + contentFilterQueryString + (string.IsNullOrEmpty(socialParameters) ? "" : "?" + socialParameters)) + "' class='" + StringHelpers.CleanCssClassName(categoryName) + "' style='background-color:" + color + "' " + ">" + categoryNameHtml + (showImage ? showImageTemplate : "") + "</a>";
                    }
                    else
                    {
                        // This non-friendly numeric branch writes no class or style attributes,
                        // unlike every other branch.
                        link = "<a href='" + Globals.NavigateURL(TabID, "", string.IsNullOrEmpty(contentFilterQueryString) ? "" : contentFilterQueryString.Replace("?", ""), socialParameters) + "' " + ">" + categoryNameHtml + (showImage ? showImageTemplate : "") + "</a>";
                    }
                }
                else
                {
                    // Any non-numeric URL, such as an absolute address, is written as the href
                    // after attribute encoding, with no friendly-URL processing.
                    link = "<a href='" + System.Web.HttpUtility.HtmlAttributeEncode(url) + "' class='" + StringHelpers.CleanCssClassName(categoryName) + "' style='background-color:" + color + "' " + ">" + categoryNameHtml + (showImage ? showImageTemplate : "") + "</a>";
                }
            }
            // Storing with the indexer means that even an empty result is cached for this ID.
            dictCategoryLinks[category.Id] = link;
            return link;
        }
        #endregion
    }
}
