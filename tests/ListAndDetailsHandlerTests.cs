using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.ListHelpers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The list, details and user-action handlers through the host's registration, and the
    /// paging rules that the lists compute from given settings and requests.
    /// </summary>
    public class ListAndDetailsHandlerTests
    {
        private const string Ids = "PortalId=0&ModuleId=1&TabId=1";

        // Each handler's own reply to a request without its ids or parameters.

        [Theory]
        [InlineData("GetContentList.ashx", "ABYVGxcIBBsOBQ8fDCIID1cbHwcJNFcRBxYXLAgdBDoWUxIQGisCHy46Gg8SAg==")]
        [InlineData("GetContentList.ashx?" + Ids + "&PTM=1", "VlEnESotOT8WEitVPyMSQF5SCyRRLykxLClZUR4=jvGKXDJBo3")]
        [InlineData("html.ashx", "")]
        [InlineData("GetEventsList.ashx", "")]
        [InlineData("GetCalendarContent.ashx?" + Ids, "[]")]
        [InlineData("SearchUsers.ashx", "[]")]
        [InlineData("SocialMediaBox.ashx?PortalId=0", "{\"success\":false,\"message\":null}")]
        [InlineData("ThemeSelection.ashx", "base parameters were null")]
        [InlineData("Comments.ashx?" + Ids + "&ArticleID=5", "/* JSON */ {\"success\": false,\"message\": \"LanraVexNews say: Invalid parameters!\" }")]
        [InlineData("EventRegistration.ashx?" + Ids + "&id=5", "{\"message\":\"DataReadError.Error\",\"success\":false}")]
        [InlineData("EventUserStatus.ashx?newsModId=1&itemId=1&portalId=3&articleId=5&status=yes", "")]
        [InlineData("GetRegistratedUsersExcel.ashx?mid=1&pid=0", "-1")]
        [InlineData("RateArticle.ashx?" + Ids + "&aid=5", "<em>Bad request.</em>")]
        [InlineData("VoteOnArticle.ashx?" + Ids + "&itemId=5&Vote=Love", "{\"message\":\"Generic Error Please Contact Support\",\"success\":false}")]
        [InlineData("RecentCommentsHtml.ashx?" + Ids + "&n=0&totalCounts=true", "")]
        public void HandlerAnswersABadRequestWithItsOwnReply(string request, string reply)
        {
            Assert.Equal(reply, TestSite.Request("DesktopModules/LanraVexNews/" + request));
        }

        // A good request runs up to the handler's SQL call and takes the error path there: its
        // own reply, or, where the settings are read outside any catch, the server's error page.

        [Theory]
        [InlineData("GetContentList.ashx?" + Ids + "&QUlNFkhLTBFCQVc%3D=1&QBAeIBUf=1&QBAeHxQAHzU%3D=10", "An error occurred.")]
        [InlineData("SearchUsers.ashx?" + Ids + "&search=ann", "[]")]
        [InlineData("SocialMediaBox.ashx?" + Ids + "&method=ListComments", "{\"success\":false,\"message\":\"")]
        [InlineData("Comments.ashx?" + Ids + "&ArticleID=5&Command=loadComments", "SqlException")]
        [InlineData("ArticleEditAction.ashx?" + Ids + "&action=get&articleId=5", "SqlException")]
        [InlineData("EventRegistration.ashx?" + Ids + "&id=5&euId=3&omi=1&mode=r", "SqlException")]
        [InlineData("EventUserStatus.ashx?newsModId=1&itemId=1&portalId=0&articleId=5&status=yes", "{\"output\":\"avoid\",\"errcode\":\"info\"}")]
        [InlineData("GetFileData.ashx?" + Ids + "&action=GetFileContent&operation=a.html", "SqlException")]
        [InlineData("GetRegistratedUsersExcel.ashx?mid=1&pid=0&moduleid=1&articleid=5", "")]
        [InlineData("SearchTags.ashx?" + Ids + "&Term=ab&auth=search", "SqlException")]
        [InlineData("VoteOnArticle.ashx?" + Ids + "&itemId=5&Vote=Like", "{\"message\":\"Generic Error Please Contact Support\",\"success\":false}")]
        public void HandlerRunsAGoodRequestToItsSqlCall(string request, string reply)
        {
            string answer = TestSite.Request("DesktopModules/LanraVexNews/" + request);
            if (reply.Length == 0)
                Assert.Equal(reply, answer);
            else
                Assert.Contains(reply, answer);
        }

        // Which items a page of a list asks for (CalculateListArticlesFromTo).

        [Theory]
        [InlineData(10, 1, 0, false, "", 1, 10)]
        [InlineData(0, 1, 0, false, "", 1, 5)]
        [InlineData(10, 3, 0, false, "modn4lidx=7&articlepageidx=3", 23, 32)]
        [InlineData(10, 3, 0, false, "modn4lidx=8&articlepageidx=3", 3, 12)]
        [InlineData(10, 1, 15, false, "modn4lidx=7&articlepageidx=2", 11, 15)]
        [InlineData(10, 1, 0, true, "", 1, 1)]
        public void ListPageCoversTheItemsOfItsPage(int perPage, int startingArticle, int totalPosts, bool openFirst, string query, int from, int to)
        {
            var settings = new SettingsController.NewsModuleSettings
            {
                NumberOfPosts = perPage, StaringArticle = startingArticle, TotalNumberOfPosts = totalPosts, OpenFirstArticle = openFirst
            };
            var page = new CalculateListArticlesFromTo(7, HttpUtility.ParseQueryString(query), settings);
            Assert.Equal(from, page.ItemsFrom);
            Assert.Equal(to, page.ItemsTo);
        }

        // The pager's links (ArticleListPaging): 10 articles a page, 5 or 4 page links.

        [Theory]
        [InlineData(10, 5, "", "")]
        [InlineData(30, 5, "", "1 2 3")]
        [InlineData(200, 5, "", "1 2 3 4 5 Next Last")]
        [InlineData(200, 5, "modn4lidx=7&articlepageidx=10", "First Prev 8 9 10 11 12 Next Last")]
        [InlineData(200, 5, "modn4lidx=7&articlepageidx=19", "First Prev 16 17 18 19 20 Next")]
        [InlineData(200, 5, "modn4lidx=7&articlepageidx=20", "First Prev 16 17 18 19 20")]
        [InlineData(200, 5, "modn4lidx=8&articlepageidx=10", "1 2 3 4 5 Next Last")]
        [InlineData(200, 4, "modn4lidx=7&articlepageidx=3", "Prev 1 2 3 4 Next Last")]
        public void PagerLinksTheWindowAroundTheCurrentPage(int articles, int pagerLinks, string query, string links)
        {
            string resx = Path.Combine(Path.GetTempPath(), "ListAndDetailsPager.resx");
            File.WriteAllText(resx, "<root>" + string.Concat(new[] { "GoToPage:Page {0}", "First:First", "Previous:Prev", "Next:Next", "Last:Last" }
                .Select(e => e.Split(':')).Select(e => "<data name=\"" + e[0] + ".Text\"><value>" + e[1] + "</value></data>")) + "</root>");
            var settings = new SettingsController.NewsModuleSettings { NumberOfPosts = 10, NumberOfPagerLinks = pagerLinks };
            // The pager encodes the kept query through the request's server utility. On Mono the
            // request starts System.Web's runtime here, after which this domain's configuration is
            // looked up as a web application's: the provider settings are read first.
            QuasaRiaConnectionManager.GetOwnerAndQualifier();
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", query), new HttpResponse(new StringWriter()));
            var pager = new ArticleListPaging(HttpUtility.ParseQueryString(query), 7, settings, articles, false, 1, "Home", 0, resx);
            HttpContext.Current = null;

            string html = pager.GetPagingHTML();

            Assert.Equal(links, string.Join(" ", Regex.Matches(html, ">([^<]+)</a>").Cast<Match>().Select(m => m.Groups[1].Value)));
        }
    }
}
