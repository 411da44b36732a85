/*
 * A second CalendarSettings type, in the parent namespace, with the same settings members and
 * constructor defaults. It is sealed and has no derived filter type, lazy full calendar options,
 * template loading or token option helpers. Code inside the Calendar namespace that names
 * CalendarSettings binds to the type there first, so this one is reached from the parent namespace
 * or by its full name.
 */
using System.Collections.Generic;
using EvriRen.Modules.LanraVexNews;
using System;

namespace EvriRen.Modules.LanraVexNews
{
    [Serializable()]
    public sealed class CalendarSettings
    {
        #region Public Properties

        /// <summary>
        /// Plain public fields, unlike the properties below; the constructor sets both to true.
        /// </summary>
        public bool ShowEventsBypublishDate;
        public bool DisplayHeaderEvents;

        public int ModuleID { get; set; }
        public int UpcomingEventsTTSummaryLenght { get; set; }
        public int CalendarTooltipSummaryLenght { get; set; }
        public bool CalendarEventsExportIcon { get; set; }
        public bool UpcomingEventsToolTip { get; set; }
        public bool ShowUpcomingEventsRSSIcon { get; set; }
        public bool ShowUpcomingEventsExportIcon { get; set; }
        public int CellHeight { get; set; }
        public int TitleLenght { get; set; }
        public int NumOfItemsInCell { get; set; }
        public bool ShowNewsRSSLink { get; set; }
        public bool ShowEventRSSLink { get; set; }
        public bool ShowListLink { get; set; }
        public int PastEventsLimitDays { get; set; }
        /// <summary>
        /// Kept as the raw string with no parsing in this type; the constructor starts it as
        /// "ShowAll".
        /// </summary>
        public string PastEventsLimit { get; set; }
        public bool ShowEventsInCalendar { get; set; }
        public bool ShowArticlesInCalendar { get; set; }
        public string OpenEventDetails { get; set; }
        public int NumberOfEventsToShow { get; set; }
        public bool ShowEventArchive { get; set; }
        public bool DisplayAllAuthors { get; set; }
        public bool DisplayHeader { get; set; }
        public int PermissionSourceID { get; set; }
        public int PermissionSource { get; set; }
        public bool AutoAddChildCategories { get; set; }
        public bool ShowAllCategories { get; set; }
        public string DisplayStyle { get; set; }
        public string MonthlyArchiveModule { get; set; }
        public bool MonthlyShowArchive { get; set; }
        public bool ShowCalendarArchive { get; set; }
        public string WhereToOpen { get; set; }
        public string ModuleTheme { get; set; }
        public string DetailsModule { get; set; }
        public string FirstDayOfTheWeek { get; set; }
        public bool IsSocialInstance { get; set; }
        public bool IsTooltipEnabled { get; set; }
        public int CalendarType { get; set; }
        public bool HideUnlocalizedItems { get; set; }
        public bool Imported { get; set; }
        public Byte ArchiveTypeOfView { get; set; }
        public string ArchiveTemplate { get; set; }
        public Byte ArchiveExpandMode { get; set; }
        public string ArchiveTemplateGroup { get; set; }
        public bool ArchiveOnlyArticles { get; set; }
        public bool ArchiveOnlyEvents { get; set; }
        public Visibility Visibility { get; set; }
        public bool ShowUpcomingEventsPortalTimeZone { get; set; }
        public bool ShowCalendarPortalTimeZone { get; set; }
        public bool CalendarUserIDInLink { get; set; }
        public bool UpcomingEventsUserIDInLink { get; set; }
        /// <summary>
        /// Needs PortalSharingIdList to be non-null. The constructor gives an empty list, so this
        /// reads false until ids are added, and assigning null to the list makes it throw.
        /// </summary>
        public bool IsPortalSharing { get { return PortalSharingIdList.Count > 0; } }
        public List<int> PortalSharingIdList { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// String members not listed here, such as ArchiveTemplateGroup and the tooltip file names,
        /// start null. Unlisted numbers such as PastEventsLimitDays start at 0, and unlisted flags
        /// start false.
        /// </summary>
        public CalendarSettings()
        {
            ShowEventsBypublishDate = true;
            DisplayHeaderEvents = true;
            CellHeight = 100;
            NumOfItemsInCell = 4;
            PastEventsLimit = "ShowAll";
            ShowArticlesInCalendar = true;
            OpenEventDetails = "all";
            NumberOfEventsToShow = 5;
            DisplayAllAuthors = true;
            DisplayHeader = true;
            ShowAllCategories = true;
            DisplayStyle = string.Empty;
            MonthlyArchiveModule = "all";
            ShowCalendarArchive = true;
            WhereToOpen = "SAMEWINDOW";
            ModuleTheme = string.Empty;
            DetailsModule = "all";
            FirstDayOfTheWeek = "MONDAY";
            CalendarType = 1;
            ArchiveTemplate = string.Empty;
            ArchiveOnlyArticles = true;
            ArchiveOnlyEvents = true;
            // The global:: prefix spells out the enum's full path, keeping it apart from the
            // property of the same name.
            Visibility = global::EvriRen.Modules.LanraVexNews.Visibility.Always;
            ShowUpcomingEventsPortalTimeZone = true;
            ShowCalendarPortalTimeZone = true;
            CalendarUserIDInLink = true;
            UpcomingEventsUserIDInLink = true;
            PortalSharingIdList = new List<int>();
        }

        #endregion
    }
}
