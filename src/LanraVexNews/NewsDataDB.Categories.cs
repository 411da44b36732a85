/*
 * Runs the QuasaRiaGetArticlesCategories stored procedure with portal, module, permission, user,
 * locale and article ID parameters, and reads the first result set row by row. Connection, command
 * and reader are all disposed by nested using blocks, and any exception is logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /// <summary>
        /// ArticleIDs goes to the procedure as one VarChar string, so any splitting of the IDs
        /// happens on the database side.
        /// </summary>
        public static void GetArticlesCategories(
                            int PortalID,
                            int ModuleID,
                            int PermissionsModuleID,
                            int UserID,
                            bool AdminOrSuperUser,
                            int PermissionSettingsSource,
                            bool ViewAllCategores,
                            string ArticleIDs,
                            string LocaleCode,
                            List<Article> articleList)
        {
            try
            {
                using (SqlConnection dbConn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The owner and qualifier prefix from the connection manager is put in front
                    // of the procedure name, so the call resolves under the configured schema.
                    using (SqlCommand dbCmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"QuasaRiaGetArticlesCategories", dbConn))
                    {
                        dbCmd.CommandType = CommandType.StoredProcedure;
                        // A timeout of 0 lets the command run with no time limit.
                        dbCmd.CommandTimeout = 0;
                        dbCmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                        dbCmd.Parameters.Add("ModuleID", SqlDbType.Int).Value = ModuleID;
                        dbCmd.Parameters.Add("PermissionsModuleID", SqlDbType.Int).Value = PermissionsModuleID;
                        dbCmd.Parameters.Add("UserID", SqlDbType.Int).Value = UserID;
                        dbCmd.Parameters.Add("AdminOrSuperUser", SqlDbType.Bit).Value = AdminOrSuperUser;
                        // The value must fit a TinyInt, 0 to 255; a larger value fails when the
                        // command runs and ends up in the catch block.
                        dbCmd.Parameters.Add("PermissionSettingsSource", SqlDbType.TinyInt).Value = PermissionSettingsSource;
                        dbCmd.Parameters.Add("ViewAllCategores", SqlDbType.Bit).Value = ViewAllCategores;
                        dbCmd.Parameters.Add("ArticleIDs", SqlDbType.VarChar).Value = ArticleIDs;
                        // LocaleCode is sent only when it is non-empty, so otherwise the
                        // procedure's own default applies.
                        if (!String.IsNullOrEmpty(LocaleCode))
                            dbCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                        // SingleResult means only the first result set is read.
                        using (SqlDataReader dataReader = dbCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (dataReader.HasRows)
                            {
                                while (dataReader.Read())
                                {
                                    Article article = new Article()
                                    {
                                    };
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the current portal settings and is not rethrown, so
                // a failure looks to the caller like a call that returned no rows.
                DataAccess.LogException(ex, @"NewsDataDB.GetArticlesCategories", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());
            }
        }
    }
}
