/*
 * Handles an AJAX request for one page of news articles and returns the rendered HTML as JSON. It
 * checks the request in stages: paging values, optional settings module, portal and module
 * settings, permissions, control type and article or event context. Each failed stage logs, writes
 * a message and ends the request. It then either reuses a cached response for simple early pages
 * or loads articles for the chosen control type. The articles are rendered through an article-list
 * template, with an optional secondary list. A "load more" label and remaining count are attached,
 * and the result is cached when it was eligible.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexNews.BannersModuleIntegration;
using EvriRen.Modules.LanraVexNews.ListHelpers;
using EvriRen.Modules.LanraVexNews.Tokens;
using EvriRen.Modules.LanraVexNews.Widgets.LatestArticles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace EvriRen.Modules.LanraVexNews.ListContent.Services
{
    public partial class GetContentList : LanraVexnews.Library.HttpHandlerBase, IRequiresSessionState
    {
        /// <summary>
        /// Runs the whole request in one try block. Each early exit calls CompleteContext itself
        /// before returning, and the normal and exception paths reach the single CompleteContext at
        /// the end.
        /// </summary>
        protected override void Process_Request(HttpContext context)
        {
            try
            {
                // Set before any validation, so every response written below carries this content
                // type.
                context.Response.ContentType = "application/json";
                if (!validBaseParameters)
                {
                    // The only rejection that sets a status code before the 200 set further down.
                    context.Response.StatusCode = 400;
                    DataAccess.LogMessage("VVVUkFlHVl9HWSkTLhyUFzI0Ixt1Kig6HS4pFC50LCguJ38zPi41DzQhLhhxMCQkNSM+DBpcUVY7NCcLcBYhH3UTPCMLNSQJDy43Glc6Ix1wLh8UXDc8eGccG30MBGkJOyU0cBckPXsvPSIBWgtVNw==", "LanraVexsimpleForum", 1, 1, new PortalSettings());
                    context.Response.Write("ABYVGxcIBBsOBQ8fDCIID1cbHwcJNFcRBxYXLAgdBDoWUxIQGisCHy46Gg8SAg==");
                    CompleteContext(context);
                    return;
                }

                var moduleIdString = context.Request["QUlNFkhLTBFCQVc="];
                currentModuleId = moduleId;

                // The conditions short-circuit: if the offset fails to parse, the page size is
                // never read. The module id string is only checked for presence here; it is later
                // passed through to the per-article renderer.
                if (!int.TryParse(context.Request["QBAeIBUf"], out itemsFrom) || !int.TryParse(context.Request["QBAeHxQAHzU="], out var numberOfItemsPerPage) || moduleIdString == null)
                {
                    DataAccess.LogMessage("QVYEMTsAKn0JfSx0A0BZUQIJDA==", "LanraVexsimpleForum", 1, 1, portalSettings);
                    context.Response.Write("VlEnESotOT8WEitVPyMSQF5SCyRRLykxLClZUR4=jvGKXDJBo3");
                    CompleteContext(context);
                    return;
                }

                // By default settings are read for the requesting module. A numeric PTM value
                // switches the settings source to another module, and a non-numeric one rejects
                // the request.
                portalTabModuleId = currentModuleId;

                if (context.Request["PTM"] != null)
                {
                    if (!int.TryParse(context.Request["PTM"], out var portalTabModuleIdTemp))
                    {
                        DataAccess.LogMessage("Invalid PTM found", "LanraVexsimpleForum", 1, 1, portalSettings);
                        context.Response.Write("Invalid PTM found");
                        CompleteContext(context);
                        return;
                    }
                    else
                    {
                        portalTabModuleId = portalTabModuleIdTemp;
                    }
                }

                // Module settings are looked up inside the portal settings, so the portal lookup
                // has to succeed first.
                NewsPortalSettings = settings.GetPortalSettings(portalId);
                if (NewsPortalSettings == null)
                {
                    DataAccess.LogMessage("Invalid newsPortalSettings found", "LanraVexsimpleForum", 1, 1, portalSettings);
                    context.Response.Write("RUMkOSgGPG0jSzBnKFYzFzo0Fg==");
                    CompleteContext(context);
                    return;
                }
                NewsModuleSettings = settings.GetModuleSettings(NewsPortalSettings, portalTabModuleId);
                if (NewsModuleSettings == null)
                {
                    DataAccess.LogMessage("Invalid NewsModuleSettings found", "LanraVexsimpleForum", 1, 1, portalSettings);
                    context.Response.Write("Invalid NewsModuleSettings found");
                    CompleteContext(context);
                    return;
                }

                var permissionsController = new PermissionsController();
                // Computed once for the current user and module settings, then handed to every
                // ArticleList built below.
                permissions = permissionsController.GetPermissions(portalSettings, userInfo, NewsModuleSettings);

                // An expiry of -1 minutes makes browsers treat the response as already stale.
                context.Response.Expires = -1;
                context.Response.StatusCode = 200;

                string appPath = context.Request.ApplicationPath;

                // A site at the web root has an application path of "/" and length 1, so it is
                // used as is; "/site" becomes "/site/", and both image paths are then prefixed
                // with it.
                if (appPath.Length > 1)
                {
                    appPath += "/";
                }

                imagesRootRedirectPath = appPath + imagesRootRedirectPath;
                imagesRootDisplayPath = appPath + imagesRootDisplayPath;

                // An explicit control type in the request takes priority, and an unknown value is
                // rejected. Without one, only the matching module display setting selects Catalog;
                // otherwise controlType keeps its prior value.
                if (context.Request["QBAeHx8RDjM8OGU="] != null)
                {
                    if (context.Request["QBAeHx8RDjM8OGU="] == "VlAnBgwWLCoRFisQESUABCwfAA8XFStWEB0sAAsaGwo2ExgxFzdWXUExFRA2XlECWBdJVlUTEB4jLg8yEh4mCQYMLwAGWDYKHQUMBjIXMkBqdwchDSx8IxEfBl5C")
                    {
                        controlType = NewsControlType.LatestArticles;
                    }
                    else if (context.Request["QBAeHx8RDjM8OGU="] == "ContentBlocks")
                    {
                        controlType = NewsControlType.ContentBlocks;
                    }
                    else
                    {
                        DataAccess.LogMessage("Invalid control type found", "LanraVexsimpleForum", 1, 1, portalSettings);
                        context.Response.Write("Invalid control type found");
                        CompleteContext(context);
                        return;
                    }
                }
                else if (NewsModuleSettings.ArticleDisplayControl == "VlAnNToeI0g0ISsPCWVuB3YrDVoBKxkO4IifqLOw61wcCxskRyRur9Srqq2Gs7ezkpe4rbuk4ZqEuQsBGQJJQyMIBw1dKE9WIRo8TycBJD9XC0cLAilgLzsDcXM=")
                {
                    controlType = NewsControlType.Catalog;
                }

                // A social instance must name an article (A) or event (P) and is rejected without
                // one; other instances treat both as optional. A is tried first, so with both
                // present only A is used, for example "?A=42".
                if (NewsModuleSettings.IsSocialInstance)
                {
                    if (context.Request.QueryString["A"] != null && int.TryParse(context.Request.QueryString["A"], out articleId))
                    {
                        extraParams = "?A=" + articleId.ToString();
                    }
                    else if (context.Request.QueryString["P"] != null && int.TryParse(context.Request.QueryString["P"], out eventId))
                    {
                        extraParams = "?P=" + eventId.ToString();
                    }
                    else
                    {
                        DataAccess.LogMessage("Invalid request of SBCNP-M", "LanraVexsimpleForum", 1, 1, portalSettings);
                        context.Response.Write("Invalid request of SBCNP-M");
                        CompleteContext(context);
                        return;
                    }
                }
                else if (context.Request.QueryString["A"] != null && int.TryParse(context.Request.QueryString["A"], out articleId))
                {
                    extraParams = "?A=" + articleId.ToString();
                }
                else if (context.Request.QueryString["P"] != null && int.TryParse(context.Request.QueryString["P"], out eventId))
                {
                    extraParams = "?P=" + eventId.ToString();
                }

                string filterBy = context.Request["Uk03RRQzIyc9WF0An6bHpwABBgKtqKKfq4Cwp6m224m96Zrw4Yn8skgcCQ=="];
                // Applied before the cache lookup, so the filter state is in place for both the
                // cached and the freshly rendered paths.
                SetFilterBy(filterBy);

                ResponsMeta responseMeta = null;
                int itemsRemaining = 0;

                // Caching is skipped for random ordering (NEWID() in the sort) and for social
                // instances. It applies when permissions are not queried per module or article, or
                // when the user is anonymous (UserID -1).
                if (!NewsModuleSettings.OrderPosts.Contains("NEWID()") && !NewsModuleSettings.IsSocialInstance)
                {
                    if (!NewsModuleSettings.QueryModulePermissions && !NewsModuleSettings.QueryPermissionsPerArticles || userInfo.UserID == -1)
                    {
                        var queryString = context.Request.QueryString;
                        // Only early pages without search or date-range parameters are cached.
                        // Integer division turns the offset into a page number, for example
                        // StaringArticle 0, itemsFrom 20 and 10 per page gives 0 + 2 = 2, which is
                        // below 11.
                        if (NewsModuleSettings.StaringArticle + itemsFrom / numberOfItemsPerPage < 11 && queryString["search"] == null && queryString["from"] == null && queryString["to"] == null)
                        {
                            // The key carries every value that changes the output (portal,
                            // settings module, module, offset, page size, culture and article or
                            // event context), so distinct requests never share a cache entry.
                            cacheKey = "GetContentList" + portalId + "_PTM" + portalTabModuleId + "_MID" + moduleId + "_From" + itemsFrom + "_Count" + numberOfItemsPerPage + "_" + currentCulture + "_Ctx" + extraParams;

                            // Built once but appended only in the category, tag, author, username
                            // and group branches; the uid and groupid branches leave it out.
                            string dateSuffix = "_Archive" + queryString["archive"] + "_Year" + queryString["year"] + "_Month" + queryString["month"] + "_Day" + queryString["day"];
                            int parsedId = 0;

                            // Category and tag are mutually exclusive, but the author/user/group
                            // chain below is independent, so both can extend the key. For example
                            // catid=5&category=news appends
                            // "_CatId5_Catnews_Archive_Year_Month_Day" when no date values are
                            // given.
                            if (queryString["catid"] != null && int.TryParse(queryString["catid"], out parsedId))
                            {
                                cacheKey = cacheKey + "_CatId" + parsedId + "_Cat" + queryString["category"] + dateSuffix;
                            }
                            else if (queryString["tagid"] != null && int.TryParse(queryString["tagid"], out parsedId))
                            {
                                cacheKey = cacheKey + "_TagId" + parsedId + "_Tag" + queryString["tag"] + dateSuffix;
                            }

                            if (queryString["author"] != null)
                            {
                                cacheKey = cacheKey + "_Author" + queryString["author"] + "_Cat" + queryString["category"] + "_Tag" + queryString["tag"] + dateSuffix;
                            }
                            else if (queryString["username"] != null)
                            {
                                cacheKey = cacheKey + "_User" + queryString["username"] + "_Cat" + queryString["category"] + "_Tag" + queryString["tag"] + dateSuffix;
                            }
                            else if (queryString["group"] != null)
                            {
                                cacheKey = cacheKey + "_Group" + queryString["group"] + "_Cat" + queryString["category"] + "_Tag" + queryString["tag"] + dateSuffix;
                            }
                            else if (queryString["uid"] != null && int.TryParse(queryString["uid"], out parsedId))
                            {
                                cacheKey = cacheKey + "_UserId" + parsedId;
                            }
                            else if (queryString["groupid"] != null && int.TryParse(queryString["groupid"], out parsedId))
                            {
                                cacheKey = cacheKey + "_GroupId" + parsedId;
                            }

                            // A hit skips rendering entirely and the cached object is serialized
                            // as is.
                            responseMeta = DataCache.GetCache(cacheKey) as ResponsMeta;
                            if (responseMeta == null)
                            {
                                // Marks that this request may store its result; the flag is
                                // checked only after a non-empty response has been built.
                                cacheResult = true;
                            }
                        }
                    }
                }

                if (responseMeta == null)
                {
                    CalculateListArticlesFromTo listFromTo = null;
                    NewsDataController.NewsArticles articles = null;
                    bool hasExtraItems = false;
                    string templatePath = null;
                    UrlMeta urlMeta = null;

                    // Only these cases set a template path. For any other control type
                    // templatePath stays null, so the request ends at the template check below
                    // before listFromTo or articles are used.
                    switch (controlType)
                    {
                        case NewsControlType.View:
                        case NewsControlType.Catalog:
                            // The path is lowercased after mapping, so the existence check and
                            // read use the lowercased form.
                            templatePath = HttpContext.Current.Server.MapPath("~/DesktopModules/LanraVexNews/Templates/" + NewsModuleSettings.TemplatesFolder + "/ArticleList/" + NewsModuleSettings.ArticleListTheme).ToLower();
                            urlMeta = new UrlMeta(tabId, portalTabModuleId);
                            listFromTo = new CalculateListArticlesFromTo(portalTabModuleId, context.Request.QueryString, NewsModuleSettings);
                            // Page size and the extra-items flag are passed by reference, so the
                            // loader can change the values used for trimming, paging and the
                            // action text below.
                            articles = GetNewsContentList(context.Request, listFromTo, ref numberOfItemsPerPage, ref hasExtraItems);
                            break;
                        case NewsControlType.LatestArticles:
                            LatestArticlesSettings latestArticlesSettings = new LatestArticlesController().GetSettings(portalId, currentModuleId);
                            if (latestArticlesSettings == null)
                            {
                                DataAccess.LogMessage("Invalid LatestArticlesSettings found", "LanraVexsimpleForum", 1, 1, portalSettings);
                                context.Response.Write("Invalid LatestArticlesSettings found");
                                CompleteContext(context);
                                return;
                            }
                            // From here on NewsModuleSettings holds a clone built from the
                            // latest-articles settings, and that clone is what the renderer and
                            // token options below see.
                            NewsModuleSettings = settings.GetDummyNewsModuleSettingsClone(portalId, currentModuleId, latestArticlesSettings, NewsModuleSettings);
                            urlMeta = new UrlMeta(latestArticlesSettings.OpenInTabId, latestArticlesSettings.OpenInModuleId);
                            templatePath = HttpContext.Current.Server.MapPath("~/DesktopModules/LanraVexNews/Templates/" + latestArticlesSettings.TemplatesFolder + "/ArticleList/" + latestArticlesSettings.HtmlTemplate).ToLower();
                            listFromTo = new CalculateListArticlesFromTo(latestArticlesSettings.ModuleId, context.Request.QueryString, latestArticlesSettings);
                            articles = ProcessArticles(listFromTo, latestArticlesSettings.CommonModuleParameters, ref numberOfItemsPerPage, latestArticlesSettings);
                            break;
                    }

                    if (string.IsNullOrEmpty(templatePath) || !System.IO.File.Exists(templatePath))
                    {
                        context.Response.Write("Template not found");
                        CompleteContext(context);
                        return;
                    }

                    string template = FileHelper.ReadFile(templatePath);
                    // Query-string expressions in the template are resolved once, before any
                    // article is rendered.
                    template = TokenReplace.QueryStringExpressionReplacer(template, context.Request.QueryString);
                    var listHtml = new StringBuilder();

                    if (articles.listArticle.Count > 0)
                    {
                        // When the loader fetched extra items and has more than one beyond a page,
                        // one item is taken from the front and one from the end. The front item is
                        // chosen by the first matching predicate, or by position 0. For example 12
                        // items with 10 per page gives 11 > 10, and removing two leaves 10.
                        if (hasExtraItems && articles.listArticle.Count - 1 > numberOfItemsPerPage)
                        {
                            if (excludedRecurringId.HasValue && articles.listArticle.Any(IsListToDisplay))
                            {
                                articles.listArticle.Remove(articles.listArticle.FirstOrDefault(IsListToRemove));
                                articles.listArticle.RemoveAt(articles.listArticle.Count - 1);
                            }
                            else if (articles.listArticle.Any(PreExReg))
                            {
                                articles.listArticle.Remove(articles.listArticle.FirstOrDefault(SimpleClone));
                                articles.listArticle.RemoveAt(articles.listArticle.Count - 1);
                            }
                            else
                            {
                                articles.listArticle.RemoveAt(0);
                                articles.listArticle.RemoveAt(articles.listArticle.Count - 1);
                            }
                        }

                        int index = 0;
                        // One renderer serves the whole list. It gets the final article count
                        // after trimming and the running index, so position-dependent template
                        // output follows the rendered order.
                        var articleList = new ArticleList(context.Request, portalSettings, userInfo, NewsPortalSettings, NewsModuleSettings, permissions, urlMeta, new RequestControlMeta(controlType, tabId, portalTabModuleId, NewsModuleSettings.ShowAllCategories), NewsModuleSettings.TokenAnalizerOptions(), baseUrl, imagesRootRedirectPath, articles.listArticle.Count, currentCulture, extraParams, requestFiltering, filterQuery, localResourceFile, listOptions, false, template);
                        foreach (Article article in articles.listArticle)
                        {
                            try
                            {
                                listHtml.Append(articleList.GetHTMLDisplayListBySettings(article, index, userInfo, moduleIdString, portalSettings, false));
                                index++;
                            }
                            catch (Exception ex)
                            {
                                // A failing article writes an error fragment straight to the
                                // response and is logged, and rendering continues. Its index is
                                // not consumed, so the next article takes that position.
                                context.Response.Write("<div class=\"error\">" + ex.Message + "</div>");
                                DataAccess.LogException(ex, "GetContentList", 1, portalSettings);
                            }
                        }

                        var secondaryListHtml = new StringBuilder();
                        // The secondary list is rendered only if the template has both markers
                        // with the end marker after the start. The end is searched from the start
                        // position, so a lone end marker before the start does not count.
                        int secondaryStart = articleList._HtmlTemplate.IndexOf("[SECONDARY_LIST_START]");
                        if (secondaryStart != -1 && articleList._HtmlTemplate.IndexOf("[SECONDARY_LIST_END]", secondaryStart) > secondaryStart)
                        {
                            // The second renderer differs in its trailing flag and in using the
                            // current module id, not the settings module id, in its control meta.
                            // It renders the same trimmed article list again, and errors are not
                            // caught per article here.
                            articleList = new ArticleList(context.Request, portalSettings, userInfo, NewsPortalSettings, NewsModuleSettings, permissions, urlMeta, new RequestControlMeta(controlType, tabId, currentModuleId, NewsModuleSettings.ShowAllCategories), NewsModuleSettings.TokenAnalizerOptions(), baseUrl, imagesRootRedirectPath, articles.listArticle.Count, currentCulture, extraParams, requestFiltering, filterQuery, localResourceFile, listOptions, true, template);
                            int secondaryIndex = 0;
                            foreach (Article article in articles.listArticle)
                            {
                                secondaryListHtml.Append(articleList.GetHTMLDisplayListBySettings(article, secondaryIndex, userInfo, moduleIdString, portalSettings, false));
                                secondaryIndex++;
                            }
                        }

                        // If every article failed to render, no response object is built and the
                        // request falls through to the 204 branch.
                        if (listHtml.Length > 0)
                        {
                            // The paging total is capped at the total computed by the range
                            // calculator, so the remaining count never goes past it.
                            if (articles.AllItemsCountForPageing > listFromTo.TotalNumberOfItems)
                            {
                                articles.AllItemsCountForPageing = listFromTo.TotalNumberOfItems;
                            }
                            if (articles.AllItemsCountForPageing >= itemsFrom + numberOfItemsPerPage)
                            {
                                // Example: 50 items, itemsFrom 1 and 10 per page; 50 >= 11, so
                                // remaining = 50 - (1 + 10 - 1) = 40. With fewer items than that
                                // threshold, itemsRemaining stays 0.
                                itemsRemaining = articles.AllItemsCountForPageing - (itemsFrom + numberOfItemsPerPage - 1);
                            }

                            string actionText;
                            // The "next" text is used while more than one page remains; otherwise
                            // the "last" text applies. Each falls back to a built-in English
                            // string when no localized resource exists.
                            if (itemsRemaining > numberOfItemsPerPage)
                            {
                                actionText = Localization.GetString("LoadMoreNext.Text", localResourceFile);
                                if (actionText == null)
                                {
                                    actionText = "Load next {1} ({0} remaining)";
                                }
                            }
                            else
                            {
                                actionText = Localization.GetString("LoadMoreLast.Text", localResourceFile);
                                if (actionText == null)
                                {
                                    actionText = "Load remaining {0}";
                                }
                            }

                            string content = listHtml.ToString();
                            var bannerIds = new List<int>();
                            // Banner tokens are replaced in the primary content only; the
                            // secondary list HTML is stored unchanged.
                            content = BannersController.ReplaceBannersModuleToken(context.Request, portalSettings.PortalId, portalTabModuleId, portalSettings.HomeDirectory, content, 0, ref bannerIds);

                            responseMeta = new ResponsMeta();
                            responseMeta.content = content;
                            responseMeta.secondaryListContent = secondaryListHtml.ToString();
                            responseMeta.itemsRemaining = itemsRemaining;
                            // Placeholder {0} is the remaining count and {1} the page size. With
                            // the example above it reads "Load next 10 (40 remaining)".
                            responseMeta.newActionText = string.Format(actionText, itemsRemaining, numberOfItemsPerPage);

                            if (cacheResult)
                            {
                                // Stored only when the earlier lookup missed on a cacheable
                                // request, so cached hits are never written back.
                                edsCacheManager.SetCache(cacheKey, responseMeta);
                            }
                        }
                    }
                }

                if (responseMeta != null)
                {
                    context.Response.Write(JsonHelper.Serialize(responseMeta));
                }
                else
                {
                    // Reached when the article list is empty or nothing rendered; the body reports
                    // the remaining count, which is 0 in both cases.
                    context.Response.StatusCode = 204;
                    context.Response.Write("No content found (" + itemsRemaining + ")");
                }
            }
            catch (Exception ex)
            {
                // Any unhandled error is logged and answered with a generic message, leaving the
                // status code as it stood when the error occurred.
                DataAccess.LogException(ex, "GetContentList", 1, portalSettings);
                context.Response.Write("An error occurred.");
            }
            // Runs after both the normal path and the handled exception.
            CompleteContext(context);
        }
    }
}
