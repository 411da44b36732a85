/*
 * Keeps a set of article IDs in the garratra_GoogleAMP_UpdatedArticles table and reads one portal
 * option from DNN settings tables. InsertUpdatedArticle adds an ID only if it is absent,
 * GetUpdatedArticles returns every stored ID, and DeleteUpdatedArticle removes one. Each method
 * disposes its connection and command when it returns. Only the insert catches and logs errors;
 * the others let database exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews.GoogleAMP
{
    public static class GoogleAMPDB
    {
        /// <summary>
        /// The existence check and the insert run in one SQL batch, so inserting 42 twice still
        /// leaves a single row for 42.
        /// </summary>
        public static void InsertUpdatedArticle(int articleId)
        {
            try
            {
                var ownerAndqualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (var connection = QuasaRiaConnectionManager.GetDBConnection())
                using (var command = new SqlCommand("if not exists(select * from " + ownerAndqualifier + "[garratra_GoogleAMP_UpdatedArticles] where ArticleId =@articleId )" +
                                                    "insert into " + ownerAndqualifier + "[garratra_GoogleAMP_UpdatedArticles] ([ArticleId])" +
                                                    "values(@articleId)", connection))
                {
                    command.Parameters.Add("@articleId", SqlDbType.Int).Value = articleId;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while getting the connection, is logged with the
                // current portal settings and then swallowed, so the caller cannot tell that the
                // ID was not stored.
                DataAccess.LogException(ex, "GoogleAMPDB", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        public static List<int> GetUpdatedArticles()
        {
            var articleIds = new List<int>();
            using (var connection = QuasaRiaConnectionManager.GetDBConnection())
            using (var command = new SqlCommand("select ArticleId from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[garratra_GoogleAMP_UpdatedArticles]", connection))
            using (var reader = command.ExecuteReader())
            {
                // An empty table skips the loop, so the method returns an empty list rather than
                // null.
                if (reader.HasRows)
                {
                    while (reader.Read())
                        articleIds.Add(Convert.ToInt32(reader["ArticleId"]));
                }

            }
            return articleIds;
        }

        /// <summary>
        /// An ID that is not stored matches no rows, and the delete completes without error.
        /// </summary>
        public static void DeleteUpdatedArticle(int articleId)
        {
            using (var connection = QuasaRiaConnectionManager.GetDBConnection())
            using (var command = new SqlCommand("delete " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[garratra_GoogleAMP_UpdatedArticles] where ArticleId = @articleId", connection))
            {
                command.CommandType = CommandType.Text;
                command.Parameters.Add("@articleId", SqlDbType.Int).Value = articleId;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true only when both nested checks pass. First, the ModuleDefId portal setting on
        /// the 2column_Padded tab module of the Google AMP-Example tab must equal this portal's
        /// LanraVexNewsCore module definition ID. Second, the PortalSharingModuleId module setting
        /// keyed by that tab module's ID must equal the ID of this portal's module titled Content.
        /// Each failing check has its own else, which returns false.
        /// </summary>
        public static bool GetCreateAMPArticlesOption(int portalId)
        {
            var createAMPArticles = false;
            var ownerAndqualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (var connection = QuasaRiaConnectionManager.GetDBConnection())
            using (var command = new SqlCommand("if exists (select settings.SettingValue from portalsettings settings where settings.SettingValue = (select m.moduledefid from moduledefinitions m where m.definitionname = 'LanraVexNewsCore' and m.PortalID = @portalId) and settings.SettingName = 'ModuleDefId' and settings.TabModuleid = " +
                "(select module.tabmoduleid from tabmodules module where moduletitle = '2column_Padded' and tabId = (select tabs.tabId from tabs where TabName = 'Google AMP-Example'))) " +
                "if exists (select settings.SettingValue from ModuleSettings settings where settings.SettingValue = (select m.ModuleID from modules m where m.ModuleTitle = 'Content' and m.PortalID = @portalId) and settings.SettingName = 'PortalSharingModuleId' and settings.ModuleID =  " +
                "(select module.tabmoduleid from tabmodules module where module.ModuleTitle = '2column_Padded' and module.tabId = (select tabs.tabId from tabs where TabName = 'Google AMP-Example')))	" +
                "select 'true' else select 'false' else select 'false' ", connection))
            using (var adapter = new SqlDataAdapter(command))
            {
                command.Parameters.Add("@portalId", SqlDbType.Int).Value = portalId;
                // Convert.ToBoolean parses the 'true' or 'false' string that the batch selects.
                createAMPArticles = Convert.ToBoolean(command.ExecuteScalar());
            }
            return createAMPArticles;
        }
    }
}
