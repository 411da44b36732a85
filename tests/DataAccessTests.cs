using System.Collections.Generic;
using System.Reflection;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.CustomFields;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules the data classes compute without SQL Server. The owner and qualifier come from
    /// tests/app.config (Tests.dll.config): databaseOwner "dbo", objectQualifier "dnn". Private
    /// methods are called by reflection only where every public caller opens the connection first.
    /// </summary>
    public class DataAccessTests
    {
        private static object CallPrivate(System.Type type, string name, params object[] args)
        {
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        // Owner and qualifier prefixes

        [Fact]
        public void OwnerEndsWithADotAndQualifierWithAnUnderscore()
        {
            Assert.Equal("dbo.dnn_", QuasaRiaConnectionManager.GetOwnerAndQualifier());
            Assert.Equal("dnn_", QuasaRiaConnectionManager.dbObjectQualifier());
        }

        // Id lists and filters written into the SQL text

        [Theory]
        [InlineData("12, 7", "12,7")]
        [InlineData(" 012,abc,,-3", "12,-3")]
        [InlineData("x,", "NULL")]
        [InlineData(null, "NULL")]
        public void SafeIdListKeepsOnlyIntegers(string ids, string expected)
        {
            Assert.Equal(expected, CallPrivate(typeof(DataAccess), "ToSafeIdList", ids));
        }

        [Fact]
        public void HistoryColumnsAreQuotedOneByOne()
        {
            Assert.Equal("[Title], [a]]b], *", CallPrivate(typeof(DataAccess), "BuildHistoryColumnList", "[Title], a]b ,*"));
        }

        [Theory]
        [InlineData(false, null)]
        [InlineData(true, null)]
        [InlineData(false, "en-US")]
        [InlineData(true, "en-US")]
        public void LetterFilterClosesEveryParenthesisItOpens(bool searchEvents, string localeCode)
        {
            var settings = new SearchController.SearchSettings { SearchEvents = searchEvents };
            settings.SettingsJson.SearchByLetter.LocaleAlphabets.Add(new LocaleAlphabet { LocaleCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name, Alphabet = "A,B,C,CH" });
            string sql = new SearchController.SearchByLetterHelper(new PortalSettings(), settings).GetPartialSql(localeCode);
            Assert.Equal(sql.Split('(').Length, sql.Split(')').Length);
        }

        [Theory]
        [InlineData(" ")]
        [InlineData("Title,,Body")]
        public void ArchiveWithABlankColumnRunsNoQuery(string columns)
        {
            Assert.Empty(DataAccess.GetArchiveArticles(1, columns).Tables);
        }

        [Fact]
        public void NoCategoryIdsMeansNoCategoryExists()
        {
            Assert.False(DataAccess.ExistsAtLeastOneCategory(0, new List<int>()));
        }

        // Search parameters built before the search's SQL call

        [Fact]
        public void EventDateSearchWithNeitherBoundSearchesEveryDate()
        {
            var controller = new NewsDataController(new PortalSettings { PortalId = 0 }, new UserInfo { UserID = 5 }, false);
            var found = controller.SearchNewsContent(0, new SettingsController.NewsModuleSettings(), new PermissionsController.Permissions(),
                new SearchController.SearchSettings(), new CustomFieldsFilter { ByEventStartDate = true }, new CustomFieldsDB.CustomFieldsSearchOptions());
            Assert.Empty(found.listArticle);
        }

        // Error path: the permission read and the registration save when the database can't be reached

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void DocumentDownloadIsAllowedToAdminsOnlyWithoutTheDatabase(bool isAdmin, bool expected)
        {
            Assert.Equal(expected, PermissionsDB.HasDocumentDownloadPermissionsByArtilcePermissions(0, 1, 2, isAdmin));
        }

        [Fact]
        public void RegistrationSaveReportsFailureWithoutTheDatabase()
        {
            Assert.False(EvriRen.Modules.LanraVexNews.Events.EventsDataDB.UpdateRegisterUserToEvent(
                new EvriRen.Modules.LanraVexNews.Events.EventUserItem { ArticleID = 1, EventUserID = 2 }));
        }
    }
}
