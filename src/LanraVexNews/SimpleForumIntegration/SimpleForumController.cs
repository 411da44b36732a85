/*
 * Connects news articles with forum data: it reads forum categories, topics and comments through
 * CategoryDB, TopicDB and CommentDB, creates or updates a topic from an article, builds topic
 * links and fills article templates with a topic's values. Several reads catch any exception and
 * return an empty list or object instead of throwing. AddNewForumTopic checks the target category
 * against the portal's category ids, read directly from SQL, before posting. Links built in
 * GetTabUrl and GetTopicViewUrl share one shape: tab keyword and tab id, then alias keyword and
 * the topic's slug.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;
using EvriRen.WebApi.LanraVexsimpleForum.DbContext;
using EvriRen.WebApi.LanraVexsimpleForum.Models;
using EvriRen.WebApi.LanraVexsimpleForum.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Url.FriendlyUrl;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using EvriRen.WebApi.LanraVexsimpleForum;

namespace EvriRen.Modules.LanraVexNews.SimpleForumIntegration
{
    public class SimpleForumController
    {

        /// <summary>
        /// Builds a link to a tab page for the item whose slug is strAlias. With friendly URLs on,
        /// the path "~/" + tab keyword + tabId + "/" + alias keyword + slug goes through the
        /// friendly URL provider with the default page and the given portal alias. Otherwise the
        /// alias keyword plus slug is passed to NavigateURL as an extra parameter. Either result
        /// goes through URLHelper.GetAbsoluteURL.
        /// </summary>
        private static string GetTabUrl(int portalId, int tabId, string strAlias, string strPortalAlias)
        {
            if (Host.UseFriendlyUrls == true)
            {
                return URLHelper.GetAbsoluteURL(FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, portalId, false), "~/" + TabIndexController.TabKeyword + tabId + "/" + TabIndexController.AliasKeyword + strAlias, Globals.glbDefaultPage, strPortalAlias));
            }
            return URLHelper.GetAbsoluteURL(Globals.NavigateURL(tabId, "", new String[] { TabIndexController.AliasKeyword + strAlias }));
        }

        /// <summary>
        /// Returns the forum categories CategoryDB gives for this portal and user. Any exception
        /// yields an empty list rather than being thrown.
        /// </summary>
        public static List<CategoryMeta> GetForumCategories(PortalSettings portalSettings, UserInfo userInfo)
        {

            var categoryMetaList = new List<CategoryMeta>();
            try
            {
                categoryMetaList = CategoryDB.GetCategories(portalSettings, userInfo);
            }
            catch (Exception ex)
            {
                categoryMetaList = new List<CategoryMeta>();
            }

            return categoryMetaList;
        }

        /// <summary>
        /// The same category read, shaped for list controls: Text is the category name and Value is
        /// its Id as a string, so category 7 named News becomes Text "News", Value "7". A null or
        /// empty result, or any exception, yields an empty list.
        /// </summary>
        public static List<ListItem> GetForumCategoriesIntoList(PortalSettings portalSettings, UserInfo userInfo)
        {
            var categorytypelist = new List<ListItem>();
            try
            {
                var categoryMetaList = CategoryDB.GetCategories(portalSettings, userInfo);
                if (categoryMetaList != null && categoryMetaList.Count > 0)
                {
                    foreach (var CategoryType in categoryMetaList)
                    {
                        ListItem newlistitem = new ListItem();
                        newlistitem.Text = CategoryType.Name;
                        newlistitem.Value = CategoryType.Id.ToString();
                        categorytypelist.Add(newlistitem);
                    }
                }
            }
            catch (Exception ex)
            {
                categorytypelist = new List<ListItem>();
            }

            return categorytypelist;
        }

        /// <summary>
        /// Reads one page of a category's topics, newest first by CreatedOn. The total count for
        /// the filter is returned through topicCount and is read before the page itself. On any
        /// exception an empty list is returned, and topicCount keeps whatever value it held when
        /// the failure happened.
        /// </summary>
        public static List<TopicMeta> GetForumTopicsByCategory(PortalSettings portalSettings, UserInfo userInfo, int categoryId, int index, int limit, int offset, ref int topicCount)
        {
            try
            {
                var pagingationFilter = new PaginationFilter()
                {
                    Index = index,
                    Limit = limit,
                    Offset = offset
                }; // paginationFilter
                var topicsFilter = new Filter()
                {
                    CategoryId = categoryId,
                    OrderBy = "CreatedOn DESC",
                    PaginationFilter = pagingationFilter
                };
                topicCount = TopicDB.GetTopicsCount(portalSettings, userInfo, topicsFilter);
                return TopicDB.GetTopics(portalSettings, userInfo, topicsFilter);
            }
            catch
            {
                return new List<TopicMeta>();
            }
        }

        /// <summary>
        /// Fetches one topic's metadata, passing an empty ModuleInfo. On any exception a new, empty
        /// TopicMeta is returned, so the caller gets an object either way.
        /// </summary>
        public static TopicMeta GetForumTopic(PortalSettings portalSettings, UserInfo userInfo, int topicId)
        {
            try
            {
                ModuleInfo moduleInfo = new ModuleInfo();
                return TopicDB.GetTopicMeta(portalSettings, userInfo, topicId, moduleInfo);
            }
            catch
            {
                return new TopicMeta();
            }
        }



        /// <summary>
        /// Fills a template with one topic's values. Tokens appear in the template as "[-name-]",
        /// and each one is replaced only when tokensList holds its bare name, such as
        /// "sitemgr:author". Tokens whose names are absent are left as written. Each Replace swaps
        /// every copy of a token at once.
        /// </summary>
        public static string ReplaceForumTokens(string topicTemplate, List<string> tokensList, TopicMeta topicMeta
                                       , PortalSettings portalSettings, int tabId, List<CategoryMeta> simpleForumCategories)
        {
            var templateresults = topicTemplate;
            if (tokensList.Contains("sitemgr:articletitle"))
            {
                templateresults = templateresults.Replace("[-sitemgr:articletitle-]", topicMeta.Title);
            }
            if (tokensList.Contains("sitemgr:articlesummary"))
            {
                // When the length form is present, it is the only summary form handled here, and
                // the length is taken from the first such token. For
                // "[-sitemgr:articlesummarywithlength:100-]", a 250-character description becomes
                // StringHelpers.StringCut(description, 100). An 80-character description, or a
                // length that does not parse, puts the full description in.
                if (templateresults.Contains("[-sitemgr:articlesummarywithlength:"))
                {
                    var articlesummarywithlength = templateresults.Substring(templateresults.IndexOf("[-sitemgr:articlesummarywithlength:") + "[-sitemgr:articlesummarywithlength:".Length);
                    articlesummarywithlength = articlesummarywithlength.Substring(0, articlesummarywithlength.IndexOf("-]"));
                    int summarylength = 0;
                    if (int.TryParse(articlesummarywithlength, out summarylength) == true
                        && topicMeta.Description.Length > summarylength)
                    {
                        templateresults = templateresults.Replace("[-sitemgr:articlesummarywithlength:" + articlesummarywithlength + "-]",
                            StringHelpers.StringCut(topicMeta.Description, summarylength));
                    }
                    else
                    {
                        templateresults = templateresults.Replace("[-sitemgr:articlesummarywithlength:" + articlesummarywithlength + "-]",
                            topicMeta.Description);
                    }
                }
                else
                {
                    templateresults = templateresults.Replace("[-sitemgr:articlesummary-]", topicMeta.Description);
                }
            }
            if (tokensList.Contains("sitemgr:publishedon"))
            {
                // Handles "[-sitemgr:publishedonformat:FORMAT-]" tokens. The text between the
                // prefix and the next "-]" is used as a .NET date format for the creation time,
                // converted from UTC to the portal time zone; for
                // "[-sitemgr:publishedonformat:yyyy-MM-dd-]" the format is "yyyy-MM-dd". After
                // each replacement the scan restarts from the start of the text.
                var indexofpublishedon = templateresults.IndexOf("[-sitemgr:publishedonformat:");
                while (indexofpublishedon != -1)
                {
                    var indexofpublishedonlast = templateresults.IndexOf("-]", indexofpublishedon + "[-sitemgr:publishedonformat:".Length);
                    if (indexofpublishedonlast == -1)
                    {
                        // A prefix with no closing marker stops the loop and leaves that text as
                        // written.
                        break;
                    }
                    templateresults = templateresults.Replace(templateresults.Substring(indexofpublishedon, indexofpublishedonlast + "-]".Length - indexofpublishedon
                        ), TimeZoneInfo.ConvertTimeFromUtc(topicMeta.DateCreatedUtc, portalSettings.TimeZone)
                                                        .ToString(templateresults.Substring(indexofpublishedon + "[-sitemgr:publishedonformat:".Length,
                                                        indexofpublishedonlast - (indexofpublishedon + "[-sitemgr:publishedonformat:".Length)
                                                        )));
                    indexofpublishedon = templateresults.IndexOf("[-sitemgr:publishedonformat:");
                }
            }
            // The plain token uses the same gate and time zone conversion, but the current
            // culture's short date pattern.
            if (tokensList.Contains("sitemgr:publishedon"))
            {
                templateresults = templateresults.Replace("[-sitemgr:publishedon-]",
                    TimeZoneInfo.ConvertTimeFromUtc(topicMeta.DateCreatedUtc, portalSettings.TimeZone)
                        .ToShortDateString());
            }
            if (tokensList.Contains("sitemgr:viewarticlepagelink"))
            {
                // Links to the given tab with the topic's slug, using the portal's default alias.
                templateresults = templateresults.Replace("[-sitemgr:viewarticlepagelink-]",
                    GetTabUrl(portalSettings.PortalId, tabId, topicMeta.UrlSlug, portalSettings.DefaultPortalAlias));
            }
            if (tokensList.Contains("sitemgr:commentscount"))
            {
                templateresults = templateresults.Replace("[-sitemgr:commentscount-]",
                    topicMeta.CommentCount.ToString());
            }
            if (tokensList.Contains("sitemgr:author"))
            {
                // The display name comes from the portal user with the topic's UserId. A missing
                // UserId, a null user or a user with UserID -1 each leave an empty string.
                if (topicMeta.UserId != null)
                {
                    var authoruser = new DotNetNuke.Entities.Users.UserController().GetUser(portalSettings.PortalId, topicMeta.UserId.Value);
                    if (authoruser != null && authoruser.UserID != -1)
                    {
                        templateresults = templateresults.Replace("[-sitemgr:author-]",
                            authoruser.DisplayName);
                    }
                    else
                    {
                        templateresults = templateresults.Replace("[-sitemgr:author-]",
                            "");
                    }
                }
                else
                {
                    templateresults = templateresults.Replace("[-sitemgr:author-]",
                        "");
                }
            }
            if (tokensList.Contains("sitemgr:category"))
            {
                // The name is looked up in the list the caller passes in, not read again. A null
                // list or no matching Id gives an empty string, and the Any check ensures
                // FirstOrDefault finds a match.
                if (simpleForumCategories != null
                    && simpleForumCategories.Any(x => x.Id == topicMeta.CategoryId))
                {
                    templateresults = templateresults.Replace("[-sitemgr:category-]",
                        simpleForumCategories.FirstOrDefault(x => x.Id == topicMeta.CategoryId).Name);
                }
                else
                {
                    templateresults = templateresults.Replace("[-sitemgr:category-]",
                        "");
                }
            }
            return templateresults;
        }

        /// <summary>
        /// Binds the drop-down to the categories visible to the given user, with Name as text and
        /// Id as value. When there are no categories, including when the read fails, the list keeps
        /// its current items.
        /// </summary>
        public static void FillInSimpleForumDefaultCategories(PortalSettings portalSettings, UserInfo unregUserInfo, DropDownList ddlSimpleForumModuleSelectDefaultCategory)
        {
            var forumCategories = SimpleForumController.GetForumCategories(portalSettings, unregUserInfo);
            if (forumCategories.Count > 0)
            {
                ddlSimpleForumModuleSelectDefaultCategory.Items.Clear();
                ddlSimpleForumModuleSelectDefaultCategory.DataSource = forumCategories;
                ddlSimpleForumModuleSelectDefaultCategory.DataTextField = "Name";
                ddlSimpleForumModuleSelectDefaultCategory.DataValueField = "Id";
                ddlSimpleForumModuleSelectDefaultCategory.DataBind();
            }
        }

        /// <summary>
        /// Reads every category id stored for the portal directly from the forum categories table.
        /// The owner and qualifier prefix is joined onto the table name, and the portal id is
        /// passed as a parameter. Any exception ends the read and returns the ids gathered so far,
        /// which may be none.
        /// </summary>
        public static List<int> GetforumPortalCategories(int portalid)
        {
            var forumportalcategories = new List<int>();
            try
            {
                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (
                        SqlCommand cmd =
                            new SqlCommand("SELECT CategoryId FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "LanraVex_forum_Categories WHERE PortalId=@portalid", conn))
                    {
                        cmd.Parameters.Add("@portalid", SqlDbType.Int).Value = portalid;
                        using (SqlDataReader myReader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (myReader.HasRows)
                            {
                                while (myReader.Read())
                                {
                                    forumportalcategories.Add(Convert.ToInt32(myReader["CategoryId"]));
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return forumportalcategories;
        }

        /// <summary>
        /// Creates a forum topic for an article and returns the PostTopic result, which is 0 when
        /// nothing was created. The requested category must be among the portal's category ids.
        /// Otherwise the default category is used if it is among them, and if neither is, nothing
        /// is posted.
        /// </summary>
        public static int AddNewForumTopic(PortalSettings portalSettings, Article article, int categoryId, int defaultcategoryId)
        {
            var forumportalcategories = GetforumPortalCategories(portalSettings.PortalId);
            var result = 0;
            if (forumportalcategories.Any(x => x == categoryId) == false)
            {   //Don't have permision to create a Topic on that Category
                if (forumportalcategories.Any(x => x == defaultcategoryId) == true)
                { // But I have the default one
                    categoryId = defaultcategoryId;
                }
                else
                { //I don't have the default one (Security was changed) Create nothing
                    categoryId = -1;
                }
            }
            if (categoryId > -1) // only if you have persmissions
            {
                // The article summary is HTML-decoded into the description, and the article's
                // TitleLink becomes the topic slug.
                var topic = new Topic()
                {
                    CategoryId = categoryId,
                    Description = HttpUtility.HtmlDecode(article.Summary),
                    Title = article.Title,
                    UserId = article.UserID,
                    UrlSlug = article.TitleLink
                };

                var count = 0;
                // A result of 0 counts as a failed post. Each retry appends "-" and the attempt
                // number to the slug already built, so "news" becomes "news-1", then "news-1-2",
                // for up to 50 attempts. If every attempt fails, 0 is returned.
                while (result == 0 && count < 50)
                { //Try to put it for 50 times
                    result = TopicDB.PostTopic(portalSettings.PortalId, topic);
                    count++;
                    if (result == 0)
                    {
                        topic.UrlSlug += "-" + count.ToString();
                    }
                }
            }
            return result;
        }

        public static void UpdateForumTopic(PortalSettings portalSettings, Article article, int topicId)
        {
            // Only the title and description are copied from the article; the slug and category
            // stay as stored. A topic id with no topic does nothing.
            Topic topic = TopicDB.GetTopic(topicId);
            if (topic != null)
            {
                topic.Description = HttpUtility.HtmlDecode(article.Summary);
                topic.Title = article.Title;
                TopicDB.PutTopic(portalSettings, topic);
            }
        }

        public static int GetArticleTopcCommentsCount(int topicId)
        {
            // Delegates directly to TopicDB, with no exception handling.
            return TopicDB.GetTopicCommentsCount(topicId);
        }

        /// <summary>
        /// Builds a topic's view link from its stored slug, and an unknown topic id leaves the slug
        /// empty. UseFriendlyUrls picks the friendly or NavigateURL form, and absolueUrl picks a
        /// full URL or only the path and query.
        /// </summary>
        public static string GetTopicViewUrl(int topicId, int tabid, int moduleId, string portalAlias, bool UseFriendlyUrls, bool absolueUrl)
        {
            string urlSlug = string.Empty;
            Topic foundTopic = TopicDB.GetTopic(topicId);
            if (foundTopic != null)
            {
                urlSlug = foundTopic.UrlSlug;
            }
            if (UseFriendlyUrls)
            {
                if (absolueUrl)
                {
                    return URLHelper.GetAbsoluteURL(FriendlyUrlProvider.Instance()
                    .FriendlyUrl(new TabController().GetTab(tabid, moduleId, false), "~/" + TabIndexController.TabKeyword + tabid + "/" + TabIndexController.AliasKeyword + urlSlug,
                    Globals.glbDefaultPage, portalAlias));
                }
                else
                {
                    return URLHelper.GetURLPathAndQuery(FriendlyUrlProvider.Instance()
                    .FriendlyUrl(new TabController().GetTab(tabid, moduleId, false), "~/" + TabIndexController.TabKeyword + tabid + "/" + TabIndexController.AliasKeyword + urlSlug,
                    Globals.glbDefaultPage, portalAlias));
                }
            }
            {
                // Reached only when UseFriendlyUrls is false, since both branches above return.
                if (absolueUrl)
                {
                    return URLHelper.GetAbsoluteURL(Globals.NavigateURL(tabid, "",
                        new String[] { TabIndexController.AliasKeyword + urlSlug }));
                }
                else
                {
                    return URLHelper.GetURLPathAndQuery(Globals.NavigateURL(tabid, "",
                        new String[] { TabIndexController.AliasKeyword + urlSlug }));
                }
            }
        }

        /// <summary>
        /// Renders the first numberOfComments comments of a topic, oldest first, as nested div and
        /// span markup. If the comment read fails, the outer div is still returned, empty.
        /// </summary>
        public static string GetForumTopicTopComentsHtml(int TopicId, int userId, int numberOfComments)
        {
            var commentsFilter = new CommentsFilter
                  {
                      TopicId = TopicId,
                      UsePagging = true,
                      StartingPosition = 0,
                      PageSize = numberOfComments,
                      OrderBy = "CreatedOn ASC",
                      NativeDnnCommentsOrderBy = default(NativeDnnCommentsOrderBy)
                  };
            List<CommentMeta> comments = new List<CommentMeta>();
            try
            {
                comments = CommentDB.GetCommentsByTopicID(commentsFilter, userId);
            }
            catch (Exception ex)
            {
                comments = new List<CommentMeta>();
            }
            var StringBuilder = new StringBuilder();
            StringBuilder.AppendLine("<div class='simpleforumarticlecomments'>");
            foreach (var comment in comments)
            {
                StringBuilder.AppendLine("<div class='simpleforumarticlecomment'>"); // comment
                // The author name is HTML-encoded. The date is the UTC value in default DateTime
                // text, and FormatedCommentText is appended as it comes.
                StringBuilder.AppendLine("<span class='simpleforumarticlecommentauthor'>" + HttpUtility.HtmlEncode(comment.AuthorName) + "</span>");
                StringBuilder.AppendLine("<span class='simpleforumarticlecommentdate'>" + comment.DateAddedUtc + "</span>");
                StringBuilder.AppendLine("<span class='simpleforumarticlecommenttext'>" + comment.FormatedCommentText + "</span>");
                StringBuilder.AppendLine("</div>"); // comment
            }
            StringBuilder.AppendLine("</div>");
            return StringBuilder.ToString();
        }
    }
}
