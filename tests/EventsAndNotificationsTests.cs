using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Comments;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexNews.Widgets.RecentComments;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Events, comments and notifications: the iCalendar handler through the site, and the rules
    /// these files compute from given data before any SQL call.
    /// </summary>
    public class EventsAndNotificationsTests
    {
        private static readonly TimeZoneInfo Plus2 = TimeZoneInfo.CreateCustomTimeZone("Plus2", TimeSpan.FromHours(2), "Plus2", "Plus2");

        private static PortalSettings Portal()
        {
            return new PortalSettings { PortalId = 0, PortalName = "Example", AdministratorRoleName = "Administrators", TimeZone = Plus2 };
        }

        // The iCalendar handler

        [Fact]
        public void ICalendarWritesNothingWhenItsSettingsCannotBeRead()
        {
            // Registered under its module path; with no ids it still looks up the portal's
            // settings, reaches SQL there and answers with an empty body.
            Assert.Equal("", TestSite.Request("DesktopModules/LanraVexNews/iCalendar.ashx"));
        }

        // Event mail, written to the mail pickup folder

        [Theory]
        [InlineData("5_6", "tabid=5&mid=6&verify=")]
        [InlineData("", "tabid=1&mid=2&verify=")]
        public void VerifyMailLinksToThePageWhereEventPostsOpen(string whereToOpen, string expectedLink)
        {
            string body = SendInOwnDomain(whereToOpen, null);
            Assert.Contains(expectedLink, body);
        }

        [Fact]
        public void VerifyMailPutsTheLinkInPlaceOfTheTemplatesMessageToken()
        {
            string body = SendInOwnDomain("", "Hello, open %%Message%% now");
            Assert.Contains("Hello, open /Default.aspx?tabid=1&mid=2&verify=", body);
            Assert.DoesNotContain("%%Message%%", body);
        }

        /// <summary>
        /// Runs EmailNotifications.SendVerify in an application domain of its own, whose app
        /// settings name a temporary mail pickup folder, and reads back the message written there.
        /// </summary>
        private static string SendInOwnDomain(string whereToOpen, string template)
        {
            string folder = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var domain = AppDomain.CreateDomain("mail", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("folder", folder);
                domain.SetData("whereToOpen", whereToOpen);
                domain.SetData("template", template);
                domain.DoCallBack(SendVerify);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
            string message = File.ReadAllText(Directory.GetFiles(folder, "*.eml").Single());
            Directory.Delete(folder, true);
            return ReadBody(message);
        }

        private static void SendVerify()
        {
            // Under Mono, ASP.NET's configuration takes over the app settings once the hosting
            // environment is first asked (as the module's code does), and can be set from then on.
            if (!System.Web.Hosting.HostingEnvironment.IsHosted)
                System.Configuration.ConfigurationManager.AppSettings["MailPickupFolder"] = (string)AppDomain.CurrentDomain.GetData("folder");
            DotNetNuke.Entities.Host.Host.HostEmail = "host@example.invalid"; // DNN's host e-mail, the default sender
            EmailNotifications.SendVerify(Portal(), 2, 1, (string)AppDomain.CurrentDomain.GetData("whereToOpen"), null,
                (string)AppDomain.CurrentDomain.GetData("template"), "reader@example.invalid", null,
                new EventEmailUserVerify { EventUserItemID = 3, ActivationCode = Guid.NewGuid() });
        }

        /// <summary>The message's body, which the mail writer encodes in base64.</summary>
        private static string ReadBody(string message)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(message.Substring(message.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4)));
        }

        // Date-time conversions

        [Theory]
        [InlineData(null, "0001-01-01 00:00")]
        [InlineData("2024-03-01 22:30", "2024-03-02 00:30")]
        public void DeleteRequestDateIsShownInThePortalsTimeZone(string utc, string expected)
        {
            var user = new EventUserShortInfo { DeleteRequestDateUtc = utc == null ? (DateTime?)null : DateTime.SpecifyKind(DateTime.Parse(utc), DateTimeKind.Utc) };
            Assert.Equal(expected, user.DeleteRequestDate(Portal()).ToString("yyyy-MM-dd HH:mm"));
        }

        [Fact]
        public void CulturesWritingHoursAsHHUseTheTwentyFourHourClock()
        {
            Assert.True(new CultureInfo("de-DE").Is24HourClock());
            Assert.False(new CultureInfo("en-US").Is24HourClock());
        }

        [Fact]
        public void DatePartsThatNameNoDayAreInvalid()
        {
            Assert.False(DateTimeHelper.SqlValidDate("2021", "2", "29"));
            Assert.False(DateTimeHelper.SqlValidDate("2021", "4", "31", out int y, out int m, out int d));
            Assert.False(DateTimeHelper.SqlValidDate("2021", "13", out y, out m));
        }

        // Date-restricted prices: the columns are "register before" dates, the rows price kinds

        private static DateRestrictionPayment Prices(params string[] dates)
        {
            string json = "{\"structure\":{\"x\":[" + string.Join(",", dates.Select(d => "{\"value\":\"" + d + "\"}")) + "],"
                + "\"y\":[{\"name\":\"Adult\"},{\"name\":\"Child\"}]},"
                + "\"matrix\":[" + string.Join(",", dates.Select((d, i) => "[\"" + (10 * (i + 1)) + "\",\"" + (i + 1) + "\"]")) + "]}";
            return new DateRestrictionPayment(Portal(), new UserInfo { UserID = -1 }, new SettingsController.NewsPortalSettings(), json, null);
        }

        [Fact]
        public void PricesComeFromTheFirstColumnWhoseDateIsStillAhead()
        {
            DateRestrictionPayment prices = Prices("2000-01-01T00:00:00Z", "2098-01-01T00:00:00Z", "2099-01-01T00:00:00Z");
            Assert.True(prices.IsRegistrationActive());
            Assert.Equal(2m, prices.LowestPrice);
            Assert.Equal(20m, prices.HighestPrice);
        }

        [Fact]
        public void RegistrationClosesWhenEveryDateHasPassed()
        {
            DateRestrictionPayment prices = Prices("2000-01-01T00:00:00Z", "2001-01-01T00:00:00Z");
            Assert.False(prices.IsRegistrationActive());
            Assert.Equal(0m, prices.LowestPrice);
        }

        [Fact]
        public void AColumnDateIsStoredAsTheEndOfThatDayInUtc()
        {
            DateRestrictionPayment prices = Prices("2030-03-10");
            prices.ConvertToInvariant();
            Assert.Equal(new DateTime(2030, 3, 10, 21, 59, 59), DateTime.Parse(prices.MatrixMembers.Structure.x[0].Value, System.Globalization.CultureInfo.InvariantCulture));
        }

        // Recent comments: the page asked for and the filters, set before the query runs

        private static readonly UserInfo Reader = new UserInfo { UserID = 5, PortalID = 0, Roles = new string[0] };

        [Theory]
        [InlineData(3, 21, 30)]
        [InlineData(0, 1, 10)]
        public void RecentCommentsAskForOneBasedInclusivePages(int page, int from, int to)
        {
            var comments = new CommentsByArticles(Portal(), Reader, new RecentCommentsSettings { ItemsPerPage = 10 }, new SettingsController.NewsModuleSettings(), new PermissionsController.Permissions(), page);
            Assert.Equal(from, comments.sqlParams.ItemsFrom);
            Assert.Equal(to, comments.sqlParams.ItemsTo);
            Assert.Empty(comments.RecentCommentList);
        }

        [Theory]
        [InlineData(true, true, 2)]
        [InlineData(false, true, 0)]
        [InlineData(false, false, 1)]
        public void RecentCommentsCategoryFilterPrefersChildCategories(bool autoAddChildren, bool showAll, int expected)
        {
            var settings = new RecentCommentsSettings { ItemsPerPage = 10, AutoAddChildCategories = autoAddChildren, ShowAllCategories = showAll };
            var comments = new CommentsByArticles(Portal(), Reader, settings, new SettingsController.NewsModuleSettings(), new PermissionsController.Permissions(), 1);
            Assert.Equal(expected, comments.sqlParams.CategoryFilterType);
        }

        [Theory]
        [InlineData(EventsFilterType.LimitToNumberOfDaysInPast, 7, EventsDateRangeType.FromDateTime, true)]
        [InlineData(EventsFilterType.ShowOnlyPastEvents, null, EventsDateRangeType.OnlyPastEvents, false)]
        public void CommentsOnEventsAreLimitedByTheEventsDateFilter(EventsFilterType filter, int? days, EventsDateRangeType expected, bool hasStart)
        {
            var settings = new RecentCommentsSettings { ItemsPerPage = 10, EventsFilterType = filter, FilterByEventsLimitByDays = days };
            var comments = new CommentsByAllContent(Portal(), Reader, settings, new SettingsController.NewsModuleSettings(), new PermissionsController.Permissions(), 1);
            Assert.Equal(expected, comments.sqlParams.EventsDateRangeType);
            Assert.Equal(hasStart, comments.sqlParams.StartDate.HasValue);
        }
    }
}
