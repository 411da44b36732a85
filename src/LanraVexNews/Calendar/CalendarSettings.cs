/*
 * Holds one module's calendar settings, with defaults set in the constructor and a few values
 * derived on read: EventsFilterType from the PastEventsLimit string, IsPortalSharing from the
 * shared id list, and FullCalendarSettings parsed lazily from stored JSON. TemplateInfo reads the
 * theme's tooltip HTML files and cuts tagged sections out of them. CalendarSettings builds it
 * through TemplateInfo_Init, so the theme and tooltip file names must be set before that call. The
 * two TokenAnalizerOptions methods copy the summary length and user-id link flag for the calendar
 * tooltip or the upcoming-events list.
 */
using System.Collections.Generic;
using EvriRen.Modules.LanraVexNews;
using System;

namespace EvriRen.Modules.LanraVexNews.Calendar
{
    [Serializable()]
    public class CalendarSettings
    {
        #region Public Properties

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
        /// Stored as a raw string and read through EventsFilterType below; the constructor starts
        /// it as "ShowAll".
        /// </summary>
        public string PastEventsLimit { get; set; }
        /// <summary>
        /// The PastEventsLimit values the calendar branches on (the third, "ShowAll", shows every
        /// past event).
        /// </summary>
        public static class PastEventsLimitTypeName
        {
            /// <summary>
            /// Each value here is a string that EventsFilterType compares against:
            /// NearestUpcomingEvent holds "ShowOnlyPastEvents" and DaysFromToday holds
            /// "LimitToNumberOfDaysInPast". Keep the values, not the names, in step with that
            /// getter.
            /// </summary>
            public const string NearestUpcomingEvent = "ShowOnlyPastEvents";
            public const string DaysFromToday = "LimitToNumberOfDaysInPast";
        }
        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so only the two exact strings map to their
        /// enum members; anything else, including null, "ShowAll" or "showonlypastevents", falls
        /// through to ShowAll.
        /// </summary>
        public EventsFilterType EventsFilterType
        {
            get
            {
                if (PastEventsLimit == "LimitToNumberOfDaysInPast") return EventsFilterType.LimitToNumberOfDaysInPast;
                if (PastEventsLimit == "ShowOnlyPastEvents") return EventsFilterType.ShowOnlyPastEvents;

                return EventsFilterType.ShowAll;
            }
        }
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
        /// Reads Count directly. The constructor starts the list empty, so this is false until ids
        /// are added, and assigning null to the list makes this getter throw
        /// NullReferenceException.
        /// </summary>
        public bool IsPortalSharing { get { return PortalSharingIdList.Count > 0; } }
        public List<int> PortalSharingIdList { get; set; }
        public bool DisplayCalendarMonthSelect { get; set; }
        /// <summary>
        /// Raw JSON for the full calendar options, parsed only on the first read of
        /// FullCalendarSettings.
        /// </summary>
        public string FullCalendarSettingsJson { get; set; }

        private FullCalendarSettings _fullCalendarSettings = null;

        /// <summary>
        /// Creates the options on first read and returns the same object afterwards. Null or empty
        /// JSON gives a new FullCalendarSettings with its constructor defaults; otherwise
        /// JsonHelper deserializes the text. Because the result is kept in _fullCalendarSettings,
        /// changing FullCalendarSettingsJson after the first read does not change what this
        /// returns.
        /// </summary>
        public FullCalendarSettings FullCalendarSettings
        {
            get
            {
                if (_fullCalendarSettings == null)
                {
                    if (string.IsNullOrEmpty(FullCalendarSettingsJson))
                    {
                        _fullCalendarSettings = new FullCalendarSettings();
                    }
                    else
                    {
                        _fullCalendarSettings = EvriRen.Modules.LanraVexNews.JsonHelper.Deserialize<FullCalendarSettings>(FullCalendarSettingsJson);
                    }
                }

                return _fullCalendarSettings;
            }
        }

        public string CalendarTooltipHtmlFileName { get; set; }
        public string UpcomingEventsTooltipHtmlFileName { get; set; }
        public TemplateInfo TemplateInfo { get; set; }

        private bool templateInitialized = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Members not assigned here keep the CLR defaults: the tooltip file names,
        /// FullCalendarSettingsJson and TemplateInfo start null, PastEventsLimitDays and the
        /// summary lengths start at 0, and unlisted flags start false.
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
            Visibility = global::EvriRen.Modules.LanraVexNews.Visibility.Always;
            ShowUpcomingEventsPortalTimeZone = true;
            ShowCalendarPortalTimeZone = true;
            CalendarUserIDInLink = true;
            UpcomingEventsUserIDInLink = true;
            PortalSharingIdList = new List<int>();
        }

        /// <summary>
        /// Builds the TemplateInfo from this object, and that constructor reads the tooltip files
        /// from disk. Set ModuleTheme and both tooltip file names first, and call this only while
        /// HttpContext.Current is set, because the paths are mapped through it.
        /// </summary>
        public void TemplateInfo_Init()
        {
            if (!templateInitialized)
            {
                TemplateInfo = new TemplateInfo(this);
            }

        }

