/*
 * Asks a stored procedure, given one article ID and the listing filters and permission flags in a
 * parameter object, for a set of article link rows, and returns them as a list of ArticleLinkData.
 * One method builds the command, adds the required parameters and then only the optional filters
 * that are set, and reads each row into a link object. Any exception is logged and swallowed, so
 * callers always get a list, which may be empty or hold only the rows read before the failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Web;
using System.Linq.Expressions;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common;
using System.Security.Cryptography;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Search;
using System.Web.Caching;
using DotNetNuke.Common.Lists;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /// <summary>
        /// Collects link rows for the article next to articleId under the same ordering and filters
        /// as the listing described by p_ifld; it only reads the database and keeps no state
        /// between calls.
        /// </summary>
        public static List<ArticleLinkData> GetArticleNextPrevious(int articleId, NewsDataController.Params_GetArticles p_ifld, PortalSettings portalSettings)
        {
            // Created before the try block so the method returns this list even after an error,
            // rather than null.
            List<ArticleLinkData> retData = new List<ArticleLinkData>();

            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is appended to the owner and qualifier prefix, so the
                    // same name works under whatever schema prefix the connection manager
                    // supplies.
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + DataAccess.ljob_GetArticleNextPrevious, connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A timeout of zero tells SqlClient to wait for the procedure without a
                        // time limit.
                        cmd.CommandTimeout = 0;

                        // These four parameters are sent on every call; everything after the
                        // ordering settings is optional.
                        cmd.Parameters.Add(DataAccess.FldjofPortalID, SqlDbType.Int).Value = p_ifld.PortalID;
                        cmd.Parameters.Add(DataAccess.FldjofModuleID, SqlDbType.Int).Value = p_ifld.ModuleID;
                        cmd.Parameters.Add(DataAccess.UserID_Field, SqlDbType.Int).Value = p_ifld.UserID;
                        cmd.Parameters.Add(DataAccess.jolf_ArticleID, SqlDbType.Int).Value = articleId;

                        // The sizes 30 and 4 cap the column name and direction text; SqlClient
                        // cuts an input string longer than the declared size down to it.
                        cmd.Parameters.Add(DataAccess.lkll_OrderByColumnName, SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        cmd.Parameters.Add(DataAccess.liof_OrderByDirection, SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;
                        // Sent only when the nullable field holds a value; the cast unwraps it.
                        if (p_ifld.OrderByCustomFieldID != null) cmd.Parameters.Add(DataAccess.OrderByCustomFieldID, SqlDbType.Int).Value = (int)p_ifld.OrderByCustomFieldID;
                        // The three date parameters go together and only for these two range
                        // types; for any other type none of them is sent and the procedure works
                        // without a date range.
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime || p_ifld.EventsDateRangeType == EventsDateRangeType.FromDateTime)
                        {
                            cmd.Parameters.Add(DataAccess.EventsDateRangeType, SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                            cmd.Parameters.Add(DataAccess.EventsFromDate, SqlDbType.DateTime).Value = p_ifld.FromDate;
                            cmd.Parameters.Add(DataAccess.EventsToDate, SqlDbType.DateTime).Value = p_ifld.ToDate;
                        }



                        // From here most filters are added only when they differ from an unset
                        // value (zero, null, empty or false), so an omitted filter falls back to
                        // the procedure's own parameter default.
                        if (p_ifld.OuterModuleID != 0) cmd.Parameters.Add(DataAccess.FldjofOuterModuleID, SqlDbType.Int).Value = p_ifld.OuterModuleID;
                        if (p_ifld.OnlyOneCategory != null) cmd.Parameters.Add(DataAccess.lfc_CategoryID, SqlDbType.Int).Value = (int)p_ifld.OnlyOneCategory;
                        if (p_ifld.Featured) cmd.Parameters.Add(DataAccess.jolf_Featured, SqlDbType.Bit).Value = p_ifld.Featured;
                        // Unlike most flags, this one is sent only when false; true is left to the
                        // procedure default. The same holds for the two settings-source flags and
                        // the two permission-query flags below.
                        if (!p_ifld.ShowAllAuthors) cmd.Parameters.Add(DataAccess.lol_ShowAllAuthors, SqlDbType.Bit).Value = p_ifld.ShowAllAuthors;
                        if (p_ifld.FilterByAuthor != 0) cmd.Parameters.Add(DataAccess.FldioFilterByAuthor, SqlDbType.Int).Value = p_ifld.FilterByAuthor;
                        if (p_ifld.FilterByGroupID != 0) cmd.Parameters.Add(DataAccess.FldioFilterByGroupID, SqlDbType.Int).Value = p_ifld.FilterByGroupID;
                        if (p_ifld.FilterByTags) cmd.Parameters.Add(DataAccess.lol_FilterByTags, SqlDbType.Bit).Value = p_ifld.FilterByTags;
                        if (p_ifld.FilterByArticles) cmd.Parameters.Add(DataAccess.iolol_FilterByArticles, SqlDbType.Bit).Value = p_ifld.FilterByArticles;

                        if (p_ifld.FilterByDNNUserID != 0) cmd.Parameters.Add(DataAccess.ioioFilterByDNNUserID, SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;
                        if (p_ifld.FilterByDNNGroupID != 0) cmd.Parameters.Add(DataAccess.FldioFilterByDNNGroupID, SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;

                        if (p_ifld.EditOnlyAsOwner) cmd.Parameters.Add(DataAccess.FldlfEditOnlyAsOwner, SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;
                        if (p_ifld.UserCanApprove) cmd.Parameters.Add(DataAccess.FldlfUserCanApprove, SqlDbType.Bit).Value = p_ifld.UserCanApprove;

                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode)) cmd.Parameters.Add(DataAccess.lif_TransrateToLanguage, SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;
                        if (p_ifld.IsSocialInstance) cmd.Parameters.Add(DataAccess.CachImage, SqlDbType.Bit).Value = p_ifld.IsSocialInstance;
                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy)) cmd.Parameters.Add(DataAccess.CachImageSize, SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;
                        if (p_ifld.Perm_ViewAllCategores) cmd.Parameters.Add(DataAccess.EditOnlyAsOwner, SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                        if (p_ifld.Perm_EditAllCategores) cmd.Parameters.Add(DataAccess.CachImages, SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;
                        if (p_ifld.AdminOrSuperUser) cmd.Parameters.Add(DataAccess.liol_AdminOrSuperUser, SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;
                        // Category filter type 1 is never sent; any other value, for example 2, is
                        // passed as a TinyInt.
                        if (p_ifld.CategoryFilterType != 1) cmd.Parameters.Add(DataAccess.CategoryFilterType, SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;
                        if (!p_ifld.PermissionSettingsSource) cmd.Parameters.Add(DataAccess.FldliofPermissionSettingsSource, SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;
                        if (!p_ifld.FillterSettingsSource) cmd.Parameters.Add(DataAccess.FldloFillterSettingsSource, SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;
                        if (p_ifld.HideUnlocalizedItems) cmd.Parameters.Add(DataAccess.HideUnlocalizedItems, SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;


                        // Category, author and group filter lists are strings of up to 1000
                        // characters and are skipped when null or empty.
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories)) cmd.Parameters.Add(DataAccess.NewsFilterCategories, SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors)) cmd.Parameters.Add(DataAccess.FldloNewsFilterAuthors, SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups)) cmd.Parameters.Add(DataAccess.NewsFilterGroups, SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;

                        if (p_ifld.FilterByTagID != null) cmd.Parameters.Add(DataAccess.FilterByTagID, SqlDbType.Int).Value = (int)p_ifld.FilterByTagID;

                        if (p_ifld.AdminFuturePostsVisible) cmd.Parameters.Add(DataAccess.AdminFuturePostsVisible, SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;
                        if (p_ifld.FilterByCustomFields) cmd.Parameters.Add(DataAccess.FilterByCustomFields, SqlDbType.Bit).Value = p_ifld.FilterByCustomFields;
                        if (p_ifld.IsPortalSharing) cmd.Parameters.Add(DataAccess.FldlofIsPortalSharing, SqlDbType.Bit).Value = p_ifld.IsPortalSharing;
                        if (p_ifld.CanEditAllContent) cmd.Parameters.Add(DataAccess.liof_CanEditAllContent, SqlDbType.Bit).Value = p_ifld.CanEditAllContent;
                        if (!p_ifld.QueryPermissionsPerArticles) cmd.Parameters.Add(DataAccess.FldlofQueryPermissionsPerArticles, SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;
                        if (!p_ifld.QueryModulePermissions) cmd.Parameters.Add(DataAccess.FldlofQueryModulePermissions, SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;

                        // SingleResult tells the provider to expect one result set, so any further
                        // sets the procedure returns are not read.
                        using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            // With no rows the list stays empty; Read would also return false at
                            // once, so this check only skips the loop.
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // Article ID, tab ID, title and identifier are cast directly,
                                    // so a DBNull in any of them throws and ends reading at that
                                    // row. The two URLs and the start date become null when the
                                    // column is DBNull, and the start date is turned into text
                                    // with ToString in the current culture's format.
                                    ArticleLinkData newitem = new ArticleLinkData((int)dr[DataAccess.ioio_ArticleID], (int)dr[DataAccess.llof_ArticleTabId], null, (string)dr[DataAccess.Fldllkl_ArticleTitle],
                                         (string)dr[DataAccess.llkl_ArticleIdentifier], dr[DataAccess.ioll_ArticleUrlWithTab] != DBNull.Value ? dr[DataAccess.ioll_ArticleUrlWithTab].ToString() : null,
                                         dr[DataAccess.llol_ArticleUrl] != DBNull.Value ? dr[DataAccess.llol_ArticleUrl].ToString() : null,
                                         dr[DataAccess.iiof_ArticleStartDate] != DBNull.Value ? dr[DataAccess.iiof_ArticleStartDate].ToString() : null
                                        );

                                    // Rows are added in the order the procedure returns them; that
                                    // order is the only ranking the caller sees.
                                    retData.Add(newitem);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The error is logged with the method name and the portal settings looked up from
                // the current context, then dropped, so a caller cannot tell a failed query from
                // an empty result.
                DataAccess.LogException(exc, "GetArticleNextPrevious", 1, PortalController.GetCurrentPortalSettings());
            }

            // Holds every row read before any failure; nothing is rolled back or removed.
            return retData;
        }
    }
}
