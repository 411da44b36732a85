/*
 * Serves one page of news list content as JSON for a content-block widget. CustomValidate reads
 * the page number, the count flag and three settings objects into instance fields, and
 * Process_Request uses them to fill an HTML template with the selected articles or events. Results
 * are cached per portal, module, view type, page and culture name. An empty string in the cache
 * records a known empty result and is answered with 204. A successful body is a JSON object with
 * an "html" string and, when showCount is true, a "totalRecords" number.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexnews;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Tokens;
using EvriRen.Modules.LanraVexNews.Widgets.ContentBlocks;

namespace EvriRen.Modules.LanraVexNews.ListContent.Services
{
    public class ListContentHtml : HttpHandlerBase, IRequiresSessionState
    {
        #region Privates Variable

        private string sKey = "ListContentHtml_ListContent";

        #endregion Privates Variable

        #region Private variables

        /// <summary>
        /// Requested page, 1-based; CustomValidate treats values below 1 as invalid.
        /// </summary>
        private Int32 CurrentPage;

        /// <summary>
        /// From the showCount query value; when true the JSON carries totalRecords, and a cached
        /// entry without that property is not reused.
        /// </summary>
        private Boolean ShowCount;

        private ContentBlockSettings ContentBlockSettings;

        private SettingsController.NewsPortalSettings NewsPortalSettings { get; set; }

        private SettingsController.NewsModuleSettings NewsModuleSettings { get; set; }

        private String CacheKey;

        #endregion Private variables

        #region Protected Methods

        /// <summary>
        /// Returns true when the request cannot be served: page missing, non-numeric or below 1,
        /// showCount not a parsable boolean, or the content-block, portal or module settings not
        /// found. Returns false only once every field here is filled.
        /// </summary>
        protected override Boolean CustomValidate(HttpContext context)
        {
            if (!Int32.TryParse(context.Request["page"], out CurrentPage) || CurrentPage < 1 || !Boolean.TryParse(context.Request["showCount"], out ShowCount))
                return true;

            ContentBlockSettings = new ContentBlocksController().GetSettings(portalId, moduleId);
            if (ContentBlockSettings == null)
                return true;

            SettingsController settingsController = new SettingsController();
            NewsPortalSettings = settingsController.GetPortalSettings(portalId);
            if (NewsPortalSettings == null)
                return true;

            // Module settings are looked up for the module that content opens in (OpenInModuleId),
            // not the module serving this request.
            NewsModuleSettings = settingsController.GetModuleSettings(NewsPortalSettings, ContentBlockSettings.OpenInModuleId);
            if (NewsModuleSettings == null)
                return true;

            return false;
        }

        protected override void Process_Request(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;

            try
            {
                if (!validBaseParameters)
                {
                    context.Response.StatusCode = 400;
                    CompleteContext(context);
                    return;
                }

                // The template path comes from the content-block settings; an empty template
                // leaves nothing to render, so the answer is 204.
                String templateHtml = FileHelper.ReadFile(HttpContext.Current.Server.MapPath(ContentBlockSettings.GetHtmlTemplateRelativePath()));
                if (String.IsNullOrEmpty(templateHtml))
                {
                    context.Response.StatusCode = 204;
                    CompleteContext(context);
                    return;
                }

                // Query-string values are HTML-encoded before substitution, so request text is
                // inserted into the template as text and not as markup.
                templateHtml = TokenReplace.QueryStringExpressionReplacer(templateHtml, HtmlEncodeValues(context.Request.QueryString));

                // Parameter für ListContent setzen
                Int32? viewtypeid = null;
                // Only a positive viewtypeid filters; 0, negatives or unparsable values leave it
                // null.
                if (Int32.TryParse(context.Request["viewtypeid"], out Int32 _ViewTypeId) && _ViewTypeId > 0)
                    viewtypeid = _ViewTypeId;

                string sCultureName = string.Empty;
                // Culture einlesen
                if ((!string.IsNullOrEmpty(context.Request["language"])) && (CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(culture => culture.Name == context.Request["language"].ToString())))
                {
                    // sCultureName stays empty when the portal default is used, so all
                    // default-language requests share one cache key.
                    sCultureName = context.Request["language"];
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(sCultureName);
                }
                else
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);
                }

                // The key is computed only after the culture is settled, because the culture name
                // is part of it.
                CacheKey = ContentBlockCache.GetHtmlCacheKey(portalSettings.PortalId, ContentBlockSettings.ModuleId, viewtypeid, CurrentPage, sCultureName);
                String content = DataCache.GetCache(CacheKey) as string;
                // A cached entry is reused unless showCount is requested and the entry is
                // non-empty JSON without totalRecords, e.g. one stored by an earlier
                // showCount=false call. An empty cached entry is served as 204 either way.
                if (content != null && !(ShowCount && content != string.Empty && !content.Contains("\"totalRecords\"")))
                {
                    if (content == string.Empty)
                    {
                        context.Response.StatusCode = 204;
                    }
                    else
                    {
                        context.Response.Expires = -1;
                        context.Response.StatusCode = 200;
                        context.Response.Write(content);
                    }
                    CompleteContext(context);
                    return;
                }

                Int32 totalRowsCount = 0;
                string sCategoryfilter = null;

                if (ContentBlockSettings.UseANDOperatorByCategory == true)
                {
                    IList<Category> categories = new CategoryController().GetCategories(portalSettings.PortalId, "", ContentBlockSettings.ModuleId, ContentBlockSettings.AutoAddChildCategories);
                    // With the AND option the module's category IDs are joined with commas, e.g.
                    // "3,7,12", and passed as the filter to both the count and the fetch.
                    sCategoryfilter = string.Join(",", categories.Select(a => a.CategoryID).ToArray());
                }

                // RowCount ermitteln
                if (ShowCount && ContentBlockSettings.IsPaginationEnabled)
                {
                    // Articles and events together, articles only, or else events; the fetch below
                    // makes the same three-way choice, so the count and the page come from the
                    // same source.
                    if (ContentBlockSettings.FilterByArticles && ContentBlockSettings.FilterByEvents)
                        totalRowsCount = new ListContentController().GetAll_NoPermissions_Count(portalSettings, userInfo, ContentBlockSettings.CommonModuleParameters, null, null, viewtypeid, sCategoryfilter);
                    else if (ContentBlockSettings.FilterByArticles)
                        totalRowsCount = new ListContentController().GetArticles_NoPermissions_Count(portalSettings, userInfo, ContentBlockSettings.CommonModuleParameters, null, null, viewtypeid, sCategoryfilter);
                    else
                        totalRowsCount = new ListContentController().GetEvents_NoPermissions_Count(portalSettings, userInfo, ContentBlockSettings.CommonModuleParameters, null, null, viewtypeid, sCategoryfilter);

                    // A zero count is cached as empty, so later calls for this key get 204 from
                    // the cache without querying.
                    if (totalRowsCount == 0)
                    {
                        // Leeres ergebnis in den Cache schreiben damit nicht bei jedem Aufruf von neuem gecheckt wird
                        edsCacheManager.SetCache(CacheKey, string.Empty);
                        context.Response.StatusCode = 204;
                        CompleteContext(context);
                        return;
                    }
                }

                // Rows are 1-based and inclusive: with 10 items per page, page 3 gives rows 21 to
                // 30, and a NumberOfStartingArticle of 4 shifts this by 3 to rows 24 to 33.
                Int32 startRow = ContentBlockSettings.ItemsPerPage * (CurrentPage - 1) + 1;
                Int32 endRow = ContentBlockSettings.ItemsPerPage * CurrentPage;
                if (ContentBlockSettings.NumberOfStartingArticle > 1) {
                    startRow = startRow + (ContentBlockSettings.NumberOfStartingArticle - 1);
                    endRow = endRow + (ContentBlockSettings.NumberOfStartingArticle - 1);
                    }
                IList<Article> articles;
                if (ContentBlockSettings.FilterByArticles && ContentBlockSettings.FilterByEvents)
                    articles = new ListContentController().GetAll_NoPermissions(portalSettings, userInfo, ContentBlockSettings.CommonModuleParameters, startRow, endRow, null, null, viewtypeid, sCategoryfilter);
                else if (ContentBlockSettings.FilterByArticles)
                    articles = new ListContentController().GetArticles_NoPermissions(portalSettings, userInfo, ContentBlockSettings.CommonModuleParameters, startRow, endRow, null, null, viewtypeid, sCategoryfilter);
                else
                    articles = new ListContentController().GetEvents_NoPermissions(portalSettings, userInfo, ContentBlockSettings.CommonModuleParameters, startRow, endRow, null, null, viewtypeid, sCategoryfilter);

                // Without pagination no count query ran, so the total is the number of rows
                // fetched.
                if (!ContentBlockSettings.IsPaginationEnabled)
                    totalRowsCount = articles.Count;

                // The skipped leading rows are taken off the total, e.g. 50 matches with starting
                // article 4 report 47.
                if (articles.Count > 0 && ContentBlockSettings.IsPaginationEnabled && ContentBlockSettings.NumberOfStartingArticle > 1)
                    totalRowsCount -= (ContentBlockSettings.NumberOfStartingArticle - 1); // we have to count only the required number of articles

                // Wurden keine Datensätze geliefert lieferen wir ein 204 zurück zum Zeigen der Fehlermeldung.
                if (articles.Count == 0)
                {
                    // Leeres ergebnis in den Cache schreiben damit nicht bei jedem Aufruf von neuem gecheckt wird
                    edsCacheManager.SetCache(CacheKey, string.Empty);
                    context.Response.StatusCode = 204;
                    CompleteContext(context);
                    return;
                }

                // Status 200 is set before rendering; an exception after this point changes it to
                // 204 in the catch block.
                context.Response.Expires = -1;
                context.Response.StatusCode = 200;

                // ListContent renders the fetched articles into the template with the permissions
                // of the target module and the OpenInTabId/OpenInModuleId pair; only its resulting
                // TemplateHtml is kept.
                StringBuilder stringBuilder = new StringBuilder(new ListContentController.ListContent(context.Request, portalSettings, userInfo, NewsPortalSettings, NewsModuleSettings, new PermissionsController().GetPermissions(portalSettings, userInfo, NewsModuleSettings), new UrlMeta(ContentBlockSettings.OpenInTabId, ContentBlockSettings.OpenInModuleId), new RequestControlMeta(NewsControlType.ContentBlocks, tabId, moduleId, ContentBlockSettings.ShowAllCategories), articles, "Html", sKey, templateHtml, true, sCultureName).HtmlTemplateMeta.TemplateHtml);

                if (stringBuilder.Length > 0)
                {
                    var data = new Dictionary<string, object>
                    {
                        { "html", stringBuilder.ToString() }
                    };
                    if (ShowCount)
                        data.Add("totalRecords", totalRowsCount);
                    // The serialized JSON is cached as it is, which is why the cache check
                    // searches the text for "totalRecords".
                    string result = JsonHelper.Serialize(data);
                    edsCacheManager.SetCache(CacheKey, result);
                    context.Response.Write(result);
                }
                else
                {
                    // Leeres ergebnis in den Cache schreiben damit nicht bei jedem Aufruf von neuem gecheckt wird
                    edsCacheManager.SetCache(CacheKey, string.Empty);
                    context.Response.StatusCode = 204;
                }
            }
            catch (Exception exc)
            {
                // Any failure is logged and answered as 204 with no body written; nothing is
                // cached for it.
                context.Response.StatusCode = 204;
                DataAccess.LogException(exc, "ListContent_HTML", 1, portalSettings);
            }

            // Reached by the normal and the exception path; the early returns above call
            // CompleteContext themselves.
            CompleteContext(context);
        }

        #endregion Protected Methods

        /// <summary>
        /// Builds a new collection instead of changing the request's own. A key repeated in the
        /// query comes back from the indexer as one comma-joined string and is encoded as a single
        /// value.
        /// </summary>
        private static NameValueCollection HtmlEncodeValues(NameValueCollection values)
        {
            var encoded = new NameValueCollection();
            foreach (string key in values.AllKeys)
                encoded.Add(key, HttpUtility.HtmlEncode(values[key]));
            return encoded;
        }
    }
}
