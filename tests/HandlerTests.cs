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
    }
}
