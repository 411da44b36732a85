using System;
using System.Xml;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Cache;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the settings, permissions, handler bases and helpers compute before any SQL call.
    /// </summary>
    public class SettingsAndPermissionsTests
    {
        private const string Ids = "PortalId=0&ModuleId=1&TabId=1";

        // The handler base (HttpHandlerBase) through GetCategories

        [Theory]
        [InlineData("PortalId=0&ModuleId=1")]
        [InlineData("PortalId=-1&ModuleId=1&TabId=1")]
        [InlineData("PortalId=0&ModuleId=x&TabId=1")]
        public void HandlerBaseRefusesMissingOrBadIds(string query)
        {
            Assert.Equal("invalid_parms", TestSite.Request("DesktopModules/LanraVexNews/GetCategories.ashx?" + query));
        }

        [Fact]
        public void HandlerBaseLetsValidIdsThroughToTheSettingsLookup()
        {
            // Past the checks, the lookup fails at its SQL call; GetCategories logs it and writes nothing.
            Assert.Equal("", TestSite.Request("DesktopModules/LanraVexNews/GetCategories.ashx?" + Ids));
        }

        // APIHttpHandlerBase through ThemeSelection (the signed-in user is an administrator)

        [Theory]
        [InlineData(Ids)]
        [InlineData(Ids + "&Action=GetThemes")]
        [InlineData("PortalId=0&TabId=1&Action=getthemes")]
        public void ApiHandlerBaseRefusesAMissingIdOrAnUnknownAction(string query)
        {
            Assert.Equal("base parameters were null", TestSite.Request("DesktopModules/LanraVexNews/ThemeSelection.ashx?" + query));
        }

        [Theory]
        [InlineData("getthemes")]
        public void ApiHandlerBaseLetsThemeSelectionsActionsThrough(string action)
        {
            Assert.NotEqual("base parameters were null", TestSite.Request("DesktopModules/LanraVexNews/ThemeSelection.ashx?" + Ids + "&Action=" + action));
        }

        // Settings defaults and parsing

        [Theory]
        [InlineData("True", true)]
        [InlineData("on", true)]
        [InlineData("true", false)]
        [InlineData(null, false)]
        public void BackupBooleansAreReadByExactText(string text, bool expected)
        {
            Assert.Equal(expected, SettingsController.ConvertToBoolean(text));
        }

        [Fact]
        public void BackupXmlFillsParsableValuesAndKeepsDefaultsForTheRest()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<s><NumberOfPosts>12</NumberOfPosts><ColumnWidth>wide</ColumnWidth><ShowPaging>0</ShowPaging><OpenInTab>7</OpenInTab><NumberOfPagerLinks/></s>");
            var settings = (SettingsController.NewsModuleSettings)SettingsController.FillObjectFromXML(new SettingsController.NewsModuleSettings(), xml.DocumentElement);
            Assert.Equal(12, settings.NumberOfPosts);
            Assert.Equal(250, settings.ColumnWidth);
            Assert.False(settings.ShowPaging);
            Assert.Equal("7", settings.OpenInTab);
            Assert.Equal(10, settings.NumberOfPagerLinks);
        }

        [Theory]
        [InlineData(3, true, 20)]
        [InlineData(3, false, 9)]
        [InlineData(-1, false, 20)]
        public void ModuleTakesAPortalGroupWhenItsSourceFlagIsSetOrTheModuleIsNew(int moduleId, bool mainDisplayFromPortal, int expectedPosts)
        {
            var portal = new SettingsController.NewsPortalSettings { PortalID = 0, NumberOfPosts = 20 };
            var module = new SettingsController.NewsModuleSettings { ModuleID = moduleId, MainDisplayPMSource = mainDisplayFromPortal, NumberOfPosts = 9 };
            new SettingsController().CopyPortalSettingsToModuleSettings(portal, module);
            Assert.Equal(expectedPosts, module.NumberOfPosts);
        }

        [Fact]
        public void ModuleTakesTheDocumentRightWithThePortalPermissionGroup()
        {
            var portal = new SettingsController.NewsPortalSettings { PortalID = 0, ShowDocumentsWithoutPermissions = true };
            var module = new SettingsController.NewsModuleSettings { ModuleID = 3, PermissionsPMSource = true };
            new SettingsController().CopyPortalSettingsToModuleSettings(portal, module);
            Assert.True(module.ShowDocumentsWithoutPermissions);
        }

        [Fact]
        public void NoPortalSettingsGiveNoModuleSettings()
        {
            Assert.Null(new SettingsController().GetModuleSettings(null, 1));
        }

        // Permission decisions from given settings and user roles

        private static readonly PortalSettings Portal = new PortalSettings { PortalId = 0, AdministratorRoleName = "Administrators" };

        [Fact]
        public void WithoutModuleSettingsNothingIsGranted()
        {
            var user = new UserInfo { UserID = 5, IsSuperUser = true };
            var permissions = new PermissionsController().GetPermissions(Portal, user, null);
            Assert.False(permissions.AddArticleToAll);
            Assert.False(permissions.DocumentDownload);
        }

        [Theory]
        [InlineData(true, null)]
        [InlineData(false, 4)]
        public void SuperUserGetsEveryRightWithoutLimitsInTheSettingsScope(bool portalPermissions, int? expectedModuleId)
        {
            var settings = new SettingsController.NewsModuleSettings { ModuleID = 4, PermissionsPMSource = portalPermissions };
            var permissions = new PermissionsController().GetPermissions(Portal, new UserInfo { UserID = 5, IsSuperUser = true }, settings);
            Assert.True(permissions.ApproveArticles && permissions.AddArticleToAll && permissions.EventRegistration);
            Assert.Null(permissions.ArticleLimit);
            Assert.Equal(expectedModuleId, permissions.ModuleID);
        }

        [Fact]
        public void ResourceUrlKeepsTheAliasPathApartFromTheResource()
        {
            var portal = new PortalSettings { DefaultPortalAlias = "example.com/child" };
            Assert.Equal("http://example.com/child/Portals/0/a.png", UrlHelper.GetResourceAbsoluteUrl(portal, "/Portals/0/a.png"));
        }

        // Date helpers

        [Theory]
        [InlineData("2020-05-03", true)]
        [InlineData("1700-01-01", false)]
        [InlineData("no date", false)]
        [InlineData("", false)]
        public void OnlyParsableDatesInsideTheSqlRangeAreValid(string text, bool valid)
        {
            DateTime? value = DateTimeHelper.GetValidatedValue(text);
            Assert.Equal(valid, value.HasValue);
            if (valid)
                Assert.Equal(new DateTime(2020, 5, 3), value.Value);
        }

        [Theory]
        [InlineData("2:30 pm", true, 14, 30)]
        [InlineData("12:10 am", true, 0, 10)]
        [InlineData("12:00 pm", true, 12, 0)]
        [InlineData("09:05:59", true, 9, 5)]
        [InlineData(":30", false, 0, 0)]
        public void TimeTextSetsTheClockOfTheDate(string time, bool parsed, int hour, int minute)
        {
            var date = new DateTime(2020, 5, 3);
            Assert.Equal(parsed, DateTimeHelper.CheckAndAddTime(ref date, time));
            Assert.Equal(new DateTime(2020, 5, 3, hour, minute, 0), date);
        }

        [Fact]
        public void PortalTimeConvertsToAndFromUtc()
        {
            var portal = new PortalSettings { TimeZone = TimeZoneInfo.CreateCustomTimeZone("Plus2", TimeSpan.FromHours(2), "Plus2", "Plus2") };
            Assert.Equal(new DateTime(2020, 5, 3, 8, 0, 0), DateTimeHelper.ConvertDateTimeToUTC(new DateTime(2020, 5, 3, 10, 0, 0), portal, null));
            Assert.Equal(new DateTime(2020, 5, 3, 10, 0, 0), DateTimeHelper.ConvertDateTimeFromUTC(new DateTime(2020, 5, 3, 8, 0, 0), portal, null));
        }

        [Theory]
        [InlineData("2020", "2", "29", true)]
        [InlineData("1700", "1", "1", false)]
        [InlineData("2020", "x", "1", false)]
        public void DatePartsMustFormASqlDate(string year, string month, string day, bool valid)
        {
            Assert.Equal(valid, DateTimeHelper.SqlValidDate(year, month, day, out int y, out int m, out int d));
            Assert.Equal(valid ? 2020 : 0, y);
        }

        // String helpers

        [Theory]
        [InlineData("1", true, 1)]
        [InlineData("0", false, 0)]
        [InlineData("abc", false, 0)]
        public void PrimaryKeysAreWholeNumbersFromOne(string text, bool valid, int expected)
        {
            Assert.Equal(valid, StringHelpers.TryParseIntPrimaryKeySql(text, out int id));
            Assert.Equal(expected, id);
        }

        [Theory]
        [InlineData("Hello wonderful world", 12, "Hello...")]
        [InlineData("<b>Short</b>", 20, "Short")]
        [InlineData("Unbreakablelongword", 8, "Unbre...")]
        [InlineData("Anything", 0, "")]
        public void StringCutStopsAtAWordAndAddsDots(string text, int length, string expected)
        {
            Assert.Equal(expected, StringHelpers.StringCut(text, length));
        }

        [Fact]
        public void UrlNamesLoseSpecialCharactersAndDoubleDashes()
        {
            Assert.Equal("Hello-World-a-b", StringHelpers.CleanNameForURLQuery("Hello, World: a -- b?"));
        }

        [Fact]
        public void SearchTermsKeepQuotedPhrasesAndDropRepeats()
        {
            Assert.Equal(new[] { "exact phrase", "foo", "bar" }, StringHelpers.GetSearchConditionPhrase("\"exact phrase\" foo bar foo"));
        }

        [Theory]
        [InlineData("fancybox")]
        [InlineData("colorbox")]
        public void LightBoxSizeIsReadFromTheDataSizesOfTheEmbedCode(string lightBox)
        {
            Assert.Equal("width: '600', height: '400'", StringHelpers.GetLightBoxSize("<a class=\"" + lightBox + "\" data-width=\"600\" data-height=\"400\"></a>"));
        }

        [Fact]
        public void AzureVideoIdIsTheTextAfterTheVideoIdMarker()
        {
            Assert.Equal("abc123", StringHelpers.VideoIdFromUrl("azure", "https://media.azure.net/Stream?VideoId=abc123"));
        }
    }

    // The host setting is shared by every test, so this one runs apart from the others.
    [CollectionDefinition("HostSetting", DisableParallelization = true)]
    public class HostSettingCollection { }

    [Collection("HostSetting")]
    public class CacheLifetimeTests
    {
        [Fact]
        public void NoCachingHostSettingKeepsNothingInTheCache()
        {
            var setting = DotNetNuke.Entities.Host.Host.PerformanceSetting;
            try
            {
                DotNetNuke.Entities.Host.Host.PerformanceSetting = (Globals.PerformanceSettings)0;
                CacheManager.Set("SettingsTests-NoCaching", "value");
                edsCacheManager.SetCache("edsNews-SettingsTests-NoCaching", "value");
                Assert.Null(DataCache.GetCache("SettingsTests-NoCaching"));
                Assert.Null(DataCache.GetCache("edsNews-SettingsTests-NoCaching"));
            }
            finally
            {
                DotNetNuke.Entities.Host.Host.PerformanceSetting = setting;
            }
        }
    }
}
