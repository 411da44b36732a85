/*
 * HTTP handler that streams an XML list of news article URLs straight into the response.
 * ProcessRequest reads the user and portal settings from context.Items and parses a module id and
 * a tab id from the request. It then loads module settings and permissions, fetches articles or
 * events through NewsDataController, and builds one or more links per article. When forum=yes and
 * forumCategoryID, forumTopicID and parameter are all present, it writes image-bearing url entries
 * through StartWriterDocument, WriteSingleItemWithImage and EndWriterDocument. Any other request
 * gets plain url entries through StartWriterDocumentIndex, WriteChildItem and EndWriterDocument.
 * Every writer helper returns the same writer it received.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using DotNetNuke.Entities.Host;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Summary description for SitemapHandler
    /// </summary>
    public class SitemapHandler : IHttpHandler
    {

        #region Private Members
        /// <summary>
        /// Per-request state assigned in ProcessRequest and read by the helpers. ps supplies the
        /// portal id, the home directory for image paths and the logging context, so the helpers
        /// are only called after ps is set.
        /// </summary>
        private UserInfo objUI = null;
        private PortalSettings ps = null;
        private List<int> moduleSelectedCategories;
        #endregion

        #region Sitemap XML in memory generation
        /// <summary>
        /// Starts the XML writer document
        /// </summary>
        /// <param name="x">The XML Writer object</param>
        /// <returns>The same XMLWriter object</returns>
        private XmlTextWriter StartWriterDocument(XmlTextWriter x)
        {
            try
            {
                // Opens the document and the urlset root, which stays open until
                // EndWriterDocument, so every url element written in between becomes its child.
                x.WriteStartDocument();
                x.WriteStartElement("urlset");
                x.WriteAttributeString("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
                x.WriteAttributeString("xmlns:image", "http://www.sitemaps.org/schemas/sitemap-image/1.1");
                x.WriteAttributeString("xmlns:image", "http://www.sitemaps.org/schemas/sitemap-image/1.1");
            }
            catch (Exception ex)
            {
                // As in every writer helper here, an exception is logged and swallowed and the
                // writer is returned in whatever state it reached, so the caller keeps writing.
                DataAccess.LogException(ex, "EvriRen.Modules.LanraVexNews.SitemapHandler.StartWriterDocument", 1, ps);
            }
            return x;
        }
        /// <summary>
        /// Adds the URL elemens in the XMLWriter object
        /// </summary>
        /// <param name="x">XMLWriter object</param>
        /// <param name="articleId">Article Id</param>
        /// <param name="title">Title of the article</param>
        /// <param name="url">URL to access the article</param>
        /// <param name="lastModified">Last date modified submitted by XML schema</param>
        /// <param name="caption">Caption written inside the nested element</param>
        /// <param name="priority">Priority value, skipped when "none"</param>
        /// <param name="changeFrequency">Change frequency value</param>
        /// <param name="imageFilename">File name of the article main image</param>
        /// <param name="showMainImageFront">Whether the main image entry is written</param>
        /// <param name="tag">Title written inside the nested element</param>
        /// <returns>XMLWriter object</returns>
        private XmlTextWriter WriteSingleItemWithImage(XmlTextWriter x, int articleId, string title, string url, DateTime lastModified, string caption, string priority, string changeFrequency, string imageFilename, bool showMainImageFront, string tag)
        {
            // Writes one url element into the urlset opened by StartWriterDocument. The caller
            // passes its own request values here: caption receives the "parameter" query value,
            // priority the page priority, changeFrequency the "forumTopicID" value, and tag the
            // "forumCategoryID" value.
            try
            {
                // Each call writes one complete url element that is a child of the urlset element
                // opened by StartWriterDocument.
                x.WriteStartElement("url");
                x.WriteElementString("loc", url);

                // The image:image element holds an empty image:loc, then the caption and title;
                // it is closed before the url-level elements.
                x.WriteStartElement("image:image");
                x.WriteStartElement("image:loc");
                x.WriteEndElement();
                x.WriteElementString("image:caption", caption);
                x.WriteElementString("image:title", tag);
                x.WriteEndElement();
                // The comparison is case-insensitive, so "none" or "None" leaves out the priority
                // element; ProcessRequest passes "none" when no pagepriority query value is given.
                if (priority.ToLower() != "none")
                {
                    x.WriteElementString("priority", priority);
                }

                x.WriteElementString("changefreq", changeFrequency);
                // Only the date part of lastModified is written, as year-month-day with no time.
                x.WriteElementString("lastmod", string.Format("{0:yyyy-MM-dd}", lastModified));

                x.WriteElementString("source", title);

                // The article's tags are joined into one category element. Tags "A" and "B" build
                // "A, B, ", and the trailing ", " is then cut to give "A, B". No category element
                // is written when the article has no tags.
                List<Tag> articleTags = TagCloudDB.GetArticleTags(articleId, string.Empty);
                if (articleTags.Any())
                {
                    string strTags = "";
                    foreach (Tag tmpTag in articleTags)
                    {
                        strTags += tmpTag.Name + ", ";
                    }
                    // The guard keeps Substring in range. With a single tag whose name is empty,
                    // strTags is exactly ", ", which is not longer than 2 characters, and it is
                    // left as it is.
                    if (strTags.Length > 2)
                    {
                        strTags = strTags.Substring(0, strTags.Length - 2);
                    }
                    x.WriteElementString("category", strTags);
                }

                // A second image:image element is added only when the article is flagged to show
                // its main image, has a file name, and the thumbnail file exists on disk.
                if (showMainImageFront)
                {
                    string file = "";
                    if (imageFilename == "")
                    {
                        imageFilename = "";
                    }
                    else
                    {
                        // The path is relative to the site: portal home directory, then the fixed
                        // module folder, the article id and the thumbnails-pictures folder, then
                        // the file name. HostingEnvironment.MapPath turns it into a physical path
                        // for the existence check.
                        file = this.ps.HomeDirectory.ToString() + "/DesktopModules/LanraVexNewsMaster/articleImages/" + articleId.ToString() + "/thumbnails-pictures/" + imageFilename;
                        if (File.Exists(HostingEnvironment.MapPath(file)))
                        {
                            FileInfo aFile = new FileInfo(HostingEnvironment.MapPath(file));
                            long Size = aFile.Length;
                            // The absolute URL is built from the current request's scheme and its
                            // HTTP_HOST server variable, so the host in the output follows the
                            // host the sitemap was requested on.
                            file = System.Web.HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"].ToString() + file;

                            x.WriteStartElement("image:image");
                            x.WriteElementString("image:loc", file);
                            x.WriteEndElement();
                        }
                    }
                }
                // Closes the url element opened at the start of this method.
                x.WriteEndElement();
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EvriRen.Modules.LanraVexNews.SitemapHandler.WriteSingleItem", 1, ps);
            }
            return x;
        }
        /// <summary>
        /// Starts the Sitemap Index XML document
        /// </summary>
        /// <param name="x">XMLWriter object</param>
        /// <returns>The same XMLWriter object</returns>
        private XmlTextWriter StartWriterDocumentIndex(XmlTextWriter x)
        {
            try
            {
                // Opens a urlset root that declares only the sitemap namespace, because the
                // entries written by WriteChildItem carry no image elements.
                x.WriteStartDocument();
                x.WriteStartElement("urlset");
                x.WriteAttributeString("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EvriRen.Modules.LanraVexNews.SitemapHandler.StartWriterDocument", 1, ps);
            }
            return x;
        }
        /// <summary>
        /// Add sub-sitemaps to the index XML sitemap
        /// </summary>
        /// <param name="x">XMLWriter object</param>
        /// <param name="id">PortalId of the sub sitemap</param>
        /// <param name="url">URL of the sub sitemap</param>
        /// <param name="lastModified">Last date of the sitemap modified in the XML schema</param>
        /// <returns>XMLWriter object</returns>
        private XmlTextWriter WriteChildItem(XmlTextWriter x, string id, string url, DateTime lastModified)
        {
            try
            {
                // Each entry gets the article link, the date part of lastModified, a fixed
                // changefreq of "daily" and a fixed priority of "1".
                x.WriteStartElement("url");
                x.WriteElementString("loc", url);
                x.WriteElementString("lastmod", string.Format("{0:yyyy-MM-dd}", lastModified));
                x.WriteElementString("changefreq", "daily");
                x.WriteElementString("priority", "1");
                x.WriteEndElement();
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EvriRen.Modules.LanraVexNews.SitemapHandler.WriteSingleItem", 1, ps);
            }
            return x;
        }
        /// <summary>
        /// Finishes the XML document
        /// </summary>
        /// <param name="x">XMLWriter object</param>
        /// <returns>XMLWriter object</returns>
        private XmlTextWriter EndWriterDocument(XmlTextWriter x)
        {
            try
            {
                // Closes the urlset root. WriteEndDocument also closes any element still left
                // open, for example one left by a helper that failed partway through.
                x.WriteEndElement();
                x.WriteEndDocument();
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EvriRen.Modules.LanraVexNews.SitemapHandler.EndWriterDocument", 1, ps);
            }
            return x;
        }

        private string GetArticleFullLink(string link, bool PagesFriendlyURL, int tabId, int moduleId, Dictionary<string, string> charactersToReplace, Article aItem, string articleLogActionUrl, Article.Category category)
        {
            // Builds the category query string "&{category setting name}={id}&{category name
            // parameter}={name}". The name passes through the portal's SEO character map, then has
            // "?" removed and the spaces that remain after StringHelpers.CompressEmptySpace
            // replaced with "-".
            string catTitle = StringHelpers.ReplaceCharacters(category.Name, charactersToReplace);
            string catParameter = "&" + Constants.NewsCategorySettingName + "=" + category.Id + "&"
                                      + Constants.NewsCategoryNameParameter + "=" + StringHelpers.CompressEmptySpace(catTitle.Replace("?", "")).Replace(" ", "-");

            // The caller's articleLogActionUrl arrives in the link parameter and its useId in
            // articleLogActionUrl, so the extra query text is the log action part followed by the
            // user-profile part. This is the same order as the non-category path in
            // ProcessRequest.
            return GarleRioLinkManager.CreateArticleLink(PagesFriendlyURL, ps.PortalId, aItem.ArticleID.ToString(), aItem.RecurringID, aItem.Title, aItem.TitleLink, aItem.DetailType, aItem.DetailTypeData,
                                                            moduleId, tabId, link + articleLogActionUrl, catParameter);
        }

        #endregion

        #region Article Load
        /// <summary>
        /// Used by the main XMLWriter object to call all of the concurrent mathods to generate sitemap XML in memory and send to Client.
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            int portalId = 0;
            int tabId = 0;
            try
            {
                // The user and the portal settings come from context.Items rather than from the
                // request. If either is missing, nothing is written and the request only reaches
                // the final CompleteRequest.
                objUI = (UserInfo)context.Items[Constants.DnnUserContextItem];
                ps = (PortalSettings)context.Items[Constants.PortalSettingsContextitem];

                if (objUI != null && ps != null)
                {

                    // Get module and tab id
                    if (int.TryParse(context.Request[Constants.ModuleIdSettingName], out portalId) && int.TryParse(context.Request["tabid"], out tabId))
                    {

                        SettingsController sc = new SettingsController();
                        // Get settings
                        SettingsController.NewsPortalSettings portalSettings = sc.GetPortalSettings(ps.PortalId);
                        // Module settings are looked up from the portal-wide settings using the
                        // module id that was parsed from the request.
                        SettingsController.NewsModuleSettings moduleSettings = sc.GetModuleSettings(portalSettings, portalId);

                        // Get permissions
                        PermissionsController.Permissions permissions = new PermissionsController().GetPermissions(ps, objUI, moduleSettings);

                        // Get if it's inside social and if it's display only currently loged in user
                        bool socialOverrideCheckResult = true;

                        // Receives the first of the two query values that parses as an integer,
                        // for example "&ger3ger34tgdfgrtcssqw3=12". This text is later appended to
                        // every article link and suppresses the user-profile link part.
                        string articleLogActionUrl = string.Empty;

                        int editByUserIdParameter = 0;
                        int getCurrentLogedInUserIdParameter = 0;

                        bool socialOverrideCheckNeedsCheck = true;

                        // ger3ger34tgdfgrtcssqw3 is checked before jn535gfhcvbn, so when both
                        // parse, only editByUserIdParameter is set and
                        // getCurrentLogedInUserIdParameter stays 0.
                        if (moduleSettings.IsSocialInstance)
                        {
                            if (context.Request.QueryString["ger3ger34tgdfgrtcssqw3"] != null && int.TryParse(context.Request.QueryString["ger3ger34tgdfgrtcssqw3"], out editByUserIdParameter))
                            {
                                articleLogActionUrl = "&ger3ger34tgdfgrtcssqw3=" + editByUserIdParameter;
                            }
                            else if (context.Request.QueryString["jn535gfhcvbn"] != null && int.TryParse(context.Request.QueryString["jn535gfhcvbn"], out getCurrentLogedInUserIdParameter))
                            {
                                articleLogActionUrl = "&jn535gfhcvbn=" + getCurrentLogedInUserIdParameter;
                            }
                            else
                            {
                                // For a social instance with neither query value present, no
                                // response body is written; the request only reaches the final
                                // CompleteRequest.
                                socialOverrideCheckNeedsCheck = false;
                            }
                        }
                        else
                        {
                            // Outside a social instance both values are optional.
                            // socialOverrideCheckNeedsCheck stays true, so the XML is always
                            // produced.
                            if (context.Request.QueryString["ger3ger34tgdfgrtcssqw3"] != null && int.TryParse(context.Request.QueryString["ger3ger34tgdfgrtcssqw3"], out editByUserIdParameter))
                            {
                                articleLogActionUrl = "&ger3ger34tgdfgrtcssqw3=" + editByUserIdParameter;
                            }
                            else if (context.Request.QueryString["jn535gfhcvbn"] != null && int.TryParse(context.Request.QueryString["jn535gfhcvbn"], out getCurrentLogedInUserIdParameter))
                            {
                                articleLogActionUrl = "&jn535gfhcvbn=" + getCurrentLogedInUserIdParameter;
                            }
                        }

                        bool useFriendlyUrls = DotNetNuke.Entities.Host.Host.UseFriendlyUrls;

                        // Everything is fine so return the content
                        if (socialOverrideCheckNeedsCheck && socialOverrideCheckResult)
                        {
                            // Anything already buffered is cleared before the XML is written. The
                            // response is sent as UTF-8 application/xml and is marked cacheable by
                            // public caches.
                            context.Response.Clear();
                            context.Response.ContentEncoding = Encoding.UTF8;
                            context.Response.ContentType = "application/xml";
                            context.Response.Cache.SetCacheability(HttpCacheability.Public);

                            // The writer writes straight to the response output stream. It has to
                            // be flushed before the response output is closed, otherwise buffered
                            // XML is lost.
                            XmlTextWriter writer = new XmlTextWriter(context.Response.OutputStream, Encoding.UTF8);

                            int openInTabIdParameter = tabId;
                            int openInModIdParameter = portalId;
                            try
                            {
                                // "0" keeps the tab and module from the request. Any other value
                                // is read as "tabId,moduleId": "57,412" gives tab 57 and module
                                // 412. A value with no comma makes Substring throw, and the catch
                                // below handles that.
                                if (moduleSettings.OpenInTab != "0")
                                {
                                    openInTabIdParameter = Convert.ToInt32(moduleSettings.OpenInTab.Substring(0, moduleSettings.OpenInTab.IndexOf(",")));
                                    openInModIdParameter = Convert.ToInt32(moduleSettings.OpenInTab.Substring(moduleSettings.OpenInTab.IndexOf(",") + 1));
                                }

                                // Get data for lists (articles and events)
                                NewsDataController dataController = new NewsDataController(ps, objUI, portalSettings.DaylightSavingTime);
                                NewsDataController.NewsArticles articlesData = new NewsDataController.NewsArticles();
                                try
                                {
                                    // ShowArticles with ShowOnlyEvents loads all content,
                                    // ShowOnlyEvents alone loads only events, and ShowOnlyEvents
                                    // false loads only articles whatever ShowArticles is set to.
                                    if (moduleSettings.ShowArticles && moduleSettings.ShowOnlyEvents)
                                    {
                                        if (moduleSettings.IsSocialInstance)
                                        {
                                            // In a social instance a list is loaded only for a
                                            // non-zero user id. If the parsed value is 0, for
                                            // example "jn535gfhcvbn=0", no call is made and
                                            // articlesData stays the freshly created instance.
                                            if (getCurrentLogedInUserIdParameter != 0)
                                            {
                                                // A configured TotalNumberOfPosts of 0 is replaced
                                                // by 50000 as the number passed after page 1; any
                                                // other value is passed unchanged.
                                                articlesData = dataController.DisplayListAllContent(ps.PortalId, moduleSettings, permissions, 1,
                                                               moduleSettings.TotalNumberOfPosts == 0 ? 50000 : moduleSettings.TotalNumberOfPosts, 0, getCurrentLogedInUserIdParameter);
                                            }
                                            else if (editByUserIdParameter != 0)
                                            {
                                                articlesData = dataController.DisplayListAllContent(ps.PortalId, moduleSettings, permissions, 1,
                                                               moduleSettings.TotalNumberOfPosts == 0 ? 50000 : moduleSettings.TotalNumberOfPosts, editByUserIdParameter, 0);
                                            }
                                        }
                                        else
                                        {
                                            articlesData = dataController.DisplayListAllContent(ps.PortalId, moduleSettings, permissions, 1,
                                                           moduleSettings.TotalNumberOfPosts == 0 ? 50000 : moduleSettings.TotalNumberOfPosts, 0, 0);
                                        }
                                    }
                                    else if (!moduleSettings.ShowArticles && moduleSettings.ShowOnlyEvents)
                                    {
                                        if (moduleSettings.IsSocialInstance)
                                        {
                                            if (getCurrentLogedInUserIdParameter != 0)
                                            {
                                                articlesData = dataController.DisplayListOnlyEvents(ps.PortalId, moduleSettings, permissions, 1,
                                                               moduleSettings.TotalNumberOfPosts == 0 ? 50000 : moduleSettings.TotalNumberOfPosts, 0, getCurrentLogedInUserIdParameter);
                                            }
                                            else if (editByUserIdParameter != 0)
                                            {
                                                articlesData = dataController.DisplayListOnlyEvents(ps.PortalId, moduleSettings, permissions, 1,
                                                               moduleSettings.TotalNumberOfPosts == 0 ? 50000 : moduleSettings.TotalNumberOfPosts, editByUserIdParameter, 0);
                                            }
                                        }
                                        else
                                        {
                                            articlesData = dataController.DisplayListOnlyEvents(ps.PortalId, moduleSettings, permissions, 1,
                                                           moduleSettings.TotalNumberOfPosts == 0 ? 50000 : moduleSettings.TotalNumberOfPosts, 0, 0);
                                        }
                                    }
                                    else
                                    {
                                        if (moduleSettings.IsSocialInstance)
                                        {
                                            if (getCurrentLogedInUserIdParameter != 0)
                                            {
                                                articlesData = dataController.DisplayListOnlyArticles(ps.PortalId, moduleSettings, permissions, 1,
                                                               moduleSettings.TotalNumberOfPosts == 0 ? 50000 : moduleSettings.TotalNumberOfPosts, 0, getCurrentLogedInUserIdParameter);
                                            }
                                            else if (editByUserIdParameter != 0)
                                            {
                                                articlesData = dataController.DisplayListOnlyArticles(ps.PortalId, moduleSettings, permissions, 1,
                                                               moduleSettings.TotalNumberOfPosts == 0 ? 50000 : moduleSettings.TotalNumberOfPosts, editByUserIdParameter, 0);
                                            }
                                        }
                                        else
                                        {
                                            articlesData = dataController.DisplayListOnlyArticles(ps.PortalId, moduleSettings, permissions, 1,
                                                           moduleSettings.TotalNumberOfPosts == 0 ? 50000 : moduleSettings.TotalNumberOfPosts, 0, 0);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A load failure is logged with the user and module id, and
                                    // processing continues with whatever articlesData held, so the
                                    // XML document is still opened and closed.
                                    DataAccess.LogMessage("Smooth Sitemap Module - Article load error - Message: " + ex.Message + "; Inner exception: " + ex.InnerException + ";", "EvriRen.Modules.LanraVexNews.SitemapHandler.ProcessRequest", objUI.UserID, portalId, ps);
                                }

                                // In "category" display mode an article is written once for each
                                // of its qualifying categories instead of once.
                                bool showAsCategoryArticles = moduleSettings.ArticleDisplayControl == "category";

                                // Start XML document
                                if (context.Request.QueryString["forum"] != null && context.Request.QueryString["forumCategoryID"] != null && context.Request.QueryString["forumTopicID"] != null && context.Request.QueryString["parameter"] != null && context.Request.QueryString["forum"] == "yes")
                                {
                                    // Reached only when forum is exactly "yes" and
                                    // forumCategoryID, forumTopicID and parameter are all present.
                                    // Any other request gets the document built in the else
                                    // branch.
                                    this.StartWriterDocument(writer);

                                    string pagePriority = "none";

                                    // Only the text before the first "-" is kept: "0.8-high"
                                    // becomes "0.8". A value without "-" is used as it is.
                                    if (context.Request.QueryString["pagepriority"] != null)
                                    {
                                        pagePriority = context.Request.QueryString["pagepriority"];

                                        if (pagePriority.Contains("-"))
                                        {
                                            pagePriority = pagePriority.Substring(0, pagePriority.IndexOf("-"));
                                        }
                                    }

                                    if (articlesData.listArticle.Count > 0)
                                    {
                                        // The category list bound to this module is loaded only in
                                        // category mode with a bound category, which is exactly
                                        // the case in which moduleSelectedCategories is read
                                        // below. The DataSet is disposed once its ids have been
                                        // copied into the list.
                                        if (showAsCategoryArticles && moduleSettings.ModuleBoundToCategory != -1)
                                        {
                                            DataSet selectedCategories = DataAccess.GetCategoriesToDisplayAutoAdd(ps.PortalId, portalId);
                                            moduleSelectedCategories = selectedCategories.Tables[0].AsEnumerable().Select(x => x.Field<int>("CategoryID")).ToList();
                                            selectedCategories.Dispose();
                                        }

                                        // The SEO character map is read once per request and
                                        // shared by every link built in the loop.
                                        Dictionary<string, string> charactersToReplace = edsCacheManager.GetSEOReplaceCharacters(ps.PortalId);

                                        foreach (Article aItem in articlesData.listArticle)
                                        {
                                            // Articles whose ArticleDetailType is None get no
                                            // entry.
                                            if (aItem.ArticleDetailType != ArticleDetailType.None)
                                            {
                                                if (!moduleSettings.ShowAllCategories)
                                                {
                                                    // The tab and module are passed by ref, so each
                                                    // article's lookup starts from the values the
                                                    // previous article produced, not from the request's
                                                    // values.
                                                    DetermineWhereToOpen(portalId, moduleSettings, aItem.PortalID, ref openInTabIdParameter, ref openInModIdParameter, aItem.ArticleID);
                                                }

                                                string useId = string.Empty;

                                                // The user-profile part is added only when the
                                                // article has a user, the module puts user ids in
                                                // links, and no log action text is present, so the
                                                // two parts are never combined.
                                                if (aItem.UserID.HasValue && moduleSettings.UserIDInLink && string.IsNullOrEmpty(articleLogActionUrl))
                                                {
                                                    useId = "&ctl=UserProfile&userId=" + aItem.UserID;
                                                }

                                                // An article with three categories gives up to three
                                                // url entries, each with its own category in the
                                                // link. Articles with no categories fall through to
                                                // the single-link path.
                                                if (showAsCategoryArticles && aItem.Categories.Count > 0)
                                                {
                                                    foreach (Article.Category category in aItem.Categories)
                                                    {
                                                        // A category qualifies when the module is not bound
                                                        // to a category (-1), or when its id is in the
                                                        // module's selected list.
                                                        if ((moduleSettings.ModuleBoundToCategory != -1 && moduleSelectedCategories.Contains(category.Id)) || moduleSettings.ModuleBoundToCategory == -1)
                                                        {
                                                            string link = GetArticleFullLink(articleLogActionUrl, useFriendlyUrls, openInTabIdParameter, openInModIdParameter, charactersToReplace, aItem, useId, category);

                                                            this.WriteSingleItemWithImage(writer, aItem.ArticleID, aItem.Title, link, aItem.PublishDate,
                                                                                          context.Request.QueryString["parameter"], pagePriority, context.Request.QueryString["forumTopicID"],
                                                                                          aItem.ArticleImage, aItem.ShowMainImageFront, context.Request.QueryString["forumCategoryID"]);
                                                        }
                                                    }

                                                    // Skips the single-link path so the article is not
                                                    // written a second time.
                                                    continue;
                                                }

                                                string catParameter = string.Empty;

                                                // When categories go into article links, only the
                                                // last category in the article's list is used.
                                                if (moduleSettings.CategoryInArticleLink && aItem.Categories.Count > 0)
                                                {
                                                    catParameter = aItem.Categories.Last().GetURLParameters(charactersToReplace);
                                                }

                                                // The module id and tab id are passed in that order,
                                                // followed by the combined log action and
                                                // user-profile text and then the category
                                                // parameters.
                                                string Newlink = GarleRioLinkManager.CreateArticleLink(useFriendlyUrls, ps.PortalId, aItem.ArticleID.ToString(), aItem.RecurringID, aItem.Title, aItem.TitleLink, aItem.DetailType, aItem.DetailTypeData,
                                                                openInModIdParameter, openInTabIdParameter, articleLogActionUrl + useId, catParameter);

                                                this.WriteSingleItemWithImage(writer, aItem.ArticleID, aItem.Title, Newlink, aItem.PublishDate,
                                                              context.Request.QueryString["parameter"], pagePriority, context.Request.QueryString["forumTopicID"],
                                                              aItem.ArticleImage, aItem.ShowMainImageFront, context.Request.QueryString["forumCategoryID"]);
                                            }
                                        }
                                    }

                                    // Close XML document
                                    this.EndWriterDocument(writer);
                                }
                                else
                                {
                                    // Non-forum requests produce plain url entries using each
                                    // article's LastModified date, with no image, tag or priority
                                    // data from the query string.
                                    this.StartWriterDocumentIndex(writer);
                                    if (articlesData.listArticle.Count > 0)
                                    {
                                        if (showAsCategoryArticles && moduleSettings.ModuleBoundToCategory != -1)
                                        {
                                            DataSet selectedCategories = DataAccess.GetCategoriesToDisplayAutoAdd(ps.PortalId, portalId);
                                            moduleSelectedCategories = selectedCategories.Tables[0].AsEnumerable().Select(x => x.Field<int>("CategoryID")).ToList();
                                            selectedCategories.Dispose();
                                        }

                                        Dictionary<string, string> charactersToReplace = edsCacheManager.GetSEOReplaceCharacters(ps.PortalId);

                                        foreach (Article aItem in articlesData.listArticle)
                                        {
                                            if (aItem.ArticleDetailType != ArticleDetailType.None)
                                            {
                                                if (!moduleSettings.ShowAllCategories)
                                                {
                                                    DetermineWhereToOpen(portalId, moduleSettings, aItem.PortalID, ref openInTabIdParameter, ref openInModIdParameter, aItem.ArticleID);
                                                }

                                                string useId = string.Empty;
                                                // The same rule as the forum branch: the
                                                // user-profile part is used only when user ids go
                                                // into links and no log action text is present.
                                                if (moduleSettings.UserIDInLink && string.IsNullOrEmpty(articleLogActionUrl))
                                                {
                                                    useId = "&ctl=UserProfile&userId=" + aItem.UserID;
                                                }

                                                if (showAsCategoryArticles && aItem.Categories.Count > 0)
                                                {
                                                    foreach (Article.Category category in aItem.Categories)
                                                    {
                                                        if ((moduleSettings.ModuleBoundToCategory != -1 && moduleSelectedCategories.Contains(category.Id)) || moduleSettings.ModuleBoundToCategory == -1)
                                                        {
                                                            string link = GetArticleFullLink(articleLogActionUrl, useFriendlyUrls, openInTabIdParameter, openInModIdParameter, charactersToReplace, aItem, useId, category);
                                                            // The article title is passed as the id argument.
                                                            this.WriteChildItem(writer, aItem.Title, link, aItem.LastModified);
                                                        }
                                                    }

                                                    continue;
                                                }

                                                string catParameter = string.Empty;

                                                if (moduleSettings.CategoryInArticleLink && aItem.Categories.Count > 0)
                                                {
                                                    catParameter = aItem.Categories.Last().GetURLParameters(charactersToReplace);
                                                }

                                                string Newlink = GarleRioLinkManager.CreateArticleLink(useFriendlyUrls, ps.PortalId, aItem.ArticleID.ToString(), aItem.RecurringID, aItem.Title, aItem.TitleLink, aItem.DetailType, aItem.DetailTypeData,
                                                                   openInModIdParameter, openInTabIdParameter, articleLogActionUrl + useId, catParameter);
                                                this.WriteChildItem(writer, aItem.Title, Newlink, aItem.LastModified);
                                            }
                                        }
                                    }
                                    this.EndWriterDocument(writer);
                                }

                                // Closes in order: the XML writer, then the buffered response,
                                // then the response output. CompleteRequest then skips the rest of
                                // the ASP.NET pipeline so nothing more is appended to the XML.
                                writer.Flush();
                                writer.Close();
                                context.Response.Flush();
                                context.Response.Output.Close();
                                context.ApplicationInstance.CompleteRequest();
                            }
                            catch (Exception exc)
                            {
                                // On any failure after the writer was created, for example a
                                // malformed OpenInTab value, the error is logged and whatever was
                                // already written is flushed and sent.
                                if (ps != null)
                                    DataAccess.LogException(exc, "EvriRen.Modules.LanraVexNews.SitemapHandler.ProcessRequest WriterDocument", 1, ps);
                                context.Response.Flush();
                                context.Response.Output.Close();
                                context.ApplicationInstance.CompleteRequest();
                            }
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                if (ps != null)
                    DataAccess.LogException(exc, "EvriRen.Modules.LanraVexNews.SitemapHandler.ProcessRequest Complete", 1, ps);
            }

            // Runs on every path, including the ones that wrote nothing. Any exception from it is
            // ignored.
            try
            {
                context.ApplicationInstance.CompleteRequest();
            }
            catch { }
        }

        private static void DetermineWhereToOpen(int moduleId, SettingsController.NewsModuleSettings moduleSettings, int currentPortalId, ref int openInTabId, ref int openInModuleId, int articleId)
        {
            WhereToOpen whereToOpen;
            // With ArticlePMSource set, the lookup uses the article, portal and current tab and
            // module only. Otherwise the requesting module id is passed as well.
            if (moduleSettings.ArticlePMSource)
            {
                whereToOpen = SettingsDB.GetWhereToOpen(articleId, currentPortalId, openInTabId, openInModuleId);
            }
            else
            {
                whereToOpen = SettingsDB.GetWhereToOpen(articleId, currentPortalId, openInTabId, openInModuleId, moduleId);
            }

            // The looked-up tab and module replace the caller's values and are used for this
            // article's link and as the starting point for the next article.
            openInTabId = whereToOpen.TabId;
            openInModuleId = whereToOpen.ModuleId;
        }

        public bool IsReusable
        {
            get
            {
                // Returning false means ASP.NET does not reuse this instance for another request,
                // so the per-request fields are never shared between requests.
                return false;
            }
        }

        #endregion
    }
}
