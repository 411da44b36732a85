/*
 * Wraps three calendar stored procedures, each named after the method that calls it and prefixed
 * with the owner and qualifier from QuasaRiaConnectionManager. Each method takes a parameter
 * object, always sends the portal, user and module ids, and adds each optional filter only when it
 * differs from its default, so the procedure's own default applies otherwise. The first method
 * returns one date, the second maps rows to Article objects with PublishDate shifted to the portal
 * time zone, and the third returns per-month counts. Errors are logged and swallowed, and each
 * caller gets whatever result was built before the failure.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;

using System.Web;

using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common;


namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        #region #### CALENDAR ####


        /// <summary>
        /// Returns the single value the procedure yields, as a nullable date. It is null when the
        /// procedure returns no row, when the value is DBNull or not a DateTime, or when any
        /// exception occurs.
        /// </summary>
        public static DateTime? CalendarGetLastUpcomingEvent(NewsDataController.Params_CalendarUpcomingEvents p_cea, PortalSettings portalSettings)
        {            
            // Stays null unless the scalar below converts, so every failure path returns null.
            DateTime? ret = null;
            try
            {                
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "CalendarGetLastUpcomingEvent", conn))
                    {
                        // A timeout of 0 tells ADO.NET to wait with no limit, so a slow procedure
                        // blocks the caller rather than throwing a timeout.
                        sqlcmd.CommandType = CommandType.StoredProcedure;
                        sqlcmd.CommandTimeout = 0;

                        // These three ids are sent unconditionally; every other parameter below is
                        // optional and relies on a procedure default when left out.
                        sqlcmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = p_cea.PortalId;
                        sqlcmd.Parameters.Add("@UserId", SqlDbType.Int).Value = p_cea.UserId;
                        sqlcmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = p_cea.ModuleId;

                        // Boolean flags like this one are added only when true, so false and "use
                        // the procedure default" look the same to the database.
                        if (p_cea.AdminOrSuperUser) sqlcmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_cea.AdminOrSuperUser;
                        // A null or empty locale is omitted. A longer code is cut to the declared
                        // 20 characters when sent.
                        if (!String.IsNullOrEmpty(p_cea.LocaleCode)) sqlcmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar,20).Value = p_cea.LocaleCode;
                        if (p_cea.IsSocialInstance) sqlcmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_cea.IsSocialInstance;
                        // Nullable ids are sent only when they have a value; null leaves the
                        // procedure default in force.
                        if (p_cea.FilterByDnnUserId.HasValue) sqlcmd.Parameters.Add("@FilterByDnnUserId", SqlDbType.Int).Value = p_cea.FilterByDnnUserId.Value;
                        if (p_cea.FilterByDnnGroupId.HasValue) sqlcmd.Parameters.Add("@FilterByDnnGroupId", SqlDbType.Int).Value = p_cea.FilterByDnnGroupId.Value;
                        // This flag is inverted compared with the others: it is added only when
                        // false, because true matches the case where the parameter is left out.
                        if (!p_cea.ShowAllAuthors) sqlcmd.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = p_cea.ShowAllAuthors;
                        // The enum is sent as TinyInt, so its underlying values must fit 0 to 255
                        // and match the procedure's codes. ShowAllCategories is never sent.
                        if (p_cea.CategoryFilterType != CategoryFilterType.ShowAllCategories) sqlcmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_cea.CategoryFilterType;                        
                        // The None value is omitted; any other member is sent as its TinyInt code,
                        // the same way as CategoryFilterType above.
                        if (p_cea.SatellitePermissionsSource != SatellitePermissionsSource.None) sqlcmd.Parameters.Add("@SatellitePermissionsSource", SqlDbType.TinyInt).Value = p_cea.SatellitePermissionsSource;
                        if (p_cea.PermissionsModuleId.HasValue) sqlcmd.Parameters.Add("@PermissionsModuleId", SqlDbType.Int).Value = p_cea.PermissionsModuleId.Value;                        
                        if (p_cea.HideUnlocalizedItems) sqlcmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_cea.HideUnlocalizedItems;
                        if (p_cea.FilterCategoryId.HasValue) sqlcmd.Parameters.Add("@FilterCategoryId", SqlDbType.Int).Value = p_cea.FilterCategoryId.Value;
                        if (p_cea.IsPortalSharing) sqlcmd.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_cea.IsPortalSharing;
                        
                        // ExecuteScalar yields the first column of the first row, or null when no
                        // row comes back.
                        object obj = sqlcmd.ExecuteScalar();
                        if (obj != null)
                        {                            
                            // A DBNull or any non-DateTime object becomes null through the as-cast
                            // instead of throwing.
                            ret = obj as DateTime?;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Logs with the current portal settings rather than the parameter, then falls
                // through to return the null still held in ret.
                DataAccess.LogException(exc, "CalendarGetLastUpcomingEvent", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return ret;
        }


        /// <summary>
        /// Reads up to RowCount upcoming events into a NewsArticles collection. Every row is mapped
        /// to an Article, with PublishDate shifted into the portal's time zone. An empty collection
        /// comes back when nothing matches or the call fails early.
        /// </summary>
        public static NewsDataController.NewsArticles CalendarGetUpcomingEventsNEW(NewsDataController.Params_CalendarUpcomingEvents p_cea, PortalSettings portalSettings)
        {            
            // Created before the try block, so callers never receive null, even after an
            // exception.
            NewsDataController.NewsArticles ret = new NewsDataController.NewsArticles();
            try
            {
                
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "CalendarGetUpcomingEventsNEW", conn))
                    {
                        sqlcmd.CommandType = CommandType.StoredProcedure;
                        sqlcmd.CommandTimeout = 0;

                        sqlcmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = p_cea.PortalId;
                        sqlcmd.Parameters.Add("@UserId", SqlDbType.Int).Value = p_cea.UserId;
                        sqlcmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = p_cea.ModuleId;
                        // RowCount is sent unconditionally, unlike the filters, so the caller must
                        // set it to the number of events wanted.
                        sqlcmd.Parameters.Add("@RowCount", SqlDbType.Int).Value = p_cea.RowCount;
                        
                        if (p_cea.AdminOrSuperUser) sqlcmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_cea.AdminOrSuperUser;
                        if (!String.IsNullOrEmpty(p_cea.LocaleCode)) sqlcmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar,20).Value = p_cea.LocaleCode;
                        if (p_cea.IsSocialInstance) sqlcmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_cea.IsSocialInstance;
                        if (p_cea.FilterByDnnUserId.HasValue) sqlcmd.Parameters.Add("@FilterByDnnUserId", SqlDbType.Int).Value = p_cea.FilterByDnnUserId.Value;
                        if (p_cea.FilterByDnnGroupId.HasValue) sqlcmd.Parameters.Add("@FilterByDnnGroupId", SqlDbType.Int).Value = p_cea.FilterByDnnGroupId.Value;                        
                        if (!p_cea.ShowAllAuthors) sqlcmd.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = p_cea.ShowAllAuthors;
                        if (p_cea.CategoryFilterType != CategoryFilterType.ShowAllCategories) sqlcmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_cea.CategoryFilterType;
                        if (p_cea.SatellitePermissionsSource != SatellitePermissionsSource.None) sqlcmd.Parameters.Add("@SatellitePermissionsSource", SqlDbType.TinyInt).Value = p_cea.SatellitePermissionsSource;
                        if (p_cea.PermissionsModuleId.HasValue) sqlcmd.Parameters.Add("@PermissionsModuleId", SqlDbType.Int).Value = p_cea.PermissionsModuleId.Value;
                        if (p_cea.HideUnlocalizedItems) sqlcmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_cea.HideUnlocalizedItems;
                        if (p_cea.FilterCategoryId.HasValue) sqlcmd.Parameters.Add("@FilterCategoryId", SqlDbType.Int).Value = p_cea.FilterCategoryId.Value;
                        if (p_cea.IsPortalSharing) sqlcmd.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_cea.IsPortalSharing;
                       


                        // SingleResult limits the reader to the first result set the procedure
                        // returns.
                        using (SqlDataReader myData = sqlcmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            // With no rows the loop and the count assignment are both skipped, so
                            // AllItemsCountForPageing keeps whatever value NewsArticles starts
                            // with.
                            if (myData.HasRows)
                            {
                                while (myData.Read())
                                {
                                    Article Article = new Article();
                                    // Columns read without a DBNull check must never be null. A
                                    // null there throws InvalidCastException, the catch logs it,
                                    // and the articles already added stay in ret, giving a partial
                                    // list.
                                    Article.ArticleID = (int)myData["ArticleId"];
                                    if (myData["RecurringID"] != DBNull.Value) Article.RecurringID = (int)myData["RecurringID"];
                                    if (myData["UserId"] != DBNull.Value) Article.UserID = (int)myData["UserId"];
                                    Article.PublishDate = (DateTime)myData["PublishDate"];

                                    Article.Title = (string)myData["Title"];
                                    Article.TitleLink = (string)myData["TitleLink"];
                                    if (myData["Summary"] != DBNull.Value) Article.Summary = (string)myData["Summary"];
                                    if (myData["ArticleText"] != DBNull.Value) Article.ArticleText = (string)myData["ArticleText"];
                                    if (myData["ArticleImage"] != DBNull.Value) Article.ArticleImage = (string)myData["ArticleImage"];
                                    if (myData["DetailType"] != DBNull.Value) Article.DetailType = (string)myData["DetailType"];
                                    if (myData["DetailTypeData"] != DBNull.Value) Article.DetailTypeData = (string)myData["DetailTypeData"];
                                    if (myData["AuthorAliasName"] != DBNull.Value) Article.AuthorAliasName = (string)myData["AuthorAliasName"];
                                    if (myData["DetailTarget"] != DBNull.Value) Article.DetailTarget = (string)myData["DetailTarget"];

                                    // Replaces the raw UTC value with the portal-time-zone result
                                    // of StringHelpers.ConvertFromUTCAndRemoveDST. A null
                                    // portalSettings throws here, ending the read with the rows
                                    // gathered so far.
                                    Article.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myData["PublishDate"], portalSettings.TimeZone);


                                    // StartDate and EndDate are stored exactly as read, without
                                    // the time-zone conversion applied to PublishDate.
                                    Article.StartDate = (DateTime)myData["StartDate"];
                                    Article.EndDate = (DateTime)myData["EndDate"];
                                    // Both flags are required non-null bit columns; the property
                                    // name is used exactly as the Article type defines it.
                                    Article.WhloeDay = (bool)myData["WhloeDay"];
                                    Article.ShowEndDate = (bool)myData["ShowEndDate"];

                                    ret.listArticle.Add(Article);
                                }

                                // The count is just the rows returned in this call, so it is
                                // capped by RowCount; for example, RowCount 10 with 25 matches
                                // gives 10.
                                ret.AllItemsCountForPageing = ret.listArticle.Count;
                            }
                        }

                        
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "CalendarGetUpcomingEventsNEW", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return ret;
        }



        //#### news archive for calendar mod
        public static List<NewsDataController.ArticlesArchiveMonth> CalendarGetArchive(NewsDataController.Params_CalendarArchive p_cma)
        {            
            // Each entry is one year and month with its item count, in the order the procedure
            // returns them. The list is empty when nothing matches or the call fails before the
            // first row.
            List<NewsDataController.ArticlesArchiveMonth> articlesArchive = new List<NewsDataController.ArticlesArchiveMonth>();
            try
            {                
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "CalendarGetArchive", conn))
                    {
                        sqlcmd.CommandType = CommandType.StoredProcedure;
                        sqlcmd.CommandTimeout = 0;

                        // The same three ids are always sent, and the optional filters follow the
                        // same omit-when-default rules as the upcoming-events query.
                        sqlcmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = p_cma.PortalId;
                        sqlcmd.Parameters.Add("@UserId", SqlDbType.Int).Value = p_cma.UserId;
                        sqlcmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = p_cma.ModuleId;

                        if (p_cma.AdminOrSuperUser) sqlcmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_cma.AdminOrSuperUser;
                        if (!String.IsNullOrEmpty(p_cma.LocaleCode)) sqlcmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar,20).Value = p_cma.LocaleCode;
                        if (p_cma.IsSocialInstance) sqlcmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_cma.IsSocialInstance;
                        if (p_cma.FilterByDnnUserId.HasValue) sqlcmd.Parameters.Add("@FilterByDnnUserId", SqlDbType.Int).Value = p_cma.FilterByDnnUserId.Value;
                        if (p_cma.FilterByDnnGroupId.HasValue) sqlcmd.Parameters.Add("@FilterByDnnGroupId", SqlDbType.Int).Value = p_cma.FilterByDnnGroupId.Value;
                        if (!p_cma.ShowAllAuthors) sqlcmd.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = p_cma.ShowAllAuthors;
                        if (p_cma.CategoryFilterType != CategoryFilterType.ShowAllCategories) sqlcmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_cma.CategoryFilterType;
                        if (p_cma.SatellitePermissionsSource != SatellitePermissionsSource.None) sqlcmd.Parameters.Add("@SatellitePermissionsSource", SqlDbType.TinyInt).Value = p_cma.SatellitePermissionsSource;
                        if (p_cma.PermissionsModuleId.HasValue) sqlcmd.Parameters.Add("@PermissionsModuleId", SqlDbType.Int).Value = p_cma.PermissionsModuleId.Value;
                        if (p_cma.HideUnlocalizedItems) sqlcmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_cma.HideUnlocalizedItems;

                        // DateTimeOffset is always sent, even when zero, so the procedure never
                        // falls back to a default offset.
                        sqlcmd.Parameters.Add("@DateTimeOffset", SqlDbType.Int).Value = p_cma.DateTimeOffset;
                        // OnlyArticles and OnlyEvents are sent independently when true; the code
                        // does not stop a caller from setting both.
                        if (p_cma.OnlyArticles) sqlcmd.Parameters.Add("@OnlyArticles", SqlDbType.Bit).Value = p_cma.OnlyArticles;
                        if (p_cma.OnlyEvents) sqlcmd.Parameters.Add("@OnlyEvents", SqlDbType.Bit).Value = p_cma.OnlyEvents;
                        if (p_cma.FilterCategoryId.HasValue) sqlcmd.Parameters.Add("@FilterCategoryId", SqlDbType.Int).Value = p_cma.FilterCategoryId.Value;
                        if (p_cma.IsPortalSharing) sqlcmd.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_cma.IsPortalSharing;

                        using (SqlDataReader myData = sqlcmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (myData.HasRows)
                            {
                                while (myData.Read())
                                {
                                    // Year, Month and ArticlesCount are unboxed directly as int. A
                                    // column of another integer type or a DBNull throws, and the
                                    // months read before it are kept.
                                    articlesArchive.Add(new NewsDataController.ArticlesArchiveMonth
                                    {
                                        Year = (int)myData["Year"],
                                        Month = (int)myData["Month"],
                                        ArticlesCount = (int)myData["ArticlesCount"]
                                    });
                                }
                            }
                        }

                        
                    }
                }
            }
            catch (Exception exc)
            {
                // After logging, the method returns the list as built so far, possibly empty or
                // partial, never null.
                DataAccess.LogException(exc, "CalendarGetArchive", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return articlesArchive;
        }

        #endregion


    }
}
