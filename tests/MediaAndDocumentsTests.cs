using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using EvriRen.Modules.LanraVexNews.GalleryIntegration.Common;
using EvriRen.Modules.LanraVexNews.Widgets.ContentBlocks;
using EvriRen.Modules.LanraVexNews.Widgets.MyEvents;
using Newtonsoft.Json.Linq;
using Xunit;
using CategoryFilterType = EvriRen.Modules.LanraVexNews.ListContent.CategoryFilterType;

namespace Tests
{
    /// <summary>
    /// The media and document handlers through the host, and the image, file-name, category-tree
    /// and widget rules that the media code computes.
    /// </summary>
    public class MediaAndDocumentsTests : IDisposable
    {
        private const string Handlers = "DesktopModules/LanraVexNews/";
        private const string Boundary = "----media-test";
        private const string FormType = "multipart/form-data; boundary=" + Boundary;
        private static readonly string SitePortal = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Host", "Portals", "0");

        /// <summary>A folder of the test's own, ending with a separator as a portal's home map path does.</summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), "media-test-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public MediaAndDocumentsTests()
        {
            Directory.CreateDirectory(home);
        }

        public void Dispose()
        {
            Directory.Delete(home, true);
        }

        // The handlers. Each reads the module's portal settings from the database
        // (SettingsController.GetPortalSettings) before it touches a file: with no SQL Server an
        // upload stops there and stores nothing, and a download sends nothing.

        [Theory]
        [InlineData("", "ERRORERRORERRORERROR")]
        [InlineData("?md=1&message=1&controlfieldgroupid=0&itemorder=0", "ERROR")]
        public void UploadChecksItsIdsThenStopsAtTheSettingsLookupStoringNothing(string query, string reply)
        {
            Assert.Equal(reply, Post(Handlers + "Upload.ashx" + query, Form("Filedata", "photo.jpg", Jpeg(640, 480))));
            Assert.False(Directory.Exists(Path.Combine(SitePortal, "ImageGallery")));
        }

        [Theory]
        [InlineData("", "Some item is missing!")]
        [InlineData("?moduleId=1&tabModuleId=1&categoryId=1&albumId=1", "The operation ended with error :")]
        public void HtmlUploaderFindsTheSignedInUserThenStopsAtTheSettingsLookup(string query, string reply)
        {
            Assert.Equal(reply, Post(Handlers + "htmluploader.ashx" + query, Form("file0", "photo.jpg", Jpeg(640, 480))));
        }

        [Fact]
        public void DocumentUploaderAnswersInJsonWhenTheArticleIdIsMissing()
        {
            JObject reply = JObject.Parse(Post(Handlers + "htmldocumentuploader.ashx?PortalId=0&ModuleId=1", Form("Attachment", "notes.txt", Encoding.UTF8.GetBytes("notes"))));
            Assert.False((bool)reply["success"]);
            Assert.Equal("Attachment Failed <br/>Article ID missing or invalid", (string)reply["messsage"]);
        }

        [Theory]
        [InlineData("DesktopModules/GarleRio/Documents/DocumentDownload.ashx?PortalId=0&TabId=1&ArticleId=1&DocEntryID=1")]
        [InlineData(Handlers + "MediaDownload.ashx?spId=0&articleID=1&itemId=1&MID=1")]
        [InlineData(Handlers + "SearchDocuments.ashx?moduleid=1&id=1&contype=1&term=%22annual%20report%22%20pdf")]
        public void DownloadsAndTheDocumentSearchStopAtTheirFirstLookupAndSendNothing(string pathAndQuery)
        {
            Assert.Equal("", TestSite.Request(pathAndQuery));
        }

        [Theory]
        [InlineData("", "ItemId")]
        [InlineData("?ItemId=1&ModuleId=1&TabId=1&TabModuleId=1", "ImagePositioningDisabled")]
        public void GravityGalleryNamesTheMissingParameter(string query, string parameter)
        {
            Assert.Equal("{\"error\":\"" + parameter + " parameter not found in request query string.\"}", TestSite.Request(Handlers + "GetGravityGaleryHtml.ashx" + query));
        }

        [Fact]
        public void GravityGalleryAnswersTheSettingsLookupsErrorAsJson()
        {
            string reply = TestSite.Request(Handlers + "GetGravityGaleryHtml.ashx?ItemId=1&ModuleId=1&TabId=1&TabModuleId=1&ImagePositioningDisabled=false");
            Assert.StartsWith("{\"error\":", reply);
            Assert.DoesNotContain("parameter not found", reply);
        }

        // Images and their file names

