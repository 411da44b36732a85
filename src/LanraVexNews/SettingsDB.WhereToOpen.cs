/*
 * Looks up which tab and module should display a news category or article, reading at most one row
 * from one of three tables per call. Each method opens its own connection, prefixes the table name
 * with the owner and qualifier string, binds the ids as integer parameters and reads one row. The
 * category lookup returns null when nothing matches, while the article and redirect lookups fall
 * back to the default tab and module passed in. NotificationCategoryLink packs a tab and module
 * pair into a comma separated string.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke;
using System.Data.SqlClient;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class SettingsDB
    {
        /// <summary>
        /// Returns a new WhereToOpen holding the stored tab and module for this portal and
        /// category, or null when no row exists, so callers must check for null.
        /// </summary>
        public static WhereToOpen GetPortalCategoryNewsLink(int sourcePortalId, int categoryId)
        {
            // If the prefix is "dbo.", the query reads from dbo.LanraVexNews_WhereToOpen.
            String strConnection = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // ExecuteReader needs an open connection, so the code depends on GetDBConnection
            // returning one already opened; the using block disposes it on every return path.
            using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The owner and qualifier prefix is concatenated into the table name
                // because identifiers cannot be passed as parameters. The portal and category
                // values are parameterised.
                string qry = "SELECT [TabId], [ModuleId] FROM " + strConnection + "LanraVexNews_WhereToOpen WHERE PortalId=@PortalId AND CategoryId=@CategoryId";
                using (SqlCommand comm = new SqlCommand(qry, dbConnection))
                {
                    // Add parameters
                    comm.Parameters.Add("@PortalId", SqlDbType.Int).Value = sourcePortalId;
                    comm.Parameters.Add("@CategoryId", SqlDbType.Int).Value = categoryId;

                    // SingleRow reads at most one row; with no ORDER BY, if several rows match the
                    // pair, which one comes back is not fixed.
                    using (SqlDataReader dr = comm.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            var val = new WhereToOpen();
                            // The casts throw InvalidCastException if either column holds NULL.
                            val.TabId = (int)dr["TabId"];
                            val.ModuleId = (int)dr["ModuleId"];
                            return val;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the tab and module stored for this article, portal and module combination; when
        /// no row matches it returns defaultTabId and defaultModuleId instead, so the result is
        /// never null.
        /// </summary>
        public static WhereToOpen GetWhereToOpen(int articleId, int portalId, int defaultTabId, int defaultModuleId, int moduleId)
        {
            WhereToOpen wto = new WhereToOpen();

            String strConnection = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The prefix appears three times, once for the table and once for each qualified
                // column, so all three must carry the same string for the column references to
                // resolve.
                string qry = "SELECT TabId,ModuleId FROM " + strConnection + "LanraVexNews_ArticleWhereToOpen WHERE ArticleId=@ArticleId AND " + strConnection + "LanraVexNews_ArticleWhereToOpen.PortalId=@PortalId AND " + strConnection + "LanraVexNews_ArticleWhereToOpen.ModuleId=@ModuleId";
                using (SqlCommand comm = new SqlCommand(qry, dbConnection))
                {
                    // Add parameters
                    comm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                    comm.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    comm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                    using (SqlDataReader dr = comm.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();

                            wto.TabId = (int)dr["TabId"];
                            wto.ModuleId = (int)dr["ModuleId"];
                        }
                        else
                        {
                            // Example: no row for article 12, portal 0 and module 5 returns
                            // whatever defaults the caller passed, for instance tab 40 and module
                            // 7.
                            wto.TabId = defaultTabId;
                            wto.ModuleId = defaultModuleId;
                        }
                    }
                }
            }

            return wto;
        }

        /// <summary>
        /// Same lookup without the module filter, so a row for the article in this portal matches
        /// whichever module it was stored under; if several exist, SingleRow yields one of them in
        /// no fixed order.
        /// </summary>
        public static WhereToOpen GetWhereToOpen(int articleId, int portalId, int defaultTabId, int defaultModuleId)
        {
            WhereToOpen wto = new WhereToOpen();

            String strConnection = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                string qry = "SELECT TabId,ModuleId FROM " + strConnection + "LanraVexNews_ArticleWhereToOpen WHERE ArticleId=@ArticleId AND " + strConnection + "LanraVexNews_ArticleWhereToOpen.PortalId=@PortalId";
                using (SqlCommand comm = new SqlCommand(qry, dbConnection))
                {
                    // Add parameters
                    comm.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    comm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                    using (SqlDataReader dr = comm.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();

                            wto.TabId = (int)dr["TabId"];
                            wto.ModuleId = (int)dr["ModuleId"];
                        }
                        else
                        {
                            wto.TabId = defaultTabId;
                            wto.ModuleId = defaultModuleId;
                        }
                    }
                }
            }

            return wto;
        }

        /// <summary>
        /// Reads the redirect target for the article from the redirects table; the AS aliases
        /// rename RedirectTabId and RedirectModuleId to TabId and ModuleId so the reader code
        /// matches the other lookups. Falls back to the supplied defaults when no row matches.
        /// </summary>
        public static WhereToOpen GetRedirectWhereToOpen(int articleId, int portalId, int defaultTabId, int defaultModuleId, int moduleId)
        {
            WhereToOpen wto = new WhereToOpen();

            String strConnection = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                string qry = "SELECT RedirectTabId AS TabId,RedirectModuleId AS ModuleId FROM " + strConnection + "LanraVex_ArticleRedirects WHERE ArticleId=@ArticleId AND " + strConnection + "LanraVex_ArticleRedirects.PortalId=@PortalId AND " + strConnection + "LanraVex_ArticleRedirects.ModuleId=@ModuleId";
                using (SqlCommand comm = new SqlCommand(qry, dbConnection))
                {
                    // Add parameters
                    comm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                    comm.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    comm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                    using (SqlDataReader dr = comm.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();

                            wto.TabId = (int)dr["TabId"];
                            wto.ModuleId = (int)dr["ModuleId"];
                        }
                        else
                        {
                            wto.TabId = defaultTabId;
                            wto.ModuleId = defaultModuleId;
                        }
                    }
                }
            }

            return wto;
        }

        /// <summary>
        /// Redirect lookup without the module filter; the same defaults apply when the article has
        /// no redirect row in this portal.
        /// </summary>
        public static WhereToOpen GetRedirectWhereToOpen(int articleId, int portalId, int defaultTabId, int defaultModuleId)
        {
            WhereToOpen wto = new WhereToOpen();

            String strConnection = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                string qry = "SELECT RedirectTabId AS TabId,RedirectModuleId AS ModuleId FROM " + strConnection + "LanraVex_ArticleRedirects WHERE ArticleId=@ArticleId AND " + strConnection + "LanraVex_ArticleRedirects.PortalId=@PortalId";
                using (SqlCommand comm = new SqlCommand(qry, dbConnection))
                {
                    // Add parameters
                    comm.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    comm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                    using (SqlDataReader dr = comm.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();

                            wto.TabId = (int)dr["TabId"];
                            wto.ModuleId = (int)dr["ModuleId"];
                        }
                        else
                        {
                            wto.TabId = defaultTabId;
                            wto.ModuleId = defaultModuleId;
                        }
                    }
                }
            }

            return wto;
        }

        /// <summary>
        /// Carries a category's target tab and module; CategoryId is not part of the string form.
        /// </summary>
        public class NotificationCategoryLink
        {
            public int CategoryId { get; set; }
            public int TabId { get; set; }
            public int ModuleId { get; set; }

            /// <summary>
            /// Joins the two ids with a comma, so TabId 56 and ModuleId 410 give "56,410"; an unset
            /// instance gives "0,0".
            /// </summary>
            public string WhereToOpen
            {
                get
                {
                    return this.TabId + "," + this.ModuleId;
                }
            }
        }
    }
}
