/*
 * Each method builds one SQL statement, prefixing every table or view name with
 * QuasaRiaConnectionManager.GetOwnerAndQualifier, binds only integer parameters, and either
 * executes the statement or reads rows into a new list. Parallel methods handle module-level links
 * in EasyDNNNews_ModuleCategoryForumLink and portal-level links in
 * EasyDNNNews_PortalCategoryForumLink. For each scope, the save method inserts one row, two
 * readers return the linked category ids or link objects, and the delete method removes every row
 * for the module or portal. The save methods do not check for existing rows, so replacing a
 * scope's links means deleting them first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Common.Settings;

namespace EvriRen.Modules.LanraVexNews.SimpleForumIntegration
{
    /// <summary>
    /// Data access for links between news categories and forum categories, kept per module or per
    /// portal, and for listing forum module instances. Each call runs on its own connection from
    /// QuasaRiaConnectionManager.
    /// </summary>
    public class SimpleForumIntegratinDataDB
    {
        /// <summary>
        /// Lists the forum module instances of a portal, one WhereToOpenInfo per row, built from
        /// tab id, tab name, module id and module title. Rows come from the forum settings view
        /// joined to TabModules on TabID. They are kept only when their ModuleDefID belongs to the
        /// portal's desktop module named 'EasyDNNsimpleForum'. A portal without such modules yields
        /// an empty list.
        /// </summary>
        public static List<WhereToOpenInfo> GetForumInstances(int portalId)
        {
            List<WhereToOpenInfo> instances = new List<WhereToOpenInfo>();
            // The prefix is fetched once and reused for all three object names, so the view,
            // TabModules and vw_Modules are read with the same owner and qualifier.
            string InstallationOwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            using (SqlCommand cmd = new SqlCommand(@"select fms.TabID, TabName, ModuleID, ModuleTitle from "
                       + InstallationOwnerAndQualifier + @"vw_EasyDNNForum_ModuleSettings fms " +
                      @"INNER jOIN "
                       + InstallationOwnerAndQualifier + @"TabModules tm on fms.TabID = tm.TabId " +
                       @"where ModuleDefID IN (SELECT ModuleDefID from "
                       + InstallationOwnerAndQualifier + @"vw_Modules where PortalID = @PortalId and DesktopModuleName = 'EasyDNNsimpleForum')", cn))
            {
                // The portal id is the only caller value in the statement and is bound as an Int
                // parameter rather than written into the SQL text.
                cmd.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;

                using (SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // TabID and ModuleID are cast directly, so a NULL in either column
                            // would throw an InvalidCastException, while NULL names pass through
                            // ToString and become empty strings.
                            instances.Add(new WhereToOpenInfo((int)reader["TabID"], reader["TabName"].ToString(), (int)reader["ModuleID"], reader["ModuleTitle"].ToString()));
                        }
                    }
                }
            }

            return instances;
        }

        /// <summary>
        /// Adds one module-level link from a news category to a forum category; calling it twice
        /// with the same values adds a second row unless the table itself rejects it.
        /// </summary>
        public static void SaveModuleCategoryForumLink(int sourceModuleId, int categoryId, int SimpleForumCategoryID)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"Insert INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_ModuleCategoryForumLink ( SourceModuleID, CategoryID, SimpleForumCategoryID ) VALUES (@SourceModuleId,@CategoryId,@SimpleForumCategoryId)", cn))
                {
                    cmd.Parameters.Add("@SourceModuleId", System.Data.SqlDbType.Int).Value = sourceModuleId;
                    cmd.Parameters.Add("@CategoryId", System.Data.SqlDbType.Int).Value = categoryId;
                    cmd.Parameters.Add("@SimpleForumCategoryId", System.Data.SqlDbType.Int).Value = SimpleForumCategoryID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the module's linked category ids as strings, so 12 becomes "12"; without an
        /// ORDER BY the order is whatever the database returns, and a module without links gives an
        /// empty list.
        /// </summary>
        public static List<string> GetModuleCategories(int SourceModuleID)
        {
            List<string> list = new List<string>();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"select CategoryID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_ModuleCategoryForumLink WHERE SourceModuleID = @SourceModuleId ", cn))
                {
                    cmd.Parameters.Add("@SourceModuleId", System.Data.SqlDbType.Int).Value = SourceModuleID;

                    using (SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // The id is turned into text with ToString, so callers compare it
                                // as a string, not as a number.
                                list.Add(reader["CategoryID"].ToString());
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the module's links as NewsCategoryLink objects, storing the forum category id in
        /// NewsModuleId and fixing NewsModuleTabId at 0. For example, a row with CategoryID 5 and
        /// SimpleForumCategoryID 9 becomes CategoryId 5, NewsModuleId 9, NewsModuleTabId 0.
        /// </summary>
        public static List<NewsCategoryLink> GetModuleNewsCategorySimpleForumLinks(int SourceModuleID)
        {
            List<NewsCategoryLink> list = new List<NewsCategoryLink>();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT CategoryID,SimpleForumCategoryID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_ModuleCategoryForumLink WHERE SourceModuleId = @SourceModuleId ", cn))
                {
                    cmd.Parameters.Add("@SourceModuleId", System.Data.SqlDbType.Int).Value = SourceModuleID;

                    using (SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Both columns are cast to int, so a NULL value in either would
                                // throw instead of being skipped.
                                list.Add(new NewsCategoryLink
                                {
                                    CategoryId = (int)reader["CategoryID"],
                                    NewsModuleId = (int)reader["SimpleForumCategoryID"],
                                    NewsModuleTabId = 0,
                                });
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Portal-level counterpart of SaveModuleCategoryForumLink, keyed by SourcePortalID; it
        /// also inserts without checking for an existing identical row.
        /// </summary>
        public static void SavePortalCategoryNewsForumLink(int sourcePortalId, int categoryId, int SimpleForumCategoryID)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"Insert INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategoryForumLink ( SourcePortalID, CategoryID, SimpleForumCategoryID ) VALUES (@SourcePortalId,@CategoryId,@SimpleForumCategoryId)", cn))
                {
                    cmd.Parameters.Add("@SourcePortalId", System.Data.SqlDbType.Int).Value = sourcePortalId;
                    cmd.Parameters.Add("@CategoryId", System.Data.SqlDbType.Int).Value = categoryId;
                    cmd.Parameters.Add("@SimpleForumCategoryId", System.Data.SqlDbType.Int).Value = SimpleForumCategoryID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Portal-level counterpart of GetModuleCategories, returning the category ids linked for
        /// the portal as strings, or an empty list when there are none.
        /// </summary>
        public static List<string> GetportalCategories(int SourcePortalID)
        {
            List<string> list = new List<string>();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"select CategoryID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategoryForumLink WHERE SourcePortalID = @SourcePortalId ", cn))
                {
                    cmd.Parameters.Add("@SourcePortalId", System.Data.SqlDbType.Int).Value = SourcePortalID;

                    using (SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                list.Add(reader["CategoryID"].ToString());
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Portal-level counterpart of GetModuleNewsCategorySimpleForumLinks, with the same
        /// mapping: the forum category id goes into NewsModuleId and NewsModuleTabId is always 0.
        /// </summary>
        public static List<NewsCategoryLink> GetPortalNewsCategorySimpleForumLinks(int SourcePortalID)
        {
            List<NewsCategoryLink> list = new List<NewsCategoryLink>();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT CategoryID,SimpleForumCategoryID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategoryForumLink WHERE SourcePortalID = @SourcePortalId ", cn))
                {
                    cmd.Parameters.Add("@SourcePortalId", System.Data.SqlDbType.Int).Value = SourcePortalID;

                    using (SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                list.Add(new NewsCategoryLink
                                {
                                    CategoryId = (int)reader["CategoryID"],
                                    NewsModuleId = (int)reader["SimpleForumCategoryID"],
                                    NewsModuleTabId = 0,
                                });
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Deletes every module-level link of the module; portal-level links are not touched, and a
        /// module without links simply affects no rows.
        /// </summary>
        public static void DelCategoryNewsLinksByModuleID(int moduleId)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"DELETE FROM "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_ModuleCategoryForumLink WHERE SourceModuleID = @SourceModuleID", cn))
                {
                    cmd.Parameters.Add("@SourceModuleID", System.Data.SqlDbType.Int).Value = moduleId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes every portal-level link of the portal; module-level links in the other table,
        /// even those for modules on this portal, stay in place.
        /// </summary>
        public static void DelCategoryNewsLinksByPortalID(int portalId)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"DELETE FROM "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategoryForumLink WHERE SourcePortalID = @SourcePortalID", cn))
                {
                    cmd.Parameters.Add("@SourcePortalID", System.Data.SqlDbType.Int).Value = portalId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

    }
}