        [Theory]
        [InlineData(1200, 800, 150, 100)]
        [InlineData(100, 50, 100, 50)]
        public void GalleryThumbnailFitsTheBoxAndKeepsTheAspect(int width, int height, int thumbWidth, int thumbHeight)
        {
            string gallery = Gallery("photo.jpg", width, height);
            Assert.Equal("/Portals/0/ImageGallery/3/7/thumb_photo.jpg", NewsGalleryData.GenerateMainThumb(home, "/Portals/0/", "photo.jpg", 3, 7, 150, 150));
            AssertSize(Path.Combine(gallery, "thumb_photo.jpg"), thumbWidth, thumbHeight);
        }

        [Theory]
        [InlineData(800, 600, "/Portals/0/ImageGallery/3/7/photo__orig.jpg")]
        [InlineData(300, 200, "")]
        public void MainImageGetsAResizedOrigCopyOnlyWhenItIsTooLarge(int width, int height, string copy)
        {
            string gallery = Gallery("photo.jpg", width, height);
            Assert.Equal(copy, NewsGalleryData.ResizeMainImageFromHeader(home, "/Portals/0/", "photo.jpg", 3, 7, 400, 400));
            if (copy == "")
                Assert.False(File.Exists(Path.Combine(gallery, "photo__orig.jpg")));
            else
                AssertSize(Path.Combine(gallery, "photo__orig.jpg"), 400, 300);
        }

        [Theory]
        [InlineData(800, 600, 200, 200)]
        [InlineData(150, 100, 150, 100)]
        public void ViewerThumbnailIsCroppedToTheBoxAndNamedWithItsPrefix(int width, int height, int thumbWidth, int thumbHeight)
        {
            string source = Path.Combine(Gallery("photo.jpg", width, height), "photo.jpg");
            string viewer = Path.Combine(home, "ImageGallery", "5", "article-thumb");
            Directory.CreateDirectory(viewer);
            Assert.Equal("thumbphoto.jpg", NewsGalleryData.SmartResizeAndCrop(home, "/Portals/0/", source, 5, "article-thumb", 200, 200, "thumb"));
            AssertSize(Path.Combine(viewer, "thumbphoto.jpg"), thumbWidth, thumbHeight);
        }

        [Fact]
        public void WebPCopyIsARealWebPOfTheImagesSize()
        {
            File.WriteAllBytes(home + "photo.jpg", Jpeg(64, 48));
            NewsData.CreateWebPImage(home + "photo.jpg", home + "photo.webp");
            byte[] webp = File.ReadAllBytes(home + "photo.webp");
            Assert.Equal("RIFF WEBP", Encoding.ASCII.GetString(webp, 0, 4) + " " + Encoding.ASCII.GetString(webp, 8, 4));
            SixLabors.ImageSharp.IImageInfo info = SixLabors.ImageSharp.Image.Identify(home + "photo.webp");
            Assert.Equal(new Size(64, 48), new Size(info.Width, info.Height));
        }

        // Links to a media item

        [Fact]
        public void MediaLinkWithoutFriendlyUrlsKeepsEachQueryPairWhole()
        {
            Assert.Equal("/Default.aspx?tabid=1&articleid=5&mediaId=7", MediaManipulation.GenerateMediaURL("articleid=5&mediaId=7&", false, 0, 1));
        }

        // The lightbox entries of a gallery

        [Fact]
        public void LiteLightboxCommentsGoToTheModulesRatingsPageAtTheSiteRoot()
        {
            var media = new GravityGalleryMedia { PictureID = 7, MediaType = "Picture", FileName = "photo.jpg", Info = "" };
            // At the site root the gallery passes "/" as the module's client root.
            var item = GravityHtmlOutput.GenerateSmbLightItem(media, false, false, "mediaId=7&", false, 0, 1, 1, false, true, "", "/", "/Portals/0/");
            Assert.StartsWith("/DesktopModules/LanraVexnews/ratings.aspx?p=0&m=1&id=7&", item.comments.backend);
        }

        [Fact]
        public void FullLightboxItemAfterAJournalItemIsNotTiedToThatJournalEntry()
        {
            var journalItem = new GravityGalleryMedia { PictureID = 1, MediaType = "Picture", FileName = "one.jpg", Info = "", JournalId = 5 };
            var plainItem = new GravityGalleryMedia { PictureID = 2, MediaType = "Picture", FileName = "two.jpg", Info = "" };
            var shared = new SmbItemInitOptions();
            SmbItemData(journalItem, shared);
            Assert.Equal(SmbItemData(plainItem, new SmbItemInitOptions()), SmbItemData(plainItem, shared));
        }

        [Fact]
        public void FullLightboxReadsALocalVideosSizeFromItsUrl()
        {
            var video = new GravityGalleryMedia { PictureID = 3, MediaType = "Video", FileName = "clip.mp4?mwidth=640&mheight=360", Info = "" };
            var options = new SmbItemInitOptions();
            SmbItemData(video, options);
            Assert.Equal("640x360", options.mWidth + "x" + options.mHeight);
        }

