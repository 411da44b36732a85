/*
 * Runs the GetEvents3 stored procedure for one article and turns each returned row into an
 * ArticleLinkData link record. The filter values come from a NewsDataController.Params_GetEvents
 * object. A few parameters are always sent, but most are added only when their value differs from
 * a fixed one, such as false, zero, null, empty or one specific number, so the procedure falls
 * back to its own default for anything left out. Rows are read in order into a list. Any exception
 * is logged and swallowed, and the list built so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

 
namespace EvriRen.Modules.LanraVexNews
{

    public static partial class NewsDataDB
    {
        /// <summary>
        /// Returns the event links the procedure yields for articleId, optionally narrowed to one
        /// recurrence by recurringId. The result is never null: on any failure it holds the rows
        /// read before the error, possibly none.
        /// </summary>
        public static List<ArticleLinkData> GetEventsNextPrevious(int articleId, int? recurringId, NewsDataController.Params_GetEvents p_ifld, DotNetNuke.Entities.Portals.PortalSettings portalSettings)
        {
            // Created outside the try block so the catch path can still return it.
            var listResult = new List<ArticleLinkData>();
            try
            {
                using (var Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is prefixed with the owner and qualifier string from the
                    // connection manager.
                    using (var cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GetEvents3", Conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // A CommandTimeout of 0 makes SqlCommand wait with no time limit.
                        cmd.CommandTimeout = 0;

                        cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = p_ifld.PortalID;
                        cmd.Parameters.Add("@ModuleId", System.Data.SqlDbType.Int).Value = p_ifld.ModuleID;
                        cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = p_ifld.UserID;
                        cmd.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = articleId;

                        // Without a value, @RecurringID is omitted entirely rather than sent as
                        // NULL.
                        if (recurringId.HasValue)
                        {
                            cmd.Parameters.Add("@RecurringID", System.Data.SqlDbType.Int).Value = recurringId.Value;
                        }

                        // The declared sizes of 30 and 4 characters bound these ordering values;
                        // for example, "DESC" fills the 4-character direction parameter exactly.
                        cmd.Parameters.Add("@OrderByColumnName", System.Data.SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        cmd.Parameters.Add("@OrderByDirection", System.Data.SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;

                        // From here on, each optional parameter is added only when its value
                        // differs from a fixed one; otherwise it is left out and the procedure's
                        // default applies.
                        if (p_ifld.OrderByCustomFieldID != null)  cmd.Parameters.Add("@OrderByCustomFieldID", System.Data.SqlDbType.Int).Value = p_ifld.OrderByCustomFieldID.Value;
                        // AllEvents is the one range type that is never sent, so it is treated
                        // as the procedure's default.
                        if (p_ifld.EventsDateRangeType != EventsDateRangeType.AllEvents)   cmd.Parameters.Add("@EventsDateRangeType", System.Data.SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                        // The explicit date bounds are sent only for the FromToDateTime range
                        // type; for any other range type, FromDate and ToDate are ignored.
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime) cmd.Parameters.Add("@FromDate", System.Data.SqlDbType.DateTime).Value = p_ifld.FromDate;
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime) cmd.Parameters.Add("@ToDate", System.Data.SqlDbType.DateTime).Value = p_ifld.ToDate;
                        // An OuterModuleID of 0 is treated as "not set" and is not sent.
                        if (p_ifld.OuterModuleID != 0) cmd.Parameters.Add("@OuterModuleID", System.Data.SqlDbType.Int).Value = p_ifld.OuterModuleID;

                        if (p_ifld.OnlyOneCategory != null) cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = p_ifld.OnlyOneCategory.Value;
                        // Sent only when true, so @Featured is either 1 or absent.
                        if (p_ifld.Featured) cmd.Parameters.Add("@Featured", System.Data.SqlDbType.Bit).Value = p_ifld.Featured;
                        // The pattern is reversed here: the flag is sent only when false, so
                        // @ShowAllAuthors is either 0, passed as an Int rather than a Bit, or
                        // absent.
                        if (!p_ifld.ShowAllAuthors) cmd.Parameters.Add("@ShowAllAuthors", System.Data.SqlDbType.Int).Value = p_ifld.ShowAllAuthors;
                        if (p_ifld.FilterByAuthor != 0)  cmd.Parameters.Add("@FilterByAuthor", System.Data.SqlDbType.Int).Value = p_ifld.FilterByAuthor;
                        if (p_ifld.FilterByGroupID != 0) cmd.Parameters.Add("@FilterByGroupID", System.Data.SqlDbType.Int).Value = p_ifld.FilterByGroupID;
                        if (p_ifld.FilterByTags) cmd.Parameters.Add("@FilterByTags", System.Data.SqlDbType.Bit).Value = p_ifld.FilterByTags;

                        // The DNN user and group filters use 0 as "no filter", like the author and
                        // group filters above.
                        if (p_ifld.FilterByDNNUserID != 0) cmd.Parameters.Add("@FilterByDNNUserID", System.Data.SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;
                        if (p_ifld.FilterByDNNGroupID != 0) cmd.Parameters.Add("@FilterByDNNGroupID", System.Data.SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;

                        if (p_ifld.EditOnlyAsOwner)  cmd.Parameters.Add("@EditOnlyAsOwner", System.Data.SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;
                        if (p_ifld.UserCanApprove)  cmd.Parameters.Add("@UserCanApprove", System.Data.SqlDbType.Bit).Value = p_ifld.UserCanApprove;
                        // Null and empty locale codes are treated the same, and neither is sent.
                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode))  cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;
                        if (p_ifld.IsSocialInstance)  cmd.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = p_ifld.IsSocialInstance;

                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy))   cmd.Parameters.Add("@FirstOrderBy", System.Data.SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;

                        if (p_ifld.Perm_ViewAllCategores)    cmd.Parameters.Add("@Perm_ViewAllCategores", System.Data.SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                        if (p_ifld.Perm_EditAllCategores)   cmd.Parameters.Add("@Perm_EditAllCategores", System.Data.SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;
                        if (p_ifld.AdminOrSuperUser)   cmd.Parameters.Add("@AdminOrSuperUser", System.Data.SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;
                        // A CategoryFilterType of 1 is the one value not sent; a value of 2, for
                        // example, is passed as a TinyInt.
                        if (p_ifld.CategoryFilterType != 1)   cmd.Parameters.Add("@CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;
                        if (p_ifld.PermissionSettingsSource)  cmd.Parameters.Add("@PermissionSettingsSource", System.Data.SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;
                        if (p_ifld.FillterSettingsSource)   cmd.Parameters.Add("@FillterSettingsSource", System.Data.SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;

                        // StartDate is sent only when it has a value; when it is null, the
                        // procedure's default start date applies.
                        if (p_ifld.StartDate != null)  cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = p_ifld.StartDate.Value;

                        if (p_ifld.HideUnlocalizedItems)    cmd.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;
                        if (p_ifld.ListArchive)   cmd.Parameters.Add("@ListArchive", System.Data.SqlDbType.Bit).Value = p_ifld.ListArchive;

                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories))   cmd.Parameters.Add("@NewsFilterCategories", System.Data.SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors))   cmd.Parameters.Add("@NewsFilterAuthors", System.Data.SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups))   cmd.Parameters.Add("@NewsFilterGroups", System.Data.SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;
                        if (p_ifld.FilterByTagID != null)  cmd.Parameters.Add("@FilterByTagID", System.Data.SqlDbType.Int).Value = p_ifld.FilterByTagID.Value;
                        // RestrictionByDateRange is a nullable value sent as a SmallInt only when
                        // present.
                        if (p_ifld.RestrictionByDateRange != null)  cmd.Parameters.Add("@RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = p_ifld.RestrictionByDateRange.Value;
                        if (p_ifld.AdminFuturePostsVisible)  cmd.Parameters.Add("@AdminFuturePostsVisible", System.Data.SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;
                        if (p_ifld.FilterByCustomFields)  cmd.Parameters.Add("@FilterByCustomFields", System.Data.SqlDbType.Bit).Value = p_ifld.FilterByCustomFields;
                        if (p_ifld.IsPortalSharing)   cmd.Parameters.Add("@IsPortalSharing", System.Data.SqlDbType.Bit).Value = p_ifld.IsPortalSharing;
                        if (p_ifld.CanEditAllContent)   cmd.Parameters.Add("@CanEditAllContent", System.Data.SqlDbType.Bit).Value = p_ifld.CanEditAllContent;
                        // Like ShowAllAuthors, these two permission flags are sent only when
                        // false, so the procedure receives 0 or nothing.
                        if (!p_ifld.QueryPermissionsPerArticles)  cmd.Parameters.Add("@QueryPermissionsPerArticles", System.Data.SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;
                        if (!p_ifld.QueryModulePermissions) cmd.Parameters.Add("@QueryModulePermissions", System.Data.SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;

                        // SingleResult tells the reader that only the first result set is wanted;
                        // any later sets from the procedure are not read.
                        using (var dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // ItemId, ArticleTypeId, ItemURL and Title are cast directly.
                                    // A DBNull in any of them throws an InvalidCastException,
                                    // which the catch below logs, leaving only the rows read so
                                    // far.
                                    var id = (int)dr["ItemId"];
                                    var articleType = (int)dr["ArticleTypeId"];
                                    // RecurrenceParentID is the only nullable integer column;
                                    // DBNull becomes null instead of throwing.
                                    var recurrenceParentId = dr["RecurrenceParentID"] == System.DBNull.Value ? null : (int?)dr["RecurrenceParentID"];
                                    var url = (string)dr["ItemURL"];
                                    var title = (string)dr["Title"];
                                    // The start date, end date and category are converted with
                                    // ToString, so ArticleLinkData receives text or null, never
                                    // the raw column values.
                                    var startDate = dr["StartDate"] != System.DBNull.Value ? dr["StartDate"].ToString() : null;
                                    var endDate = dr["EndDate"] != System.DBNull.Value ? dr["EndDate"].ToString() : null;
                                    var category = dr["Category"] != System.DBNull.Value ? dr["Category"].ToString() : null;

                                    // Rows keep the order the procedure returns them in; this
                                    // method does no further sorting or de-duplication.
                                    var idata = new ArticleLinkData(articleType, id, recurrenceParentId, url, title, startDate, endDate, category);
                                    listResult.Add(idata);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception session)
            {
                // The exception is logged with the current portal's settings fetched at that
                // moment, and is not rethrown.
                DataAccess.LogException(session, "NewsDataDB.GetEventsNextPrevious", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            // Reached on both success and failure, so callers cannot tell an error from an empty
            // result.
            return listResult;
        }
    }
}
