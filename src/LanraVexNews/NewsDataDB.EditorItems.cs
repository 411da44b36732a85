/*
 * Runs two stored procedures behind the article editor list: one fills a DataSet with a page of
 * editable items, the other returns a single count. Both methods take the same inputs and build
 * the same parameter list, including a row range derived from startingArticle and
 * numberOfPostsperPage. Optional parameters are left off the command entirely when their input is
 * empty, null, out of range or not positive. Each call opens and disposes its own connection. Any
 * exception is logged and swallowed, so callers get an empty DataSet or zero instead of an error.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using System;
using System.Data;
using System.Data.SqlClient;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /// <summary>
        /// Returns one page of editable items in a DataSet whose table is named after the
        /// procedure. On failure the DataSet comes back with no tables, so callers must check for
        /// the table before reading rows.
        /// </summary>
        public static DataSet GetItemsForArticleEditor(int PortalID, int ModuleID, int UserID, string inCategories, int FilterByAuthor, int FilterByGroupID, bool EditOnlyAsOwner, bool UserCanApprove,
                                                bool Perm_ViewAllCategores, bool Perm_EditAllCategores, bool AdminOrSuperUser, bool PermissionSettingsSource,
                                                string OrderBy, string OrderBy2, int Featured, int Published, int Approved, int ArticleType, int PermissionsByArticle, int startingArticle, int numberOfPostsperPage,
                                                string simpleSearchFindCondition, DateTime? startDate, int filterByCustomFieldTemplate)
        {
            // Created before the try block so the method always has something to return, even when
            // the connection or query fails.
            DataSet ds = new DataSet();

            try
            {
                using (var connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is prefixed with the owner and qualifier string from the
                    // connection manager.
                    using (var cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_ArticleEditor_GetEditableItems", connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A timeout of zero means ADO.NET waits without limit, so a slow query
                        // blocks the caller instead of timing out.
                        cmd.CommandTimeout = 0;

                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                        // With startingArticle 20 and numberOfPostsperPage 10, RowIndex is 21 and
                        // MaxRows is 30. MaxRows is therefore the start plus the page size, not
                        // the page size alone.
                        cmd.Parameters.Add("@RowIndex", SqlDbType.Int).Value = startingArticle + 1;
                        cmd.Parameters.Add("@MaxRows", SqlDbType.Int).Value = numberOfPostsperPage + startingArticle;

                        // Sent only for a non-null, non-empty string. Otherwise the parameter is
                        // absent from the command rather than passed as null.
                        if (!string.IsNullOrEmpty(inCategories))
                            cmd.Parameters.Add("@InCategories", SqlDbType.NVarChar, 2000).Value = inCategories;
                        cmd.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = FilterByAuthor;
                        cmd.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = FilterByGroupID;
                        cmd.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = EditOnlyAsOwner;
                        cmd.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = UserCanApprove;

                        cmd.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = Perm_ViewAllCategores;
                        cmd.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = Perm_EditAllCategores;
                        cmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = AdminOrSuperUser;
                        cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = PermissionSettingsSource;

                        cmd.Parameters.Add("@OrderBy", SqlDbType.NVarChar, 30).Value = OrderBy;
                        cmd.Parameters.Add("@OrderBy2", SqlDbType.NVarChar, 30).Value = OrderBy2;

                        // These int inputs are sent as TinyInt, so their values must fit the 0 to
                        // 255 range of that type.
                        cmd.Parameters.Add("@Featured", SqlDbType.TinyInt).Value = Featured;
                        cmd.Parameters.Add("@Published", SqlDbType.TinyInt).Value = Published;
                        cmd.Parameters.Add("@Approved", SqlDbType.TinyInt).Value = Approved;
                        cmd.Parameters.Add("@ArticleType", SqlDbType.TinyInt).Value = ArticleType;
                        cmd.Parameters.Add("@PermissionsByArticle", SqlDbType.TinyInt).Value = PermissionsByArticle;

                        if (!string.IsNullOrEmpty(simpleSearchFindCondition))
                            cmd.Parameters.Add("@SimpleSearchFindCondition", SqlDbType.NVarChar, 2048).Value = simpleSearchFindCondition;

                        // The date is added only when it has a value and the helper accepts it. A
                        // date the helper rejects is dropped silently, which removes the filter
                        // instead of raising an error.
                        if (startDate != null && StringHelpers.CheckSQLDateTimeRange(startDate.Value))
                            cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = startDate.Value;

                        // Zero or a negative value means no template filter, and the parameter is
                        // omitted.
                        if (filterByCustomFieldTemplate > 0)
                            cmd.Parameters.Add("@FilterByCustomFieldTemplate", SqlDbType.Int).Value = filterByCustomFieldTemplate;

                        using (var da = new SqlDataAdapter(cmd))
                        {
                            // The table name given here is the name callers use to find the result
                            // in ds.Tables.
                            da.Fill(ds, "garratra_ArticleEditor_GetEditableItems");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged but not rethrown, so the DataSet is returned as it
                // stands, possibly with no tables.
                DataAccess.LogException(exc, "garratra_ArticleEditor_GetEditableItems", 1, PortalController.GetCurrentPortalSettings());
            }

            return ds;
        }

        /// <summary>
        /// Counts the items that match the same filters used by GetItemsForArticleEditor. It takes
        /// the identical argument list, so a caller can pass the same values to both methods. A
        /// result of zero can mean either no matches or a failed query.
        /// </summary>
        public static int CountItemsForArticleEditor(int PortalID, int ModuleID, int UserID, string inCategories, int FilterByAuthor, int FilterByGroupID, bool EditOnlyAsOwner, bool UserCanApprove,
                                                bool Perm_ViewAllCategores, bool Perm_EditAllCategores, bool AdminOrSuperUser, bool PermissionSettingsSource,
                                                string OrderBy, string OrderBy2, int Featured, int Published, int Approved, int ArticleType, int PermissionsByArticle, int startingArticle, int numberOfPostsperPage,
                                                string simpleSearchFindCondition, DateTime? startDate, int filterByCustomFieldTemplate)
        {
            // This default is what the method returns when anything in the try block throws.
            int count = 0;
            try
            {
                using (var connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_ArticleEditor_CountEditableItems", connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = 0;

                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                        // Uses the same row range as the item query, so the two commands carry
                        // identical parameter sets.
                        cmd.Parameters.Add("@RowIndex", SqlDbType.Int).Value = startingArticle + 1;
                        cmd.Parameters.Add("@MaxRows", SqlDbType.Int).Value = numberOfPostsperPage + startingArticle;

                        if (!string.IsNullOrEmpty(inCategories))
                            cmd.Parameters.Add("@InCategories", SqlDbType.NVarChar, 2000).Value = inCategories;
                        cmd.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = FilterByAuthor;
                        cmd.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = FilterByGroupID;
                        cmd.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = EditOnlyAsOwner;
                        cmd.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = UserCanApprove;

                        cmd.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = Perm_ViewAllCategores;
                        cmd.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = Perm_EditAllCategores;
                        cmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = AdminOrSuperUser;
                        cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = PermissionSettingsSource;

                        cmd.Parameters.Add("@OrderBy", SqlDbType.NVarChar, 30).Value = OrderBy;
                        cmd.Parameters.Add("@OrderBy2", SqlDbType.NVarChar, 30).Value = OrderBy2;

                        cmd.Parameters.Add("@Featured", SqlDbType.TinyInt).Value = Featured;
                        cmd.Parameters.Add("@Published", SqlDbType.TinyInt).Value = Published;
                        cmd.Parameters.Add("@Approved", SqlDbType.TinyInt).Value = Approved;
                        cmd.Parameters.Add("@ArticleType", SqlDbType.TinyInt).Value = ArticleType;
                        cmd.Parameters.Add("@PermissionsByArticle", SqlDbType.TinyInt).Value = PermissionsByArticle;

                        // Uses the same empty-string rule as the item query, so both commands
                        // agree on whether the search filter is present.
                        if (!string.IsNullOrEmpty(simpleSearchFindCondition))
                            cmd.Parameters.Add("@SimpleSearchFindCondition", SqlDbType.NVarChar, 2048).Value = simpleSearchFindCondition;

                        if (startDate != null && StringHelpers.CheckSQLDateTimeRange(startDate.Value))
                            cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = startDate.Value;

                        if (filterByCustomFieldTemplate > 0)
                            cmd.Parameters.Add("@FilterByCustomFieldTemplate", SqlDbType.Int).Value = filterByCustomFieldTemplate;

                        // ExecuteScalar returns the first column of the first row. The direct cast
                        // throws if that value is null, DBNull or not a boxed int, for example a
                        // bigint. That exception is then caught and logged, and count stays zero.
                        count = (int)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                // Logged and swallowed, as in the item query. The caller sees only the zero count.
                DataAccess.LogException(exc, "garratra_ArticleEditor_CountEditableItems", 1, PortalController.GetCurrentPortalSettings());
            }
            return count;
        }
    }
}
