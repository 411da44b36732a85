using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using DotNetNuke.Common.Utilities;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Common.View;
using EvriRen.Modules.LanraVexNews.CustomFields;
using EvriRen.Modules.LanraVexNews.Tokens;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ChameleonData handler, token replacement on templates and articles made here, the
    /// static header and footer of a list template, a template's group name and the Chameleon
    /// preset parser.
    /// </summary>
    public class TokensAndTemplatesTests
    {
        /// <summary>
        /// The token code that reads the portal or the database runs in a domain set up as the
        /// site's: the site's web.config, the DNN stand-in's portal, the application's virtual
        /// path "/" (ArticleDetailsTokens resolves "~") and what a warm cache holds for the portal
        /// (its SEO characters). The provider settings are read first: on Mono, configuration is
        /// looked up as a web application's once System.Web's runtime starts, which is also why
        /// none of this runs in the tests' own domain.
        /// </summary>
        private sealed class SiteDomain : MarshalByRefObject
        {
            public SiteDomain()
            {
                QuasaRiaConnectionManager.GetOwnerAndQualifier();
                SiteSetup.EnsureSetUp();
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                DataCache.SetCache("edsNews-0-SEO_ReplaceCharacters", new Dictionary<string, string>(), TimeSpan.FromHours(1));
            }

            public string Run(Func<string> job)
            {
                return job();
            }

            public string Run(Func<string, string> job, string input)
            {
                return job(input);
            }
        }

        private static readonly Lazy<SiteDomain> site = new Lazy<SiteDomain>(() =>
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain domain = AppDomain.CreateDomain("TokensAndTemplates", null, new AppDomainSetup
            {
                ApplicationBase = bin, ConfigurationFile = Path.GetFullPath(Path.Combine(bin, "..", "Host", "web.config"))
            });
            return (SiteDomain)domain.CreateInstanceAndUnwrap(typeof(SiteDomain).Assembly.FullName, typeof(SiteDomain).FullName);
        });

        private static string GenerateArticleHtml(string template, int? cfGroupId)
        {
            return ArticleDetailsTokens.GenerateArticleHtml(SiteSetup.Portal, new SettingsController.NewsPortalSettings(),
                new SettingsController.NewsPortalSettings(), template, MakeArticle(cfGroupId), null, 1, 1, null, 1);
        }

        private static Article MakeArticle(int? cfGroupId = null)
        {
            return new Article
            {
                ArticleID = 42, PortalID = 0, CFGroupeID = cfGroupId, Title = "Spring <fair>",
                Summary = "<b>Opening</b> day of the fair", ArticleText = "<p>The fair opens on Monday.</p>",
                PublishDate = new DateTime(2024, 5, 1)
            };
        }

        [Theory]
        [InlineData("", "")]
        [InlineData("?ChameleonID=42&portalid=0&moduleid=1&tabid=1&UL=true", "[]")]
        public void ChameleonDataAnswersNothingWithoutIdsAndAnEmptyListWhenItsSettingsCannotBeRead(string query, string expected)
        {
            Assert.Equal(expected, TestSite.Request("DesktopModules/LanraVexNews/ChameleonData.ashx" + query).Trim());
        }

        [Fact]
        public void TokenReplaceFillsTheSummaryBlocksAndTheCleanTextFromTheArticle()
        {
            Assert.Equal("<p>Opening...</p>|The fair...", site.Value.Run(() =>
            {
                Article article = MakeArticle();
                string html = "[IF:ARTICLE-HAS-SUMMARY]<p>[SUMMARY:LENGTH:10:STRIPHTML]</p>[ENDIF:ARTICLE-HAS-SUMMARY]"
                    + "[IF:ARTICLE-HAS-NO-SUMMARY]none[ENDIF:ARTICLE-HAS-SUMMARY]|[CLEAN-ARTICLE-TEXT|LENGTH|12]";
                TokenReplace.ReplaceSummaryToken(SiteSetup.Portal, article.ArticleID, 1, 1, 1, false, "", "/", "/Portals/0/", ref html, article.Summary, 0);
                TokenReplace.ReplaceCleanArtickeTextToken(ref html, article);
                return html;
            }));
        }

        [Fact]
        public void TokenReplaceLeavesAGalleryTokenWhoseMediaCannotBeLoadedAndStillFillsTheSummary()
        {
            Assert.Equal("[GALLERY-ITEMID:7|width|100]Opening day", site.Value.Run(() =>
            {
                string html = "[GALLERY-ITEMID:7|width|100][SUMMARY]";
                TokenReplace.ReplaceSummaryToken(SiteSetup.Portal, 42, 1, 1, 1, false, "", "/", "/Portals/0/", ref html, "Opening day", 0);
                return html;
            }));
        }

        [Fact]
        public void TokenReplaceGivesThePlainCategoryNameForANameTokenWithoutLink()
        {
            string html = "<em>[CATEGORIES|nolink|name]</em>";
            TokenReplace.Categories(ref html, 1, null, new List<Article.Category> { new Article.Category(3, 0, "Sports", "", "#f00", "", "") },
                new Dictionary<int, SharingInfo>(), "/");
            Assert.Equal("<em>Sports</em>", html);
        }

        [Fact]
        public void TokenReplaceWritesACategoryNameAsTextInAPlainList()
        {
            string html = "[CATEGORIES|plain]";
            TokenReplace.Categories(ref html, 1, null, new List<Article.Category> { new Article.Category(3, 0, "fish & chips", "", "#f00", "", "") },
                new Dictionary<int, SharingInfo>(), "/");
            Assert.Equal("<span class='fish   chips' style='background-color:#f00'>fish &amp; chips</span>", html);
        }

        [Fact]
        public void CategoryLinkToAnAddressWritesTheAddressAndTheNameEncoded()
        {
            string html = "[CATEGORIES]";
            var links = new EvriRen.Modules.LanraVexNews.Categories.CategoryLink(new DotNetNuke.Entities.Portals.PortalSettings(),
                new SettingsController.NewsModuleSettings { OpenInTab = "-1", OpenLinksInPage = "-1" }, 1, 1, false, "", "", new Dictionary<string, string>());
            TokenReplace.Categories(ref html, 1, links, new List<Article.Category> { new Article.Category(3, 0, "fish & chips", "https://example.com/menu?day=1&lang=en", "#f00", "", "") },
                new Dictionary<int, SharingInfo>(), "/");
            Assert.Equal("<a href='https://example.com/menu?day=1&amp;lang=en' class='fish   chips' style='background-color:#f00' >fish &amp; chips</a>", html);
        }

        [Theory]
        [InlineData("<h2>News</h2>[StaticListMaskStart:head]<div id='x'>lblDisplayFilteredResults</div>[StaticListMaskEnd]", "<div id='x'>lblDisplayFilteredResults")]
        [InlineData("<h2>News</h2>[StaticListNoEntriesMaskStart:foot]<div id='x'>lblDisplayAllResults3</div>[StaticListNoEntriesMaskEnd]", "<div id='x'>lblDisplayAllResults3")]
        public void ListContentRendersATemplateWithMarkupBeforeItsFirstStaticMask(string template, string expected)
        {
            Assert.Contains(expected, site.Value.Run(html =>
            {
                var request = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, "", "", new StringWriter())).Request;
                return new EvriRen.Modules.LanraVexNews.ListContent.ListContentController.ListContent(request, SiteSetup.Portal, SiteSetup.User,
                    new SettingsController.NewsPortalSettings(), new SettingsController.NewsModuleSettings { OpenInTab = "-1", OpenLinksInPage = "-1" },
                    new PermissionsController.Permissions(), new UrlMeta(1, 1), new RequestControlMeta(NewsControlType.ContentBlocks, 1, 1, false),
                    new List<Article>(), "Html", "", html, false, "").HtmlTemplateMeta.TemplateHtml;
            }, template));
        }

        [Fact]
        public void ThemesReadsTheTemplateGroupNameFromTheTemplateFile()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<!--<NewsTemplatingGroupInformation>Magazine</NewsTemplatingGroupInformation>-->");
                Assert.Equal("Magazine", Themes.getFileTemplateGroup(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CFTokenReplacerRemovesTheFieldTokensOfAnArticleWithoutAFieldGroup()
        {
            Assert.Equal("abnone", site.Value.Run(() => new CFTokenReplacer(NewsViewMode.List, SiteSetup.Portal, "", false, "/")
                .ArticleTokenReplace("a[CF:Price]b[EXISTS:Price]has[/EXISTS]Price][MISSING:Color]none[/EXISTS]Color]", 42, MakeArticle().CFGroupeID, new SharingInfo(0), "")));
        }

        [Fact]
        public void CFTokenReplacerRendersAFieldWithoutADateAndShowsAnUploadAsAnImageWhenAskedTo()
        {
            Assert.Equal("<ul class=\"eds-ul\"><li> <strong></strong></li><li> <strong><img src=\"Portals/0TokenResources/42/a.png\" /></strong></li></ul>|ab|",
                site.Value.Run(() =>
                {
                    // The field rows are read from the cache under the given key, not from the database.
                    DataCache.SetCache("cf-42", new List<Field>
                    {
                        new Field { Token = "When", ControlTypeId = (int)CFControlType.DateTimePicker, Position = 1 },
                        new Field { Token = "File", ControlTypeId = (int)CFControlType.UploadField, Text = "a.png", Position = 2,
                            Options = System.Xml.Linq.XDocument.Parse("<Options><ShowImage>True</ShowImage></Options>") }
                    }, TimeSpan.FromHours(1));
                    return new CFTokenReplacer(NewsViewMode.List, SiteSetup.Portal, "", false, "/").ArticleTokenReplace(
                        "[ANY]|[EXISTS:When]a[CF:When]b[/EXISTS]When]|[IF When:isnot:2024-05-01]c[/IF]When]", 42, 1, new SharingInfo(0), "cf-42");
                }));
        }

        [Fact]
        public void CFTokenReplacerTestsNumbersForEqualityWithEqualsAndNotEquals()
        {
            Assert.Equal("a|b", site.Value.Run(() =>
            {
                DataCache.SetCache("cf-43", new List<Field>
                {
                    new Field { Token = "Seats", ControlTypeId = (int)CFControlType.Integer, Int = 5, Position = 1 },
                    new Field { Token = "Price", ControlTypeId = (int)CFControlType.Decimal, Decimal = 3.5m, Position = 2 }
                }, TimeSpan.FromHours(1));
                return new CFTokenReplacer(NewsViewMode.List, SiteSetup.Portal, "", false, "/").ArticleTokenReplace(
                    "[IF Seats:equals:5]a[/IF]Seats]|[IF Price:notequals:4]b[/IF]Price]", 43, 1, new SharingInfo(0), "cf-43");
            }));
        }

        [Fact]
        public void ArticleDetailsTokensRendersTheArticleIntoTheTemplate()
        {
            Assert.Equal("42|Spring &lt;fair&gt;|Anonymous|2024-05-01|",
                site.Value.Run(() => GenerateArticleHtml("[ArticleID]|[Title]|[AuthorLink]|[PublishDateFormat:yyyy-MM-dd]|[CF:Price]", null)));
        }

        [Fact]
        public void ArticleDetailsTokensReturnsTheTemplateUnfilledWhenTheArticlesCustomFieldsCannotBeRead()
        {
            Assert.Equal("[ArticleID]|[CF:Price]", site.Value.Run(() => GenerateArticleHtml("[ArticleID]|[CF:Price]", 3)));
        }

        [Fact]
        public void ArticleDetailsTokensDropsTheMapSectionOfAnArticleThatIsNoEvent()
        {
            Assert.Equal("<p></p>42", site.Value.Run(() => GenerateArticleHtml("<p>[ShowTheMap]map[/ShowTheMap]</p>[ArticleID]", null)));
        }

        [Fact]
        public void ListItemCallsForTheGravityGalleryOnlyWhenItsArticleHasAGallery()
        {
            Assert.Equal("False|True", site.Value.Run(() =>
            {
                var request = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, "", "", new StringWriter())).Request;
                var list = new ArticleList(request, SiteSetup.Portal, SiteSetup.User, new SettingsController.NewsPortalSettings(),
                    new SettingsController.NewsModuleSettings { OpenInTab = "-1", OpenLinksInPage = "-1" }, new PermissionsController.Permissions(), new UrlMeta(1, 1),
                    new RequestControlMeta(NewsControlType.View, 1, 1, false), "", "/", 1, "", "", "", "", "", "", false, "<!--android5-->");
                Article article = MakeArticle();
                list.GetHTMLDisplayListBySettings(article, 0, SiteSetup.User, "", SiteSetup.Portal, false);
                bool withoutGallery = list.initGravityGallery;
                article.ArticleGalleryID = 3;
                list.GetHTMLDisplayListBySettings(article, 1, SiteSetup.User, "", SiteSetup.Portal, false);
                return withoutGallery + "|" + list.initGravityGallery;
            }));
        }

        [Fact]
        public void GravityTokensScanFindsEachGalleryPlaceholderOfTheTemplate()
        {
            var tokens = new List<string>();
            GravityTokens.ScanTemplateGravitiyGalleryTokens("[TOP-MEDIAGALLERY:5--x]<div>[capped-mediagallery:3]</div>[featured-mediagallery:2]", ref tokens);
            Assert.Equal(new[] { ":5", "[top-mediagallery:3", "[featured-mediagallery:2" }, tokens);
        }

        [Fact]
        public void GravityTokensDropTheGalleryLinkAndItsSectionWithoutAGalleryModule()
        {
            string html = GravityTokens.ReplaceItemHeaderFooterTokens("<a href='[IMAGE-URL]'>[GALLERY-TITLE]</a>[IF-NOT-ALL-IMAGES]more[ENDIF-NOT-ALL-IMAGES]|[MODULEID]",
                new List<string> { "[IMAGE-URL]", "[GALLERY-TITLE]", "[IF-NOT-ALL-IMAGES]", "[MODULEID]" }, false, new GalleryInfo { Title = "Fair" },
                false, 1, 0, new StringBuilder(), new GravityGallerySettings { ModuleID = 1 }, "", 1, true, "");
            Assert.Equal("<a href=''></a>|1", html);
        }

        private const string Preset = "<GallerySettings><SSImageWidth>800</SSImageWidth><SSImageHeight>600</SSImageHeight>"
            + "<ThumbPanelInOut>outside</ThumbPanelInOut><ThumbPanelLRTB>right</ThumbPanelLRTB><ThumbPanelWidth>150</ThumbPanelWidth></GallerySettings>";

        private static ChameleonController.ChameleonSettings CalculatePreset(string preset)
        {
            // As ChameleonController.CalculateAndSaveSettings does: two copies of the preset read.
            var serializer = new XmlSerializer(typeof(ChameleonPresetParser.GallerySettings));
            var settings = new ChameleonController.ChameleonSettings();
            return ChameleonPresetParser.calculateChameleon((ChameleonPresetParser.GallerySettings)serializer.Deserialize(new StringReader(preset)),
                (ChameleonPresetParser.GallerySettings)serializer.Deserialize(new StringReader(preset)), ref settings);
        }

        [Fact]
        public void ChameleonPresetParserPlacesAnOutsideThumbnailPanelBesideTheImage()
        {
            ChameleonController.ChameleonSettings settings = CalculatePreset(Preset);
            Assert.Equal(new object[] { 650, 600, 650, 150, 600, "vertical" },
                new object[] { settings.ImapgePanelWidth, settings.ImapgePanelHeight, settings.ThumbPanelX, settings.ThumbPanelWidth, settings.ThumbPanelHeight, settings.ThumbDirection });
        }

        [Fact]
        public void ChameleonPresetParserPlacesAnInsideRightThumbnailPanelAtTheImagesRightEdge()
        {
            ChameleonController.ChameleonSettings settings = CalculatePreset(Preset.Replace("outside", "inside").Replace("</GallerySettings>",
                "<DisplayNestedGalleries>True</DisplayNestedGalleries><CategoryInOut>outside</CategoryInOut><CategoryLRTB>left</CategoryLRTB><CategoryWidth>100</CategoryWidth></GallerySettings>"));
            Assert.Equal(new object[] { 100, 700, 650 }, new object[] { settings.ImapgePanelTopX, settings.ImapgePanelWidth, settings.ThumbPanelX });
        }

        [Fact]
        public void ChameleonPresetParserKeepsTheResponsiveWidthUnderACommaCulture()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                ChameleonController.ChameleonSettings settings = CalculatePreset(Preset.Replace("800", "850").Replace("</GallerySettings>",
                    "<FixedResponsiveLayoutTypeSelect>responsive</FixedResponsiveLayoutTypeSelect></GallerySettings>"));
                Assert.Equal(8.5m, settings.SSImageWidth);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ChameleonPresetParserRefusesASizeThatIsNotAWholeNumber()
        {
            Assert.Throws<FormatException>(() => CalculatePreset(Preset.Replace("150", "150px")));
        }
    }
}
