/*
 * Loads the items shown in a module's calendar by running one of three stored procedures and
 * turning each returned row into a NewsDataController.CalendarArticle. The Params_CalendarData
 * object decides which procedure runs and which parameters are sent. Many optional parameters are
 * added only when their value differs from a neutral setting, so the procedure's own defaults
 * apply otherwise. Article dates and event dates are converted from UTC to portal time by two
 * different helpers, and the event conversion also takes the caller's DST offset. Any exception is
 * logged rather than thrown, so callers get back whatever rows were collected before the failure,
 * which may be none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using System.Xml.Linq;
using Microsoft.Win32;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /// <summary>
        /// Builds the list from p_cd filters: portalSettings supplies the time zone for date
        /// conversion and the portal defaults, while DSTOffsetMinutes is passed only to the event
        /// start and end conversion.
        /// </summary>
        public static List<NewsDataController.CalendarArticle> GetCalendarDataDB(NewsDataController.Params_CalendarData p_cd, DotNetNuke.Entities.Portals.PortalSettings portalSettings, int? DSTOffsetMinutes)
        {
            // Created before the try block so it is always returned: empty when nothing matches,
            // partly filled when a later row fails.
            List<NewsDataController.CalendarArticle> listCalendarArticles = new List<NewsDataController.CalendarArticle>();
            // This procedure is the fallback for any display type that is neither Articles nor
            // Events; ForceOnlyArticles takes priority over the Events branch, so forcing articles
            // with the Events type still picks the article calendar procedure.
            string procedureName = "EasyDNNNews_Article_ListFE";
            if (p_cd.ForceOnlyArticles || p_cd.CalendarDisplayDataType == CalendarDisplayDataType.Articles)
            {
                procedureName = "EasyDNNNews_ArticleCalendar_Calendar";
            }
            else if (p_cd.CalendarDisplayDataType == CalendarDisplayDataType.Events)
            {
                procedureName = "EasyDNNNews_EventCalendar_GetEvents";
            }

            try
            {
                // The connection is executed without an Open call here, so GetDBConnection must
                // hand back an open connection; the using block disposes it when reading ends or
                // an exception leaves the block.
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The owner and qualifier prefix is prepended so the procedure name resolves
                    // in the configured database schema.
                    using (SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + procedureName, connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // A timeout of 0 lets the command wait without limit instead of the
                        // ADO.NET default of 30 seconds.
                        command.CommandTimeout = 0;
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = p_cd.PortalId;
                        command.Parameters.Add("@UserId", SqlDbType.Int).Value = p_cd.UserId;
                        command.Parameters.Add("@ModuleId", SqlDbType.Int).Value = p_cd.ModuleId;                        
                        // Sent only when true; for ordinary users the parameter is absent and the
                        // procedure's default applies.
                        if(p_cd.AdminOrSuperUser) command.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_cd.AdminOrSuperUser;
                        // Articles and events carry separate date ranges, so the calendar can use
                        // different windows for publish dates and event dates.
                        command.Parameters.Add("@CalStartDate", SqlDbType.DateTime).Value = p_cd.FromDate;
                        command.Parameters.Add("@CalEndDate", SqlDbType.DateTime).Value = p_cd.ToDate;
                        command.Parameters.Add("@EventCalStartDate", SqlDbType.DateTime).Value = p_cd.EventFromDate;
                        command.Parameters.Add("@EventCalEndDate", SqlDbType.DateTime).Value = p_cd.EventToDate;
                        // Decided by CalendarDisplayDataType alone, so it is also sent when
                        // ForceOnlyArticles has selected the article procedure with a non-Articles
                        // type.
                        if (p_cd.CalendarDisplayDataType != CalendarDisplayDataType.Articles)
                        {
                            command.Parameters.Add("@EventsWhereType", SqlDbType.TinyInt).Value = p_cd.CalendarEventsWhereType;
                        }
                        // Null or empty locale sends nothing; the value is declared with a length
                        // of 20 characters.
                        if (!String.IsNullOrEmpty(p_cd.LocaleCode)) command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_cd.LocaleCode;
                        if (p_cd.IsSocialInstance) command.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_cd.IsSocialInstance;

                        #region "Social Portal Params"
                        // The nullable filters are sent only when they hold a value, so the
                        // procedure can treat a missing parameter as meaning no user or group
                        // filter.
                        if (p_cd.FilterByDnnUserId != null)
                        {
                            command.Parameters.Add("@FilterDnnUserId", SqlDbType.Int).Value = p_cd.FilterByDnnUserId.Value;
                        }

                        if (p_cd.FilterByDnnGroupId != null)
                        {
                            command.Parameters.Add("@FilterDnnGroupId", SqlDbType.Int).Value = p_cd.FilterByDnnGroupId.Value;
                        }
                        #endregion

                        // Added only when ShowAllAuthors is false, so whenever this parameter is
                        // present its value is false.
                        if (!p_cd.ShowAllAuthors) command.Parameters.Add("@ShowAuthorsOnlyArticles", SqlDbType.Bit).Value = p_cd.ShowAllAuthors;

                        // The ShowAllCategories choice is expressed by leaving the parameter out;
                        // any other filter type is sent as a TinyInt.
                        if (p_cd.CategoryFilterType != CategoryFilterType.ShowAllCategories) command.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_cd.CategoryFilterType;

                        if (p_cd.SatellitePermissionsSource != SatellitePermissionsSource.None) command.Parameters.Add("@SatellitePermissionsSource", SqlDbType.TinyInt).Value = p_cd.SatellitePermissionsSource;
                        // A permissions module id is sent only when one is set; otherwise the
                        // procedure falls back on its own permission source.
                        if (p_cd.PermissionsModuleId != null) command.Parameters.Add("@PermissionModuleId", SqlDbType.Int).Value = p_cd.PermissionsModuleId.Value;

                        if (p_cd.HideUnlocalizedItems) command.Parameters.Add("@HideUnlocalizedArticles", SqlDbType.Bit).Value = p_cd.HideUnlocalizedItems;

                        #region "Category Parameter"

                        // When set, this category id is passed to the procedure as a forced
                        // category for the query.
                        if (p_cd.FilterCategoryId != null)
                        {
                            command.Parameters.Add("@ForcedCategoryID", SqlDbType.Int).Value = p_cd.FilterCategoryId.Value;
                        }

                        #endregion

                        if (p_cd.IsPortalSharing) command.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_cd.IsPortalSharing;

                        // The event filter matters only for procedures that return events; ShowAll
                        // is again expressed by leaving the parameter out.
                        if (p_cd.CalendarDisplayDataType != CalendarDisplayDataType.Articles)
                        {
                            if (p_cd.EventsFilterType != EventsFilterType.ShowAll) command.Parameters.Add("@EventFilterType", SqlDbType.TinyInt).Value = p_cd.EventsFilterType;
                        }

                        // SingleResult tells the provider that only the first result set is read.
                        using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            // With no rows the loop is skipped and the list is returned empty.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    NewsDataController.CalendarArticle calendarArticle = new NewsDataController.CalendarArticle();
                                    // Columns cast without a DBNull check must never be null; a
                                    // null there throws InvalidCastException, which the catch
                                    // below logs, and rows already added stay in the list.
                                    calendarArticle.ArticleID = (int)reader["ArticleID"];
                                    calendarArticle.PortalID = (int)reader["PortalID"];
                                    if (reader["UserId"] != DBNull.Value) calendarArticle.UserID = (int?)reader["UserId"];
                                    calendarArticle.Title = (string)reader["Title"];
                                    if (reader["Subtitle"] != DBNull.Value) calendarArticle.SubTitle = (string)reader["Subtitle"];
                                    if (reader["Summary"] != DBNull.Value) calendarArticle.Summary = (string)reader["Summary"];
                                    if (reader["ArticleText"] != DBNull.Value) calendarArticle.ArticleText = (string)reader["ArticleText"];
                                    if (reader["ArticleImage"] != DBNull.Value) calendarArticle.ArticleImage = (string)reader["ArticleImage"];
                                    // The four article dates are stored in UTC and are shifted
                                    // into the portal's time zone with DST removed; none of them
                                    // is null-checked.
                                    calendarArticle.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["DateAdded"], portalSettings.TimeZone);
                                    calendarArticle.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["LastModified"], portalSettings.TimeZone);
                                    calendarArticle.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["PublishDate"], portalSettings.TimeZone);
                                    calendarArticle.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["ExpireDate"], portalSettings.TimeZone);
                                    calendarArticle.Approved = (bool)reader["Approved"];
                                    calendarArticle.Featured = (bool)reader["Featured"];
                                    calendarArticle.NumberOfViews = (int)reader["NumberOfViews"];
                                    // Rating stays null when no rating exists, while RatingCount
                                    // below is read as a plain int.
                                    if (reader["RatingValue"] != DBNull.Value) calendarArticle.RatingValue = (decimal?)reader["RatingValue"];
                                    calendarArticle.RatingCount = (int)reader["RatingCount"];
                                    calendarArticle.AllowComments = (bool)reader["AllowComments"];
                                    calendarArticle.Active = (bool)reader["Active"];
                                    calendarArticle.TitleLink = (string)reader["TitleLink"];
                                    if (reader["DetailType"] != DBNull.Value) calendarArticle.DetailType = (string)reader["DetailType"];
                                    if (reader["DetailTypeData"] != DBNull.Value) calendarArticle.DetailTypeData = (string)reader["DetailTypeData"];
                                    if (reader["DetailsTemplate"] != DBNull.Value) calendarArticle.DetailsTemplate = (string)reader["DetailsTemplate"];
                                    if (reader["DetailsTheme"] != DBNull.Value) calendarArticle.DetailsTheme = (string)reader["DetailsTheme"];
                                    if (reader["AuthorPosition"] != DBNull.Value) calendarArticle.GalleryPosition = (string)reader["AuthorPosition"];
                                    if (reader["GalleryDisplayType"] != DBNull.Value) calendarArticle.GalleryDisplayType = (string)reader["GalleryDisplayType"];
                                    calendarArticle.ShowMainImage = (bool)reader["ShowMainImage"];
                                    calendarArticle.ShowMainImageFront = (bool)reader["ShowMainImageFront"];
                                    if (reader["GalleryDisplayType"] != DBNull.Value) calendarArticle.GalleryDisplayType = (string)reader["GalleryDisplayType"];
                                    if (reader["CommentsTheme"] != DBNull.Value) calendarArticle.CommentsTheme = (string)reader["CommentsTheme"];
                                    if (reader["articleImageFolder"] != DBNull.Value) calendarArticle.ArticleImageFolder = (string)reader["articleImageFolder"];
                                    if (reader["NumberOfComments"] != DBNull.Value) calendarArticle.NumberOfComments = (int?)reader["NumberOfComments"];
                                    calendarArticle.ArticleImageSet = (bool)reader["ArticleImageSet"];

                                    if (reader["MetaDecription"] != DBNull.Value) calendarArticle.MetaDecription = (string)reader["MetaDecription"];
                                    if (reader["MetaKeywords"] != DBNull.Value) calendarArticle.MetaKeywords = (string)reader["MetaKeywords"];
                                    if (reader["DisplayStyle"] != DBNull.Value) calendarArticle.DisplayStyle = (string)reader["DisplayStyle"];

                                    if (reader["CFGroupeID"] != DBNull.Value) calendarArticle.CFGroupeID = (int?)reader["CFGroupeID"];

                                    if (reader["DetailTarget"] != DBNull.Value) calendarArticle.DetailTarget = (string)reader["DetailTarget"];

                                    calendarArticle.ArticleFromRSS = (bool)reader["ArticleFromRSS"];
                                    calendarArticle.HasPermissions = (bool)reader["HasPermissions"];

                                    calendarArticle.EventArticle = (bool)reader["EventArticle"];

                                    // DetailMediaType is cast without a null check, unlike
                                    // DetailMediaData on the next line.
                                    calendarArticle.DetailMediaType = (string)reader["DetailMediaType"];
                                    if (reader["DetailMediaData"] != DBNull.Value) calendarArticle.DetailMediaData = (string)reader["DetailMediaData"];

                                    if (reader["AuthorAliasName"] != DBNull.Value) calendarArticle.AuthorAliasName = (string)reader["AuthorAliasName"];
                                    
                                    calendarArticle.ShowGallery = (bool)reader["ShowGallery"];
                                    if (reader["ArticleGalleryID"] != DBNull.Value) calendarArticle.ArticleGalleryID = (int?)reader["ArticleGalleryID"];

                                    if (reader["MainImageTitle"] != DBNull.Value) calendarArticle.MainImageTitle = (string)reader["MainImageTitle"];
                                    if (reader["MainImageDescription"] != DBNull.Value) calendarArticle.MainImageDescription = (string)reader["MainImageDescription"];

                                    // ToString on DBNull yields an empty string, so SetAuthor
                                    // receives an empty string rather than null when there are no
                                    // author names.
                                    calendarArticle.SetAuthor(reader["AuthorFirstLastNames"].ToString());

                                    // ContactEmail is left unset when the author email column is
                                    // null.
                                    if (reader["AuthorEmail"] != DBNull.Value) calendarArticle.ContactEmail = (string)reader["AuthorEmail"];
                                    // This condition is true exactly when the article calendar
                                    // procedure was not chosen (for example, Events type with
                                    // ForceOnlyArticles false), so recurrence data is read only
                                    // from the event and combined procedures.
                                    if(p_cd.CalendarDisplayDataType != CalendarDisplayDataType.Articles && !p_cd.ForceOnlyArticles)
                                        if (reader["RecurringId"] != DBNull.Value) calendarArticle.RecurringID = (int?)reader["RecurringId"];

                                   // Same test as for RecurringId: the map data column is read
                                   // only when the article calendar procedure is not in use.
                                   if(p_cd.CalendarDisplayDataType != CalendarDisplayDataType.Articles && !p_cd.ForceOnlyArticles) 
                                    if (reader["GoogleMapData"] != DBNull.Value) calendarArticle.GoogleMapData = (string)reader["GoogleMapData"];

                                    // ToString turns DBNull into an empty string, so null and
                                    // empty values skip parsing; any other value is parsed as XML,
                                    // and malformed XML throws into the catch block.
                                    if (!String.IsNullOrEmpty(reader["CategoryCSS"].ToString())) calendarArticle.CssCategoryClasses = XElement.Parse(reader["CategoryCSS"].ToString());

                                    // Re-reads EventArticle with a null check for non-Articles
                                    // types, after it was already cast directly a few lines above.
                                    if (p_cd.CalendarDisplayDataType != CalendarDisplayDataType.Articles) 
                                    if (reader["EventArticle"] != DBNull.Value) calendarArticle.EventArticle = (bool)reader["EventArticle"];

                                    // Event dates are filled only for event articles and use
                                    // DateTimeHelper with the portal settings and the DST offset,
                                    // not the time-zone helper used for the article dates.
                                    if (calendarArticle.EventArticle)
                                    {
                                        if (reader["StartDate"] != DBNull.Value)
                                            calendarArticle.StartDate = DateTimeHelper.ConvertDateTimeFromUTC((DateTime)reader["StartDate"], portalSettings, DSTOffsetMinutes);
                                        if (reader["EndDate"] != DBNull.Value)
                                            calendarArticle.EndDate = DateTimeHelper.ConvertDateTimeFromUTC((DateTime)reader["EndDate"], portalSettings, DSTOffsetMinutes);

                                        // WholeDay and ShowEndDate keep their initial values when
                                        // the columns are null.
                                        if (reader["WholeDay"] != DBNull.Value) calendarArticle.WholeDay = (bool)reader["WholeDay"];
                                        if (reader["ShowEndDate"] != DBNull.Value) calendarArticle.ShowEndDate = (bool)reader["ShowEndDate"];
                                    }

                                    // With a category filter each row may carry its own target
                                    // page and module, falling back to the defaults when null; for
                                    // example, a row with LinkTabId 57 and a null LinkModuleId
                                    // gets tab 57 and DefaultLinkModuleId.
                                    if (p_cd.CategoryFilterType != CategoryFilterType.ShowAllCategories)
                                    {
                                        if (reader["LinkTabId"] != DBNull.Value)
                                        {
                                            calendarArticle.LinkTabId = (int)reader["LinkTabId"];
                                        }
                                        else
                                        {
                                            calendarArticle.LinkTabId = p_cd.DefaultLinkTabId;
                                        }

                                        if (reader["LinkModuleId"] != DBNull.Value)
                                        {
                                            calendarArticle.LinkModuleId = (int)reader["LinkModuleId"];
                                        }
                                        else
                                        {
                                            calendarArticle.LinkModuleId = p_cd.DefaultLinkModuleId;
                                        }
                                    }
                                    else
                                    {
                                        // With ShowAllCategories every item links through the
                                        // default tab and module, whatever the row contains.
                                        calendarArticle.LinkTabId = p_cd.DefaultLinkTabId;
                                        calendarArticle.LinkModuleId = p_cd.DefaultLinkModuleId;
                                    }
                                    // CombinedOrderBy is taken as stored, with no time-zone
                                    // conversion, and must not be null.
                                    calendarArticle.CombinedOrderBy = (DateTime)reader["CombinedOrderBy"];
                                    listCalendarArticles.Add(calendarArticle);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // The exception is swallowed after logging, with the procedure name in the
                // message; the log uses the current request's portal settings rather than the
                // portalSettings argument.
                DataAccess.LogException(exc, "Problem executing " + procedureName, 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            // Callers cannot tell a failed query from an empty result, since both can return an
            // empty list.
            return listCalendarArticles;
        }
    }
}
