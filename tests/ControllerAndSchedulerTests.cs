using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Argotic.Syndication;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.GoogleAMP;
using EvriRen.Modules.LanraVexNews.RSSFeedImport;
using LanbeVan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The business controller (export, import, search, upgrade), the scheduler tasks and the
    /// search and sitemap handlers, run as DNN runs them through the host example; then the feed
    /// reading and the rules these jobs rest on. SQL Server is not here: each job stops at its
    /// first SQL call and takes its own error path.
    /// </summary>
    public class ControllerAndSchedulerTests
    {
        private static string TempFile(string name, string text)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ControllerAndSchedulerTests");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private const string RssFeed =
            "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Site</title><link>http://localhost/</link><description>News</description>" +
            "<item><title>First story</title><link>http://localhost/first</link><description>Body one</description><pubDate>Fri, 05 Jan 2024 13:45:01 GMT</pubDate></item>" +
            "</channel></rss>";

        private const string AtomFeed =
            "<?xml version=\"1.0\"?><feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Site</title><id>urn:site</id><updated>2024-01-05T13:45:01Z</updated>" +
            "<entry><title>First story</title><link href=\"http://localhost/first\" /><id>urn:first</id><updated>2024-01-05T13:45:01Z</updated><content type=\"text\">Body one</content></entry>" +
            "<entry><title>Second story</title><link href=\"http://localhost/second\" /><id>urn:second</id><updated>2024-01-06T08:00:00Z</updated><content type=\"text\">Body two</content></entry>" +
            "</feed>";

        // The business controller, created from its name as DNN does

        [Fact]
        public void ExportIsEmptyWhenThePortalRowCannotBeRead()
        {
            Assert.Equal(string.Empty, TestSite.Run("export"));
        }

        [Fact]
        public void ImportStopsQuietlyWhenThePortalRowCannotBeRead()
        {
            string file = TempFile("import.xml", "<NewsModule><NewsSettings><NewsSettings><PortalID>0</PortalID></NewsSettings></NewsSettings>" +
                "<ForModuleSettings><PremissionsSettings><Role /></PremissionsSettings></ForModuleSettings></NewsModule>");
            Assert.Equal("imported" + Environment.NewLine, TestSite.Run("import", file));
        }

        [Fact]
        public void SearchIndexesNothingWhenTheModuleSettingsCannotBeRead()
        {
            Assert.Equal(Environment.NewLine, TestSite.Run("search"));
        }

        [Fact]
        public void UpgradeAnswersTheErrorAndNotTheVersionWhenTheUpdateCheckFails()
        {
            string reply = TestSite.Run("upgrade", "02.00.00").Trim();
            Assert.NotEqual(string.Empty, reply);
            Assert.NotEqual("02.00.00", reply);
        }

        // Scheduler tasks, run by name through DoWork with a history item

        [Theory]
        [InlineData("ImportData")]
        [InlineData("GoogleAMP")]
        [InlineData("PostToSocialNetworks")]
        public void SchedulerTaskFailsWithTheDatabaseErrorInItsHistory(string task)
        {
            string[] lines = TestSite.Run(task).Split(new[] { Environment.NewLine }, 2, StringSplitOptions.None);
            Assert.Equal("failed", lines[0]);
            Assert.Contains("SqlException", lines[1]);
        }

        [Fact]
        public void PostTaskSucceedsWithNothingToPost()
        {
            Assert.StartsWith("succeeded" + Environment.NewLine, TestSite.Run("PostController"));
        }

        // Handlers, through the host's web.config: each takes its ids, reaches its SQL call and
        // answers an empty body on the error path

        [Theory]
        [InlineData("SearchArticles.ashx?_tabId_=1&_moduleId_=1&_pageId_=0&_k_=news")]
        [InlineData("SearchLinks.ashx?s=news,%22big%20story%22&w=100&h=100&l=5")]
        [InlineData("SearchAutoComplete.ashx?expire=1&sharingOrder=0&tabid=0&term=news")]
        [InlineData("SitemapHandler.ashx?moduleid=1&tabid=1")]
        public void HandlerAnswersEmptyWhenItsDataCannotBeRead(string request)
        {
            Assert.Equal(string.Empty, TestSite.Request("DesktopModules/LanraVexNews/" + request));
        }

        [Fact]
        public void SitemapEntryKeepsCaptionAndTitleInTheImageAndPriorityInTheUrl()
        {
            // The forum-mode entry as the handler writes it for each article; its tag lookup
            // reaches SQL after the url-level elements are written.
            var text = new StringWriter();
            var writer = new System.Xml.XmlTextWriter(text);
            writer.WriteStartDocument();
            writer.WriteStartElement("urlset");
            writer.WriteAttributeString("xmlns:image", "http://www.sitemaps.org/schemas/sitemap-image/1.1");
            typeof(SitemapHandler).GetMethod("WriteSingleItemWithImage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new SitemapHandler(),
                new object[] { writer, 1, "Story", "http://localhost/story", new DateTime(2024, 1, 5), "Caption", "0.8", "daily", "", false, "Title" });
            writer.WriteEndDocument();

            var url = System.Xml.Linq.XElement.Parse(text.ToString()).Elements("url").Single();
            var image = url.Elements().Single(e => e.Name.LocalName == "image");
            Assert.Equal(new[] { "loc", "caption", "title" }, image.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("0.8", (string)url.Element("priority"));
        }

        // Feeds: the import's own reading code, with the Argotic stand-in underneath

        [Theory]
        [InlineData("feed.rss", RssFeed, "title,link,description,pubDate")]
        public void FeedFieldsAreTheChildrenOfTheFirstItemOrEntry(string name, string feed, string fields)
        {
            Assert.Equal(fields, string.Join(",", RSSImportController.GetRSSItemFields(TempFile(name, feed))));
        }

        [Fact]
        public void FeedEntriesAreAddedFromAFeedTheSyndicationReaderReads()
        {
            var settings = new RSSFeedImportSettings { RSSURL = TempFile("entries.atom", AtomFeed) };
            var syndication = new AtomFeed();
            var args = new object[] { settings, syndication, false };

            Assert.True((bool)AddFeedEntry().Invoke(null, args));
            Assert.True((bool)args[2]);
            Assert.Equal(new[] { "First story", "Second story" }, syndication.Entries.Select(e => e.Title.Content));
            Assert.Equal("Body two", syndication.Entries.Last().Summary.Content);
            Assert.Equal("http://localhost/second", syndication.Entries.Last().Links[0].Uri.ToString());
        }

        [Fact]
        public void FeedEntriesAreNotAddedFromADocumentThatIsNoFeed()
        {
            var settings = new RSSFeedImportSettings { RSSURL = TempFile("page.xml", "<html><body>no feed</body></html>") };
            var syndication = new AtomFeed();

            Assert.False((bool)AddFeedEntry().Invoke(null, new object[] { settings, syndication, false }));
            Assert.Empty(syndication.Entries);
        }

        private static MethodInfo AddFeedEntry()
        {
            return typeof(ImportData).GetMethod("AddFeedEnrty", BindingFlags.NonPublic | BindingFlags.Static);
        }

        // The expiry date given to an imported article

        [Theory]
        [InlineData(SettingsController.NewsPortalSettings.DiffDateTypes.Days, 10, "2024-01-15")]
        [InlineData(SettingsController.NewsPortalSettings.DiffDateTypes.Weeks, 2, "2024-01-19")]
        [InlineData(SettingsController.NewsPortalSettings.DiffDateTypes.Months, 1, "2024-02-05")]
        [InlineData(SettingsController.NewsPortalSettings.DiffDateTypes.Years, 2, "2026-01-05")]
        [InlineData(SettingsController.NewsPortalSettings.DiffDateTypes.Days, -100000, "2025-01-05")]
        [InlineData(SettingsController.NewsPortalSettings.DiffDateTypes.Years, 9000, "3024-01-05")]
        public void ImportedArticleExpiresAfterThePortalsPeriodWithinTheSqlDateRange(SettingsController.NewsPortalSettings.DiffDateTypes type, int toAdd, string expected)
        {
            var settings = new SettingsController.NewsPortalSettings { ExpireDateValueType = (byte)type, ExpireDateValueToAdd = toAdd };
            var publish = new DateTime(2024, 1, 5);
            var expire = (DateTime)typeof(ImportData).GetMethod("GetExpireDateValue", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { null, settings, publish, publish.AddYears(1000) });
            Assert.Equal(DateTime.Parse(expected), expire);
        }

        // The media box controllers, as the gallery and article lists call them for each item

        [Fact]
        public void LightboxVideoTakesItsSizeFromThePlayerUrl()
        {
            var media = new GalleryMedia { MediaType = "video", FileName = "clip.mp4", ShortEmbedUrl = "player.swf?url=640&playerId=360" };
            var item = SocialMediaBoxLiteController.GenerateSmbLightItem(media, false, false, "", "/Portals/0/");
            Assert.Equal(640, item.width);
            Assert.Equal(360, item.height);
        }

        [Fact]
        public void LightboxEmbeddedVideoTakesItsSizeWhenTheHeightComesBeforeTheWidth()
        {
            var media = new GalleryMedia { MediaType = "embedded_video", Info = "vimeo", ShortEmbedUrl = "https://vimeo.com/123456789",
                FileName = "<iframe src=\"https://player.vimeo.com/video/123456789\" height=\"360\" width=\"640\"></iframe>" };
            var item = SocialMediaBoxLiteController.GenerateSmbLightItem(media, false, false, "", "/Portals/0/");
            Assert.Equal(640, item.width);
            Assert.Equal(360, item.height);
        }

        [Fact]
        public void LightboxCaptionShowsTheTitleAsText()
        {
            var media = new GalleryMedia { MediaType = "image", FileName = "a.jpg", Title = "Fish & Chips <small>" };
            Assert.Equal("<h3>Fish &amp; Chips &lt;small&gt;</h3>", SocialMediaBoxLiteController.GenerateSmbLightItem(media, true, false, "", "/Portals/0/").title);
        }

        [Fact]
        public void MediaBoxScriptShowsNoLikesForAJournalEntryThatCannotBeFound()
        {
            var options = new SmbItemInitOptions { mediaID = 7, type = "image", itemResource = "a.jpg", journaID = 5, userIDVisitor = -1 };
            string script = new SocialMediaBoxController("/", "http://localhost").GenerateItemScript(options, true);
            Assert.Contains("\"isLikedByCurrentUser\":false}", script);
            Assert.EndsWith("});", script);
        }

        // The AMP task's canonical addresses

        [Fact]
        public void AmpPageGivesEveryCanonicalAddress()
        {
            string page = TempFile("amp-7.htm", "<html><head><link rel=\"canonical\" href=\"http://localhost/news/7\" /></head>" +
                "<body><link rel=\"canonical\" href=\"http://localhost/en/news/7\"></body></html>");
            Assert.Equal(new List<string> { "http://localhost/news/7", "http://localhost/en/news/7" }, GoogleAMPController.GetCanonicalUrlFromAmpArticle(page));
        }
    }
}