        #endregion

        public virtual void CopyToNewsModuleSettings(SettingsController.NewsModuleSettings newsModuleSettings)
        {

        }

        #region Methods

        /// <summary>
        /// Returns a new options object on each call, filled from the calendar tooltip summary
        /// length and CalendarUserIDInLink; with the defaults that gives SummaryLimit 0 and
        /// UserIDInLink true.
        /// </summary>
        public TokenAnalizerOptions CalendarTooltipTokenAnalizerOptions()
        {
            var result = new TokenAnalizerOptions();
            result.SummaryLimit = CalendarTooltipSummaryLenght;
            result.UserIDInLink = CalendarUserIDInLink;

            return result;
        }

        /// <summary>
        /// Works the same way, but takes the upcoming-events summary length and
        /// UpcomingEventsUserIDInLink.
        /// </summary>
        public TokenAnalizerOptions UpcomingEventsTokenAnalizerOptions()
        {
            var result = new TokenAnalizerOptions();
            result.SummaryLimit = UpcomingEventsTTSummaryLenght;
            result.UserIDInLink = UpcomingEventsUserIDInLink;

            return result;
        }

        #endregion

    }

    /// <summary>
    /// Holds one theme's tooltip HTML fragments, all filled by the constructor. Each Exists flag is
    /// true only when its section was found, and the matching HTML stays null otherwise. The list
    /// header, repeat and footer can each be null even when CalendarTooltipListTemplateExists is
    /// true.
    /// </summary>
    public class TemplateInfo
    {
        #region Private Members

        private bool _calendarTooltipDetailsTemplateExists;
        private bool _calendarTooltipListTemplateExists;
        private bool _upcomingEventsTooltipTemplateExists;

        /// <summary>
        /// Starts as the whole calendar tooltip file and is later replaced by the inner EventsList
        /// text, so the header, repeat and footer searches run only inside that section.
        /// </summary>
        private string _calendarTooltipFileText;

        private string _calendarTooltipDetailsHtml;
        private string _calendarTooltipListHeaderHtml;
        private string _calendarTooltipListRepeatHtml;
        private string _calendarTooltipListFooterHtml;

        private string _upcomingEventsTooltipDetailsHtml;


        #endregion

        #region Public Properties

        public bool CalendarTooltipDetailsTemplateExists
        {
            get { return _calendarTooltipDetailsTemplateExists; }
            set { _calendarTooltipDetailsTemplateExists = value; }
        }

        public bool CalendarTooltipListTemplateExists
        {
            get { return _calendarTooltipListTemplateExists; }
            set { _calendarTooltipListTemplateExists = value; }
        }

        public bool UpcomingEventsTooltipTemplateExists
        {
            get { return _upcomingEventsTooltipTemplateExists; }
            set { _upcomingEventsTooltipTemplateExists = value; }
        }

        private string CalendarTooltipFileText
        {
            get { return _calendarTooltipFileText; }
            set { _calendarTooltipFileText = value; }
        }

        public string CalendarTooltipDetailsHtml
        {
            get { return _calendarTooltipDetailsHtml; }
            set { _calendarTooltipDetailsHtml = value; }
        }

        public string CalendarTooltipListHeaderHtml
        {
            get { return _calendarTooltipListHeaderHtml; }
            set { _calendarTooltipListHeaderHtml = value; }
        }

        public string CalendarTooltipListRepeatHtml
        {
            get { return _calendarTooltipListRepeatHtml; }
            set { _calendarTooltipListRepeatHtml = value; }
        }

        public string CalendarTooltipListFooterHtml
        {
            get { return _calendarTooltipListFooterHtml; }
            set { _calendarTooltipListFooterHtml = value; }
        }

        public string UpcomingEventsTooltipDetailsHtml
        {
            get { return _upcomingEventsTooltipDetailsHtml; }
            set { _upcomingEventsTooltipDetailsHtml = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the text between the first openTag and the first closeTag after it, or an empty
        /// string if either tag is missing. For "a&lt;X&gt;hi&lt;/X&gt;", the open tag is at 1, the
        /// content starts at 4, the close tag is at 6, and Substring(4, 2) gives "hi".
        /// </summary>
        private string GetTagContent(string content, string openTag, string closeTag)
        {
            var openTagIndex = content.IndexOf(openTag);
            if (openTagIndex > -1)
            {
                // Searching from the end of the open tag keeps a close tag that comes before the
                // open tag from matching.
                var closeTagIndex = content.IndexOf(closeTag, openTagIndex + openTag.Length);
                if (closeTagIndex > -1)
                {
                    return content.Substring(openTagIndex + openTag.Length, closeTagIndex - (openTagIndex + openTag.Length));
                }
            }
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Builds the path as ~/DesktopModules/LanraVexnews/templates/{ModuleTheme}/HTML/{file
        /// name}. Tag search uses the first match and is culture-sensitive IndexOf; tags must match
        /// exactly, including case.
        /// </summary>
        public TemplateInfo(CalendarSettings calendarSettings)
        {
            #region Calendar Tooltip HTML

            // Reads the whole calendar tooltip file from the theme folder. A null theme or file
            // name is joined in as empty text, and a null HttpContext.Current makes the Server
            // access throw.
            CalendarTooltipFileText = FileHelper.ReadFile(System.Web.HttpContext.Current.Server.MapPath("~/DesktopModules/LanraVexnews/templates/" + calendarSettings.ModuleTheme + "/HTML/" + calendarSettings.CalendarTooltipHtmlFileName));

            // Empty or missing text leaves both calendar tooltip flags false and every calendar
            // HTML property null.
            if (!string.IsNullOrEmpty(CalendarTooltipFileText))
            {
                // EventDetails is looked up in the full file text. This step must stay ahead of
                // the EventsList block, which overwrites CalendarTooltipFileText with a narrower
                // section.
                var openTagIndex = CalendarTooltipFileText.IndexOf("<EventDetails>");
                if (openTagIndex > -1)
                {
                    var closeTagIndex = CalendarTooltipFileText.IndexOf("</EventDetails>", openTagIndex + "<EventDetails>".Length);
                    if (closeTagIndex > -1)
                    {
                        CalendarTooltipDetailsTemplateExists = true;
                        // For "<EventDetails>X</EventDetails>", the open tag is at 0 and is 14
                        // characters long and the close tag is found at 15, so Substring(14, 1)
                        // gives "X".
                        CalendarTooltipDetailsHtml = CalendarTooltipFileText.Substring(openTagIndex + "<EventDetails>".Length, closeTagIndex - (openTagIndex + "<EventDetails>".Length));
                    }
                }

                openTagIndex = CalendarTooltipFileText.IndexOf("<EventsList>");
                if (openTagIndex > -1)
                {
                    var closeTagIndex = CalendarTooltipFileText.IndexOf("</EventsList>", openTagIndex + "<EventsList>".Length);
                    if (closeTagIndex > -1)
                    {
                        CalendarTooltipListTemplateExists = true;
                        // The flag above is already true here, even if none of the three inner
                        // sections is found later.
                        CalendarTooltipFileText = CalendarTooltipFileText.Substring(openTagIndex + "<EventsList>".Length, closeTagIndex - (openTagIndex + "<EventsList>".Length));

                        // Header, repeat and footer are each searched from the start of the list
                        // section, so their order in the file does not matter, and a missing one
                        // leaves only its own property null.
                        openTagIndex = CalendarTooltipFileText.IndexOf("<EventsListHeader>");
                        if (openTagIndex > -1)
                        {
                            closeTagIndex = CalendarTooltipFileText.IndexOf("</EventsListHeader>", openTagIndex + "<EventsListHeader>".Length);
                            if (closeTagIndex > -1)
                            {
                                CalendarTooltipListHeaderHtml = CalendarTooltipFileText.Substring(openTagIndex + "<EventsListHeader>".Length, closeTagIndex - (openTagIndex + "<EventsListHeader>".Length));
                            }
                        }

                        openTagIndex = CalendarTooltipFileText.IndexOf("<EventsListRepeat>");
                        if (openTagIndex > -1)
                        {
                            closeTagIndex = CalendarTooltipFileText.IndexOf("</EventsListRepeat>", openTagIndex + "<EventsListRepeat>".Length);
                            if (closeTagIndex > -1)
                            {
                                CalendarTooltipListRepeatHtml = CalendarTooltipFileText.Substring(openTagIndex + "<EventsListRepeat>".Length, closeTagIndex - (openTagIndex + "<EventsListRepeat>".Length));
                            }
                        }

                        openTagIndex = CalendarTooltipFileText.IndexOf("<EventsListFooter>");
                        if (openTagIndex > -1)
                        {
                            closeTagIndex = CalendarTooltipFileText.IndexOf("</EventsListFooter>", openTagIndex + "<EventsListFooter>".Length);
                            if (closeTagIndex > -1)
                            {
                                CalendarTooltipListFooterHtml = CalendarTooltipFileText.Substring(openTagIndex + "<EventsListFooter>".Length, closeTagIndex - (openTagIndex + "<EventsListFooter>".Length));
                            }
                        }
                    }
                }
            }

            #endregion

            #region Upcoming Events Tooltip

            // The upcoming-events file is used whole as the details HTML, with no tag extraction.
            UpcomingEventsTooltipDetailsHtml = FileHelper.ReadFile(System.Web.HttpContext.Current.Server.MapPath("~/DesktopModules/LanraVexnews/templates/" + calendarSettings.ModuleTheme + "/HTML/" + calendarSettings.UpcomingEventsTooltipHtmlFileName));

            // Only non-empty text counts as a template; otherwise the flag stays false.
            if (!string.IsNullOrEmpty(UpcomingEventsTooltipDetailsHtml))
            {
                UpcomingEventsTooltipTemplateExists = true;
            }

            #endregion

        }




    }
}
