/*
 * Answers an HTTP search request with a JSON-formatted list of matching articles and events,
 * written as text/plain. It reads the portal settings and current user from the request's context
 * items and parses the tab, page and other ids from the request. It then turns the _k_ text into a
 * plus-joined keyword string and runs a simple content search under the user's permissions. A
 * missing prerequisite or an empty result yields an empty body; exceptions are logged and the body
 * is still written.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;

namespace EvriRen.Modules.LanraVexNews
{
    public class SearchArticles : IHttpHandler
    {
        /// <summary>
        /// Per-request state set in ProcessRequest; IsReusable returns false, which keeps ASP.NET
        /// from sharing this instance between requests.
        /// </summary>
        private DotNetNuke.Entities.Portals.PortalSettings _portalSettings;
        private DotNetNuke.Entities.Users.UserInfo _currentUser;

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="context">The context.</param>
        public void ProcessRequest(HttpContext context)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            try
            {
                context.Response.ContentType = "text/plain";
                _portalSettings = (DotNetNuke.Entities.Portals.PortalSettings)context.Items[Constants.PortalSettingsContextitem];
                if (_portalSettings == null) return;

                _currentUser = (DotNetNuke.Entities.Users.UserInfo)context.Items[Constants.DnnUserContextItem];
                if (_currentUser == null) return;

                int tabId;
                // A missing or non-numeric required id returns at once, before anything is written
                // to the response.
                if (!int.TryParse(context.Request["_tabId_"], out tabId)) return;
                int moduleId;
                if (!int.TryParse(context.Request["_moduleId_"], out moduleId)) return;
                int pageId;
                if (!int.TryParse(context.Request["_pageId_"], out pageId)) return;

                int filterModuleAt = 0;
                // Optional values: a missing or invalid value leaves 0.
                int.TryParse(context.Request["_filterModuleAt_"], out filterModuleAt);

                int maxResults = 0;
                int.TryParse(context.Request["_maxResults_"], out maxResults);

                string searchTags = context.Request["_k_"];
                if (String.IsNullOrEmpty(searchTags)) return;
                string keywords = String.Empty;
                System.Collections.Generic.List<string> keyphrases = new System.Collections.Generic.List<string>();
                string keyphrase = String.Empty;
                // Pulls each double-quoted phrase out as a keyphrase: `foo "new york" bar` yields
                // the keyphrase "new york" and leaves `foo  bar`. Every occurrence of the same
                // quoted phrase is removed at once, so a duplicate counts once. A lone unmatched
                // quote is simply deleted, so `abc "def` becomes `abc def`.
                while (searchTags.Contains("\""))
                {
                    keyphrase = searchTags.Substring(searchTags.IndexOf("\"") + 1);
                    if (keyphrase.Contains("\""))
                    {
                        keyphrase = keyphrase.Substring(0, keyphrase.IndexOf("\""));
                        searchTags = searchTags.Replace("\"" + keyphrase + "\"", "");
                        keyphrase = keyphrase.Trim();
                        if (!String.IsNullOrEmpty(keyphrase)) keyphrases.Add(keyphrase.Trim());
                    }
                    else
                    {
                        searchTags = searchTags.Replace("\"", "");
                    }
                }
                // Phrases come first, then the single words, each prefixed with "+": the example
                // above gives "+new york+foo+bar".
                if (keyphrases.Count > 0)
                {
                    foreach (string kph in keyphrases)
                    {
                        keywords += "+" + kph;
                    }
                }
                string[] words = searchTags.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                {
                    foreach (string w in words)
                    {
                        keywords += "+" + w;
                    }
                }


                if (!String.IsNullOrEmpty(keywords))
                {
                    var ac = new NewsDataController.NewsArticles();
                    var s = new SettingsController();
                    var portalSettings = s.GetPortalSettings(_portalSettings.PortalId);
                    var settings = s.GetModuleSettings(portalSettings, tabId);
                    var dataController = new NewsDataController(_portalSettings, _currentUser, portalSettings.DaylightSavingTime);
                    var pc = new PermissionsController();
                    PermissionsController.Permissions p = new PermissionsController.Permissions();
                    if (portalSettings != null && settings != null)
                    {
                        // When PermissionsPMSource is set, permissions are read without a tab id;
                        // otherwise they are read for this tab.
                        p = pc.GetPermissions(_portalSettings.PortalId, settings.PermissionsPMSource ? null as int? : tabId, _currentUser, _portalSettings);
                        ac = dataController.SimpleSearchContent(pageId, settings, p, 1, 50, maxResults, filterModuleAt, tabId, true, 0, (int)DisplayListType.ArticlesAndEventsWithoutRecurring, keywords, DisplayListType.ArticlesAndEventsWithoutRecurring, null);
                        if (ac.listArticle.Count > 0)
                        {
                            sb.Append("[");
                            foreach (Article ma in ac.listArticle)
                            {
                                // Each match becomes a triple of the label "Title (ID: n)", the id
                                // as a string and the bare title, each escaped by
                                // JavaScriptSerializer. The trailing comma is removed before the
                                // closing bracket. With no matches nothing is written, not even
                                // "[]".
                                sb.Append("[" + new JavaScriptSerializer().Serialize(ma.Title + " (ID: " + ma.ArticleID + ")") + "," + new JavaScriptSerializer().Serialize(ma.ArticleID.ToString()) + "," + new JavaScriptSerializer().Serialize(ma.Title) + "],");
                            }
                            sb.Remove(sb.Length - 1, 1);
                            sb.Append("]");
                        }
                    }
                }
                
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "SearchArticles -> ProcessRequest", 1, _portalSettings);
            }
            context.Response.Write(sb.ToString());
            try
            {
                // Ends the pipeline after the body is written; a failure here is ignored.
                context.ApplicationInstance.CompleteRequest();
            }
            catch { }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
