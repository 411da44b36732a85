/*
 * Reads news categories for one portal or a set of portals and returns them as Category objects
 * ordered by Position. The four public overloads all forward to one private method, which chooses
 * a SQL text from three inputs: whether a single portal or a portal list is given, whether a
 * module filter is given, and whether a locale code is given. It then binds only the parameters
 * that the chosen text uses, maps each row to a Category, and passes module-filtered results to
 * CategoryController.FixCategoryLevels before returning them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Security;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common;
using System.Xml.Serialization;
using System.Data.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DotNetNuke.Entities.Users;



namespace EvriRen.Modules.LanraVexNews.Categories
{
    /// <summary>
    /// Implements ICategoriesRepository by opening a fresh connection for each call; no state is
    /// kept between calls.
    /// </summary>
    public class CategoriesDB : ICategoriesRepository
    {
        /// <summary>
        /// Gets all the categories in the specivied portal (gets all parents without cascade).
        /// </summary>
        /// <param name="portalId">The portal id.</param>
        /// <param name="localeCode">The locale code.</param>
        /// <returns>all the categories in the specivied portal.</returns>
        public IList<Category> GetCategories(int portalId, string localeCode)
        {
            // Passes no module filter, so the private method takes the branch that returns only
            // top-level categories (ParentCategoryID = -1) of this portal.
            return this.GetCategories(portalId, null, false, false, null,  localeCode);
        }
        /// <summary>
        /// Gets the categories in the specivied portal with filters.
        /// </summary>
        /// <param name="portalId">The portal id.</param>
        /// <param name="localeCode">The locale code.</param>
        /// <param name="filterModuleId">The filter module id.</param>
        /// <param name="categoriesCascade">If set to <c>true</c> get categories and subcategories, else false.</param>
        /// <returns>the categories in the specivied portal with filters.</returns>
        public IList<Category> GetCategories(int portalId, string localeCode, int filterModuleId, bool categoriesCascade)
        {
            // Here filterModuleId is a plain int, so it always reaches the private method with a
            // value and one of the module-filtered queries is used. For example, (2, "en-US", 7,
            // false) selects the non-cascade localized query and binds @P1=2, @P2=7 and
            // @P3="en-US".
            return this.GetCategories(portalId,filterModuleId,false,categoriesCascade,null, localeCode);
        }

        /// <summary>
        /// Gets all the categories in the specivied portals's list  (gets all parents without cascade).
        /// </summary>
        /// <param name="portalIds">The portal id's.</param>
        /// <param name="localeCode">The locale code.</param>
        /// <returns>all the categories in the specivied portals.</returns>
        public IList<Category> GetCategories(List<int> portalIds, string localeCode)
        {
            // Passes null for portalId so that the portal-list branch is chosen; if portalIds is
            // null or empty, the private method returns an empty list without querying.
            return this.GetCategories(null, null,false,false, portalIds, localeCode);
        }
        /// <summary>
        /// Gets the categories in the specivied portals's list with module filters 
        /// </summary>
        /// <param name="portalIds">The list protal ids.</param>
        /// <param name="localeCode">The locale code.</param>
        /// <param name="filterModuleId">The filter module id.</param>
        /// <param name="categoriesCascade">If set to <c>true</c> get categories and subcategories, else false.</param>
        /// <returns>the caetgories for the portal list and module id with cascade abilities.</returns>
        public IList<Category> GetCategories(List<int> portalIds, string localeCode, int filterModuleId, bool categoriesCascade)
        {
            // Combines the portal-list branch with a module filter; the list is written into an IN
            // clause and the module id is bound as @P2.
            return this.GetCategories(null, filterModuleId,false, categoriesCascade, portalIds, localeCode);
        }

        /// <summary>
        /// Branch order matters: a single portalId takes precedence over portalIdLIst, and a call
        /// with neither returns an empty list. The cascadeSpecial argument is not read here.
        /// </summary>
        private IList<Category> GetCategories(int? portalId, int? filterModuleId, bool cascadeSpecial, bool cascade, List<int> portalIdLIst, string localeCode)
        {
            List<Category> categories = new List<Category>();
            string selectCommandText;
            // Single-portal queries bind the portal id as @P1, while portal-list queries write the
            // ids inline, so @P1 is bound later only in this branch.
            if (portalId.HasValue)
            {
                if (filterModuleId.HasValue)
                {
                    // With cascade, categories assigned to the module and categories stored with
                    // ModuleID 0 are both returned at every level. Without cascade, ModuleID 0
                    // rows are limited to top-level ones.
                    if (cascade)
                    {
                        if (string.IsNullOrEmpty(localeCode))
                        {
                            // The prefix returned by GetOwnerAndQualifier is concatenated before
                            // every table name, so each query branch repeats it for each table it
                            // joins.
                            selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              INNER JOIN "+ QuasaRiaConnectionManager.GetOwnerAndQualifier() +@"EasyDNNNews_PortalCategory pc ON pc.CategoryID = c.CategoryID 
                                              WHERE pc.PortalID = @P1 AND (ModuleID = @P2 OR ModuleID = 0) ORDER BY Position";
                        }
                        else
                        {
                            // The locale filter joins LanguagePacks on the category's LanguageID
                            // and Languages on the pack's Language. Because the WHERE clause tests
                            // l.CultureCode, rows with no matching Languages row are dropped even
                            // though the join is a LEFT JOIN.
                            selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategory pc ON pc.CategoryID = c.CategoryID 
                                              inner join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanguagePacks as lp on lp.LanguageID = c.LanguageID 
                                              LEFT JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"Languages as l on l.Locale = lp.Language 
                                              WHERE pc.PortalID = @P1 AND (ModuleID = @P2 OR ModuleID = 0) AND (l.CultureCode = @P3 ) ORDER BY Position";
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(localeCode))
                        {
                            // Non-cascade case: rows that match the module are returned at any
                            // level, but ModuleID 0 rows only when ParentCategoryID is -1.
                            selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategory pc ON pc.CategoryID = c.CategoryID 
                                              WHERE pc.PortalID = @P1 AND (ModuleID = @P2 OR  (ModuleID = 0 AND c.ParentCategoryID = -1)) ORDER BY Position";
                        }
                        else
                        {
                            selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategory pc ON pc.CategoryID = c.CategoryID 
                                              inner join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanguagePacks as lp on lp.LanguageID = c.LanguageID 
                                              LEFT JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"Languages as l on l.Locale = lp.Language 
                                              WHERE pc.PortalID = @P1 AND (ModuleID = @P2 OR  ( ModuleID = 0 AND c.ParentCategoryID = -1)) AND (l.CultureCode = @P3 ) ORDER BY Position";
                        }
                    }

                }
                else
                {
                    // Without a module filter, the query reads the Categories table directly by
                    // its own PortalID column instead of joining EasyDNNNews_PortalCategory, and
                    // it returns only top-level rows.
                    if (string.IsNullOrEmpty(localeCode))
                    {
                        selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              WHERE PortalID = @P1 AND ParentCategoryID = -1 ORDER BY Position";
                    }
                    else
                    {
                        // Same top-level selection as the previous branch, restricted further to
                        // categories whose language pack maps to the culture code bound as @P3.
                        selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              inner join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanguagePacks as lp on lp.LanguageID = c.LanguageID 
                                              LEFT JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"Languages as l on l.Locale = lp.Language 
                                              WHERE PortalID = @P1 AND ParentCategoryID = -1 and (l.CultureCode = @P3)  ORDER BY Position";
                    }
                }
            }
            else if (portalIdLIst != null && portalIdLIst.Count > 0)
            {
                // The portal-list branch mirrors the single-portal branch case for case. The only
                // difference is that pc.PortalID or PortalID is compared with an inline IN list
                // instead of @P1.
                if (filterModuleId.HasValue)
                {
                    if (cascade)
                    {
                        if (string.IsNullOrEmpty(localeCode))
                        {
                            // StringHelpers.ToString joins portalIdLIst with a comma separator,
                            // and the result is placed inside the IN (...) parentheses.
                            selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategory pc ON pc.CategoryID = c.CategoryID 
                                              WHERE pc.PortalID in (" + StringHelpers.ToString(portalIdLIst, ',') + @") AND (ModuleID = @P2 OR ModuleID = 0) ORDER BY Position";
                        }
                        else
                        {
                            selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategory pc ON pc.CategoryID = c.CategoryID 
                                              inner join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanguagePacks as lp on lp.LanguageID = c.LanguageID 
                                              LEFT JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"Languages as l on l.Locale = lp.Language 
                                              WHERE pc.PortalID in (" + StringHelpers.ToString(portalIdLIst, ',') + @") AND (ModuleID = @P2 OR ModuleID = 0) AND (l.CultureCode = @P3 ) ORDER BY Position";
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(localeCode))
                        {
                            selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategory pc ON pc.CategoryID = c.CategoryID 
                                              WHERE pc.PortalID in (" + StringHelpers.ToString(portalIdLIst, ',') + @") AND (ModuleID = @P2 OR  (ModuleID = 0 AND c.ParentCategoryID = -1)) ORDER BY Position";
                        }
                        else
                        {
                            selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_PortalCategory pc ON pc.CategoryID = c.CategoryID 
                                              inner join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanguagePacks as lp on lp.LanguageID = c.LanguageID 
                                              LEFT JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"Languages as l on l.Locale = lp.Language 
                                              WHERE pc.PortalID in (" + StringHelpers.ToString(portalIdLIst, ',') + @") AND (ModuleID = @P2 OR  ( ModuleID = 0 AND c.ParentCategoryID = -1)) AND (l.CultureCode = @P3 ) ORDER BY Position";

                        }
                    }

                }
                else
                {
                    if (string.IsNullOrEmpty(localeCode))
                    {
                        // No-module-filter list case: top-level categories from any of the listed
                        // portals, ordered by Position across all portals together.
                        selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              WHERE PortalID in ("+StringHelpers.ToString(portalIdLIst,',')+@") AND ParentCategoryID = -1 ORDER BY Position";
                    }
                    else
                    {
                        selectCommandText = @"SELECT c.[CategoryID] ,c.[CategoryName],c.[Position],c.[ParentCategoryID],[Level] ,c.[Color],c.[Show]
                                              FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNews_Categories c 
                                              inner join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanguagePacks as lp on lp.LanguageID = c.LanguageID 
                                              LEFT JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"Languages as l on l.Locale = lp.Language 
                                              WHERE PortalID in (" + StringHelpers.ToString(portalIdLIst, ',') + @") AND c.ParentCategoryID = -1 and (l.CultureCode = @P3)  ORDER BY Position";
                    }
                }
            }
            else
            {
                // Reached when portalId is null and the list is null or empty, so no connection is
                // opened and an empty list is returned.
                return new List<Category>();
            }

            // The using blocks dispose the connection, the command and the reader in reverse
            // order, including when an exception is thrown. The connection is used directly, so
            // GetDBConnection must return it already usable for ExecuteReader.
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand commandReader = new SqlCommand(selectCommandText, sqlConnection))
                {
                    // Parameters are added only when the chosen SQL text references them. The
                    // three checks use the same conditions that chose the query, so @P1, @P2 and
                    // @P3 match the text in every branch.
                    if (portalId.HasValue)
                    {
                        commandReader.Parameters.Add("@P1", System.Data.SqlDbType.Int).Value = portalId;
                    }

                    if (filterModuleId.HasValue)
                    {
                        commandReader.Parameters.Add("@P2", System.Data.SqlDbType.Int).Value = filterModuleId.Value;
                    }

                    if (!string.IsNullOrEmpty(localeCode))
                    {
                        // The locale is bound as NVarChar with size 20, matching the branch checks
                        // that add the culture-code condition only for a non-empty localeCode.
                        commandReader.Parameters.Add("@P3", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;
                    }

                    // SingleResult tells the reader to expect only the one result set that the
                    // single SELECT produces.
                    using (SqlDataReader myReader = commandReader.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        // When there are no rows, the loop is skipped and the empty list created
                        // at the start is returned.
                        if (myReader.HasRows)
                        {
                            while (myReader.Read())
                            {
                                Category cat = new Category();
                                // Direct (int) casts require CategoryID, Position,
                                // ParentCategoryID, Level and Show to be non-null integer columns;
                                // a DBNull value would throw InvalidCastException.
                                cat.CategoryID = (int)myReader["CategoryID"];
                                // ToString on a DBNull value yields an empty string, so a null
                                // CategoryName or Color becomes "" rather than null.
                                cat.CategoryName = myReader["CategoryName"].ToString();
                                cat.Position = (int)myReader["Position"];
                                cat.ParentCategoryID = (int)myReader["ParentCategoryID"];
                                cat.Level = (int)myReader["Level"];
                                cat.Color = myReader["Color"].ToString();
                                // Only the stored value 1 maps to true; 0 and any other integer
                                // map to false.
                                cat.Show = ((int)myReader["Show"] == 1);

                                // Rows are appended in reader order, so the list keeps the ORDER
                                // BY Position sequence from the query.
                                categories.Add(cat);
                            }
                        }
                    }
                }
            }
            // FixCategoryLevels runs on the list after it is fully read, and only for the
            // module-filtered queries; the top-level-only queries return Level exactly as stored.
            if (filterModuleId.HasValue)
            {
                CategoryController.FixCategoryLevels(categories);
            }
            // The returned list is never null: it is empty when no portal is given or no row
            // matches.
            return categories;
        }

    }
}
