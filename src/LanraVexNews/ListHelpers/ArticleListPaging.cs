/*
 * Builds the HTML pager shown under a news article list. The constructor decides whether paging
 * applies and computes the page count. It reads the current page from the request only when the
 * request's module index matches this module, and rebuilds the other query parameters into
 * cleanQueryString. GetPagingHTML then emits a list of links, either every page or a sliding
 * window with First, Previous, Next and Last links. GetUrl builds each link's address by putting
 * the module and page parameters in front of that cleaned query string. Fields are filled only
 * when paging is enabled; otherwise GetPagingHTML returns an empty string, so the helpers never
 * run on an unset instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using System.Text;
using System.Web;

using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Url.FriendlyUrl;

namespace EvriRen.Modules.LanraVexNews.ListHelpers
{
    public sealed class ArticleListPaging
    {
        private readonly bool pagingEnabled;
        private readonly int currentPageIdx;
        private readonly int NumberOfPages;
        private readonly int ModuleId;
        private readonly bool useFriendlyUrls;
        private readonly int tabId;
        private readonly int portalId;
        private readonly NameValueCollection queryCollection;
        /// <summary>
        /// Holds the request's remaining parameters as URL-encoded key=value pairs joined by
        /// '&amp;'. It stays null when paging is disabled or no parameter survives the filter.
        /// </summary>
        public string cleanQueryString;
        private readonly string controlResxFile;
        private readonly SettingsController.NewsModuleSettings newsModuleSettings;

        public ArticleListPaging(NameValueCollection collection, int moduleId, SettingsController.NewsModuleSettings newsModuleSettings, int numOfArticles, bool useFriendlyUrls, int tabId, string tabName, int portalId, string controlResxFile)
        {
            this.pagingEnabled = true;
            this.currentPageIdx = 1;

            // Paging applies only when it is switched on and normal pagination is selected. Other
            // pagination types get no pager from this class.
            if (newsModuleSettings.ShowPaging == false || newsModuleSettings.MainNewsPaginationType != MainNewsPaginationType.NormalPagination)
            {
                this.pagingEnabled = false;
            }
            // Ceiling division of articles by posts per page. For example, 23 articles at 10 per
            // page give 23 % 10 = 3, so 23 / 10 + 1 = 3 pages, while 20 articles give exactly 2.
            this.NumberOfPages = numOfArticles % newsModuleSettings.NumberOfPosts == 0 ? numOfArticles / newsModuleSettings.NumberOfPosts : numOfArticles / newsModuleSettings.NumberOfPosts + 1;

            // A single page, or no articles at all, needs no pager, so paging is turned off even
            // when the settings enable it.
            if (NumberOfPages < 2)
            {
                this.pagingEnabled = false;
            }

            if (this.pagingEnabled)
            {
                this.ModuleId = moduleId;
                this.useFriendlyUrls = useFriendlyUrls;
                this.tabId = tabId;
                this.portalId = portalId;
                this.queryCollection = collection;
                this.controlResxFile = controlResxFile;
                this.newsModuleSettings = newsModuleSettings;

                // Copies every request parameter into cleanQueryString except module, tl, c, mi
                // and the tab name. Keys are compared in lower case, and spaces are removed from
                // the tab name first, so "Latest News" matches the key latestnews. Keys or values
                // flagged by StringHelpers.IsXSSAttack are dropped.
                foreach (string key in collection.Keys)
                {
                    if (key != null && key.ToLowerInvariant() != "module" && key.ToLowerInvariant() != "tl" && key.ToLowerInvariant() != "c" && key.ToLowerInvariant() != "mi" && !StringHelpers.IsXSSAttack(key) &&
                       key.ToLowerInvariant() != tabName.ToLowerInvariant().Replace(" ", ""))

                    {
                        var k = collection[key];
                        if (!StringHelpers.IsXSSAttack(k))
                        {
                            // Appending to the initially null string works because string
                            // concatenation treats null as empty. Each pair ends with '&', and the
                            // last one is trimmed below.
                            this.cleanQueryString += HttpContext.Current.Server.UrlEncode(key) + "=" + HttpContext.Current.Server.UrlEncode(k) + "&";
                        }
                    }
                }
                if (!string.IsNullOrEmpty(cleanQueryString) && cleanQueryString.Length > 1)
                {
                    this.cleanQueryString = this.cleanQueryString.Remove(this.cleanQueryString.Length - 1);
                }
                // The page index counts only when modn4lidx names this module, so several news
                // modules on one tab each keep their own page number.
                if (collection["modn4lidx"] != null && collection["articlepageidx"] != null)
                {
                    if (collection["modn4lidx"] == moduleId.ToString())
                    {
                        // TryParse writes 0 when the text is not a number, and the clamp below
                        // turns that into page 1.
                        Int32.TryParse(collection["articlepageidx"], out this.currentPageIdx);
                    }
                }

                if (this.currentPageIdx < 1)
                {
                    this.currentPageIdx = 1;
                }
            }
        }

        public string GetPagingHTML()
        {
            if (!pagingEnabled)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            sb.Append("<div class='clearfix'></div><ul class=\"dnnnews_pagination\">");



            // With fewer pages than the allowed number of links, every page is listed and no
            // First, Previous, Next or Last links are added. When the two counts are equal, the
            // windowed branch below is used.
            if (newsModuleSettings.NumberOfPagerLinks > NumberOfPages)
            {
                for (var i = 1; i <= NumberOfPages; i++)
                {
                    sb.Append("<li"+ GetActive(i) + "><a href='" + GetUrl(i) + "' title='" + string.Format(Localization.GetString("GoToPage.Text", controlResxFile), i) + "'>" + i + "</a></li>");
                }
            }
            else
            {
                var evenNumberOfLinks = newsModuleSettings.NumberOfPagerLinks % 2 == 0;
                // half marks where the current page sits inside the window. With 5 links, half is
                // 3, so the current page is the third link shown.
                var half = (newsModuleSettings.NumberOfPagerLinks / 2) + 1;

                if (this.currentPageIdx > 1)
                {
                    if (evenNumberOfLinks)
                    {
                        // Near the start, the window is pinned to pages 1 through
                        // NumberOfPagerLinks. For example, with 5 links and current page 3 the
                        // output is Prev, 1 to 5, Next and Last.
                        if (this.currentPageIdx <= half)
                        {
                            sb.Append(GetPrev(currentPageIdx));

                            for (var i = 1; i <= newsModuleSettings.NumberOfPagerLinks; i++)
                            {
                                sb.Append(GetNumber(i));
                            }

                            sb.Append(GetNextPage(currentPageIdx, NumberOfPages));
                            sb.Append(GetLast(NumberOfPages));
                        }
                        else
                        {

                            sb.Append(GetFirst());


                            int start; int end; int includeLast = 0;
                            // Near the end, the window is pinned to the last pages and no Last
                            // link is added. For example, with 10 pages, 5 links and current page
                            // 9, 10 - 3 + 1 = 8 is below 9, so pages 6 to 10 are shown.
                            if (NumberOfPages - half + 1 < currentPageIdx)
                            {
                                start = NumberOfPages - newsModuleSettings.NumberOfPagerLinks + 1;
                                end = NumberOfPages;

                            }
                            else
                            {
                                // Otherwise the window is centred on the current page. With 10
                                // pages, 5 links and current page 6, start = 6 - 3 + 1 = 4 and end
                                // = 5 + 4 - 1 = 8, followed by a Last link.
                                start = currentPageIdx - half + 1;
                                end = newsModuleSettings.NumberOfPagerLinks + start - 1;
                                includeLast = 1;
                            }

                            sb.Append(GetPrev(currentPageIdx));

                            for (var i = start; i <= end; i++)
                            {
                                sb.Append(GetNumber(i));
                            }

                            sb.Append(GetNextPage(currentPageIdx, NumberOfPages));
                            if (includeLast == 1)
                            {
                                sb.Append(GetLast(NumberOfPages));
                            }
                        }


                    }
                    else
                    {
                        // The odd link count runs the same steps as the even case above, with the
                        // same half and window arithmetic.
                        if (this.currentPageIdx <= half)
                        {
                            sb.Append(GetPrev(currentPageIdx));

                            for (var i = 1; i <= newsModuleSettings.NumberOfPagerLinks; i++)
                            {
                                sb.Append(GetNumber(i));
                            }

                            sb.Append(GetNextPage(currentPageIdx, NumberOfPages));
                            sb.Append(GetLast(NumberOfPages));
                        }
                        else
                        {
                            sb.Append(GetFirst());

                            var includeLast = 0;

                            int start; int end;
                            if (NumberOfPages - half + 1 < currentPageIdx)
                            {
                                start = NumberOfPages - newsModuleSettings.NumberOfPagerLinks + 1;
                                end = NumberOfPages;


                            }
                            else
                            {
                                start = currentPageIdx - half + 1;
                                end = newsModuleSettings.NumberOfPagerLinks + start - 1;
                                includeLast = 1;
                            }

                            sb.Append(GetPrev(currentPageIdx));

                            for (var i = start; i <= end; i++)
                            {
                                sb.Append(GetNumber(i));
                            }

                            sb.Append(GetNextPage(currentPageIdx, NumberOfPages));
                            if (includeLast == 1)
                            {
                                sb.Append(GetLast(NumberOfPages));
                            }
                        }
                    }



                }
                else
                {
                    // This branch is reached when the current page is 1, so it has no First or
                    // Previous link and simply shows pages 1 through NumberOfPagerLinks, then Next
                    // and Last.
                    for (var i = 1; i <= newsModuleSettings.NumberOfPagerLinks; i++)
                    {
                        sb.Append(GetNumber(i));
                    }

                    sb.Append(GetNextPage(currentPageIdx, NumberOfPages));
                    sb.Append(GetLast(NumberOfPages));
                }
            }

            sb.Append("</ul>");

            return sb.ToString();
        }

        private string GetNumber(int idx)
        {
            // Unlike the full-list branch, numbered links built here also carry the token from
            // GetCaIdx inside the anchor tag.
            return "<li" + GetActive(idx) + "><a" + GetCaIdx(idx) + " href='" + GetUrl(idx) + "' title='" + string.Format(Localization.GetString("GoToPage.Text", controlResxFile), idx) + "'>" + idx + "</a></li>";
        }

        private string GetFirst()
        {
            return "<li class='dnnnews_pagination_first'><a href='" + GetUrl(1) + "' title='" + Localization.GetString("First.Text", controlResxFile) + "'>" + Localization.GetString("First.Text", controlResxFile) + "</a></li>";
        }

        private string GetLast(int idx)
        {
            return "<li class='dnnnews_pagination_last'><a href='" + GetUrl(idx) + "' title='" + Localization.GetString("Last.Text", controlResxFile) + "'>" + Localization.GetString("Last.Text", controlResxFile) + "</a></li>";
        }

        private string GetNextPage(int currentPageNumber, int numOfPages)
        {
            // A Next link appears only when the current page is below the page count, so the last
            // page, or any index past it, gets nothing.
            if (currentPageNumber != numOfPages)
            {
                if (currentPageNumber < numOfPages)
                {
                    return "<li class='dnnnews_pagination_next'><a href='" + GetUrl(currentPageNumber + 1) + "' title='" + Localization.GetString("Next.Text", controlResxFile) + "'>" + Localization.GetString("Next.Text", controlResxFile) + "</a></li>";

                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        private string GetPrev(int currentPage)
        {
            // Previous links back one page, and page 1 gets nothing.
            if (currentPage > 1)
            {
                return "<li class='dnnnews_pagination_prev'><a href='" + GetUrl(currentPage - 1) + "' title='" + Localization.GetString("Previous.Text", controlResxFile) + "'>" + Localization.GetString("Previous.Text", controlResxFile) + "</a></li>";
            }
            else
            {
                return string.Empty;
            }
        }

        private string GetUrl(int idx)
        {
            // Results look like ?modn4lidx=42&articlepageidx=3&Tag=sport. When cleanQueryString is
            // null, the string simply ends with '&'.
            var qString = "?" + "modn4lidx=" + ModuleId + "&articlepageidx=" + idx + "&" + cleanQueryString;

            if (useFriendlyUrls)
            {
                // Friendly URLs are built from the tab object plus a path of the tab id followed
                // by the query string.
                return FriendlyUrlProvider.Instance().FriendlyUrl(new DotNetNuke.Entities.Tabs.TabController().GetTab(tabId, portalId, false), "/" + tabId.ToString() + qString);
            }
            else
            {
                // For standard URLs the query text is split into key=value parts, with empty parts
                // dropped, and passed to NavigateURL as extra parameters. The values were
                // URL-encoded, so any '?' or '&' inside them does not cause a split.
                return DotNetNuke.Common.Globals.NavigateURL(tabId, "", qString.Replace("?", "&").Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// The active page is decided from the raw request text, not from currentPageIdx. With no
        /// articlepageidx in the request, page 1 is active. When articlepageidx is present but
        /// modn4lidx is missing or names another module, no link is active.
        /// </summary>
        private string GetActive(int idx)
        {
            if (queryCollection["articlepageidx"] == null)
            {
                if (idx != 1)
                {
                    return "";
                }
                else
                {
                    return " class=\"dnnnews_active\" ";
                }
            }
            else
            {
                if (queryCollection["modn4lidx"] != null)
                {
                    if (queryCollection["modn4lidx"] == ModuleId.ToString())
                    {
                        if (queryCollection["articlepageidx"] == idx.ToString())
                        {
                            return " class=\"dnnnews_active\" ";
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
            }

            return "";
        }

        private string GetCaIdx(int idx)
        {
            // Returns " dnnnews_next " only for the link just before the page named in the
            // request. For example, with articlepageidx=4 the link for page 3 gets it. Every other
            // case yields an empty string.
            if (string.IsNullOrEmpty(queryCollection["articlepageidx"]) && idx == 2)
            {
                return "";
            }
            if (queryCollection["articlepageidx"] == (idx + 1).ToString())
            {
                return " dnnnews_next ";
            }
            if (queryCollection["articlepageidx"] == (idx - 1).ToString())
            {
                return "";
            }

            return "";
        }
    }
}