        // Comment avatars

        [Fact]
        public void ProfilePictureHandlerAtTheSiteRootIsAPathOnThisSite()
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, "", "", new StringWriter()));
            try
            {
                Assert.StartsWith("/DesktopModules/", ProfilePictureHandler.GetProfilePictureHandler());
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        // The category tree

        [Theory]
        [InlineData(0, "1:0:0 2:1:1 3:2:2")]
        [InlineData(2, "1:0:0 3:1:1")]
        [InlineData(1, "2:0:0 3:2:1")]
        public void HiddenCategoriesLeaveTheirChildrenUnderTheNearestShownAncestor(int hidden, string tree)
        {
            var categories = new List<Category>
            {
                new Category { CategoryID = 1, ParentCategoryID = 0, Level = 0, Show = hidden != 1 },
                new Category { CategoryID = 2, ParentCategoryID = 1, Level = 1, Show = hidden != 2 },
                new Category { CategoryID = 3, ParentCategoryID = 2, Level = 2, Show = true },
            };
            CategoryController.FixCategoryLevels(categories);
            Assert.Equal(tree, string.Join(" ", categories.Select(c => c.CategoryID + ":" + c.ParentCategoryID + ":" + c.Level)));
        }

        // Widgets

        [Theory]
        [InlineData("0/Dark", "~/Portals/0/Dark/list.html")]
        [InlineData("@pid@DesktopModules/Themes/Dark", "~/DesktopModules/Themes/Dark/list.html")]
        public void EventsWidgetTemplateLiesInThePortalsThemeFolder(string theme, string path)
        {
            Assert.Equal(path, new MyEventsSettings { Theme = theme, HtmlTemplate = "list.html" }.GetHtmlTemplateRelativePath(0));
        }

        [Theory]
        [InlineData(true, true, CategoryFilterType.Cascade)]
        [InlineData(false, true, CategoryFilterType.AllCategories)]
        [InlineData(false, false, CategoryFilterType.Selection)]
        public void EventsWidgetCategoryFilterPrefersChildCategoriesThenAll(bool addChildren, bool showAll, CategoryFilterType filter)
        {
            var settings = new MyEventsSettings { AutoAddChildCategories = addChildren, ShowAllCategories = showAll };
            Assert.Equal(filter, settings.CommonModuleParameters.CategoryFilterType);
        }

        [Fact]
        public void ContentBlocksCacheKeySharesPageOneAndKeepsCategoriesApart()
        {
            Assert.Equal(ContentBlockCache.GetHtmlCacheKey(0, 1, null, 1, "en-US"), ContentBlockCache.GetHtmlCacheKey(0, 1, null, 0, "en-US"));
            Assert.NotEqual(ContentBlockCache.GetHtmlCacheKey(0, 1, null, 1, "en-US"), ContentBlockCache.GetHtmlCacheKey(0, 1, 4, 1, "en-US"));
        }

        /// <summary>One full-lightbox entry, built as the gallery builds each of its items, in community mode.</summary>
        private static string SmbItemData(GravityGalleryMedia media, SmbItemInitOptions options)
        {
            bool flowPlayer = false, audio = false;
            return GravityHtmlOutput.GenerateSMBItemData(new GravityGallerySettings(), "", new SocialMediaBoxController("", ""), options, 0, media, false, 0, 1, 1,
                ref flowPlayer, ref audio, new SmbSettings(), true, 9, "/Portals/0/");
        }

        /// <summary>Writes a JPEG into the test's ImageGallery/3/7 folder and returns that folder.</summary>
        private string Gallery(string name, int width, int height)
        {
            string gallery = Path.Combine(home, "ImageGallery", "3", "7");
            Directory.CreateDirectory(gallery);
            File.WriteAllBytes(Path.Combine(gallery, name), Jpeg(width, height));
            return gallery;
        }

        private static byte[] Jpeg(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.SteelBlue);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>Posts the form as the host's command line does: its body is read from a file.</summary>
        private string Post(string pathAndQuery, byte[] form)
        {
            File.WriteAllBytes(home + "form", form);
            return TestSite.Run(pathAndQuery, FormType, home + "form");
        }

        private static byte[] Form(string field, string fileName, byte[] content)
        {
            byte[] head = Encoding.ASCII.GetBytes("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + field + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + Boundary + "--\r\n");
            return head.Concat(content).Concat(tail).ToArray();
        }

        private static void AssertSize(string path, int width, int height)
        {
            using (Image image = Image.FromFile(path))
                Assert.Equal(new Size(width, height), image.Size);
        }
    }
}
