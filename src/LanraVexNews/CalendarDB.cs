/*
 * Loads the calendar settings stored for one module from SQL Server and maps them onto a new
 * CalendarSettings object. GetCalendarSettings gets a connection from QuasaRiaConnectionManager
 * and runs a command with the module ID as its one parameter. It reads at most one row and copies
 * each column into a property through a Convert call or ToString. Nothing is kept between calls:
 * each call builds its own command and reader and returns either the filled object or null when no
 * row comes back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using EvriRen.Modules.LanraVexNews.Calendar;

namespace EvriRen.Modules.LanraVexNews
{
    public static class CalendarDB
    {
        /// <summary>
        /// Callers must check the result for null before using it. Any exception from the
        /// connection, the command or a conversion leaves this method after the using blocks have
        /// disposed the reader, the command and the connection.
        /// </summary>
        public static CalendarSettings GetCalendarSettings(int ModuleID)
        {
            // This stays null unless a row is read, so null is what an unknown module ID produces.
            CalendarSettings oCalendarSettings = null;
            // The connection comes from QuasaRiaConnectionManager and is disposed when the using
            // block ends. ExecuteReader is called without an explicit Open here, so the connection
            // must already be open when GetDBConnection returns it.
            using (SqlConnection oCN = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The command text is the owner-and-qualifier prefix from QuasaRiaConnectionManager
                // placed between two fixed parts, so the database object name follows that prefix.
                // The default CommandType of Text applies.
                using (SqlCommand oCMD = new SqlCommand(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(23966) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347110), oCN))
                {
                    // The module ID is sent as an Int parameter instead of being joined into the
                    // command text, so its value never changes that text. The parameter name given
                    // by ssU9ILleUQ must match the name the command text refers to.
                    oCMD.Parameters.Add(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(181772), SqlDbType.Int).Value = ModuleID;

                    // SingleRow tells the provider that only one row is wanted; if the command
                    // produced several, only the first would be read below.
                    using (SqlDataReader dr = oCMD.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        // HasRows is tested before Read, so an empty result leaves
                        // oCalendarSettings null instead of building an object from no data.
                        if (dr.HasRows)
                        {
                            // The result of Read is not checked, because HasRows was true and the
                            // first Read therefore lands on that row.
                            dr.Read();

                            oCalendarSettings = new CalendarSettings();

                            // ModuleID is taken from the row rather than from the argument, so the
                            // object mirrors what the database returned. Each Convert.ToInt32 or
                            // Convert.ToBoolean in this block throws InvalidCastException if its
                            // column holds DBNull, so all of these columns must be non-null for
                            // the load to succeed.
                            oCalendarSettings.ModuleID = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(275032)]);
                            oCalendarSettings.UpcomingEventsTTSummaryLenght = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347220)]);
                            oCalendarSettings.CalendarTooltipSummaryLenght = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347282)]);
                            oCalendarSettings.ShowEventsBypublishDate = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347342)]);
                            oCalendarSettings.CalendarEventsExportIcon = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347392)]);
                            oCalendarSettings.UpcomingEventsToolTip = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347444)]);
                            oCalendarSettings.ShowUpcomingEventsRSSIcon = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347490)]);
                            oCalendarSettings.ShowUpcomingEventsExportIcon = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347544)]);
                            oCalendarSettings.CellHeight = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347604)]);
                            oCalendarSettings.TitleLenght = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347628)]);
                            oCalendarSettings.NumOfItemsInCell = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347654)]);
                            oCalendarSettings.ShowNewsRSSLink = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347690)]);
                            oCalendarSettings.ShowEventRSSLink = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347724)]);
                            oCalendarSettings.ShowListLink = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347760)]);
                            oCalendarSettings.DisplayHeaderEvents = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347788)]);

                            oCalendarSettings.PastEventsLimitDays = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347830)]);
                            // ToString does not throw on DBNull, so text settings read this way
                            // tolerate a NULL column, unlike the converted ones.
                            oCalendarSettings.PastEventsLimit = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347872)].ToString();
                            oCalendarSettings.ShowEventsInCalendar = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347906)]);
                            oCalendarSettings.ShowArticlesInCalendar = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347950)]);
                            oCalendarSettings.OpenEventDetails = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(347998)].ToString();
                            oCalendarSettings.NumberOfEventsToShow = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348034)]);
                            oCalendarSettings.ShowEventArchive = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348078)]);
                            oCalendarSettings.DisplayAllAuthors = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348114)]);
                            oCalendarSettings.DisplayHeader = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348152)]);
                            oCalendarSettings.PermissionSourceID = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348182)]);
                            oCalendarSettings.PermissionSource = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348222)]);
                            oCalendarSettings.AutoAddChildCategories = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348258)]);
                            oCalendarSettings.ShowAllCategories = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348306)]);

                            // The string settings are copied as text with no parsing or validation
                            // at this point.
                            oCalendarSettings.DisplayStyle = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(36780)].ToString();
                            oCalendarSettings.MonthlyArchiveModule = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348344)].ToString();
                            oCalendarSettings.MonthlyShowArchive = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348388)]);
                            oCalendarSettings.ShowCalendarArchive = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348428)]);

                            oCalendarSettings.WhereToOpen = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348470)].ToString();
                            oCalendarSettings.ModuleTheme = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348496)].ToString();

                            oCalendarSettings.DetailsModule = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348522)].ToString();


                            oCalendarSettings.FirstDayOfTheWeek = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348552)].ToString();

                            oCalendarSettings.IsSocialInstance = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348590)]);
                            oCalendarSettings.IsTooltipEnabled = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348626)]);
                            // CalendarType is read as a plain int with no range check.
                            oCalendarSettings.CalendarType = Convert.ToInt32(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348662)]);
                            oCalendarSettings.HideUnlocalizedItems = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348690)]);
                            oCalendarSettings.Imported = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(307894)]);

                            // Convert.ToByte throws OverflowException for a value outside 0 to
                            // 255. For example, a stored 300 fails here instead of wrapping
                            // around.
                            oCalendarSettings.ArchiveTypeOfView = Convert.ToByte(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348734)]);
                            oCalendarSettings.ArchiveTemplate = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348772)].ToString();
                            oCalendarSettings.ArchiveExpandMode = Convert.ToByte(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348806)]);
                            // Only this column is checked for DBNull before it is read. When it is
                            // NULL, ArchiveTemplateGroup keeps whatever value a new
                            // CalendarSettings starts with.
                            if (dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348844)] != DBNull.Value) { oCalendarSettings.ArchiveTemplateGroup = dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348844)].ToString(); }

                            oCalendarSettings.ArchiveOnlyArticles = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348888)]);
                            oCalendarSettings.ArchiveOnlyEvents = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348930)]);
                            // Casting the byte to Visibility does not check that the number is a
                            // defined Visibility member. An undefined stored value therefore
                            // passes through unchanged.
                            oCalendarSettings.Visibility = (Visibility)Convert.ToByte(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348968)]);

                            oCalendarSettings.ShowUpcomingEventsPortalTimeZone = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(348992)]);
                            oCalendarSettings.ShowCalendarPortalTimeZone = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(349060)]);
                            oCalendarSettings.CalendarUserIDInLink = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(349116)]);
                            oCalendarSettings.UpcomingEventsUserIDInLink = Convert.ToBoolean(dr[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(349160)]);

                        }
                    }
                }
            }
            // The object is returned outside the using blocks, so the reader, the command and the
            // connection are all disposed before the caller receives it.
            return oCalendarSettings;
        }
    }
}
