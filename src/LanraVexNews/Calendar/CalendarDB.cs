/*
 * Saves and loads per-module calendar settings. CreateOrUpdate sends one T-SQL batch that updates
 * the module's row if it exists and inserts it otherwise. Get runs a two-statement batch, maps the
 * first result set onto a new CalendarSettings and the second onto its PortalSharingIdList. Table
 * names get the owner prefix from QuasaRiaConnectionManager, and every value travels as a typed
 * parameter. Each column appears in the SET list, the INSERT columns, VALUES, the parameter block,
 * the SELECT and the reader mapping, and all six must stay in step. Save errors are logged and
 * swallowed, while read errors reach the caller.
 */
using System;
using System.Data.SqlClient;

namespace EvriRen.Modules.LanraVexNews.Calendar
{
    /// <summary>
    /// Stores and loads one row of calendar and event-listing display settings per module in the
    /// garratra_Calendar_Settings table, keyed by ModuleID, together with the portals the calendar is
    /// shared with from garratra_Calendar_PortalSharing.
    /// </summary>
    public class CalendarDB : ICalendarRepository
    {
        /// <summary>
        /// Upserts the settings row for calSettings.ModuleID, so two calls with the same ModuleID
        /// leave one row holding the second call's values. It writes only
        /// garratra_Calendar_Settings, so PortalSharingIdList is not saved here even though Get
        /// fills it. It reports no outcome: any exception is logged in the catch and not rethrown,
        /// including the NullReferenceException from a null calSettings. A caller therefore cannot
        /// tell a failed save from a successful one.
        /// </summary>
        public void CreateOrUpdate(CalendarSettings calSettings)
        {
            // The try covers reading the prefix, connecting, building parameters and executing, so
            // every failure path ends in the single log call below.
            try
            {
                // The prefix is read once and concatenated directly in front of all three table
                // references in the batch, with nothing between it and the table name. This makes
                // the IF EXISTS check, the UPDATE and the INSERT all address the same qualified
                // table.
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                // No Open call follows, so ExecuteNonQuery depends on GetDBConnection returning a
                // connection that is already open. The using block disposes the connection, which
                // closes it, on every exit including exceptions.
                using (var DBCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // IF EXISTS chooses between UPDATE and INSERT within one round trip, keyed on
                    // ModuleID, which keeps one row per module. Example: for ModuleID 42 with no
                    // row yet, the ELSE branch inserts, and a second save for 42 then takes the
                    // UPDATE branch. ModuleID appears only in the WHERE clauses and the INSERT,
                    // never in SET. INSERT columns and VALUES pair by position, so a new column
                    // must go at the same position in both lists, and also into SET, the
                    // parameters below and the SELECT in Get.
                    using (SqlCommand cmd = new SqlCommand(
                        "IF EXISTS (SELECT [ModuleID] FROM " + owner + "garratra_Calendar_Settings" + " WHERE [ModuleID] = @ModuleID) " + Environment.NewLine +
                        "   UPDATE " + owner + "garratra_Calendar_Settings" + Environment.NewLine +
                        "   set UpcomingEventsTTSummaryLenght =     @UpcomingEventsTTSummaryLenght, " + Environment.NewLine +
                        "       CalendarTooltipSummaryLenght =     @CalendarTooltipSummaryLenght, " + Environment.NewLine +
                        "       ShowEventsBypublishDate =     @ShowEventsBypublishDate, " + Environment.NewLine +
                        "       CalendarEventsExportIcon =     @CalendarEventsExportIcon, " + Environment.NewLine +
                        "       UpcomingEventsToolTip =     @UpcomingEventsToolTip, " + Environment.NewLine +
                        "       ShowUpcomingEventsRSSIcon =     @ShowUpcomingEventsRSSIcon, " + Environment.NewLine +
                        "       ShowUpcomingEventsExportIcon =     @ShowUpcomingEventsExportIcon, " + Environment.NewLine +
                        "       CellHeight =     @CellHeight, " + Environment.NewLine +
                        "       TitleLenght =     @TitleLenght, " + Environment.NewLine +
                        "       NumOfItemsInCell =     @NumOfItemsInCell, " + Environment.NewLine +
                        "       ShowNewsRSSLink =     @ShowNewsRSSLink, " + Environment.NewLine +
                        "       ShowEventRSSLink =     @ShowEventRSSLink, " + Environment.NewLine +
                        "       ShowListLink =     @ShowListLink, " + Environment.NewLine +
                        "       DisplayHeaderEvents =     @DisplayHeaderEvents, " + Environment.NewLine +
                        "       PastEventsLimitDays =     @PastEventsLimitDays, " + Environment.NewLine +
                        "       PastEventsLimit =     @PastEventsLimit, " + Environment.NewLine +
                        "       ShowEventsInCalendar =     @ShowEventsInCalendar, " + Environment.NewLine +
                        "       ShowArticlesInCalendar =     @ShowArticlesInCalendar, " + Environment.NewLine +
                        "       OpenEventDetails =     @OpenEventDetails, " + Environment.NewLine +
                        "       NumberOfEventsToShow =     @NumberOfEventsToShow, " + Environment.NewLine +
                        "       ShowEventArchive =     @ShowEventArchive, " + Environment.NewLine +
                        "       DisplayAllAuthors =     @DisplayAllAuthors, " + Environment.NewLine +
                        "       DisplayHeader =     @DisplayHeader, " + Environment.NewLine +
                        "       PermissionSourceID =     @PermissionSourceID, " + Environment.NewLine +
                        "       PermissionSource =     @PermissionSource, " + Environment.NewLine +
                        "       AutoAddChildCategories =     @AutoAddChildCategories, " + Environment.NewLine +
                        "       ShowAllCategories =     @ShowAllCategories, " + Environment.NewLine +
                        "       DisplayStyle =     @DisplayStyle, " + Environment.NewLine +
                        "       MonthlyArchiveModule =     @MonthlyArchiveModule, " + Environment.NewLine +
                        "       MonthlyShowArchive =     @MonthlyShowArchive, " + Environment.NewLine +
                        "       ShowCalendarArchive =     @ShowCalendarArchive, " + Environment.NewLine +
                        "       WhereToOpen =     @WhereToOpen, " + Environment.NewLine +
                        "       ModuleTheme =     @ModuleTheme, " + Environment.NewLine +
                        "       DetailsModule =     @DetailsModule, " + Environment.NewLine +
                        "       FirstDayOfTheWeek =     @FirstDayOfTheWeek, " + Environment.NewLine +
                        "       IsSocialInstance =     @IsSocialInstance, " + Environment.NewLine +
                        "       IsTooltipEnabled =     @IsTooltipEnabled, " + Environment.NewLine +
                        "       CalendarType =     @CalendarType, " + Environment.NewLine +
                        "       HideUnlocalizedItems =     @HideUnlocalizedItems, " + Environment.NewLine +
                        "       Imported =     @Imported, " + Environment.NewLine +
                        "       ArchiveTypeOfView =     @ArchiveTypeOfView, " + Environment.NewLine +
                        "       ArchiveTemplate =     @ArchiveTemplate, " + Environment.NewLine +
                        "       ArchiveExpandMode =     @ArchiveExpandMode, " + Environment.NewLine +
                        "       ArchiveTemplateGroup =     @ArchiveTemplateGroup, " + Environment.NewLine +
                        "       ArchiveOnlyArticles =     @ArchiveOnlyArticles, " + Environment.NewLine +
                        "       ArchiveOnlyEvents =     @ArchiveOnlyEvents, " + Environment.NewLine +
                        "       Visibility =     @Visibility, " + Environment.NewLine +
                        "       ShowUpcomingEventsPortalTimeZone =     @ShowUpcomingEventsPortalTimeZone, " + Environment.NewLine +
                        "       ShowCalendarPortalTimeZone =     @ShowCalendarPortalTimeZone, " + Environment.NewLine +
                        "       CalendarUserIDInLink =     @CalendarUserIDInLink, " + Environment.NewLine +
                        "       UpcomingEventsUserIDInLink =     @UpcomingEventsUserIDInLink, " + Environment.NewLine +
                        "       DisplayCalendarMonthSelect =     @DisplayCalendarMonthSelect, " + Environment.NewLine +
                        "       FullCalendarSettings =     @FullCalendarSettings," + Environment.NewLine +
                        "       CalendarTooltipHtmlFileName = @CalendarTooltipHtmlFileName, " + Environment.NewLine +
                        "       UpcomingEventsTooltipHtmlFileName = @UpcomingEventsTooltipHtmlFileName " + Environment.NewLine +
                        "   WHERE [ModuleID] = @ModuleID       " + Environment.NewLine +
                        "ELSE        " + Environment.NewLine +
                        "   INSERT INTO " + owner + "garratra_Calendar_Settings" + " (       " + Environment.NewLine +
                        "       [ModuleID],       " + Environment.NewLine +
                        "       [UpcomingEventsTTSummaryLenght],       " + Environment.NewLine +
                        "       [CalendarTooltipSummaryLenght],       " + Environment.NewLine +
                        "       [ShowEventsBypublishDate],       " + Environment.NewLine +
                        "       [CalendarEventsExportIcon],       " + Environment.NewLine +
                        "       [UpcomingEventsToolTip],       " + Environment.NewLine +
                        "       [ShowUpcomingEventsRSSIcon],       " + Environment.NewLine +
                        "       [ShowUpcomingEventsExportIcon],       " + Environment.NewLine +
                        "       [CellHeight],       " + Environment.NewLine +
                        "       [TitleLenght],       " + Environment.NewLine +
                        "       [NumOfItemsInCell],       " + Environment.NewLine +
                        "       [ShowNewsRSSLink],       " + Environment.NewLine +
                        "       [ShowEventRSSLink],       " + Environment.NewLine +
                        "       [ShowListLink],       " + Environment.NewLine +
                        "       [DisplayHeaderEvents],       " + Environment.NewLine +
                        "       [PastEventsLimitDays],       " + Environment.NewLine +
                        "       [PastEventsLimit],       " + Environment.NewLine +
                        "       [ShowEventsInCalendar],       " + Environment.NewLine +
                        "       [ShowArticlesInCalendar],       " + Environment.NewLine +
                        "       [OpenEventDetails],       " + Environment.NewLine +
                        "       [NumberOfEventsToShow],       " + Environment.NewLine +
                        "       [ShowEventArchive],       " + Environment.NewLine +
                        "       [DisplayAllAuthors],       " + Environment.NewLine +
                        "       [DisplayHeader],       " + Environment.NewLine +
                        "       [PermissionSourceID],       " + Environment.NewLine +
                        "       [PermissionSource],       " + Environment.NewLine +
                        "       [AutoAddChildCategories],       " + Environment.NewLine +
                        "       [ShowAllCategories],       " + Environment.NewLine +
                        "       [DisplayStyle],       " + Environment.NewLine +
                        "       [MonthlyArchiveModule],       " + Environment.NewLine +
                        "       [MonthlyShowArchive],       " + Environment.NewLine +
                        "       [ShowCalendarArchive],       " + Environment.NewLine +
                        "       [WhereToOpen],       " + Environment.NewLine +
                        "       [ModuleTheme],       " + Environment.NewLine +
                        "       [DetailsModule],       " + Environment.NewLine +
                        "       [FirstDayOfTheWeek],       " + Environment.NewLine +
                        "       [IsSocialInstance],       " + Environment.NewLine +
                        "       [IsTooltipEnabled],       " + Environment.NewLine +
                        "       [CalendarType],       " + Environment.NewLine +
                        "       [HideUnlocalizedItems],       " + Environment.NewLine +
                        "       [Imported],       " + Environment.NewLine +
                        "       [ArchiveTypeOfView],       " + Environment.NewLine +
                        "       [ArchiveTemplate],       " + Environment.NewLine +
                        "       [ArchiveExpandMode],       " + Environment.NewLine +
                        "       [ArchiveTemplateGroup],       " + Environment.NewLine +
                        "       [ArchiveOnlyArticles],       " + Environment.NewLine +
                        "       [ArchiveOnlyEvents],       " + Environment.NewLine +
                        "       [Visibility],       " + Environment.NewLine +
                        "       [ShowUpcomingEventsPortalTimeZone],       " + Environment.NewLine +
                        "       [ShowCalendarPortalTimeZone],       " + Environment.NewLine +
                        "       [CalendarUserIDInLink],       " + Environment.NewLine +
                        "       [UpcomingEventsUserIDInLink],       " + Environment.NewLine +
                        "       [DisplayCalendarMonthSelect],       " + Environment.NewLine +
                        "       [FullCalendarSettings],       " + Environment.NewLine +
                        "       [CalendarTooltipHtmlFileName], " + Environment.NewLine +
                        "       [UpcomingEventsTooltipHtmlFileName]" + Environment.NewLine +
                        "    ) VALUES (       " + Environment.NewLine +
                        "       @ModuleID,       " + Environment.NewLine +
                        "       @UpcomingEventsTTSummaryLenght,       " + Environment.NewLine +
                        "       @CalendarTooltipSummaryLenght,       " + Environment.NewLine +
                        "       @ShowEventsBypublishDate,       " + Environment.NewLine +
                        "       @CalendarEventsExportIcon,       " + Environment.NewLine +
                        "       @UpcomingEventsToolTip,       " + Environment.NewLine +
                        "       @ShowUpcomingEventsRSSIcon,       " + Environment.NewLine +
                        "       @ShowUpcomingEventsExportIcon,       " + Environment.NewLine +
                        "       @CellHeight,       " + Environment.NewLine +
                        "       @TitleLenght,       " + Environment.NewLine +
                        "       @NumOfItemsInCell,       " + Environment.NewLine +
                        "       @ShowNewsRSSLink,       " + Environment.NewLine +
                        "       @ShowEventRSSLink,       " + Environment.NewLine +
                        "       @ShowListLink,       " + Environment.NewLine +
                        "       @DisplayHeaderEvents,       " + Environment.NewLine +
                        "       @PastEventsLimitDays,       " + Environment.NewLine +
                        "       @PastEventsLimit,       " + Environment.NewLine +
                        "       @ShowEventsInCalendar,       " + Environment.NewLine +
                        "       @ShowArticlesInCalendar,       " + Environment.NewLine +
                        "       @OpenEventDetails,       " + Environment.NewLine +
                        "       @NumberOfEventsToShow,       " + Environment.NewLine +
                        "       @ShowEventArchive,       " + Environment.NewLine +
                        "       @DisplayAllAuthors,       " + Environment.NewLine +
                        "       @DisplayHeader,       " + Environment.NewLine +
                        "       @PermissionSourceID,       " + Environment.NewLine +
                        "       @PermissionSource,       " + Environment.NewLine +
                        "       @AutoAddChildCategories,       " + Environment.NewLine +
                        "       @ShowAllCategories,       " + Environment.NewLine +
                        "       @DisplayStyle,       " + Environment.NewLine +
                        "       @MonthlyArchiveModule,       " + Environment.NewLine +
                        "       @MonthlyShowArchive,       " + Environment.NewLine +
                        "       @ShowCalendarArchive,       " + Environment.NewLine +
                        "       @WhereToOpen,       " + Environment.NewLine +
                        "       @ModuleTheme,       " + Environment.NewLine +
                        "       @DetailsModule,       " + Environment.NewLine +
                        "       @FirstDayOfTheWeek,       " + Environment.NewLine +
                        "       @IsSocialInstance,       " + Environment.NewLine +
                        "       @IsTooltipEnabled,       " + Environment.NewLine +
                        "       @CalendarType,       " + Environment.NewLine +
                        "       @HideUnlocalizedItems,       " + Environment.NewLine +
                        "       @Imported,       " + Environment.NewLine +
                        "       @ArchiveTypeOfView,       " + Environment.NewLine +
                        "       @ArchiveTemplate,       " + Environment.NewLine +
                        "       @ArchiveExpandMode,       " + Environment.NewLine +
                        "       @ArchiveTemplateGroup,       " + Environment.NewLine +
                        "       @ArchiveOnlyArticles,       " + Environment.NewLine +
                        "       @ArchiveOnlyEvents,       " + Environment.NewLine +
                        "       @Visibility,       " + Environment.NewLine +
                        "       @ShowUpcomingEventsPortalTimeZone,       " + Environment.NewLine +
                        "       @ShowCalendarPortalTimeZone,       " + Environment.NewLine +
                        "       @CalendarUserIDInLink,       " + Environment.NewLine +
                        "       @UpcomingEventsUserIDInLink,       " + Environment.NewLine +
                        "       @DisplayCalendarMonthSelect,       " + Environment.NewLine +
                        "       @FullCalendarSettings,  " + Environment.NewLine +
                        "       @CalendarTooltipHtmlFileName, " + Environment.NewLine +
                        "       @UpcomingEventsTooltipHtmlFileName" + Environment.NewLine +
                        "    ) " + Environment.NewLine +
                        "", DBCon))
                    {
                        // Parameters are added by name without the @ sign, and SqlClient matches
                        // them to the @-named placeholders in the batch. Every placeholder used in
                        // the text needs a parameter here, or the server rejects the batch.
                        // ModuleID feeds the IF EXISTS test, the UPDATE filter and the INSERT.
                        cmd.Parameters.Add("ModuleID", System.Data.SqlDbType.Int).Value = calSettings.ModuleID;
                        // The two tooltip summary lengths are sent as Int with no range check, so
                        // zero or negative values are stored as given. Get reads them back with
                        // Convert.ToInt32.
                        cmd.Parameters.Add("UpcomingEventsTTSummaryLenght", System.Data.SqlDbType.Int).Value = calSettings.UpcomingEventsTTSummaryLenght;
                        cmd.Parameters.Add("CalendarTooltipSummaryLenght", System.Data.SqlDbType.Int).Value = calSettings.CalendarTooltipSummaryLenght;
                        // Bool properties go to Bit parameters, which SqlClient sends as 1 for
                        // true and 0 for false. Get turns them back into bools with
                        // Convert.ToBoolean.
                        cmd.Parameters.Add("ShowEventsBypublishDate", System.Data.SqlDbType.Bit).Value = calSettings.ShowEventsBypublishDate;
                        cmd.Parameters.Add("CalendarEventsExportIcon", System.Data.SqlDbType.Bit).Value = calSettings.CalendarEventsExportIcon;
                        // The upcoming-events tooltip, RSS icon and export icon flags are
                        // independent bits. No combination is checked here, so each one is stored
                        // exactly as set.
                        cmd.Parameters.Add("UpcomingEventsToolTip", System.Data.SqlDbType.Bit).Value = calSettings.UpcomingEventsToolTip;
                        cmd.Parameters.Add("ShowUpcomingEventsRSSIcon", System.Data.SqlDbType.Bit).Value = calSettings.ShowUpcomingEventsRSSIcon;
                        cmd.Parameters.Add("ShowUpcomingEventsExportIcon", System.Data.SqlDbType.Bit).Value = calSettings.ShowUpcomingEventsExportIcon;
                        // CellHeight, TitleLenght and NumOfItemsInCell are passed as Int without
                        // validation. A value of 0 is saved and later read back as 0.
                        cmd.Parameters.Add("CellHeight", System.Data.SqlDbType.Int).Value = calSettings.CellHeight;
                        cmd.Parameters.Add("TitleLenght", System.Data.SqlDbType.Int).Value = calSettings.TitleLenght;
                        cmd.Parameters.Add("NumOfItemsInCell", System.Data.SqlDbType.Int).Value = calSettings.NumOfItemsInCell;
                        cmd.Parameters.Add("ShowNewsRSSLink", System.Data.SqlDbType.Bit).Value = calSettings.ShowNewsRSSLink;
                        cmd.Parameters.Add("ShowEventRSSLink", System.Data.SqlDbType.Bit).Value = calSettings.ShowEventRSSLink;
                        cmd.Parameters.Add("ShowListLink", System.Data.SqlDbType.Bit).Value = calSettings.ShowListLink;
                        cmd.Parameters.Add("DisplayHeaderEvents", System.Data.SqlDbType.Bit).Value = calSettings.DisplayHeaderEvents;
                        // PastEventsLimitDays is an Int, while PastEventsLimit on the next line is
                        // text. The two values go to separate columns of different types.
                        cmd.Parameters.Add("PastEventsLimitDays", System.Data.SqlDbType.Int).Value = calSettings.PastEventsLimitDays;
                        // For an NVarChar parameter with a fixed Size, SqlClient sends at most
                        // that many characters, so a 60-character PastEventsLimit is stored as its
                        // first 50. The value is assigned as is, so a null string here, unlike
                        // DBNull.Value, leaves the parameter unsent. The server then rejects the
                        // batch and the error ends in the catch.
                        cmd.Parameters.Add("PastEventsLimit", System.Data.SqlDbType.NVarChar, 50).Value = calSettings.PastEventsLimit;
                        cmd.Parameters.Add("ShowEventsInCalendar", System.Data.SqlDbType.Bit).Value = calSettings.ShowEventsInCalendar;
                        cmd.Parameters.Add("ShowArticlesInCalendar", System.Data.SqlDbType.Bit).Value = calSettings.ShowArticlesInCalendar;
                        // OpenEventDetails has the same 50-character limit and the same non-null
                        // requirement as PastEventsLimit.
                        cmd.Parameters.Add("OpenEventDetails", System.Data.SqlDbType.NVarChar, 50).Value = calSettings.OpenEventDetails;
                        // NumberOfEventsToShow is stored as any Int, including 0 or negative
                        // values, since no bounds are applied before saving.
                        cmd.Parameters.Add("NumberOfEventsToShow", System.Data.SqlDbType.Int).Value = calSettings.NumberOfEventsToShow;
                        cmd.Parameters.Add("ShowEventArchive", System.Data.SqlDbType.Bit).Value = calSettings.ShowEventArchive;
                        cmd.Parameters.Add("DisplayAllAuthors", System.Data.SqlDbType.Bit).Value = calSettings.DisplayAllAuthors;
                        cmd.Parameters.Add("DisplayHeader", System.Data.SqlDbType.Bit).Value = calSettings.DisplayHeader;
                        // PermissionSourceID and PermissionSource are both sent as Int and read
                        // back with Convert.ToInt32, so the pair round-trips unchanged.
                        cmd.Parameters.Add("PermissionSourceID", System.Data.SqlDbType.Int).Value = calSettings.PermissionSourceID;
                        cmd.Parameters.Add("PermissionSource", System.Data.SqlDbType.Int).Value = calSettings.PermissionSource;
                        cmd.Parameters.Add("AutoAddChildCategories", System.Data.SqlDbType.Bit).Value = calSettings.AutoAddChildCategories;
                        cmd.Parameters.Add("ShowAllCategories", System.Data.SqlDbType.Bit).Value = calSettings.ShowAllCategories;
                        // DisplayStyle, MonthlyArchiveModule, WhereToOpen, ModuleTheme,
                        // DetailsModule and FirstDayOfTheWeek share the 50-character limit and the
                        // non-null requirement. Get reads each of them back with ToString, which
                        // turns a stored NULL into an empty string.
                        cmd.Parameters.Add("DisplayStyle", System.Data.SqlDbType.NVarChar, 50).Value = calSettings.DisplayStyle;
                        cmd.Parameters.Add("MonthlyArchiveModule", System.Data.SqlDbType.NVarChar, 50).Value = calSettings.MonthlyArchiveModule;
                        cmd.Parameters.Add("MonthlyShowArchive", System.Data.SqlDbType.Bit).Value = calSettings.MonthlyShowArchive;
                        cmd.Parameters.Add("ShowCalendarArchive", System.Data.SqlDbType.Bit).Value = calSettings.ShowCalendarArchive;
                        cmd.Parameters.Add("WhereToOpen", System.Data.SqlDbType.NVarChar, 50).Value = calSettings.WhereToOpen;
                        cmd.Parameters.Add("ModuleTheme", System.Data.SqlDbType.NVarChar, 50).Value = calSettings.ModuleTheme;
                        cmd.Parameters.Add("DetailsModule", System.Data.SqlDbType.NVarChar, 50).Value = calSettings.DetailsModule;
                        cmd.Parameters.Add("FirstDayOfTheWeek", System.Data.SqlDbType.NVarChar, 50).Value = calSettings.FirstDayOfTheWeek;
                        cmd.Parameters.Add("IsSocialInstance", System.Data.SqlDbType.Bit).Value = calSettings.IsSocialInstance;
                        cmd.Parameters.Add("IsTooltipEnabled", System.Data.SqlDbType.Bit).Value = calSettings.IsTooltipEnabled;
                        // CalendarType is stored as an Int. The value 3 also decides, together
                        // with ShowCalendarArchive, whether FullCalendarSettings is saved below.
                        cmd.Parameters.Add("CalendarType", System.Data.SqlDbType.Int).Value = calSettings.CalendarType;
                        cmd.Parameters.Add("HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = calSettings.HideUnlocalizedItems;
                        cmd.Parameters.Add("Imported", System.Data.SqlDbType.Bit).Value = calSettings.Imported;
                        // ArchiveTypeOfView and ArchiveExpandMode use TinyInt, which holds 0 to
                        // 255. Get reads them with Convert.ToByte, so a stored value comes back as
                        // a byte.
                        cmd.Parameters.Add("ArchiveTypeOfView", System.Data.SqlDbType.TinyInt).Value = calSettings.ArchiveTypeOfView;
                        // ArchiveTemplate has a 250-character limit. Longer text is cut to its
                        // first 250 characters before it reaches the server.
                        cmd.Parameters.Add("ArchiveTemplate", System.Data.SqlDbType.NVarChar, 250).Value = calSettings.ArchiveTemplate;
                        cmd.Parameters.Add("ArchiveExpandMode", System.Data.SqlDbType.TinyInt).Value = calSettings.ArchiveExpandMode;
                        // ArchiveTemplateGroup is the one text value whose null is mapped
                        // explicitly: null is stored as NULL, and an empty string is stored as an
                        // empty string. Get assigns the property only when the column is not NULL,
                        // so a saved null comes back as whatever a new CalendarSettings holds for
                        // it.
                        cmd.Parameters.Add("ArchiveTemplateGroup", System.Data.SqlDbType.NVarChar, 150).Value = calSettings.ArchiveTemplateGroup != null ? (object)calSettings.ArchiveTemplateGroup : DBNull.Value;
                        cmd.Parameters.Add("ArchiveOnlyArticles", System.Data.SqlDbType.Bit).Value = calSettings.ArchiveOnlyArticles;
                        cmd.Parameters.Add("ArchiveOnlyEvents", System.Data.SqlDbType.Bit).Value = calSettings.ArchiveOnlyEvents;
                        // The enum is cast to byte for the TinyInt column, and Get casts the byte
                        // back to Visibility. The round trip therefore keeps the value only for
                        // members numbered 0 to 255.
                        cmd.Parameters.Add("Visibility", System.Data.SqlDbType.TinyInt).Value = (byte)calSettings.Visibility;
                        // The two portal time zone flags are saved separately, one for the
                        // upcoming-events view and one for the calendar view.
                        cmd.Parameters.Add("ShowUpcomingEventsPortalTimeZone", System.Data.SqlDbType.Bit).Value = calSettings.ShowUpcomingEventsPortalTimeZone;
                        cmd.Parameters.Add("ShowCalendarPortalTimeZone", System.Data.SqlDbType.Bit).Value = calSettings.ShowCalendarPortalTimeZone;
                        // The two user-ID-in-link flags are likewise separate bits for the
                        // calendar and the upcoming-events views.
                        cmd.Parameters.Add("CalendarUserIDInLink", System.Data.SqlDbType.Bit).Value = calSettings.CalendarUserIDInLink;
                        cmd.Parameters.Add("UpcomingEventsUserIDInLink", System.Data.SqlDbType.Bit).Value = calSettings.UpcomingEventsUserIDInLink;
                        cmd.Parameters.Add("DisplayCalendarMonthSelect", System.Data.SqlDbType.Bit).Value = calSettings.DisplayCalendarMonthSelect;
                        // The FullCalendarSettings object is serialized to JSON only when the
                        // calendar archive is shown and CalendarType equals 3. In every other case
                        // the column gets NULL, which on an UPDATE also erases JSON saved earlier.
                        // Example: saving with ShowCalendarArchive true and CalendarType 3 stores
                        // the JSON, and saving again with CalendarType 2 sets the column back to
                        // NULL. Size -1 makes the parameter nvarchar(max), so the JSON is not
                        // truncated.
                        if (calSettings.ShowCalendarArchive && calSettings.CalendarType == 3)
                            cmd.Parameters.Add("FullCalendarSettings", System.Data.SqlDbType.NVarChar, -1).Value = Modules.LanraVexNews.JsonHelper.Serialize(calSettings.FullCalendarSettings);
                        else
                            cmd.Parameters.Add("FullCalendarSettings", System.Data.SqlDbType.NVarChar, -1).Value = System.DBNull.Value;
                        // Both tooltip file names turn null and empty into NULL, with a
                        // 256-character limit. Get reads them back with Convert.ToString, so a
                        // null or empty name saved here returns as an empty string.
                        cmd.Parameters.Add("CalendarTooltipHtmlFileName", System.Data.SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(calSettings.CalendarTooltipHtmlFileName) ? (object)calSettings.CalendarTooltipHtmlFileName : DBNull.Value;
                        cmd.Parameters.Add("UpcomingEventsTooltipHtmlFileName", System.Data.SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(calSettings.UpcomingEventsTooltipHtmlFileName) ? (object)calSettings.UpcomingEventsTooltipHtmlFileName : DBNull.Value;
                        
                        // ExecuteNonQuery runs the whole IF/UPDATE/ELSE/INSERT batch. Its
                        // affected-row count is discarded, so a zero-row result is not reported.
                        cmd.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception exc)
            {
                // The exception is passed to DataAccess.LogException together with this method's
                // name, the literal 1 and a newly constructed PortalSettings. It is then dropped,
                // so control returns normally to the caller.
                DataAccess.LogException(exc, "CalendarDB.CreateOrUpdate", 1, new DotNetNuke.Entities.Portals.PortalSettings());
            }
        }

        /// <summary>
        /// Returns a CalendarSettings built from the row for moduleId, with PortalSharingIdList
        /// filled from the sharing table, or null when the module has no settings row. There is no
        /// catch here, so connection, SQL and conversion errors propagate to the caller.
        /// </summary>
        public CalendarSettings Get(int moduleId)
        {
            // Stays null unless the first result set has a row, which is how a missing settings
            // row reaches the caller.
            CalendarSettings calSettings = null;

            // As in CreateOrUpdate, no Open call is made, so the connection from GetDBConnection
            // must already be open when ExecuteReader runs.
            using (SqlConnection DBCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                // One batch holds two SELECTs separated by a semicolon and returns two result sets
                // in a fixed order: the settings row, then the PortalID rows for the same
                // @ModuleID. The reader code below depends on that order. Every column named in
                // the first SELECT must exist in the table and be read below under the same name.
                // The owner prefix is again joined directly to each bracketed table name.
                using (SqlCommand cmd = new SqlCommand(
                    "SELECT " + Environment.NewLine +
                    "                    [ModuleID], " + Environment.NewLine +
                    "                    [UpcomingEventsTTSummaryLenght], " + Environment.NewLine +
                    "                    [CalendarTooltipSummaryLenght], " + Environment.NewLine +
                    "                    [ShowEventsBypublishDate], " + Environment.NewLine +
                    "                    [CalendarEventsExportIcon], " + Environment.NewLine +
                    "                    [UpcomingEventsToolTip], " + Environment.NewLine +
                    "                    [ShowUpcomingEventsRSSIcon], " + Environment.NewLine +
                    "                    [ShowUpcomingEventsExportIcon], " + Environment.NewLine +
                    "                    [CellHeight], " + Environment.NewLine +
                    "                    [TitleLenght], " + Environment.NewLine +
                    "                    [NumOfItemsInCell], " + Environment.NewLine +
                    "                    [ShowNewsRSSLink], " + Environment.NewLine +
                    "                    [ShowEventRSSLink], " + Environment.NewLine +
                    "                    [ShowListLink], " + Environment.NewLine +
                    "                    [DisplayHeaderEvents], " + Environment.NewLine +
                    "                    [PastEventsLimitDays], " + Environment.NewLine +
                    "                    [PastEventsLimit], " + Environment.NewLine +
                    "                    [ShowEventsInCalendar], " + Environment.NewLine +
                    "                    [ShowArticlesInCalendar], " + Environment.NewLine +
                    "                    [OpenEventDetails], " + Environment.NewLine +
                    "                    [NumberOfEventsToShow], " + Environment.NewLine +
                    "                    [ShowEventArchive], " + Environment.NewLine +
                    "                    [DisplayAllAuthors], " + Environment.NewLine +
                    "                    [DisplayHeader], " + Environment.NewLine +
                    "                    [PermissionSourceID], " + Environment.NewLine +
                    "                    [PermissionSource], " + Environment.NewLine +
                    "                    [AutoAddChildCategories], " + Environment.NewLine +
                    "                    [ShowAllCategories], " + Environment.NewLine +
                    "                    [DisplayStyle], " + Environment.NewLine +
                    "                    [MonthlyArchiveModule], " + Environment.NewLine +
                    "                    [MonthlyShowArchive], " + Environment.NewLine +
                    "                    [ShowCalendarArchive], " + Environment.NewLine +
                    "                    [WhereToOpen], " + Environment.NewLine +
                    "                    [ModuleTheme], " + Environment.NewLine +
                    "                    [DetailsModule], " + Environment.NewLine +
                    "                    [FirstDayOfTheWeek], " + Environment.NewLine +
                    "                    [IsSocialInstance], " + Environment.NewLine +
                    "                    [IsTooltipEnabled], " + Environment.NewLine +
                    "                    [CalendarType], " + Environment.NewLine +
                    "                    [HideUnlocalizedItems], " + Environment.NewLine +
                    "                    [Imported], " + Environment.NewLine +
                    "                    [ArchiveTypeOfView], " + Environment.NewLine +
                    "                    [ArchiveTemplate], " + Environment.NewLine +
                    "                    [ArchiveExpandMode], " + Environment.NewLine +
                    "                    [ArchiveTemplateGroup], " + Environment.NewLine +
                    "                    [ArchiveOnlyArticles], " + Environment.NewLine +
                    "                    [ArchiveOnlyEvents], " + Environment.NewLine +
                    "                    [Visibility], " + Environment.NewLine +
                    "                    [ShowUpcomingEventsPortalTimeZone], " + Environment.NewLine +
                    "                    [ShowCalendarPortalTimeZone], " + Environment.NewLine +
                    "                    [CalendarUserIDInLink], " + Environment.NewLine +
                    "                    [UpcomingEventsUserIDInLink], " + Environment.NewLine +
                    "                    [DisplayCalendarMonthSelect], " + Environment.NewLine +
                    "                    [FullCalendarSettings], " + Environment.NewLine +
                    "                    [CalendarTooltipHtmlFileName], " + Environment.NewLine +
                    "                    [UpcomingEventsTooltipHtmlFileName] " + Environment.NewLine +
                    "                    FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[garratra_Calendar_Settings]" + Environment.NewLine +
                    "                    WHERE " + Environment.NewLine +
                    "                    [ModuleID] = @ModuleID " + Environment.NewLine +
                    "; " + Environment.NewLine +

                    "SELECT " + Environment.NewLine +
                    "	[PortalID] " + Environment.NewLine +
                    "	FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[garratra_Calendar_PortalSharing]" + Environment.NewLine +
                    "	WHERE " + Environment.NewLine +
                    "	[ModuleID] = @ModuleID", DBCon))
                {
                    // The single ModuleID parameter is shared by both statements in the batch.
                    cmd.Parameters.Add("ModuleID", System.Data.SqlDbType.Int).Value = moduleId;

                    // The reader is disposed before the command and the connection, because the
                    // using blocks are nested in that order.
                    using (var reader = cmd.ExecuteReader())
                    {
                        // HasRows refers only to the first result set. When it is false, nothing
                        // is read, the sharing result set is never visited, and the method returns
                        // null even if sharing rows exist for the module.
                        if (reader.HasRows)
                        {
                            // Only the first row is consumed, so any further row with the same
                            // ModuleID is ignored. Read's result is not checked because HasRows
                            // has already shown that a row exists.
                            reader.Read();
                            // Properties are filled from columns by name, so the column order in
                            // the SELECT does not matter. Every name used here must still appear
                            // in that SELECT.
                            calSettings = new CalendarSettings();
                            // Convert.ToInt32 and Convert.ToBoolean throw InvalidCastException on
                            // DBNull. Every column converted this way must therefore hold a value,
                            // or Get fails for that module.
                            calSettings.ModuleID = Convert.ToInt32(reader["ModuleID"]);
                            calSettings.UpcomingEventsTTSummaryLenght = Convert.ToInt32(reader["UpcomingEventsTTSummaryLenght"]);
                            calSettings.CalendarTooltipSummaryLenght = Convert.ToInt32(reader["CalendarTooltipSummaryLenght"]);
                            calSettings.ShowEventsBypublishDate = Convert.ToBoolean(reader["ShowEventsBypublishDate"]);
                            calSettings.CalendarEventsExportIcon = Convert.ToBoolean(reader["CalendarEventsExportIcon"]);
                            calSettings.UpcomingEventsToolTip = Convert.ToBoolean(reader["UpcomingEventsToolTip"]);
                            calSettings.ShowUpcomingEventsRSSIcon = Convert.ToBoolean(reader["ShowUpcomingEventsRSSIcon"]);
                            calSettings.ShowUpcomingEventsExportIcon = Convert.ToBoolean(reader["ShowUpcomingEventsExportIcon"]);
                            calSettings.CellHeight = Convert.ToInt32(reader["CellHeight"]);
                            calSettings.TitleLenght = Convert.ToInt32(reader["TitleLenght"]);
                            calSettings.NumOfItemsInCell = Convert.ToInt32(reader["NumOfItemsInCell"]);
                            calSettings.ShowNewsRSSLink = Convert.ToBoolean(reader["ShowNewsRSSLink"]);
                            calSettings.ShowEventRSSLink = Convert.ToBoolean(reader["ShowEventRSSLink"]);
                            calSettings.ShowListLink = Convert.ToBoolean(reader["ShowListLink"]);
                            calSettings.DisplayHeaderEvents = Convert.ToBoolean(reader["DisplayHeaderEvents"]);
                            calSettings.PastEventsLimitDays = Convert.ToInt32(reader["PastEventsLimitDays"]);
                            // ToString on a NULL column yields an empty string, so text columns
                            // read this way never come back as null.
                            calSettings.PastEventsLimit = reader["PastEventsLimit"].ToString();
                            calSettings.ShowEventsInCalendar = Convert.ToBoolean(reader["ShowEventsInCalendar"]);
                            calSettings.ShowArticlesInCalendar = Convert.ToBoolean(reader["ShowArticlesInCalendar"]);
                            calSettings.OpenEventDetails = reader["OpenEventDetails"].ToString();
                            calSettings.NumberOfEventsToShow = Convert.ToInt32(reader["NumberOfEventsToShow"]);
                            calSettings.ShowEventArchive = Convert.ToBoolean(reader["ShowEventArchive"]);
                            calSettings.DisplayAllAuthors = Convert.ToBoolean(reader["DisplayAllAuthors"]);
                            calSettings.DisplayHeader = Convert.ToBoolean(reader["DisplayHeader"]);
                            calSettings.PermissionSourceID = Convert.ToInt32(reader["PermissionSourceID"]);
                            calSettings.PermissionSource = Convert.ToInt32(reader["PermissionSource"]);
                            calSettings.AutoAddChildCategories = Convert.ToBoolean(reader["AutoAddChildCategories"]);
                            calSettings.ShowAllCategories = Convert.ToBoolean(reader["ShowAllCategories"]);
                            calSettings.DisplayStyle = reader["DisplayStyle"].ToString();
                            calSettings.MonthlyArchiveModule = reader["MonthlyArchiveModule"].ToString();
                            calSettings.MonthlyShowArchive = Convert.ToBoolean(reader["MonthlyShowArchive"]);
                            calSettings.ShowCalendarArchive = Convert.ToBoolean(reader["ShowCalendarArchive"]);
                            calSettings.WhereToOpen = reader["WhereToOpen"].ToString();
                            calSettings.ModuleTheme = reader["ModuleTheme"].ToString();
                            calSettings.DetailsModule = reader["DetailsModule"].ToString();
                            calSettings.FirstDayOfTheWeek = reader["FirstDayOfTheWeek"].ToString();
                            calSettings.IsSocialInstance = Convert.ToBoolean(reader["IsSocialInstance"]);
                            calSettings.IsTooltipEnabled = Convert.ToBoolean(reader["IsTooltipEnabled"]);
                            // CalendarType comes back as an int. CreateOrUpdate checks this value
                            // together with ShowCalendarArchive before storing
                            // FullCalendarSettings.
                            calSettings.CalendarType = Convert.ToInt32(reader["CalendarType"]);
                            calSettings.HideUnlocalizedItems = Convert.ToBoolean(reader["HideUnlocalizedItems"]);
                            calSettings.Imported = Convert.ToBoolean(reader["Imported"]);
                            // Convert.ToByte accepts 0 to 255 and throws OverflowException for
                            // anything outside that range.
                            calSettings.ArchiveTypeOfView = Convert.ToByte(reader["ArchiveTypeOfView"]);
                            calSettings.ArchiveTemplate = reader["ArchiveTemplate"].ToString();
                            calSettings.ArchiveExpandMode = Convert.ToByte(reader["ArchiveExpandMode"]);
                            // The DBNull check keeps the property at its constructed value when no
                            // group was saved. Without it, ToString would produce an empty string
                            // instead.
                            if (reader["ArchiveTemplateGroup"] != DBNull.Value)
                                calSettings.ArchiveTemplateGroup = reader["ArchiveTemplateGroup"].ToString();
                            calSettings.ArchiveOnlyArticles = Convert.ToBoolean(reader["ArchiveOnlyArticles"]);
                            calSettings.ArchiveOnlyEvents = Convert.ToBoolean(reader["ArchiveOnlyEvents"]);
                            // Casting the byte to Visibility does not check that the number names
                            // a defined member, so an unknown stored number is kept as it is.
                            calSettings.Visibility = (Visibility)Convert.ToByte(reader["Visibility"]);
                            calSettings.ShowUpcomingEventsPortalTimeZone = Convert.ToBoolean(reader["ShowUpcomingEventsPortalTimeZone"]);
                            calSettings.ShowCalendarPortalTimeZone = Convert.ToBoolean(reader["ShowCalendarPortalTimeZone"]);
                            calSettings.CalendarUserIDInLink = Convert.ToBoolean(reader["CalendarUserIDInLink"]);
                            calSettings.UpcomingEventsUserIDInLink = Convert.ToBoolean(reader["UpcomingEventsUserIDInLink"]);
                            calSettings.DisplayCalendarMonthSelect = Convert.ToBoolean(reader["DisplayCalendarMonthSelect"]);
                            // Only the JSON text is loaded, and it goes into
                            // FullCalendarSettingsJson rather than the FullCalendarSettings object
                            // that CreateOrUpdate serializes. When the column is NULL, the
                            // property keeps its constructed value.
                            if (reader["FullCalendarSettings"] != DBNull.Value)
                                calSettings.FullCalendarSettingsJson = reader["FullCalendarSettings"].ToString();
                            // Convert.ToString returns an empty string for DBNull, so a file name
                            // stored as NULL comes back as empty. IsNullOrEmpty in CreateOrUpdate
                            // then maps it to NULL again on the next save.
                            calSettings.CalendarTooltipHtmlFileName = Convert.ToString(reader["CalendarTooltipHtmlFileName"]);
                            calSettings.UpcomingEventsTooltipHtmlFileName = Convert.ToString(reader["UpcomingEventsTooltipHtmlFileName"]);
                            // NextResult must come after every read from the settings row, because
                            // the row's values are no longer reachable once the reader moves to
                            // the PortalID result set.
                            reader.NextResult(); //para siguiente tabla
                            // A module with no sharing rows keeps whatever list a new
                            // CalendarSettings starts with.
                            if (reader.HasRows)
                            {
                                // Each PortalID row adds one entry, in the order the server
                                // returns them. Duplicate rows in the table are added twice, since
                                // nothing filters them.
                                while (reader.Read())
                                {
                                    // The unboxing cast needs the value to be a boxed int, so a
                                    // NULL or a non-int column type throws InvalidCastException.
                                    // PortalSharingIdList must already exist on a new
                                    // CalendarSettings, because Add is called on it directly.
                                    calSettings.PortalSharingIdList.Add((int)reader["PortalID"]);
                                }
                            }
                        }
                    }
                }
            }
            // Null when no settings row was found, otherwise the filled object including its
            // sharing list.
            return calSettings;
        }
    }
}
