/*
 * Parameter objects that carry portal and user identity, filters, paging and date settings into
 * the news controller's calendar, archive, search and tag-list queries. The archive and
 * calendar-data classes take portal settings and the current user in their constructors and fill
 * identity and the admin flag there, behind private setters, so these cannot be changed later. The
 * upcoming-events class has no constructor, so its caller must set identity itself. The search
 * class and the tag-list constructor start with the same ordering, paging and settings-source
 * defaults.
 */
using System;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class NewsDataController
    {
        public sealed partial class Params_TagCloud
        {
            /// <summary>
            /// A flag added to the tag cloud parameters; what it narrows is decided by whichever
            /// query reads it.
            /// </summary>
            public bool FilterByEvents { get; set; }
        }

        /// <summary>
        /// With no constructor, PortalId, UserId and AdminOrSuperUser keep 0 and false until the
        /// caller assigns them, unlike the archive and calendar-data classes below.
        /// </summary>
        public sealed class Params_CalendarUpcomingEvents
        {
            //Required
            public int PortalId { get; set; }

            //Required
            public int UserId { get; set; }

            public int ModuleId { get; set; }

            public bool AdminOrSuperUser { get; set; }

            /// <summary>
            /// Defaults to 0 when the caller does not set it.
            /// </summary>
            public int RowCount { get; set; }

            public string LocaleCode { get; set; }

            public bool IsSocialInstance { get; set; }

            public int? FilterByDnnUserId { get; set; }

            public int? FilterByDnnGroupId { get; set; }

            public bool ShowAllAuthors { get; set; }

            public CategoryFilterType CategoryFilterType { get; set; }

            public SatellitePermissionsSource SatellitePermissionsSource { get; set; }

            public int? PermissionsModuleId { get; set; }

            public bool HideUnlocalizedItems { get; set; }

            public int? FilterCategoryId { get; set; }

            public bool DaylightSavingTime { get; set; }

            public bool IsPortalSharing { get; set; }

            public int DefaultLinkTabId { get; set; }

            public int DefaultLinkModuleId { get; set; }

            public bool IsIcalUpcomingOccurrences { get; set; }
        }
        public sealed class Params_CalendarArchive
        {
            public int PortalId { get; private set; } //Required
            public int UserId { get; private set; } //Required
            public int ModuleId { get; set; }
            public bool AdminOrSuperUser { get; private set; }
            public string LocaleCode { get; set; }

            public bool IsSocialInstance { get; set; }

            public int? FilterByDnnUserId { get; set; }

            public int? FilterByDnnGroupId { get; set; }

            public bool ShowAllAuthors { get; set; }

            public CategoryFilterType CategoryFilterType { get; set; }

            public SatellitePermissionsSource SatellitePermissionsSource { get; set; }

            public int? PermissionsModuleId { get; set; }

            public bool HideUnlocalizedItems { get; set; }

            public int DateTimeOffset { get; set; }

            public bool OnlyArticles { get; set; }

            public bool OnlyEvents { get; set; }

            public int? FilterCategoryId { get; set; }

            public bool IsPortalSharing { get; set; }

            /// <summary>
            /// Identity comes from the portal settings and user passed in. The admin flag is true
            /// for a super user, or for any user in the portal's administrator role; a non-super
            /// user in that role still gets true.
            /// </summary>
            public Params_CalendarArchive(DotNetNuke.Entities.Portals.PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo)
            {
                PortalId = portalSettings.PortalId;
                UserId = userInfo.UserID;
                AdminOrSuperUser = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);
            }
        }

        public sealed class Params_CalendarData
        {
            public int PortalId { get; private set; } //Required
            public int UserId { get; private set; } //Required
            public int ModuleId { get; set; }
            public bool AdminOrSuperUser { get; private set; } 

            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }
            public DateTime EventFromDate { get; set; }
            public DateTime EventToDate { get; set; }
            public CalendarEventsWhereType CalendarEventsWhereType { get; set; }
            public CalendarDisplayDataType CalendarDisplayDataType { get; set; }

            public string LocaleCode { get; set; }

            public bool IsSocialInstance { get; set; }

            public int? FilterByDnnUserId { get; set; }

            public int? FilterByDnnGroupId { get; set; }

            public bool ShowAllAuthors { get; set; }

            public CategoryFilterType CategoryFilterType { get; set; }

            public SatellitePermissionsSource SatellitePermissionsSource { get; set; }

            public int? PermissionsModuleId { get; set; }

            public bool HideUnlocalizedItems { get; set; }

            public int? FilterCategoryId { get; set; }

            public bool IsPortalSharing { get; set; }

            public int DefaultLinkTabId { get; set; }

            public int DefaultLinkModuleId { get; set; }

            public bool ForceOnlyArticles { get; set; }

            public EventsFilterType EventsFilterType { get; set; }

            /// <summary>
            /// Fills identity and the admin flag the same way as the archive constructor, then
            /// gives every date a starting value.
            /// </summary>
            public Params_CalendarData(DotNetNuke.Entities.Portals.PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo)
            {
                PortalId = portalSettings.PortalId;
                UserId = userInfo.UserID;
                AdminOrSuperUser = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);

                // UtcNow is read separately for each date, so the four values can differ by a few
                // ticks; a caller that needs a real range must overwrite them with its own UTC
                // values.
                FromDate = DateTime.UtcNow;    //It must be UTC
                ToDate = DateTime.UtcNow;  //It must be UTC
                EventFromDate = DateTime.UtcNow;    //It must be UTC
                EventToDate = DateTime.UtcNow;  //It must be UTC
                // Starts with no event filtering unless the caller picks another filter type.
                EventsFilterType = EventsFilterType.ShowAll;
            }
        }

        /// <summary>
        /// Public fields with initializers, so a new instance is ready to use. Identifier and
        /// filter fields that start at -1 sit beside OuterPermissionSource, which stays at 0.
        /// </summary>
        public sealed class Params_Search
        {
            public int ViewType;
            public int PortalID;
            public int ModuleID = -1;
            public int UserID;
            public string OrderBy = "PublishedOnDateUTC desc";
            /// <summary>
            /// The default paging window runs from item 1 to item 5, newest first by
            /// PublishedOnDateUTC.
            /// </summary>
            public int ItemsFrom = 1;
            public int ItemsTo = 5;
            public bool ShowAllAuthors = true;
            public int FilterByAuthor = -1;
            public int FilterByGroupID = -1;
            public int FilterByDNNUserID = -1;
            public int FilterByDNNGroupID = -1;
            public bool EditOnlyAsOwner;
            public bool UserCanApprove;
            public string LocaleCode = "";
            public bool IsSocialInstance;
            public bool Perm_ViewAllCategores;
            public bool Perm_EditAllCategores;
            public bool AdminOrSuperUser;
            /// <summary>
            /// Stored as an int cast from the enum, while the calendar classes keep the enum type
            /// itself, so values move between them only through a cast.
            /// </summary>
            public int CategoryFilterType = (int)EvriRen.Modules.LanraVexNews.CategoryFilterType.ModuleCategories;
            public bool PermissionSettingsSource = true;
            public bool FillterSettingsSource = true;
            public int OuterModuleID = -1;
            public int OuterPermissionSource;
            public int OuterPermissionID = -1;
            /// <summary>
            /// SearchType starts at 3 and SearchCondition empty.
            /// </summary>
            public int SearchType = 3;
            public string SearchCondition = "";
            public bool SearchModulePermissions;
            public bool HideUnlocalizedItems;
            public byte DateRangeType;
            public DateTime StartDate;
            public bool DaylightSavingTime;
        }

        public sealed partial class Params_ItemsForListDisplayByTagID
        {
            public int ViewType { get; set; }
            public int PortalID { get; set; }
            public int ModuleID { get; set; }
            /// <summary>
            /// Repeats the defaults of Params_Search for ordering, paging, ShowAllAuthors,
            /// LocaleCode and the two settings-source flags. ModuleID is not set here and stays 0,
            /// whereas Params_Search starts it at -1.
            /// </summary>
            public Params_ItemsForListDisplayByTagID()
            {
                OrderBy = "PublishedOnDateUTC desc";
                ItemsFrom = 1;
                ItemsTo = 5;
                ShowAllAuthors = true;
                LocaleCode = string.Empty;
                PermissionSettingsSource = true;
                FillterSettingsSource = true;
            }
        }
    }
}
