/*
 * Reads paged lists of news items from SQL Server stored procedures and turns each row into an
 * Article. There are three variants: all items, articles and events. Each variant has a list
 * reader, a count reader and a wrapper that calls both and packs the results into a
 * PageContentListData. The list and count readers build a stored-procedure command from a
 * parameter object. They always send a few core parameters and add optional filters only when
 * those hold a non-default value, so otherwise the procedure runs with its own declared defaults.
 * Rows are mapped column by column: nullable columns are guarded against DBNull, four timestamps
 * are converted with the portal time zone, and a Categories XML column is expanded by the one
 * private helper. Database and mapping errors are logged at Critical level and swallowed, so
 * callers receive a partial or empty list, or a count of 0, instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using DotNetNuke.Entities.Portals;

using EvriRen.Modules.LanraVexNews.ListContent;

namespace EvriRen.Modules.LanraVexNews.Repositories
{
    /// <summary>
    /// Implements IListContentRepository with no fields, so an instance holds no state between
    /// calls. Each method gets its own connection, command and reader from
    /// QuasaRiaConnectionManager and releases them through using blocks when the query ends or
    /// throws.
    /// </summary>
    public class ListContentDB : IListContentRepository
    {
        #region All

        /// <summary>
        /// Produces one page of the all-items list together with its total. Both calls receive the
        /// same sqlParams object, so the filters that choose the page and the filters that produce
        /// the count come from one source. The count call reads only the filter members, not
        /// ordering or paging.
        /// </summary>
        public PageContentListData GetAllNoPermissions(Params_GetEvents sqlParams)
        {
            PageContentListData returnValue = new PageContentListData();
            // The page query runs first. If it fails, content is empty or partial and the count
            // query still runs afterwards.
            returnValue.content = GetAll_NoPermissions(sqlParams);
            // The count runs as a separate command after the page has been read, not in one
            // snapshot with it. If rows change in between, allCount can differ from what the page
            // implies. If the count fails, allCount is 0 even when content holds rows.
            returnValue.allCount = GetAll_NoPermissions_Count(sqlParams);
            return returnValue;
        }

        /// <summary>
        /// Returns one page of items from QuasaRia_GetAll_NoPermissions as Article objects. Any
        /// exception is logged and swallowed: the caller gets an empty list, or the rows read
        /// before the failure, and never an exception.
        /// </summary>
        public IList<Article> GetAll_NoPermissions(Params_GetEvents sqlParams)
        {
            // Created before the try so that rows mapped before an exception are still in the
            // returned list.
            IList<Article> returnValue = new List<Article>();
            try
            {
                // No Open call follows, so GetDBConnection must return an open connection. If it
                // does not, ExecuteReader throws InvalidOperationException, the catch below logs
                // it, and the method returns an empty list.
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is prefixed with whatever GetOwnerAndQualifier returns,
                    // so the name sent to SQL Server depends on that string as well as on the
                    // literal here.
                    using (SqlCommand Cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_GetAll_NoPermissions", Conn))
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        // A CommandTimeout of 0 tells ADO.NET to wait without limit, so a slow
                        // procedure blocks the calling thread instead of failing with a timeout
                        // exception.
                        Cmd.CommandTimeout = 0;
                        // PortalId, ModuleId and UserId, the two ordering values and the two
                        // paging bounds are sent on every call. Every parameter after them is
                        // optional and added only under its condition.
                        Cmd.Parameters.Add("PortalId", System.Data.SqlDbType.Int).Value = sqlParams.PortalId;
                        Cmd.Parameters.Add("ModuleId", System.Data.SqlDbType.Int).Value = sqlParams.ModuleId;
                        Cmd.Parameters.Add("UserId", System.Data.SqlDbType.Int).Value = sqlParams.UserId;
                        // The NVarChar parameters are declared with fixed sizes: 30 for the column
                        // name and 4 for the direction. A longer string is cut to that size when
                        // sent, not rejected here.
                        Cmd.Parameters.Add("OrderByColumnName", System.Data.SqlDbType.NVarChar, 30).Value = sqlParams.OrderByColumnName;
                        Cmd.Parameters.Add("OrderByDirection", System.Data.SqlDbType.NVarChar, 4).Value = sqlParams.OrderByDirection;
                        // Each optional parameter is added only when it carries a value. Nullable
                        // ints are added when not null, strings when not null or empty, and flags
                        // when they differ from their usual setting. A parameter left out is not
                        // sent at all, so the procedure runs with its own declared default instead
                        // of receiving NULL or false.
                        if (sqlParams.OrderByCustomFieldId != null) { Cmd.Parameters.Add("OrderByCustomFieldID", System.Data.SqlDbType.Int).Value = sqlParams.OrderByCustomFieldId.Value; }
                        // ItemsFrom and ItemsTo are passed through unchanged, with no range check
                        // here. How the bounds are read, such as inclusive or zero-based, is
                        // decided inside the procedure.
                        Cmd.Parameters.Add("ItemsFrom", System.Data.SqlDbType.Int).Value = sqlParams.ItemsFrom;
                        Cmd.Parameters.Add("ItemsTo", System.Data.SqlDbType.Int).Value = sqlParams.ItemsTo;
                        if (sqlParams.FilterByCategoryId != null) { Cmd.Parameters.Add("FilterByCategoryId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByCategoryId.Value; }
                        // Sent only when true, so this Bit parameter only ever carries 1. A false
                        // value leaves the filter to the procedure default.
                        if (sqlParams.FilterOnlyFeatured) { Cmd.Parameters.Add("FilterOnlyFeatured", System.Data.SqlDbType.Bit).Value = sqlParams.FilterOnlyFeatured; }
                        // This flag is inverted compared with the others: it is sent only when
                        // ShowAllAuthors is false, so the value sent is always 0. True relies on
                        // the procedure default.
                        if (!sqlParams.ShowAllAuthors) { Cmd.Parameters.Add("ShowAllAuthors", System.Data.SqlDbType.Bit).Value = sqlParams.ShowAllAuthors; }
                        if (sqlParams.FilterByDnnUserId != null) { Cmd.Parameters.Add("FilterByDnnUserId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnUserId.Value; }
                        if (sqlParams.FilterByDnnGroupId != null) { Cmd.Parameters.Add("FilterByDnnGroupId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnGroupId.Value; }
                        // An empty LocaleCode is treated like null and not sent. Any value past 20
                        // characters is cut off.
                        if (!string.IsNullOrEmpty(sqlParams.LocaleCode)) { Cmd.Parameters.Add("LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = sqlParams.LocaleCode; }
                        if (sqlParams.IsSocialInstance) { Cmd.Parameters.Add("IsSocialInstance", System.Data.SqlDbType.Bit).Value = sqlParams.IsSocialInstance; }
                        // FirstOrderBy goes only to the list procedures, never to the count
                        // procedures, because it affects ordering and not how many rows match.
                        if (!string.IsNullOrEmpty(sqlParams.FirstOrderBy)) { Cmd.Parameters.Add("FirstOrderBy", System.Data.SqlDbType.NVarChar, 20).Value = sqlParams.FirstOrderBy; }
                        // WithCurrent is the one CategoryFilterType value that is never sent. Any
                        // other member is converted to its numeric value as a byte for the TinyInt
                        // parameter.
                        if (sqlParams.CategoryFilterType != ListContent.CategoryFilterType.WithCurrent) { Cmd.Parameters.Add("CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = (byte)sqlParams.CategoryFilterType; }
                        if (sqlParams.HideUnlocalizedItems) { Cmd.Parameters.Add("HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = sqlParams.HideUnlocalizedItems; }
                        // The day limit is sent exactly as given when set. Zero or negative values
                        // are not screened out here.
                        if (sqlParams.FilterByEventsLimitByDays != null) { Cmd.Parameters.Add("FilterByEventsLimitByDays", System.Data.SqlDbType.Int).Value = sqlParams.FilterByEventsLimitByDays.Value; }
                        // Sent as a SmallInt, so the value has to fit between -32768 and 32767 for
                        // the command to execute. An execution failure here is caught and logged
                        // like any other.
                        if (sqlParams.RestrictionByDateRange != null) { Cmd.Parameters.Add("RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = sqlParams.RestrictionByDateRange.Value; }

                        // IsPortalSharing follows the same rule as the other positive flags: it is
                        // present only as 1.
                        if (sqlParams.IsPortalSharing) { Cmd.Parameters.Add("IsPortalSharing", System.Data.SqlDbType.Bit).Value = sqlParams.IsPortalSharing; }

                        // EventsFilterType is compared with 0 and assigned without a cast. Zero
                        // means the parameter is absent, and any other value goes to the TinyInt
                        // parameter as it is.
                        if (sqlParams.EventsFilterType != 0) { Cmd.Parameters.Add("EventsFilterType", System.Data.SqlDbType.TinyInt).Value = sqlParams.EventsFilterType; }

                        // FilterByMultiCategoryId is passed as one string and parsed, if at all,
                        // by the procedure. Its format is not checked here, and text beyond 1000
                        // characters is cut off.
                        if (!string.IsNullOrEmpty(sqlParams.FilterByMultiCategoryId)) { Cmd.Parameters.Add("FilterByMultiCategoryId", System.Data.SqlDbType.NVarChar, 1000).Value = sqlParams.FilterByMultiCategoryId; }

                        // SingleResult asks the provider for the first result set only, so any
                        // later result sets from the procedure are ignored.
                        using (SqlDataReader dr = Cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                        {
                            // With no rows, the loop is skipped and the method returns the empty
                            // list created at the start.
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // One Article is built per row. Every column named in this
                                    // block must exist in the result set, or the reader's indexer
                                    // throws IndexOutOfRangeException, which ends mapping at that
                                    // row.
                                    Article E = new Article();
                                    // ArticleID and PortalID are read without a DBNull check, so
                                    // they are required. A NULL makes the unboxing cast throw
                                    // InvalidCastException, caught below.
                                    E.ArticleID = (int)dr["ArticleID"];
                                    E.PortalID = (int)dr["PortalID"];

                                    // When a guarded column is NULL, the assignment is skipped and
                                    // the property keeps whatever value a new Article gives it.
                                    if (dr["RecurringID"] != System.DBNull.Value) { E.RecurringID = (int)dr["RecurringID"]; }
                                    if (dr["UserID"] != System.DBNull.Value) { E.UserID = (int)dr["UserID"]; }
                                    // Title is cast straight to string, as TitleLink and
                                    // DetailMediaType are further down. A NULL in any of the three
                                    // stops mapping at this row.
                                    E.Title = (string)dr["Title"];
                                    if (dr["SubTitle"] != System.DBNull.Value) { E.SubTitle = (string)dr["SubTitle"]; }
                                    if (dr["Summary"] != System.DBNull.Value) { E.Summary = (string)dr["Summary"]; }
                                    if (dr["ArticleText"] != System.DBNull.Value) { E.ArticleText = (string)dr["ArticleText"]; }
                                    if (dr["ArticleImage"] != System.DBNull.Value) { E.ArticleImage = (string)dr["ArticleImage"]; }

                                    // The four timestamps are required DateTime columns. Each
                                    // passes through StringHelpers.ConvertFromUTCAndRemoveDST with
                                    // the time zone from sqlParams.PortalSettings, and the
                                    // converted value is what the Article holds. A null
                                    // PortalSettings throws here on the first row.
                                    E.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["DateAdded"], sqlParams.PortalSettings.TimeZone);
                                    E.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["LastModified"], sqlParams.PortalSettings.TimeZone);
                                    E.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["PublishDate"], sqlParams.PortalSettings.TimeZone);
                                    E.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["ExpireDate"], sqlParams.PortalSettings.TimeZone);

                                    // Bit columns unbox directly to bool and int columns to int,
                                    // so the SQL types must match exactly. A tinyint or bigint
                                    // column in these positions would fail the cast.
                                    E.Approved = (bool)dr["Approved"];
                                    E.Featured = (bool)dr["Featured"];
                                    E.NumberOfViews = (int)dr["NumberOfViews"];
                                    // RatingValue may be NULL, but when present it must come back
                                    // as a SQL decimal or numeric to unbox into decimal.
                                    // RatingCount beside it is required.
                                    if (dr["RatingValue"] != System.DBNull.Value) { E.RatingValue = (decimal)dr["RatingValue"]; }
                                    E.RatingCount = (int)dr["RatingCount"];
                                    
                                    // AllowComments and Active are required bits; a NULL in either
                                    // ends mapping at this row.
                                    E.AllowComments = (bool)dr["AllowComments"];
                                    E.Active = (bool)dr["Active"];
                                    E.TitleLink = (string)dr["TitleLink"];
                                    if (dr["DetailType"] != System.DBNull.Value) { E.DetailType = (string)dr["DetailType"]; }
                                    if (dr["DetailTypeData"] != System.DBNull.Value) { E.DetailTypeData = (string)dr["DetailTypeData"]; }
                                    if (dr["DetailsTemplate"] != System.DBNull.Value) { E.DetailsTemplate = (string)dr["DetailsTemplate"]; }
                                    if (dr["DetailsTheme"] != System.DBNull.Value) { E.DetailsTheme = (string)dr["DetailsTheme"]; }

                                    if (dr["GalleryPosition"] != System.DBNull.Value) { E.GalleryPosition = (string)dr["GalleryPosition"]; }
                                    if (dr["GalleryDisplayType"] != System.DBNull.Value) { E.GalleryDisplayType = (string)dr["GalleryDisplayType"]; }
                                    // ShowMainImage and ShowMainImageFront are required bits,
                                    // unlike the guarded gallery strings around them.
                                    E.ShowMainImage = (bool)dr["ShowMainImage"];
                                    E.ShowMainImageFront = (bool)dr["ShowMainImageFront"];
                                    if (dr["GalleryDisplayType"] != System.DBNull.Value) { E.GalleryDisplayType = (string)dr["GalleryDisplayType"]; }

                                    if (dr["CommentsTheme"] != System.DBNull.Value) { E.CommentsTheme = (string)dr["CommentsTheme"]; }
                                    if (dr["ArticleImageFolder"] != System.DBNull.Value) { E.ArticleImageFolder = (string)dr["ArticleImageFolder"]; }
                                    // NumberOfComments is guarded against NULL, while
                                    // NumberOfViews and RatingCount above are not.
                                    if (dr["NumberOfComments"] != System.DBNull.Value) { E.NumberOfComments = (int)dr["NumberOfComments"]; }

                                    // ArticleImageSet is a required bit read independently of
                                    // whether ArticleImage itself was NULL.
                                    E.ArticleImageSet = (bool)dr["ArticleImageSet"];

                                    if (dr["MetaDecription"] != System.DBNull.Value) { E.MetaDecription = (string)dr["MetaDecription"]; }
                                    if (dr["MetaKeywords"] != System.DBNull.Value) { E.MetaKeywords = (string)dr["MetaKeywords"]; }

                                    if (dr["DisplayStyle"] != System.DBNull.Value) { E.DisplayStyle = (string)dr["DisplayStyle"]; }

                                    // CFGroupeID is an optional int; the property is left
                                    // untouched when the column is NULL.
                                    if (dr["CFGroupeID"] != System.DBNull.Value) { E.CFGroupeID = (int)dr["CFGroupeID"]; }

                                    if (dr["DetailTarget"] != System.DBNull.Value) { E.DetailTarget = (string)dr["DetailTarget"]; }
                                    // ArticleFromRSS, HasPermissions and EventArticle are required
                                    // bits. HasPermissions is taken as the procedure returned it
                                    // and is not computed here.
                                    E.ArticleFromRSS = (bool)dr["ArticleFromRSS"];
                                    E.HasPermissions = (bool)dr["HasPermissions"];
                                    E.EventArticle = (bool)dr["EventArticle"];

                                    E.DetailMediaType = (string)dr["DetailMediaType"];
                                    if (dr["DetailMediaData"] != System.DBNull.Value) { E.DetailMediaData = (string)dr["DetailMediaData"]; }
                                    if (dr["AuthorAliasName"] != System.DBNull.Value) { E.AuthorAliasName = (string)dr["AuthorAliasName"]; }

                                    E.ShowGallery = (bool)dr["ShowGallery"];

                                    // ArticleGalleryID is optional and independent of the
                                    // ShowGallery flag read just before it.
                                    if (dr["ArticleGalleryID"] != System.DBNull.Value) { E.ArticleGalleryID = (int)dr["ArticleGalleryID"]; }

                                    if (dr["MainImageTitle"] != System.DBNull.Value) { E.MainImageTitle = (string)dr["MainImageTitle"]; }
                                    if (dr["MainImageDescription"] != System.DBNull.Value) { E.MainImageDescription = (string)dr["MainImageDescription"]; }

                                    // DBNull.ToString() returns an empty string, so a NULL
                                    // Categories column reaches the helper as "" and adds no
                                    // categories. Malformed XML makes the helper throw, which
                                    // drops this row and every later one.
                                    ListContentDB.GetArticlesNoPermissions_BuildCategories(E, dr["Categories"].ToString());

                                    if (dr["ContactEmail"] != System.DBNull.Value) { E.ContactEmail = (string)dr["ContactEmail"]; }

                                    if (dr["DetailsArticleImage"] != System.DBNull.Value) { E.DetailsArticleImage = (string)dr["DetailsArticleImage"]; }

                                    // SimpleForumTopicId is the last optional column; after it the
                                    // row is complete.
                                    if (dr["SimpleForumTopicId"] != System.DBNull.Value) { E.SimpleForumTopicId = (int)dr["SimpleForumTopicId"]; }

                                    // The Article is added only after every column has mapped, so
                                    // a row that fails midway is left out entirely while earlier
                                    // rows are kept.
                                    returnValue.Add(E);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged at Critical level with the current portal's settings from
                // PortalController, not with sqlParams.PortalSettings. The exception is not
                // rethrown.
                DataAccess.LogException(ex, "[GarleRio] DataAccess.GetAll_NoPermissions", DTLogging.LogLevel.Critical, PortalController.GetCurrentPortalSettings());
            }

            
            // Reached both after success and after a logged failure, so callers cannot tell an
            // empty page from a failed query.
            return returnValue;
        }

        /// <summary>
        /// Counts the rows the all-items procedure matches for the given filters. It uses no
        /// ordering or paging parameters and returns 0 when anything fails.
        /// </summary>
        public int GetAll_NoPermissions_Count(Params_GetEvents_Count sqlParams)
        {
            // Starts at 0 so that any exception before the scalar is read leaves the method
            // returning 0.
            int returnValue = 0;
            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The count procedure receives the same optional filter names under the same
                    // send-or-omit rules as the list procedure, so both apply identical filters to
                    // the same parameter values.
                    using (SqlCommand Cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_GetAll_NoPermissions_Count", Conn))
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        Cmd.CommandTimeout = 0;
                        // Only filter inputs are sent here. OrderByColumnName, OrderByDirection,
                        // OrderByCustomFieldId, ItemsFrom, ItemsTo and FirstOrderBy are left out
                        // because they change order and paging, not the number of matches.
                        Cmd.Parameters.Add("PortalId", System.Data.SqlDbType.Int).Value = sqlParams.PortalId;
                        Cmd.Parameters.Add("ModuleId", System.Data.SqlDbType.Int).Value = sqlParams.ModuleId;
                        Cmd.Parameters.Add("UserId", System.Data.SqlDbType.Int).Value = sqlParams.UserId;
                        if (sqlParams.FilterByCategoryId != null) { Cmd.Parameters.Add("FilterByCategoryId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByCategoryId.Value; }
                        if (sqlParams.FilterOnlyFeatured) { Cmd.Parameters.Add("FilterOnlyFeatured", System.Data.SqlDbType.Bit).Value = sqlParams.FilterOnlyFeatured; }
                        // As in the list method, ShowAllAuthors is sent only as 0, and
                        // FilterOnlyFeatured and the other flags only as 1.
                        if (!sqlParams.ShowAllAuthors) { Cmd.Parameters.Add("ShowAllAuthors", System.Data.SqlDbType.Bit).Value = sqlParams.ShowAllAuthors; }
                        if (sqlParams.FilterByDnnUserId != null) { Cmd.Parameters.Add("FilterByDnnUserId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnUserId.Value; }
                        if (sqlParams.FilterByDnnGroupId != null) { Cmd.Parameters.Add("FilterByDnnGroupId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnGroupId.Value; }
                        if (!string.IsNullOrEmpty(sqlParams.LocaleCode)) { Cmd.Parameters.Add("LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = sqlParams.LocaleCode; }
                        if (sqlParams.IsSocialInstance) { Cmd.Parameters.Add("IsSocialInstance", System.Data.SqlDbType.Bit).Value = sqlParams.IsSocialInstance; }
                        if (sqlParams.CategoryFilterType != ListContent.CategoryFilterType.WithCurrent) { Cmd.Parameters.Add("CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = (byte)sqlParams.CategoryFilterType; }
                        if (sqlParams.HideUnlocalizedItems) { Cmd.Parameters.Add("HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = sqlParams.HideUnlocalizedItems; }
                        if (sqlParams.FilterByEventsLimitByDays != null) { Cmd.Parameters.Add("FilterByEventsLimitByDays", System.Data.SqlDbType.Int).Value = sqlParams.FilterByEventsLimitByDays.Value; }
                        if (sqlParams.RestrictionByDateRange != null) { Cmd.Parameters.Add("RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = sqlParams.RestrictionByDateRange.Value; }

                        if (sqlParams.IsPortalSharing) { Cmd.Parameters.Add("IsPortalSharing", System.Data.SqlDbType.Bit).Value = sqlParams.IsPortalSharing; }

                        if (sqlParams.EventsFilterType != 0) { Cmd.Parameters.Add("EventsFilterType", System.Data.SqlDbType.TinyInt).Value = sqlParams.EventsFilterType; }

                        if (!string.IsNullOrEmpty(sqlParams.FilterByMultiCategoryId)) { Cmd.Parameters.Add("FilterByMultiCategoryId", System.Data.SqlDbType.NVarChar, 1000).Value = sqlParams.FilterByMultiCategoryId; }

                        // ExecuteScalar returns the first column of the first row, and the
                        // unboxing cast requires a SQL int there. No row yields null and a NULL
                        // yields DBNull; both make the cast throw, which the catch turns into a
                        // returned 0.
                        returnValue = (int)Cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                // Because the exception is swallowed, a result of 0 stands both for no matches and
                // for a failed query.
                DataAccess.LogException(ex, "[GarleRio] DataAccess.GetAll_NoPermissions_Count", DTLogging.LogLevel.Critical, PortalController.GetCurrentPortalSettings());
            }
            return returnValue;
        }

        #endregion

        #region Articles

        /// <summary>
        /// Works like the all-items wrapper, but with the article procedures: the page is read
        /// first and then the total, using one parameter object for both.
        /// </summary>
        public PageContentListData GetArticlesNoPermissions(Params_GetArticles sqlParams)
        {
            PageContentListData returnValue = new PageContentListData();
            // A failure here leaves content empty or partial; the count below still runs.
            returnValue.content = GetArticles_NoPermissions(sqlParams);
            // The same sqlParams object goes to the count, so the total is computed under exactly
            // the filters of the page.
            returnValue.allCount = GetArticles_NoPermissions_Count(sqlParams);
            return returnValue;
        }

        /// <summary>
        /// Reads a page from QuasaRia_GetArticles_NoPermissions. Unlike the All and Events lists, it
        /// sends no events-day limit or events filter type and does not read RecurringID.
        /// Exceptions are logged and an empty or partial list is returned.
        /// </summary>
        public IList<Article> GetArticles_NoPermissions(Params_GetArticles sqlParams)
        {
            // Rows mapped before an exception stay in this list and are returned.
            IList<Article> returnValue = new List<Article>();
            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The name is prefixed by GetOwnerAndQualifier exactly as for the other
                    // procedures.
                    using (SqlCommand Cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_GetArticles_NoPermissions", Conn))
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        // With no timeout, a long-running article query blocks the calling thread
                        // until SQL Server finishes.
                        Cmd.CommandTimeout = 0;
                        Cmd.Parameters.Add("PortalId", System.Data.SqlDbType.Int).Value = sqlParams.PortalId;
                        Cmd.Parameters.Add("ModuleId", System.Data.SqlDbType.Int).Value = sqlParams.ModuleId;
                        Cmd.Parameters.Add("UserId", System.Data.SqlDbType.Int).Value = sqlParams.UserId;
                        // The ordering pair is always sent and cut to 30 and 4 characters. No
                        // check against a list of valid columns happens here.
                        Cmd.Parameters.Add("OrderByColumnName", System.Data.SqlDbType.NVarChar, 30).Value = sqlParams.OrderByColumnName;
                        Cmd.Parameters.Add("OrderByDirection", System.Data.SqlDbType.NVarChar, 4).Value = sqlParams.OrderByDirection;
                        if (sqlParams.OrderByCustomFieldId != null) { Cmd.Parameters.Add("OrderByCustomFieldID", System.Data.SqlDbType.Int).Value = sqlParams.OrderByCustomFieldId.Value; }
                        // The paging bounds are passed through unchanged; the procedure decides
                        // how they select rows.
                        Cmd.Parameters.Add("ItemsFrom", System.Data.SqlDbType.Int).Value = sqlParams.ItemsFrom;
                        Cmd.Parameters.Add("ItemsTo", System.Data.SqlDbType.Int).Value = sqlParams.ItemsTo;
                        if (sqlParams.FilterByCategoryId != null) { Cmd.Parameters.Add("FilterByCategoryId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByCategoryId.Value; }
                        if (sqlParams.FilterOnlyFeatured) { Cmd.Parameters.Add("FilterOnlyFeatured", System.Data.SqlDbType.Bit).Value = sqlParams.FilterOnlyFeatured; }
                        // The inverted author flag reaches the procedure only as 0; true is left
                        // to its default.
                        if (!sqlParams.ShowAllAuthors) { Cmd.Parameters.Add("ShowAllAuthors", System.Data.SqlDbType.Bit).Value = sqlParams.ShowAllAuthors; }
                        if (sqlParams.FilterByDnnUserId != null) { Cmd.Parameters.Add("FilterByDnnUserId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnUserId.Value; }
                        if (sqlParams.FilterByDnnGroupId != null) { Cmd.Parameters.Add("FilterByDnnGroupId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnGroupId.Value; }
                        if (!string.IsNullOrEmpty(sqlParams.LocaleCode)) { Cmd.Parameters.Add("LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = sqlParams.LocaleCode; }
                        if (sqlParams.IsSocialInstance) { Cmd.Parameters.Add("IsSocialInstance", System.Data.SqlDbType.Bit).Value = sqlParams.IsSocialInstance; }
                        // FirstOrderBy is sent only when non-empty and is cut to 20 characters.
                        if (!string.IsNullOrEmpty(sqlParams.FirstOrderBy)) { Cmd.Parameters.Add("FirstOrderBy", System.Data.SqlDbType.NVarChar, 20).Value = sqlParams.FirstOrderBy; }
                        if (sqlParams.CategoryFilterType != ListContent.CategoryFilterType.WithCurrent) { Cmd.Parameters.Add("CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = (byte)sqlParams.CategoryFilterType; }
                        if (sqlParams.HideUnlocalizedItems) { Cmd.Parameters.Add("HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = sqlParams.HideUnlocalizedItems; }
                        // RestrictionByDateRange is the only date-based filter this procedure
                        // receives.
                        if (sqlParams.RestrictionByDateRange != null) { Cmd.Parameters.Add("RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = sqlParams.RestrictionByDateRange.Value; }

                        if (sqlParams.IsPortalSharing) { Cmd.Parameters.Add("IsPortalSharing", System.Data.SqlDbType.Bit).Value = sqlParams.IsPortalSharing; }

                        // The multi-category string is forwarded unparsed when non-empty.
                        if (!string.IsNullOrEmpty(sqlParams.FilterByMultiCategoryId)) { Cmd.Parameters.Add("FilterByMultiCategoryId", System.Data.SqlDbType.NVarChar, 1000).Value = sqlParams.FilterByMultiCategoryId; }

                        // Only the first result set is read.
                        using (SqlDataReader dr = Cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    Article E = new Article();
                                    // The required columns here are the same as in the all-items
                                    // mapping. A NULL in ArticleID, PortalID, Title, any of the
                                    // four dates, the required bits and counts, TitleLink or
                                    // DetailMediaType ends mapping at that row.
                                    E.ArticleID = (int)dr["ArticleID"];
                                    E.PortalID = (int)dr["PortalID"];

                                    if (dr["UserID"] != System.DBNull.Value) { E.UserID = (int)dr["UserID"]; }
                                    E.Title = (string)dr["Title"];
                                    if (dr["SubTitle"] != System.DBNull.Value) { E.SubTitle = (string)dr["SubTitle"]; }
                                    if (dr["Summary"] != System.DBNull.Value) { E.Summary = (string)dr["Summary"]; }
                                    if (dr["ArticleText"] != System.DBNull.Value) { E.ArticleText = (string)dr["ArticleText"]; }
                                    if (dr["ArticleImage"] != System.DBNull.Value) { E.ArticleImage = (string)dr["ArticleImage"]; }

                                    // The dates are converted with
                                    // sqlParams.PortalSettings.TimeZone, so Params_GetArticles
                                    // must carry non-null portal settings for any row to map.
                                    E.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["DateAdded"], sqlParams.PortalSettings.TimeZone);
                                    E.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["LastModified"], sqlParams.PortalSettings.TimeZone);
                                    E.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["PublishDate"], sqlParams.PortalSettings.TimeZone);
                                    E.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["ExpireDate"], sqlParams.PortalSettings.TimeZone);

                                    E.Approved = (bool)dr["Approved"];
                                    E.Featured = (bool)dr["Featured"];
                                    E.NumberOfViews = (int)dr["NumberOfViews"];
                                    if (dr["RatingValue"] != System.DBNull.Value) { E.RatingValue = (decimal)dr["RatingValue"]; }
                                    E.RatingCount = (int)dr["RatingCount"];
                                    
                                    E.AllowComments = (bool)dr["AllowComments"];
                                    E.Active = (bool)dr["Active"];
                                    E.TitleLink = (string)dr["TitleLink"];
                                    if (dr["DetailType"] != System.DBNull.Value) { E.DetailType = (string)dr["DetailType"]; }
                                    if (dr["DetailTypeData"] != System.DBNull.Value) { E.DetailTypeData = (string)dr["DetailTypeData"]; }
                                    if (dr["DetailsTemplate"] != System.DBNull.Value) { E.DetailsTemplate = (string)dr["DetailsTemplate"]; }
                                    if (dr["DetailsTheme"] != System.DBNull.Value) { E.DetailsTheme = (string)dr["DetailsTheme"]; }

                                    if (dr["GalleryPosition"] != System.DBNull.Value) { E.GalleryPosition = (string)dr["GalleryPosition"]; }
                                    if (dr["GalleryDisplayType"] != System.DBNull.Value) { E.GalleryDisplayType = (string)dr["GalleryDisplayType"]; }
                                    E.ShowMainImage = (bool)dr["ShowMainImage"];
                                    E.ShowMainImageFront = (bool)dr["ShowMainImageFront"];
                                    if (dr["GalleryDisplayType"] != System.DBNull.Value) { E.GalleryDisplayType = (string)dr["GalleryDisplayType"]; }

                                    if (dr["CommentsTheme"] != System.DBNull.Value) { E.CommentsTheme = (string)dr["CommentsTheme"]; }
                                    if (dr["ArticleImageFolder"] != System.DBNull.Value) { E.ArticleImageFolder = (string)dr["ArticleImageFolder"]; }
                                    if (dr["NumberOfComments"] != System.DBNull.Value) { E.NumberOfComments = (int)dr["NumberOfComments"]; }

                                    E.ArticleImageSet = (bool)dr["ArticleImageSet"];

                                    if (dr["MetaDecription"] != System.DBNull.Value) { E.MetaDecription = (string)dr["MetaDecription"]; }
                                    if (dr["MetaKeywords"] != System.DBNull.Value) { E.MetaKeywords = (string)dr["MetaKeywords"]; }

                                    if (dr["DisplayStyle"] != System.DBNull.Value) { E.DisplayStyle = (string)dr["DisplayStyle"]; }

                                    if (dr["CFGroupeID"] != System.DBNull.Value) { E.CFGroupeID = (int)dr["CFGroupeID"]; }

                                    if (dr["DetailTarget"] != System.DBNull.Value) { E.DetailTarget = (string)dr["DetailTarget"]; }
                                    E.ArticleFromRSS = (bool)dr["ArticleFromRSS"];
                                    // HasPermissions is taken from the row as the procedure
                                    // computed it.
                                    E.HasPermissions = (bool)dr["HasPermissions"];
                                    E.EventArticle = (bool)dr["EventArticle"];

                                    E.DetailMediaType = (string)dr["DetailMediaType"];
                                    if (dr["DetailMediaData"] != System.DBNull.Value) { E.DetailMediaData = (string)dr["DetailMediaData"]; }
                                    if (dr["AuthorAliasName"] != System.DBNull.Value) { E.AuthorAliasName = (string)dr["AuthorAliasName"]; }

                                    E.ShowGallery = (bool)dr["ShowGallery"];

                                    if (dr["ArticleGalleryID"] != System.DBNull.Value) { E.ArticleGalleryID = (int)dr["ArticleGalleryID"]; }

                                    if (dr["MainImageTitle"] != System.DBNull.Value) { E.MainImageTitle = (string)dr["MainImageTitle"]; }
                                    if (dr["MainImageDescription"] != System.DBNull.Value) { E.MainImageDescription = (string)dr["MainImageDescription"]; }

                                    // The Categories XML is expanded per row. A parse or attribute
                                    // error drops this row and ends the loop, keeping only earlier
                                    // rows.
                                    ListContentDB.GetArticlesNoPermissions_BuildCategories(E, dr["Categories"].ToString());

                                    if (dr["ContactEmail"] != System.DBNull.Value) { E.ContactEmail = (string)dr["ContactEmail"]; }

                                    if (dr["DetailsArticleImage"] != System.DBNull.Value) { E.DetailsArticleImage = (string)dr["DetailsArticleImage"]; }

                                    if (dr["SimpleForumTopicId"] != System.DBNull.Value) { E.SimpleForumTopicId = (int)dr["SimpleForumTopicId"]; }

                                    // The Article is added only once fully mapped.
                                    returnValue.Add(E);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged at Critical level under this method's label; the partial list is still
                // returned.
                DataAccess.LogException(ex, "[GarleRio] DataAccess.GetArticles_NoPermissions", DTLogging.LogLevel.Critical, PortalController.GetCurrentPortalSettings());
            }
            return returnValue;
        }

        /// <summary>
        /// Counts the matches of the article procedure under the same filters as
        /// GetArticles_NoPermissions, and returns 0 on any failure.
        /// </summary>
        public int GetArticles_NoPermissions_Count(Params_GetArticles_Count sqlParams)
        {
            int returnValue = 0;
            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand Cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_GetArticles_NoPermissions_Count", Conn))
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        Cmd.CommandTimeout = 0;
                        // The filters match those of the article list method, with no ordering,
                        // paging or events-specific parameters.
                        Cmd.Parameters.Add("PortalId", System.Data.SqlDbType.Int).Value = sqlParams.PortalId;
                        Cmd.Parameters.Add("ModuleId", System.Data.SqlDbType.Int).Value = sqlParams.ModuleId;
                        Cmd.Parameters.Add("UserId", System.Data.SqlDbType.Int).Value = sqlParams.UserId;
                        if (sqlParams.FilterByCategoryId != null) { Cmd.Parameters.Add("FilterByCategoryId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByCategoryId.Value; }
                        if (sqlParams.FilterOnlyFeatured) { Cmd.Parameters.Add("FilterOnlyFeatured", System.Data.SqlDbType.Bit).Value = sqlParams.FilterOnlyFeatured; }
                        if (!sqlParams.ShowAllAuthors) { Cmd.Parameters.Add("ShowAllAuthors", System.Data.SqlDbType.Bit).Value = sqlParams.ShowAllAuthors; }
                        if (sqlParams.FilterByDnnUserId != null) { Cmd.Parameters.Add("FilterByDnnUserId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnUserId.Value; }
                        if (sqlParams.FilterByDnnGroupId != null) { Cmd.Parameters.Add("FilterByDnnGroupId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnGroupId.Value; }
                        if (!string.IsNullOrEmpty(sqlParams.LocaleCode)) { Cmd.Parameters.Add("LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = sqlParams.LocaleCode; }
                        if (sqlParams.IsSocialInstance) { Cmd.Parameters.Add("IsSocialInstance", System.Data.SqlDbType.Bit).Value = sqlParams.IsSocialInstance; }
                        if (sqlParams.CategoryFilterType != ListContent.CategoryFilterType.WithCurrent) { Cmd.Parameters.Add("CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = (byte)sqlParams.CategoryFilterType; }
                        if (sqlParams.HideUnlocalizedItems) { Cmd.Parameters.Add("HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = sqlParams.HideUnlocalizedItems; }
                        if (sqlParams.RestrictionByDateRange != null) { Cmd.Parameters.Add("RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = sqlParams.RestrictionByDateRange.Value; }

                        if (sqlParams.IsPortalSharing) { Cmd.Parameters.Add("IsPortalSharing", System.Data.SqlDbType.Bit).Value = sqlParams.IsPortalSharing; }

                        if (!string.IsNullOrEmpty(sqlParams.FilterByMultiCategoryId)) { Cmd.Parameters.Add("FilterByMultiCategoryId", System.Data.SqlDbType.NVarChar, 1000).Value = sqlParams.FilterByMultiCategoryId; }

                        // The scalar must be a SQL int. A missing row or a NULL throws during the
                        // unboxing cast and results in 0.
                        returnValue = (int)Cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "[GarleRio] DataAccess.GetArticles_NoPermissions_Count", DTLogging.LogLevel.Critical, PortalController.GetCurrentPortalSettings());
            }
            // A value of 0 can mean no matches or a logged failure.
            return returnValue;
        }

        #endregion


        #region Events


        /// <summary>
        /// Takes the same Params_GetEvents type as the all-items wrapper but reads the E3EVENTS
        /// procedures, so one parameter object can drive either list. The page is read first and
        /// then the total.
        /// </summary>
        public PageContentListData GetEventsNoPermissions(Params_GetEvents sqlParams)
        {
            PageContentListData returnValue = new PageContentListData();
            // A failed page read leaves content empty or partial; the count still runs.
            returnValue.content = GetEvents_NoPermissions(sqlParams);
            // The count runs separately after the page, so it is not read in one snapshot with it,
            // and it falls back to 0 on failure.
            returnValue.allCount = GetEvents_NoPermissions_Count(sqlParams);
            return returnValue;
        }
        /// <summary>
        /// Builds the same parameters and does the same row mapping as GetAll_NoPermissions, but
        /// against E3EVENTS_GetEvents_NoPermissions. Exceptions are likewise logged, and an empty
        /// or partial list is returned.
        /// </summary>
        public IList<Article> GetEvents_NoPermissions(Params_GetEvents sqlParams)
        {
            // The list exists before the try, so rows mapped before a failure are returned.
            IList<Article> returnValue = new List<Article>();
            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The events procedure name goes through the same GetOwnerAndQualifier prefix
                    // as the others.
                    using (SqlCommand Cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "E3EVENTS_GetEvents_NoPermissions", Conn))
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        // Zero means no timeout.
                        Cmd.CommandTimeout = 0;
                        Cmd.Parameters.Add("PortalId", System.Data.SqlDbType.Int).Value = sqlParams.PortalId;
                        Cmd.Parameters.Add("ModuleId", System.Data.SqlDbType.Int).Value = sqlParams.ModuleId;
                        Cmd.Parameters.Add("UserId", System.Data.SqlDbType.Int).Value = sqlParams.UserId;
                        Cmd.Parameters.Add("OrderByColumnName", System.Data.SqlDbType.NVarChar, 30).Value = sqlParams.OrderByColumnName;
                        Cmd.Parameters.Add("OrderByDirection", System.Data.SqlDbType.NVarChar, 4).Value = sqlParams.OrderByDirection;
                        if (sqlParams.OrderByCustomFieldId != null) { Cmd.Parameters.Add("OrderByCustomFieldID", System.Data.SqlDbType.Int).Value = sqlParams.OrderByCustomFieldId.Value; }
                        // The paging bounds are forwarded unchanged.
                        Cmd.Parameters.Add("ItemsFrom", System.Data.SqlDbType.Int).Value = sqlParams.ItemsFrom;
                        Cmd.Parameters.Add("ItemsTo", System.Data.SqlDbType.Int).Value = sqlParams.ItemsTo;
                        if (sqlParams.FilterByCategoryId != null) { Cmd.Parameters.Add("FilterByCategoryId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByCategoryId.Value; }
                        if (sqlParams.FilterOnlyFeatured) { Cmd.Parameters.Add("FilterOnlyFeatured", System.Data.SqlDbType.Bit).Value = sqlParams.FilterOnlyFeatured; }
                        // The author flag is sent only as 0.
                        if (!sqlParams.ShowAllAuthors) { Cmd.Parameters.Add("ShowAllAuthors", System.Data.SqlDbType.Bit).Value = sqlParams.ShowAllAuthors; }
                        if (sqlParams.FilterByDnnUserId != null) { Cmd.Parameters.Add("FilterByDnnUserId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnUserId.Value; }
                        if (sqlParams.FilterByDnnGroupId != null) { Cmd.Parameters.Add("FilterByDnnGroupId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnGroupId.Value; }
                        if (!string.IsNullOrEmpty(sqlParams.LocaleCode)) { Cmd.Parameters.Add("LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = sqlParams.LocaleCode; }
                        if (sqlParams.IsSocialInstance) { Cmd.Parameters.Add("IsSocialInstance", System.Data.SqlDbType.Bit).Value = sqlParams.IsSocialInstance; }
                        if (!string.IsNullOrEmpty(sqlParams.FirstOrderBy)) { Cmd.Parameters.Add("FirstOrderBy", System.Data.SqlDbType.NVarChar, 20).Value = sqlParams.FirstOrderBy; }
                        if (sqlParams.CategoryFilterType != ListContent.CategoryFilterType.WithCurrent) { Cmd.Parameters.Add("CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = (byte)sqlParams.CategoryFilterType; }
                        if (sqlParams.HideUnlocalizedItems) { Cmd.Parameters.Add("HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = sqlParams.HideUnlocalizedItems; }
                        // The events day limit is sent here, as in the all-items list and unlike
                        // the article list.
                        if (sqlParams.FilterByEventsLimitByDays != null) { Cmd.Parameters.Add("FilterByEventsLimitByDays", System.Data.SqlDbType.Int).Value = sqlParams.FilterByEventsLimitByDays.Value; }
                        if (sqlParams.RestrictionByDateRange != null) { Cmd.Parameters.Add("RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = sqlParams.RestrictionByDateRange.Value; }

                        if (sqlParams.IsPortalSharing) { Cmd.Parameters.Add("IsPortalSharing", System.Data.SqlDbType.Bit).Value = sqlParams.IsPortalSharing; }

                        // EventsFilterType is sent only when non-zero.
                        if (sqlParams.EventsFilterType != 0) { Cmd.Parameters.Add("EventsFilterType", System.Data.SqlDbType.TinyInt).Value = sqlParams.EventsFilterType; }

                        if (!string.IsNullOrEmpty(sqlParams.FilterByMultiCategoryId)) { Cmd.Parameters.Add("FilterByMultiCategoryId", System.Data.SqlDbType.NVarChar, 1000).Value = sqlParams.FilterByMultiCategoryId; }

                        // Only the first result set is read.
                        using (SqlDataReader dr = Cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    Article E = new Article();
                                    E.ArticleID = (int)dr["ArticleID"];
                                    E.PortalID = (int)dr["PortalID"];

                                    // RecurringID is optional; when it is NULL the property keeps
                                    // its default.
                                    if (dr["RecurringID"] != System.DBNull.Value) { E.RecurringID = (int)dr["RecurringID"]; }
                                    if (dr["UserID"] != System.DBNull.Value) { E.UserID = (int)dr["UserID"]; }
                                    E.Title = (string)dr["Title"];
                                    if (dr["SubTitle"] != System.DBNull.Value) { E.SubTitle = (string)dr["SubTitle"]; }
                                    if (dr["Summary"] != System.DBNull.Value) { E.Summary = (string)dr["Summary"]; }
                                    if (dr["ArticleText"] != System.DBNull.Value) { E.ArticleText = (string)dr["ArticleText"]; }
                                    if (dr["ArticleImage"] != System.DBNull.Value) { E.ArticleImage = (string)dr["ArticleImage"]; }

                                    // The dates use sqlParams.PortalSettings.TimeZone, so a null
                                    // PortalSettings fails on the first row.
                                    E.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["DateAdded"], sqlParams.PortalSettings.TimeZone);
                                    E.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["LastModified"], sqlParams.PortalSettings.TimeZone);
                                    E.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["PublishDate"], sqlParams.PortalSettings.TimeZone);
                                    E.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["ExpireDate"], sqlParams.PortalSettings.TimeZone);

                                    E.Approved = (bool)dr["Approved"];
                                    E.Featured = (bool)dr["Featured"];
                                    E.NumberOfViews = (int)dr["NumberOfViews"];
                                    if (dr["RatingValue"] != System.DBNull.Value) { E.RatingValue = (decimal)dr["RatingValue"]; }
                                    E.RatingCount = (int)dr["RatingCount"];
                                    
                                    E.AllowComments = (bool)dr["AllowComments"];
                                    E.Active = (bool)dr["Active"];
                                    // TitleLink is required, as it is in the other two mappings.
                                    E.TitleLink = (string)dr["TitleLink"];
                                    if (dr["DetailType"] != System.DBNull.Value) { E.DetailType = (string)dr["DetailType"]; }
                                    if (dr["DetailTypeData"] != System.DBNull.Value) { E.DetailTypeData = (string)dr["DetailTypeData"]; }
                                    if (dr["DetailsTemplate"] != System.DBNull.Value) { E.DetailsTemplate = (string)dr["DetailsTemplate"]; }
                                    if (dr["DetailsTheme"] != System.DBNull.Value) { E.DetailsTheme = (string)dr["DetailsTheme"]; }

                                    if (dr["GalleryPosition"] != System.DBNull.Value) { E.GalleryPosition = (string)dr["GalleryPosition"]; }
                                    if (dr["GalleryDisplayType"] != System.DBNull.Value) { E.GalleryDisplayType = (string)dr["GalleryDisplayType"]; }
                                    E.ShowMainImage = (bool)dr["ShowMainImage"];
                                    E.ShowMainImageFront = (bool)dr["ShowMainImageFront"];
                                    if (dr["GalleryDisplayType"] != System.DBNull.Value) { E.GalleryDisplayType = (string)dr["GalleryDisplayType"]; }

                                    if (dr["CommentsTheme"] != System.DBNull.Value) { E.CommentsTheme = (string)dr["CommentsTheme"]; }
                                    if (dr["ArticleImageFolder"] != System.DBNull.Value) { E.ArticleImageFolder = (string)dr["ArticleImageFolder"]; }
                                    if (dr["NumberOfComments"] != System.DBNull.Value) { E.NumberOfComments = (int)dr["NumberOfComments"]; }

                                    E.ArticleImageSet = (bool)dr["ArticleImageSet"];

                                    if (dr["MetaDecription"] != System.DBNull.Value) { E.MetaDecription = (string)dr["MetaDecription"]; }
                                    if (dr["MetaKeywords"] != System.DBNull.Value) { E.MetaKeywords = (string)dr["MetaKeywords"]; }

                                    if (dr["DisplayStyle"] != System.DBNull.Value) { E.DisplayStyle = (string)dr["DisplayStyle"]; }

                                    if (dr["CFGroupeID"] != System.DBNull.Value) { E.CFGroupeID = (int)dr["CFGroupeID"]; }

                                    if (dr["DetailTarget"] != System.DBNull.Value) { E.DetailTarget = (string)dr["DetailTarget"]; }
                                    E.ArticleFromRSS = (bool)dr["ArticleFromRSS"];
                                    E.HasPermissions = (bool)dr["HasPermissions"];
                                    // EventArticle is read as the procedure returned it and is not
                                    // used to filter rows here.
                                    E.EventArticle = (bool)dr["EventArticle"];

                                    E.DetailMediaType = (string)dr["DetailMediaType"];
                                    if (dr["DetailMediaData"] != System.DBNull.Value) { E.DetailMediaData = (string)dr["DetailMediaData"]; }
                                    if (dr["AuthorAliasName"] != System.DBNull.Value) { E.AuthorAliasName = (string)dr["AuthorAliasName"]; }

                                    E.ShowGallery = (bool)dr["ShowGallery"];

                                    if (dr["ArticleGalleryID"] != System.DBNull.Value) { E.ArticleGalleryID = (int)dr["ArticleGalleryID"]; }

                                    if (dr["MainImageTitle"] != System.DBNull.Value) { E.MainImageTitle = (string)dr["MainImageTitle"]; }
                                    if (dr["MainImageDescription"] != System.DBNull.Value) { E.MainImageDescription = (string)dr["MainImageDescription"]; }

                                    // Category XML is expanded per row by the shared helper; an
                                    // error drops this row and all later ones.
                                    ListContentDB.GetArticlesNoPermissions_BuildCategories(E, dr["Categories"].ToString());

                                    if (dr["ContactEmail"] != System.DBNull.Value) { E.ContactEmail = (string)dr["ContactEmail"]; }

                                    if (dr["DetailsArticleImage"] != System.DBNull.Value) { E.DetailsArticleImage = (string)dr["DetailsArticleImage"]; }

                                    if (dr["SimpleForumTopicId"] != System.DBNull.Value) { E.SimpleForumTopicId = (int)dr["SimpleForumTopicId"]; }

                                    // The Article is added only after all its columns mapped.
                                    returnValue.Add(E);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "[GarleRio] DataAccess.GetEvents_NoPermissions", DTLogging.LogLevel.Critical, PortalController.GetCurrentPortalSettings());
            }


            return returnValue;
        }
        /// <summary>
        /// Counts the rows matched by the events procedure, sending the same filters as
        /// GetEvents_NoPermissions but no ordering or paging. Returns 0 on failure.
        /// </summary>
        public int GetEvents_NoPermissions_Count(Params_GetEvents_Count sqlParams)
        {
            int returnValue = 0;
            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The count procedure is prefixed the same way as the list procedure.
                    using (SqlCommand Cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "E3EVENTS_GetEvents_NoPermissions_Count", Conn))
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        Cmd.CommandTimeout = 0;
                        Cmd.Parameters.Add("PortalId", System.Data.SqlDbType.Int).Value = sqlParams.PortalId;
                        Cmd.Parameters.Add("ModuleId", System.Data.SqlDbType.Int).Value = sqlParams.ModuleId;
                        Cmd.Parameters.Add("UserId", System.Data.SqlDbType.Int).Value = sqlParams.UserId;
                        if (sqlParams.FilterByCategoryId != null) { Cmd.Parameters.Add("FilterByCategoryId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByCategoryId.Value; }
                        if (sqlParams.FilterOnlyFeatured) { Cmd.Parameters.Add("FilterOnlyFeatured", System.Data.SqlDbType.Bit).Value = sqlParams.FilterOnlyFeatured; }
                        if (!sqlParams.ShowAllAuthors) { Cmd.Parameters.Add("ShowAllAuthors", System.Data.SqlDbType.Bit).Value = sqlParams.ShowAllAuthors; }
                        if (sqlParams.FilterByDnnUserId != null) { Cmd.Parameters.Add("FilterByDnnUserId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnUserId.Value; }
                        if (sqlParams.FilterByDnnGroupId != null) { Cmd.Parameters.Add("FilterByDnnGroupId", System.Data.SqlDbType.Int).Value = sqlParams.FilterByDnnGroupId.Value; }
                        if (!string.IsNullOrEmpty(sqlParams.LocaleCode)) { Cmd.Parameters.Add("LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = sqlParams.LocaleCode; }
                        if (sqlParams.IsSocialInstance) { Cmd.Parameters.Add("IsSocialInstance", System.Data.SqlDbType.Bit).Value = sqlParams.IsSocialInstance; }
                        if (sqlParams.CategoryFilterType != ListContent.CategoryFilterType.WithCurrent) { Cmd.Parameters.Add("CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = (byte)sqlParams.CategoryFilterType; }
                        if (sqlParams.HideUnlocalizedItems) { Cmd.Parameters.Add("HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = sqlParams.HideUnlocalizedItems; }
                        // Includes the events day limit, matching the events list method.
                        if (sqlParams.FilterByEventsLimitByDays != null) { Cmd.Parameters.Add("FilterByEventsLimitByDays", System.Data.SqlDbType.Int).Value = sqlParams.FilterByEventsLimitByDays.Value; }
                        if (sqlParams.RestrictionByDateRange != null) { Cmd.Parameters.Add("RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = sqlParams.RestrictionByDateRange.Value; }

                        if (sqlParams.IsPortalSharing) { Cmd.Parameters.Add("IsPortalSharing", System.Data.SqlDbType.Bit).Value = sqlParams.IsPortalSharing; }

                        // Zero EventsFilterType is omitted, exactly as in the list method, so page
                        // and count agree.
                        if (sqlParams.EventsFilterType != 0) { Cmd.Parameters.Add("EventsFilterType", System.Data.SqlDbType.TinyInt).Value = sqlParams.EventsFilterType; }

                        if (!string.IsNullOrEmpty(sqlParams.FilterByMultiCategoryId)) { Cmd.Parameters.Add("FilterByMultiCategoryId", System.Data.SqlDbType.NVarChar, 1000).Value = sqlParams.FilterByMultiCategoryId; }

                        // Requires a SQL int in the first column of the first row; anything else
                        // throws and results in 0.
                        returnValue = (int)Cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "[GarleRio] DataAccess.GetAll_NoPermissions_Count", DTLogging.LogLevel.Critical, PortalController.GetCurrentPortalSettings());
            }
            // A value of 0 covers both an empty result and a logged failure.
            return returnValue;
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Expands one row's Categories XML into Article.Category objects appended to
        /// article.Categories. The text is parsed as a single root element, and each direct child
        /// becomes one category, whatever the child element is named. CategoryID and vID are
        /// converted to int, Name and SecurityRoles must be present, and Description, ImageFile and
        /// DetailURL fall back to an empty string. Any parse or conversion error propagates to the
        /// calling list method, where it is logged and ends mapping.
        /// </summary>
        private static void GetArticlesNoPermissions_BuildCategories(Article article, string xmlString)
        {
            // Null, and the empty string that a NULL column turns into through ToString, add
            // nothing.
            if (!string.IsNullOrEmpty(xmlString))
            {
                // XElement.Parse accepts only well-formed XML with one root element. Anything else
                // throws XmlException to the caller.
                System.Xml.Linq.XElement elements = System.Xml.Linq.XElement.Parse(xmlString);
                // IsEmpty is true only for a root written without content, such as <r/>. A root
                // like <r></r> passes this check but has no children, so the loop adds nothing
                // either way.
                if (!elements.IsEmpty)
                {
                    // Elements() yields only direct children, in document order, so categories are
                    // appended in the order the procedure wrote them and nested elements are
                    // ignored.
                    foreach (System.Xml.Linq.XElement element in elements.Elements())
                    {
                        // Example: a child such as <c CategoryID="7" vID="3" Name="Local"
                        // SecurityRoles="x"/> becomes Category(7, 3, "Local", "", "x", "", "").
                        // Casting a missing XAttribute to string yields null, which ?? replaces
                        // with "". Name, SecurityRoles, CategoryID and vID use .Value directly, so
                        // a missing one throws NullReferenceException. A non-numeric CategoryID or
                        // vID makes Convert.ToInt32 throw FormatException.
                        article.Categories.Add(new Article.Category(Convert.ToInt32(element.Attribute("CategoryID").Value),
                                                                        Convert.ToInt32(element.Attribute("vID").Value),
                                                                        element.Attribute("Name").Value,
                                                                        (string)element.Attribute("Description") ?? string.Empty,
                                                                        element.Attribute("SecurityRoles").Value,
                                                                        (string)element.Attribute("ImageFile") ?? string.Empty,
                                                                        (string)element.Attribute("DetailURL") ?? string.Empty));
                    }
                }
            }
        }

        #endregion
    }
}
