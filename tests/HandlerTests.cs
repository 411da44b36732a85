using Xunit;

namespace Tests
{
    public class HandlerTests
    {
        [Fact]
        public void GetCategoriesAnswersInvalidParametersWhenNoIdsAreGiven()
        {
            Assert.Equal("invalid_parms", TestSite.Request("DesktopModules/LanraVexNews/GetCategories.ashx"));
        }

        [Fact]
        public void SearchUsersAnswersAnEmptyArrayWhenTheSearchFails()
        {
            // No search phrase is given, so the search throws before any user is listed.
            Assert.Equal("[]", TestSite.Request("DesktopModules/LanraVexNews/SearchUsers.ashx?PortalId=0&ModuleId=1&TabId=1"));
        }
    }
}
