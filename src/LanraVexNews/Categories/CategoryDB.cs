using System;
using System.Collections.Generic;
using System.Linq;
using EvriRen.Modules.LanraVexNews.Administration.Services;
using EvriRen.Modules.LanraVexNews;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Specialized;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using EvriRen.Modules.LanraVexnews.Administration.Services;

namespace EvriRen.Modules.LanraVexNews.Categories
{
    /// <summary>
    /// Static data-access helpers for news categories, their per-locale rows and their article
    /// links. Each method gets its own connection from QuasaRiaConnectionManager.GetDBConnection
    /// and never calls Open, so that call must return an open connection. Each table or procedure
    /// name is prefixed with GetOwnerAndQualifier. Some methods catch, log through
    /// DataAccess.LogException and return a fallback value; the others let SQL and cast exceptions
    /// reach the caller, so callers must know which kind they are using.
    /// </summary>
    public static class CategoryDB
    {
        #region GET CATEGORY DATA

        /// <summary>
        /// Loads every localization row of one category and maps each one to a CategoryLocaleDto.
        /// The stored CategoryURL text decides the link kind: empty means no link, an integer means
        /// a page on the site, and anything else means a custom URL. On any exception the error is
        /// logged and the rows read so far are returned. An empty list can therefore mean either
        /// that there are no localizations or that the query failed.
        /// </summary>
        public static List<CategoryLocaleDto> GetCategoryLocales(int categoryId)
        {
            // Created before the try, so the method returns a list and never null, even when the
            // query throws on its first step.
            var result = new List<CategoryLocaleDto>();

            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Only the owner prefix is joined into the SQL text; the category id travels
                    // as a typed parameter.
                    using (SqlCommand objCmd = new SqlCommand("select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Localization" + " where CategoryID=@CategoryID", objCon))
                    {
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;

                        using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            // With no rows the loop is skipped and the empty list is returned.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    var categoryDto = new CategoryLocaleDto();
                                    // The id comes from the argument, not from the row; the WHERE
                                    // clause makes the two equal.
                                    categoryDto.CategoryID = categoryId;
                                    categoryDto.LocaleCode = Convert.ToString(reader["LocaleCode"]);
                                    categoryDto.CategoryName = Convert.ToString(reader["CategoryName"]);
                                    // A NULL CategoryText becomes an empty string. Stored text is
                                    // HTML-decoded before it is returned, so "&lt;b&gt;" comes
                                    // back as "<b>".
                                    categoryDto.CategoryText = (reader["CategoryText"] == DBNull.Value) ? string.Empty : System.Web.HttpUtility.HtmlDecode(reader["CategoryText"].ToString());
                                    // Convert.ToString turns DBNull into an empty string, so a
                                    // NULL CategoryURL ends up as CategoryLinkType.None below.
                                    string categoryLink = Convert.ToString(reader["CategoryURL"]);
                                    if (string.IsNullOrEmpty(categoryLink))
                                    {
                                        categoryDto.CategoryLinkType = CategoryLinkType.None;
                                    }
                                    else
                                    {
                                        int pageId;
                                        // The integer test picks the link kind. "42" becomes
                                        // PageOnSite with page 42. "news/local" fails TryParse and
                                        // is kept as a custom Url. A negative number such as "-1"
                                        // also parses and becomes a PageOnSite id.
                                        if (Int32.TryParse(categoryLink, out pageId))
                                        {
                                            categoryDto.CategoryLinkType = CategoryLinkType.PageOnSite;
                                            categoryDto.CategoryLinkPageOnSite = pageId;
                                        }
                                        else
                                        {
                                            categoryDto.CategoryLinkType = CategoryLinkType.Url;
                                            categoryDto.CategoryLinkCustomUrl = categoryLink;
                                        }
                                    }

                                    // Rows are added in the order the reader returns them; the
                                    // query has no ORDER BY.
                                    result.Add(categoryDto);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged with the current portal settings and is not passed on;
                // the partial list is returned below.
                DataAccess.LogException(exc, "GetCategoryLocales", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
            
        }

        /// <summary>
        /// Returns a category name. With an empty localeCode it reads the base category row;
        /// otherwise it reads the matching localization row. The lookup goes to DataCache first,
        /// and a fresh value is written back through edsCacheManager under the same key. An empty
        /// or missing name counts as a cache miss, so a category with no name, or a locale with no
        /// row, queries the database on every call. Exceptions are not caught here.
        /// </summary>
        public static string GetCategoryName(int portalId, int categoryId, string localeCode)
        {
            // Category name (the main/default language, if localeCode is not specified)
            var cacheKey = "garratra-dnn-category-name" + portalId + "_" + categoryId + "_" + localeCode;
            // For portal 3, category 17 and locale "de-DE" the key is
            // "garratra-dnn-category-name3_17_de-DE". With no locale the key ends in "_", so a
            // null locale and an empty locale share one entry.
            string result = (string)DataCache.GetCache(cacheKey);
            // Because the test is IsNullOrEmpty, a cached empty string is never served, and the
            // query runs again.
            if (string.IsNullOrEmpty(result))
            {
                var owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                string query = string.Empty;
                // An empty locale reads the base table. Any other locale uses an inner join, so a
                // category without a row for that locale yields no row, and the name comes back
                // empty.
                if (string.IsNullOrEmpty(localeCode))
                {
                    query = "select CategoryName from " + owner_qualifier + "garratra_News_Category" +
                            " where CategoryID=@CategoryID";
                }
                else
                {
                    query = "select l.CategoryName from " + owner_qualifier + "garratra_News_Category c" +
                            " inner join " + owner_qualifier + "garratra_News_Category_Localization l on c.CategoryID = l.CategoryID" +
                            " where c.CategoryID=@CategoryID and l.LocaleCode=@LocaleCode";
                }

                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd = new SqlCommand(query, objCon))
                    {
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;
                        // @LocaleCode is added only when the joined query is used, because only
                        // that query refers to it.
                        if (!string.IsNullOrEmpty(localeCode))
                        {
                            objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 10).Value = localeCode;
                        }

                        // ExecuteScalar returns null when no row matches, and Convert.ToString
                        // maps both null and DBNull to an empty string.
                        result = Convert.ToString(objCmd.ExecuteScalar());
                    }
                }

                // The value is stored even when it is empty. The next call still queries again
                // because of the emptiness check above.
                edsCacheManager.SetCache(cacheKey, result);
            }

            return result;
        }

        #endregion

        #region Insert/Move/Delete Categories

        /// <summary>
        /// Returns the direct children of one category in a portal as a DataSet holding one table,
        /// named "dsChildeCategories", with every column of the category table. Grandchildren are
        /// not included. Passing 0 as the category returns the portal's root categories, because
        /// roots store ParentCategory 0, as AddCategory and DeleteCategory show. Exceptions reach
        /// the caller.
        /// </summary>
        public static DataSet GetChildeCategories(int PortalID, int CategoryID)
        {
            DataSet dsChildeCategories = new DataSet();
            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand("select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category " +
                    "where PortalID=@PortalID and ParentCategory=@CategoryID"
                    , sqlCon))
                {
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                    using (SqlDataAdapter objDA = new SqlDataAdapter(objCmd))
                    {
                        // Fill creates the named table and adds one row per child. A category
                        // without children gives an empty table, not an empty DataSet.
                        objDA.Fill(dsChildeCategories, "dsChildeCategories");
                    }
                }
            }
            return dsChildeCategories;
        }

        /// <summary>
        /// Runs the garratra_News_Category_Positioning stored procedure with the portal, the
        /// category and an operation string of up to 20 characters. The procedure alone decides
        /// what each operation string does. Nothing is returned, and exceptions reach the caller.
        /// </summary>
        public static void CategoryPositioning(int portalId, int categoryId, string operation) 
        {
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                string query = "garratra_News_Category_Positioning";
                using (SqlCommand objCmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + query, objCon))
                {
                    // CommandType.StoredProcedure makes the command text be read as a procedure
                    // name, so the owner prefix plus the name must name an existing procedure.
                    objCmd.CommandType = System.Data.CommandType.StoredProcedure;
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;
                    objCmd.Parameters.Add("@Operation", SqlDbType.NVarChar, 20).Value = operation;

                    // ExecuteNonQuery's affected-row count is discarded; success is only the
                    // absence of an exception.
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Calls the garratra_News_Category_Move procedure with the values in categoryMoveDto and
        /// returns the integer the procedure selects. Any exception is logged and turned into -10.
        /// This includes a missing or NULL scalar, which makes the int cast below fail.
        /// </summary>
        public static int CategoryMove(CategoryMoveDto categoryMoveDto)
        {
            int result = 0;
            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Move"
                        , objCon))
                    {
                        objCmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // All six values are passed as plain ints. The procedure receives both the
                        // old and the new parent, and the new parent's own parent, so the caller
                        // must fill each of them consistently.
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = categoryMoveDto.PortalId;
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryMoveDto.CategoryId;
                        objCmd.Parameters.Add("@OldParentCategoryID", SqlDbType.Int).Value = categoryMoveDto.OldParentCategoryId;
                        objCmd.Parameters.Add("@NewParentCategoryID", SqlDbType.Int).Value = categoryMoveDto.NewParentCategoryId;
                        objCmd.Parameters.Add("@NewParentCategory_ParentID", SqlDbType.Int).Value = categoryMoveDto.NewParentCategory_ParentId;
                        objCmd.Parameters.Add("@NewCategoryPosition", SqlDbType.Int).Value = categoryMoveDto.NewCategoryPosition;

                        // The unboxing cast needs the first column of the first row to be a SQL
                        // int. A bigint, a decimal, a NULL or no row at all throws and ends in the
                        // catch.
                        result = (int)objCmd.ExecuteScalar();
                    }
                }

            }
            catch (Exception exc)
            {
                // -10 is the value callers see for any failure raised on this side, whatever the
                // exception was.
                result = -10;

                DataAccess.LogException(exc, "CategoryMove", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        /// <summary>
        /// Counts the article-category link rows whose category is the given root or any descendant
        /// of it. The recursive CTE is seeded with the root filtered by portal, then follows
        /// ParentCategory downward; descendants are not filtered by portal again. An article linked
        /// to two categories in the subtree counts twice, because rows are counted, not articles.
        /// Example: root 5 has child 8 and grandchild 9, with links (100,5), (100,8) and (101,9);
        /// the result is 3. Exceptions are not caught.
        /// </summary>
        public static int CountArticlesByParentAndChildeCategories(int portalId, int rootCategoryId)
        {
            int result = 0;

            // Read once and reused for every table name in the batch below.
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                      "DECLARE @ChildeCategories TABLE (CategoryID int); " +

                      "WITH ChildeCategories(CategoryID,ParentCategory)  as ( " +
                      " select CategoryID,ParentCategory from " + owner_qualifier + "garratra_News_Category " +
                      " where PortalId=@PortalID and CategoryID=@CategoryID " +
                      " UNION ALL " +
                      " SELECT t.CategoryID,t.ParentCategory FROM " + owner_qualifier + "garratra_News_Category t " +
                      "   INNER JOIN ChildeCategories st ON t.ParentCategory = st.CategoryID " +
                      ") " +
                      "INSERT INTO @ChildeCategories SELECT CategoryID from ChildeCategories; " +

                      "SELECT COUNT (*) from " + owner_qualifier + "garratra_News_Article_Categories " +
                      "where NewsCategoryID in (select CategoryID from @ChildeCategories)"

                   , sqlCon))
                {
                    // @PortalID only filters the CTE's seed row; the link table itself is not
                    // filtered by portal.
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = rootCategoryId;

                    // COUNT(*) always returns one int row, so the cast holds. A root that is not
                    // in the portal seeds an empty CTE and gives 0. SQL Server stops a recursive
                    // CTE after 100 levels by default with an error, so a ParentCategory cycle
                    // throws here instead of looping.
                    result = (int)cmd.ExecuteScalar();

                }
            }

            return result;
        }

        /// <summary>
        /// Walks the same subtree as CountArticlesByParentAndChildeCategories, but uses EXISTS,
        /// which can stop at the first matching link, and returns a bit. The initial true is only
        /// returned if the query succeeds, and then it has already been overwritten; exceptions
        /// reach the caller.
        /// </summary>
        public static bool ExistsArticleInCategoryAndAllChildCategories(int portalId, int rootCategoryId)
        {
            bool result = true;

            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                      "DECLARE @ChildeCategories TABLE (CategoryID int); " +

                      "WITH ChildeCategories(CategoryID,ParentCategory)  as ( " +
                      " select CategoryID,ParentCategory from " + owner_qualifier + "garratra_News_Category " +
                      " where PortalId=@PortalID and CategoryID=@CategoryID " +
                      " UNION ALL " +
                      " SELECT t.CategoryID,t.ParentCategory FROM " + owner_qualifier + "garratra_News_Category t " +
                      "   INNER JOIN ChildeCategories st ON t.ParentCategory = st.CategoryID " +
                      ") " +
                      "INSERT INTO @ChildeCategories SELECT CategoryID from ChildeCategories; " +

                      "SELECT CAST(CASE WHEN EXISTS (SELECT 1 from " + owner_qualifier + "garratra_News_Article_Categories " +
                      "where NewsCategoryID in (select CategoryID from @ChildeCategories)) THEN 1 ELSE 0 END AS bit)"

                   , sqlCon))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = rootCategoryId;

                    // CAST AS bit reaches .NET as a bool, which makes the unboxing cast valid. An
                    // empty subtree, or a root from another portal, gives false.
                    result = (bool)cmd.ExecuteScalar();

                }
            }

            return result;
        }

        /// <summary>
        /// Performs all the necessary changes on the categories and article assignments in the database.
        /// On success return ID of another category, where are moved all articles that are assigned to referenced categories
        /// On error return: -2 (error) / -5 (All portal categories must be assigned one article at least).
        /// </summary>
        public static int DeleteCategory(int portalId, int categoryId)
        {
            // -2 stays the result when any exception is caught, which matches the error value in
            // the summary.
            int result = -2;
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                // In the first step of the batch, @ExistingCategoryArticles collects the distinct
                // articles of the portal that are linked directly to the target category, not to
                // its descendants. In the second step, @ChildeCategories holds the target and all
                // of its descendants, found by a recursive CTE whose seed row is filtered by
                // portal.
                using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Third, @CategoriesForDelition keeps the subtree categories of the portal,
                    // except ids found among links of portal articles to categories outside the
                    // subtree. Fourth, @ArticlesWithDelitedCategories keeps the articles from the
                    // first step that are linked to any of those categories. Fifth,
                    // @ArticesWithoutCategory is the fourth set EXCEPT the first. If that set has
                    // any row, @Result is -5. Otherwise @Result is a root category (ParentCategory
                    // 0) of the portal other than the target, picked by TOP 1 without ORDER BY, so
                    // which root is chosen is not fixed.
                    using (SqlCommand objCmd = new SqlCommand(
                        "DECLARE @ExistingCategoryArticles TABLE (ArticleID int, PortalID int); " +
                        "INSERT INTO @ExistingCategoryArticles " +
                             "SELECT DISTINCT a.ArticleID, a.PortalID FROM " + owner_qualifier + "garratra_News_Article_Categories ac " +
                             "INNER JOIN " + owner_qualifier + "garratra_News_Articles a ON (ac.NewsArticleID = a.ArticleID AND a.PortalID = @PortalID) " +
                             "INNER JOIN " +
                                  "(SELECT c.PortalID, c.CategoryID, c.CategoryName " +
                                  "FROM " + owner_qualifier + "garratra_News_Category c WHERE c.PortalID = @PortalID AND c.CategoryID = @CategoryID) AS rc ON ac.NewsCategoryID = rc.CategoryID; " +

                        "DECLARE @ChildeCategories TABLE (CategoryID int); " +
                        "WITH ChildeCategories(CategoryID,ParentCategory)  as ( " +
                        "    select CategoryID,ParentCategory from " + owner_qualifier + "garratra_News_Category " +
                        "    where PortalId=@PortalID and CategoryID=@CategoryID " +
                        "    UNION ALL " +
                        " SELECT t.CategoryID,t.ParentCategory FROM " + owner_qualifier + "garratra_News_Category t " +
                        "    INNER JOIN ChildeCategories st ON t.ParentCategory = st.CategoryID) " +
                        "    " +
                        "INSERT INTO @ChildeCategories SELECT CategoryID from ChildeCategories; " +


                        "DECLARE @CategoriesForDelition TABLE (CategoryID int); " +
                        "INSERT INTO @CategoriesForDelition " +
                            "SELECT CategoryID FROM " + owner_qualifier + "garratra_News_Category " +
                            "WHERE PortalID = @PortalID AND (CategoryID IN (SELECT CategoryID FROM @ChildeCategories)) " +
                            "AND CategoryID NOT IN (SELECT ac.NewsCategoryID " +
                                                    "FROM " + owner_qualifier + "garratra_News_Article_Categories ac " +
                                                    "INNER JOIN " + owner_qualifier + "garratra_News_Articles a ON (ac.NewsArticleID = a.ArticleID AND a.PortalID = @PortalID) " +
                                                    "INNER JOIN " + owner_qualifier + "garratra_News_Category c ON (ac.NewsCategoryID = c.CategoryID) " +
                                                    "WHERE (a.PortalID = @PortalID) AND (ac.NewsCategoryID IN (SELECT CategoryID FROM " + owner_qualifier + "garratra_News_Category WHERE PortalID = @PortalID AND CategoryID NOT IN (SELECT CategoryID FROM @ChildeCategories)))); " +


                        "DECLARE @ArticlesWithDelitedCategories TABLE (ArticleID int); " +
                        "INSERT INTO @ArticlesWithDelitedCategories " +
                            "SELECT a.ArticleID FROM @ExistingCategoryArticles as a " +
                            "INNER JOIN (SELECT DISTINCT NewsArticleID FROM " + owner_qualifier + "garratra_News_Article_Categories WHERE NewsCategoryID IN " +
                                        "(SELECT CategoryID FROM @CategoriesForDelition)) nac ON a.ArticleID=nac.NewsArticleID; " +


                        "DECLARE @ArticesWithoutCategory TABLE (ArticleID int); " +
                        "INSERT INTO @ArticesWithoutCategory " +
                              "select ArticleID from @ArticlesWithDelitedCategories " +
                        "except " +
                              "select ArticleID from @ExistingCategoryArticles; " +


                        "DECLARE @Result TABLE (CategoryID int); " +
                        "INSERT INTO @Result SELECT " +
                              "CASE WHEN (SELECT COUNT (ArticleID) FROM @ArticesWithoutCategory) >= 1 THEN (-5) ELSE( " +
                                    "(SELECT TOP 1 CategoryID FROM " + owner_qualifier + "garratra_News_Category " +
                                    "WHERE PortalID = @PortalID AND ParentCategory = 0 AND CategoryID <> @CategoryID)) END AS CategoryID; " +

                        "DECLARE @RemainedCategory int=ISNULL((SELECT TOP 1 CategoryID FROM @Result),-5) " +

                        "IF @RemainedCategory > 0 BEGIN " +
                             "UPDATE ac SET NewsCategoryID = @RemainedCategory " +
                                  "FROM " + owner_qualifier + "garratra_News_Article_Categories ac " +
                                  "INNER JOIN " + owner_qualifier + "garratra_News_Articles a ON ac.NewsArticleID = a.ArticleID " +
                                  "INNER JOIN " + owner_qualifier + "garratra_News_Category c ON ac.NewsCategoryID = c.CategoryID " +
                                  "WHERE ac.NewsCategoryID IN (SELECT CategoryID FROM @CategoriesForDelition) " +
                                        "AND c.PortalID = @PortalID " +
                                        "AND ac.NewsArticleID NOT IN (SELECT ac.NewsArticleID " +
                                                                     "FROM " + owner_qualifier + "garratra_News_Article_Categories ac " +
                                                                     "INNER JOIN " + owner_qualifier + "garratra_News_Articles a ON (ac.NewsArticleID = a.ArticleID AND a.PortalID = @PortalID) " +
                                                                     "WHERE ac.NewsCategoryID = @RemainedCategory);" +

                             "DELETE ac FROM " + owner_qualifier + "garratra_News_Article_Categories ac " +
                                  "INNER JOIN " + owner_qualifier + "garratra_News_Articles a ON ac.NewsArticleID = a.ArticleID " +
                                  "INNER JOIN " + owner_qualifier + "garratra_News_Category c ON ac.NewsCategoryID = c.CategoryID " +
                                  "WHERE ac.NewsCategoryID IN (SELECT CategoryID FROM @CategoriesForDelition) " +
                                        "AND c.PortalID = @PortalID " +
                                        "AND ac.NewsArticleID IN (SELECT ac.NewsArticleID " +
                                                                 "FROM " + owner_qualifier + "garratra_News_Article_Categories ac " +
                                                                 "INNER JOIN " + owner_qualifier + "garratra_News_Articles a ON (ac.NewsArticleID = a.ArticleID AND a.PortalID = @PortalID) " +
                                                                 "WHERE ac.NewsCategoryID = @RemainedCategory);" +

                             "DELETE " + owner_qualifier + "garratra_News_Category " +
                                  "WHERE PortalID = @PortalID " +
                                        "AND CategoryID IN (SELECT CategoryID FROM @CategoriesForDelition) " +
                                        "AND CategoryID NOT IN (SELECT ac.NewsCategoryID " +
                                                               "FROM " + owner_qualifier + "garratra_News_Article_Categories ac " +
                                                               "INNER JOIN " + owner_qualifier + "garratra_News_Articles a ON (ac.NewsArticleID = a.ArticleID AND a.PortalID = @PortalID) " +
                                                               "INNER JOIN " + owner_qualifier + "garratra_News_Category c ON (ac.NewsCategoryID = c.CategoryID) " +
                                                               "WHERE (a.PortalID = @PortalID) AND (ac.NewsCategoryID IN (SELECT CategoryID FROM " + owner_qualifier + "garratra_News_Category WHERE PortalID = @PortalID AND CategoryID NOT IN (SELECT CategoryID FROM @CategoriesForDelition)))); " +

                        "END " +

                        "SELECT @RemainedCategory"
                        , sqlCon))
                    {
                        // ISNULL turns a missing root into -5, and the IF block runs only for a
                        // positive id. It first repoints links in the doomed categories to that
                        // root, for articles not already linked there. It then deletes the doomed
                        // links of articles that are linked there. This order matters: the moved
                        // rows now carry the root id and so fall outside the DELETE's category
                        // filter. Finally it deletes the doomed categories, except ids found among
                        // links to categories outside that set. The batch always ends with SELECT
                        // @RemainedCategory.
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;

                        // Worked example: target 5 has child 8, article 100 is linked to 5,
                        // article 101 is linked to 8, and root 2 exists. The existing set is
                        // {100}, the subtree and the doomed set are {5,8}, and the fourth set is
                        // {100}. The fifth set, {100} EXCEPT {100}, is empty, so the result is 2.
                        // The links (100,5) and (101,8) become (100,2) and (101,2), categories 5
                        // and 8 are deleted, and 2 is returned.
                        result = (int)objCmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                // The failure is logged and not passed on, so the caller only sees the -2 set at
                // the start.
                DataAccess.LogException(exc, "CategoryMove", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        /// <summary>
        /// Deletes the root category and every descendant, found by the same recursive CTE, and
        /// returns true. The SQL issues a DELETE only against the category table. The DELETE
        /// filters only by the collected ids, so descendants are removed whatever portal they
        /// record; only the seed row is checked against the portal. On an exception the error is
        /// logged and false is returned.
        /// </summary>
        public static bool DeleteParentAndChildeCategories(int portalId, int rootCategoryId)
        {
            bool result = true;

            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(
                        "DECLARE @ChildeCategories TABLE (CategoryID int); " +

                        "WITH ChildeCategories(CategoryID,ParentCategory)  as ( " +
                        "select CategoryID,ParentCategory from " + owner_qualifier + "garratra_News_Category " +
                        "where PortalId=@PortalID and CategoryID=@CategoryID " +
                        "UNION ALL " +
                        "SELECT t.CategoryID,t.ParentCategory FROM " + owner_qualifier + "garratra_News_Category t " +
                        "  INNER JOIN ChildeCategories st ON t.ParentCategory = st.CategoryID " +
                        ") " +
                        "INSERT INTO @ChildeCategories SELECT CategoryID from ChildeCategories; " +


                        "DELETE FROM " + owner_qualifier + "garratra_News_Category " +
                        "where CategoryID in (select CategoryID from @ChildeCategories); " +
                        "SELECT CAST(1 AS bit)"
                      , sqlCon))
                    {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = rootCategoryId;

                        // The trailing SELECT CAST(1 AS bit) makes a completed batch come back as
                        // true. A root that is not in the portal deletes nothing and still returns
                        // true.
                        result = (bool)cmd.ExecuteScalar();

                    }
                }
            }
            catch (Exception exc)
            {
                // false is the only sign of failure; the exception itself is only logged.
                result = false;

                DataAccess.LogException(exc, "CategoryMove", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        /// <summary>
        /// Runs only queries and changes no rows. It computes a bit from the article links of the
        /// category's subtree and returns it as a bool. On an exception it logs and returns false.
        /// </summary>
        public static bool DeleteCategoryLeaf(int portalId, int categoryId)
        {
            bool result = true;
            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The first CASE returns 1 when no link of a portal article joins to any
                    // category. Otherwise a scalar subquery takes the distinct-article count of
                    // the subtree EXCEPT the portal's distinct linked-article count, and the bit
                    // is 1 only when that subquery yields 0. With 0 subtree articles and 5 portal
                    // articles it yields 0, giving true. With 2 against 5 it yields 2, giving
                    // false. With equal counts EXCEPT leaves no row, NULL = 0 is not true, and the
                    // result is false.
                    using (SqlCommand objCmd = new SqlCommand(
                        "DECLARE @ChildeCategories TABLE (CategoryID int); " +

                        "WITH ChildeCategories(CategoryID,ParentCategory)  as ( " +
                        "select CategoryID,ParentCategory from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category " +
                        "where PortalId=@PortalID and CategoryID=@CategoryID " +
                        "UNION ALL " +
                        "SELECT t.CategoryID,t.ParentCategory FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category t " +
                        "  INNER JOIN ChildeCategories st ON t.ParentCategory = st.CategoryID " +
                        ") " +
                        "INSERT INTO @ChildeCategories SELECT CategoryID from ChildeCategories; " +

                        "DECLARE @ArticlesWithDeletedCategories TABLE (ArticleID int); " +
                        "INSERT INTO @ArticlesWithDeletedCategories " +
                        "SELECT DISTINCT a.ArticleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Articles as a " +
                        "INNER JOIN (SELECT DISTINCT NewsArticleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Article_Categories WHERE NewsCategoryID IN (SELECT CategoryID FROM @ChildeCategories)) nac ON a.ArticleID=nac.NewsArticleID; " +

                        "select CAST(Case When (select COUNT (a.ArticleID) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Articles as a " +
                        "                  INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Article_Categories ac ON ac.NewsArticleID = a.ArticleID" +
                        "                  INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category c ON ac.NewsCategoryID = c.CategoryID " +
                        "                  WHERE a.PortalID = @PortalID) = 0 then 1 Else " +

                        "CAse WHEN (SELECT COUNT (DISTINCT ArticleID) " +
                        "             FROM @ArticlesWithDeletedCategories " +
                        "           EXCEPT SELECT COUNT (DISTINCT ArticleID) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Article_Categories ac " +
                        "             INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Articles ca ON ac.NewsArticleID = ca.ArticleID WHERE PortalID = @PortalID" +
                        ") = 0 THEN 1 ELSE 0 END end AS bit)"

                        , objCon))
                    {
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;

                        // The CAST makes the scalar a bit, so the bool unboxing holds whichever
                        // branch is taken.
                        result = (bool)objCmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                result = false;

                DataAccess.LogException(exc, "CategoryMove", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        #endregion

        #region Add/Edit categories

        /// <summary>
        /// Inserts a new category and returns its identity. Level and Position are computed in SQL
        /// in the same batch: the level is 0 under parent 0, otherwise the parent's level plus one,
        /// and the position is one past the highest position among siblings in the same portal.
        /// Failures are logged and 0 is returned, so 0 means nothing was added.
        /// </summary>
        public static int AddCategory(Category category)
        {
            int result = 0;
            // The defaults are written into the passed category, so the caller's object shows
            // "cccccc" and "n/a" afterwards.
            if (string.IsNullOrEmpty(category.Color))
            { category.Color = "cccccc"; }
            if (string.IsNullOrEmpty(category.CategoryName))
            { category.CategoryName = "n/a"; }
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Example: parent 12 stored at level 1 gives @Level 2. Siblings at positions
                    // 1, 2 and 4 give position 5, and a first child gets ISNULL(NULL,0)+1 = 1. A
                    // parent id with no row makes the level subquery NULL, so @Level is NULL.
                    using (SqlCommand objCmd = new SqlCommand(
                          "DECLARE @Level int; " +
                          "SET @Level = CASE WHEN (@ParentCategory = 0) THEN 0 ELSE ((SELECT [Level] FROM " + owner_qualifier + "garratra_News_Category " +
                                "WHERE [CategoryID] = @ParentCategory) + 1) END  " +
                          "INSERT INTO " + owner_qualifier + "garratra_News_Category (PortalID, CategoryName, [Position], ParentCategory, [Level], CategoryURL, CategoryImage, CategoryText, Color, SearchableText) " +
                               "VALUES (@PortalID, @CategoryName, (SELECT ISNULL(MAX([Position]),0)+1 FROM " + owner_qualifier + "garratra_News_Category WHERE PortalID 	= @PortalID and ParentCategory  = @ParentCategory), " +
                               "@ParentCategory, @Level, @CategoryURL, @CategoryImage, @CategoryText, @Color, @SearchableText); " +
                          "SELECT SCOPE_IDENTITY()"
                          , objCon))
                    {
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = category.PortalID;
                        objCmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 200).Value = category.CategoryName;
                        // ParentCategoryID feeds both the level lookup and the sibling position
                        // lookup, so a wrong parent affects both columns.
                        objCmd.Parameters.Add("@ParentCategory", SqlDbType.Int).Value = category.ParentCategoryID;
                        // Empty URL, image and text are stored as NULL rather than as empty
                        // strings. Readers such as GetCategoryLocales turn NULL back into an empty
                        // string.
                        objCmd.Parameters.Add("@CategoryURL", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(category.CategoryURL) ? (object)DBNull.Value : category.CategoryURL;
                        objCmd.Parameters.Add("@CategoryImage", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(category.CategoryImage) ? (object)DBNull.Value : category.CategoryImage;
                        // A size of -1 maps the parameter to nvarchar(max), so long texts are not
                        // cut to a fixed length.
                        objCmd.Parameters.Add("@CategoryText", SqlDbType.NVarChar, -1).Value = string.IsNullOrEmpty(category.CategoryText) ? (object)DBNull.Value : category.CategoryText;
                        objCmd.Parameters.Add("@Color", SqlDbType.NVarChar, 16).Value = category.Color;
                        // SearchableText is passed as given and must not be null. A parameter
                        // whose Value is null counts as not supplied, so the command fails, and
                        // the method logs and returns 0.
                        objCmd.Parameters.Add("@SearchableText", SqlDbType.NVarChar, -1).Value = category.SearchableText;
                        // SCOPE_IDENTITY returns a numeric value, which is why Convert.ToInt32 is
                        // used instead of a cast. It reports the identity created by the INSERT in
                        // this batch, not one created by another session.
                        result = System.Convert.ToInt32(objCmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "AddCategory - garratra_News_Category - INSERT", 1, PortalController.GetCurrentPortalSettings());
            }
            return result;
        }

        /// <summary>
        /// Overwrites the portal, name, URL, image, text, color and searchable text of the row with
        /// category.CategoryID. Position, parent and level stay as they are. The same empty-color
        /// and empty-name defaults as AddCategory are written into the passed object. Failures are
        /// logged and swallowed. An id with no row updates nothing and gives no signal.
        /// </summary>
        public static void UpdateCategory(Category category)
        {
            if (string.IsNullOrEmpty(category.Color))
            { category.Color = "cccccc"; }
            if (string.IsNullOrEmpty(category.CategoryName))
            { category.CategoryName = "n/a"; }
            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd = new SqlCommand(
                          "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category " +
                          "SET PortalID = @PortalID, CategoryName = @CategoryName, CategoryURL = @CategoryURL, " +
                          "CategoryImage = @CategoryImage, CategoryText = @CategoryText, Color = @Color, SearchableText = @SearchableText " +
                          "WHERE CategoryID = @CategoryID"
                          , objCon))
                    {
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = category.PortalID;
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = category.CategoryID;
                        objCmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 200).Value = category.CategoryName;
                        objCmd.Parameters.Add("@CategoryURL", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(category.CategoryURL) ? (object)DBNull.Value : category.CategoryURL;
                        objCmd.Parameters.Add("@CategoryImage", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(category.CategoryImage) ? (object)DBNull.Value : category.CategoryImage;
                        objCmd.Parameters.Add("@CategoryText", SqlDbType.NVarChar, -1).Value = string.IsNullOrEmpty(category.CategoryText) ? (object)DBNull.Value : category.CategoryText; ;
                        objCmd.Parameters.Add("@Color", SqlDbType.NVarChar, 16).Value = category.Color;
                        // As in AddCategory, a null SearchableText counts as a parameter that was
                        // not supplied; the command fails and the failure is only logged.
                        objCmd.Parameters.Add("@SearchableText", SqlDbType.NVarChar, -1).Value = category.SearchableText;

                        objCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "UpdateCategory - garratra_News_Category - UPDATE", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Inserts a category with a level given by the caller and returns its new id. Unlike
        /// AddCategory, the position is one past the highest position in the whole portal rather
        /// than among siblings, no image column is written, and SearchableText is built here. Only
        /// an empty Color gets a default; a null CategoryName makes the command fail. Exceptions
        /// reach the caller.
        /// </summary>
        public static int AddCategoryToList(int PortalID, string CategoryName, int ParentCategory, int Level, string CategoryText, string CategoryURL, string Color)
        {
            if (string.IsNullOrEmpty(Color))
            { Color = "cccccc"; }
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int result = 0;
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Level is trusted as passed. Nothing checks that it equals the parent's level
                // plus one.
                using (SqlCommand objCmd = new SqlCommand(
                      "INSERT INTO " + owner_qualifier + "garratra_News_Category (PortalID, CategoryName, [Position], [ParentCategory], [Level], CategoryURL, CategoryText, Color, SearchableText) " +
                      "VALUES (@PortalID, @CategoryName, (SELECT ISNULL(MAX([Position]),0)+1 FROM " + owner_qualifier + "garratra_News_Category WHERE PortalID 	= @PortalID), " +
                      "@ParentCategory, @Level, @CategoryURL, @CategoryText, @Color, @SearchableText); " +
                      "SELECT SCOPE_IDENTITY()"
                      , objCon))
                {
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    objCmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 200).Value = CategoryName;
                    objCmd.Parameters.Add("@ParentCategory", SqlDbType.Int).Value = ParentCategory;
                    objCmd.Parameters.Add("@Level", SqlDbType.Int).Value = Level;
                    objCmd.Parameters.Add("@CategoryURL", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(CategoryURL) ? (object)DBNull.Value : CategoryURL;
                    objCmd.Parameters.Add("@CategoryText", SqlDbType.NVarChar, -1).Value = string.IsNullOrEmpty(CategoryText) ? (object)DBNull.Value : CategoryText;
                    objCmd.Parameters.Add("@Color", SqlDbType.NVarChar, 16).Value = Color;
                    // The searchable text is the name, a space, and the helper's output for the
                    // HTML-decoded text. TrimEnd removes the trailing space when the helper
                    // returns nothing or only whitespace, so the name "Sport" with no text stays
                    // "Sport".
                    objCmd.Parameters.Add("@SearchableText", SqlDbType.NVarChar, -1).Value = (CategoryName + " " + StringHelpers.GetSearchableText(System.Web.HttpUtility.HtmlDecode(CategoryText))).TrimEnd();

                    // Convert.ToInt32 handles SCOPE_IDENTITY's numeric type. A failed insert
                    // throws before this line rather than returning 0.
                    result = Convert.ToInt32(objCmd.ExecuteScalar());

                }
            }

            return result;
        }

        /// <summary>
        /// Updates name, text, URL, color and the rebuilt searchable text, matching by id only.
        /// Portal, image, position, parent and level stay unchanged. Unlike UpdateCategory, empty
        /// color and name get no defaults, a null Color or CategoryName makes the command fail, and
        /// exceptions reach the caller.
        /// </summary>
        public static void UpdateNewsCategory(int CategoryID, string CategoryName, string CategoryText, string CategoryURL, string Color)
        {
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand("update " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category " +
                      "set CategoryName=@CategoryName,CategoryURL=@CategoryURL,CategoryText=@CategoryText,Color=@Color,SearchableText=@SearchableText where CategoryID=@CategoryID", objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 200).Value = CategoryName;
                    objCmd.Parameters.Add("@CategoryText", SqlDbType.NVarChar, -1).Value = string.IsNullOrEmpty(CategoryText) ? (object)DBNull.Value : CategoryText;
                    // An empty URL is stored as NULL, which the localized readers treat as "no
                    // link of its own".
                    objCmd.Parameters.Add("@CategoryURL", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(CategoryURL) ? (object)DBNull.Value : CategoryURL; ;
                    objCmd.Parameters.Add("@Color", SqlDbType.NVarChar, 16).Value = Color;
                    // Uses the same searchable-text rule as AddCategoryToList, so both paths index
                    // the name and the decoded text in the same way.
                    objCmd.Parameters.Add("@SearchableText", SqlDbType.NVarChar, -1).Value = (CategoryName + " " + StringHelpers.GetSearchableText(System.Web.HttpUtility.HtmlDecode(CategoryText))).TrimEnd();

                    // An id with no row affects nothing and raises no error.
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Get others news categories properties

        /// <summary>
        /// Returns the next free position in the portal, one past the current maximum, across all
        /// parents; an empty portal gives 1. Convert.ToInt16 throws OverflowException once that
        /// value is above 32767.
        /// </summary>
        public static short GetCategoryMaxPosition(int PortalID)
        {
            short position = 0;
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                    "select ISNULL(MAX([Position]),0)+1 from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category where PortalID = @PortalID"
                    , objCon))
                {
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // ISNULL guarantees a non-NULL scalar, so the conversion never sees DBNull.
                    position = System.Convert.ToInt16(objCmd.ExecuteScalar());

                    objCmd.Dispose();
                }
            }
            return position;
        }

        /// <summary>
        /// Reads one category's level. When no row matches, ExecuteScalar returns null, which
        /// Convert.ToInt16 turns into 0, the same value a root-level category has. A NULL Level
        /// column throws InvalidCastException instead. Exceptions reach the caller.
        /// </summary>
        public static short GetCategoryLevel(int CategoryID)
        {
            short level = 0;
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                    "select [Level] from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category where CategoryID=@CategoryID"
                    , objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    level = System.Convert.ToInt16(objCmd.ExecuteScalar());

                    objCmd.Dispose();
                }
            }
            return level;
        }

        #endregion

        #region Category Localization

        /// <summary>
        /// Upserts one locale row for a category. When no row has this CategoryID and LocaleCode it
        /// inserts one; otherwise it updates name, text, URL and searchable text. LocaleString is
        /// written only on insert, so a later call cannot change it. A blank Title returns false
        /// without touching the database. A null Title throws NullReferenceException from Trim
        /// before the try. Other failures are logged and give false.
        /// </summary>
        public static bool InsertUpdateCategoryLocalization(int CategoryID, string LocaleCode, string LocaleString, string Title, string CategoryText, string CategoryURL)
        {
            // A title of only spaces counts as blank, so "   " returns false here.
            if (string.IsNullOrEmpty(Title.Trim()))
            {
                return false;
            }

            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            bool result = false;
            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The IF NOT EXISTS test and the write are separate statements in one batch;
                    // the matching key is the pair of CategoryID and LocaleCode.
                    using (SqlCommand objCmd = new SqlCommand(
                        "IF NOT EXISTS (SELECT CategoryID FROM " + owner_qualifier + "garratra_News_Category_Localization " +
                        "WHERE CategoryID = @CategoryID AND LocaleCode = @LocaleCode) BEGIN " +
                        "INSERT INTO " + owner_qualifier + "garratra_News_Category_Localization (CategoryID,LocaleCode,LocaleString,CategoryName,CategoryText,CategoryURL,SearchableText) " +
                        "VALUES(@CategoryID,@LocaleCode,@LocaleString,@CategoryName,@CategoryText,@CategoryURL,@SearchableText) END ELSE BEGIN " +
                        "UPDATE " + owner_qualifier + "garratra_News_Category_Localization " +
                        "set CategoryName=@CategoryName,CategoryText=@CategoryText,CategoryURL=@CategoryURL,SearchableText=@SearchableText " +
                        "WHERE CategoryID=@CategoryID AND " +
                        "LocaleCode=@LocaleCode END " +
                        "SELECT 1"
                        , objCon))
                    {
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                        objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                        objCmd.Parameters.Add("@LocaleString", SqlDbType.NVarChar, 150).Value = LocaleString;
                        // The stored name is the trimmed title, so "  News " is saved as "News".
                        objCmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 200).Value = Title.Trim();
                        objCmd.Parameters.Add("@CategoryText", SqlDbType.NVarChar, -1).Value = string.IsNullOrEmpty(CategoryText) ? (object)DBNull.Value : CategoryText;
                        objCmd.Parameters.Add("@CategoryURL", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(CategoryURL) ? (object)DBNull.Value : CategoryURL;
                        // The searchable text also uses the trimmed title, so it begins exactly
                        // with the stored name.
                        objCmd.Parameters.Add("@SearchableText", SqlDbType.NVarChar, -1).Value = (Title.Trim() + " " + StringHelpers.GetSearchableText(System.Web.HttpUtility.HtmlDecode(CategoryText))).TrimEnd();

                        // The batch always ends with SELECT 1, so true means the statements ran
                        // without error, not that a row changed.
                        result = Convert.ToInt16(objCmd.ExecuteScalar()) == 1;
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "InsertUpdateCategoryLocalization", 1, PortalController.GetCurrentPortalSettings());
            }
            return result;
        }

        /// <summary>
        /// Returns the localized name, or an empty string when no row exists or the value is NULL,
        /// since Convert.ToString maps both null and DBNull to empty. Exceptions reach the caller.
        /// </summary>
        public static string SelectCategoryTitleLocalization(int CategoryID, string LocaleCode)
        {
            string result = "";
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
               "select CategoryName from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Localization where CategoryID=@CategoryID " +
               "and LocaleCode=@LocaleCode"
                    , objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                    // An empty result can mean either a missing locale row or an empty stored
                    // name.
                    result = Convert.ToString(objCmd.ExecuteScalar());
                }
            }
            return result;
        }

        /// <summary>
        /// Performs the same lookup for CategoryText. Unlike GetCategoryLocales, the text is
        /// returned as stored, without HTML decoding; a missing row or a NULL gives "".
        /// </summary>
        public static string SelectCategoryDescriptionLocalization(int CategoryID, string LocaleCode)
        {
            string result = "";
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                    "select CategoryText from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Localization where CategoryID=@CategoryID and LocaleCode=@LocaleCode"
                    , objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                    result = Convert.ToString(objCmd.ExecuteScalar());
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every localization column for one category and locale as a DataSet with a table
        /// named "dsCategoryLocalization". A missing pair gives an empty table. The upsert in
        /// InsertUpdateCategoryLocalization updates an existing row for the pair instead of adding
        /// another. Exceptions reach the caller.
        /// </summary>
        public static DataSet GetCategoryLocalization(int CategoryID, string LocaleCode)
        {
            DataSet dsCategoryLocalization = new DataSet();
            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                "select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Localization where CategoryID=@CategoryID " +
                    "and LocaleCode=@LocaleCode"
                    , sqlCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                    using (SqlDataAdapter objDA = new SqlDataAdapter(objCmd))
                    {
                        objDA.Fill(dsCategoryLocalization, "dsCategoryLocalization");
                    }
                }
            }
            return dsCategoryLocalization;
        }

        /// <summary>
        /// Removes one locale's row; the base category and the other locales stay. A pair that does
        /// not exist matches nothing and is not an error.
        /// </summary>
        public static void DeleteCategoryLocalization(int CategoryID, string LocaleCode)
        {
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand("Delete from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Localization where CategoryID=@CategoryID and LocaleCode=@LocaleCode"
                    , objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Lists the locales a category is translated into. Each row joins the languages view, so
        /// it carries LocaleCode and a display text such as "German (de-DE)". A locale code missing
        /// from the view drops out of the result. The result is one table named
        /// "dsCategoryLocalizedLanguages".
        /// </summary>
        public static DataSet GetCategoryLocalizedLanguages(int CategoryID)
        {
            DataSet dsCategoryLocalizedLanguages = new DataSet();
            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                        "select cl.LocaleCode, l.Text + ' (' + l.CultureCode + ')' as Text from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Localization cl " +
                        "inner join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "vw_GARRATRA_News_Languages l on cl.LocaleCode = l.Code " +
                        "where CategoryID=@CategoryID", sqlCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                    using (SqlDataAdapter objDA = new SqlDataAdapter(objCmd))
                    {
                        objDA.Fill(dsCategoryLocalizedLanguages, "dsCategoryLocalizedLanguages");
                    }
                }
            }
            return dsCategoryLocalizedLanguages;
        }

        #endregion

        #region Menu categories Get with Filter And Count

        // MenuCategoriesWithFilterAndCount
        public static List<Category> CategoryMenuWithFilterAndCount(StoredProcedure_Parameters p_mc)
        {
            // Calls the counted menu procedure with the settings in p_mc and maps each row to a
            // Category with its count. Optional parameters are added only when they differ from
            // their default, so otherwise the procedure's own parameter defaults apply. Any
            // exception, from SQL or from a cast on a NULL column, is logged, and the list built
            // so far is returned.
            var result = new List<Category>();

            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd =
                        new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_MenuWithFilterAndCount",
                                       objCon))
                    {
                        objCmd.CommandType = CommandType.StoredProcedure;
                        // A timeout of 0 lets the command wait without limit, so a slow procedure
                        // holds the request rather than failing with a timeout.
                        objCmd.CommandTimeout = 0;
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = p_mc.PortalID;
                        objCmd.Parameters.Add("@UserID", SqlDbType.Int).Value = p_mc.UserID;
                        objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = p_mc.MenuModuleID;
                        objCmd.Parameters.Add("@DefaultTabID", SqlDbType.Int).Value = p_mc.DefaultTabID;
                        objCmd.Parameters.Add("@DefaultModuleID", SqlDbType.Int).Value = p_mc.DefaultModuleID;
                        // Only true is ever sent for this flag; false leaves the parameter out
                        // entirely.
                        if (p_mc.AdminOrSuperUser)
                        {
                            objCmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_mc.AdminOrSuperUser;
                        }

                        // article/event Count params
                        objCmd.Parameters.Add("@CountArticles", SqlDbType.Bit).Value = p_mc.CountArticles;
                        objCmd.Parameters.Add("@CountEvents", SqlDbType.Bit).Value = p_mc.CountEvents;
                        // Date-range parameters go only with event counting. FromDateTime needs
                        // CountEventsLimitByDays: with 30 days it sends FromDateTime and 30, and
                        // with null it falls back to AllEvents and sends no day count.
                        // OnlyPastEvents and any other value are sent unchanged.
                        if (p_mc.CountEvents)
                        {
                            if (p_mc.EventsDateRangeType == EventsDateRangeType.FromDateTime)
                            {
                                if (p_mc.CountEventsLimitByDays != null)
                                {
                                    objCmd.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = EventsDateRangeType.FromDateTime;
                                    objCmd.Parameters.Add("@DateTimeInDays", SqlDbType.Int).Value = (int)p_mc.CountEventsLimitByDays;
                                }
                                else
                                {
                                    objCmd.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = EventsDateRangeType.AllEvents;
                                }
                            }
                            else if (p_mc.EventsDateRangeType == EventsDateRangeType.OnlyPastEvents)
                            {
                                objCmd.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = EventsDateRangeType.OnlyPastEvents;
                            }
                            else
                            {
                                objCmd.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = p_mc.EventsDateRangeType;
                            }
                        }

                        // As with the admin flag, only a true social-instance flag is passed on.
                        if (p_mc.IsSocialInstance)
                        {
                            objCmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_mc.IsSocialInstance;
                        }
                        // Zero means no user filter. This id and the group id below use 0 as "not
                        // set", so a real id of 0 cannot be filtered on.
                        if (p_mc.FilterByDNNUserID != 0)
                        {
                            objCmd.Parameters.Add("@UserIDForFilter", SqlDbType.Int).Value = p_mc.FilterByDNNUserID;
                        }
                        if (p_mc.FilterByDNNGroupID != 0)
                { objCmd.Parameters.Add("@CommunityId", SqlDbType.Int).Value = p_mc.FilterByDNNGroupID; }

                        // Without a locale the procedure runs with its default @LocaleCode.
                        if (!string.IsNullOrEmpty(p_mc.LocaleCode))
                        {
                            objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_mc.LocaleCode;
                        }

                        // @AuthorCheck is sent, with the value false, only when not all authors
                        // are shown.
                        if (!p_mc.ShowAllAuthors)
                        { objCmd.Parameters.Add("@AuthorCheck", SqlDbType.Bit).Value = p_mc.ShowAllAuthors; }

                        // The All filter type and PermissionSetting.None are the defaults that are
                        // left out; any other value is sent as a tinyint.
                        if (p_mc.CategoryFilterType != CategoryFilterTypes.All)
                        {
                            objCmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_mc.CategoryFilterType;
                        }

                        if (p_mc.PermissionSettingsSource != PermissionSetting.None)
                        { objCmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.TinyInt).Value = p_mc.PermissionSettingsSource; }

                        // A permissions module id of 0 is treated as not set and left out.
                        if (p_mc.PermissionsModuleID != 0)
                        {
                            objCmd.Parameters.Add("@PermissionsModuleID", SqlDbType.Int).Value = p_mc.PermissionsModuleID;
                        }

                        // Only a true value of this flag is sent; false lets the procedure's
                        // default decide.
                        if (p_mc.HideUnlocalizedItems)
                        { objCmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_mc.HideUnlocalizedItems; }

                        if (p_mc.IsPortalSharing)
                        {
                            objCmd.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_mc.IsPortalSharing;
                        }

                        // SingleResult reads only the first result set the procedure returns.
                        using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // The direct casts need non-NULL int and bit columns. A NULL
                                    // in any of them throws InvalidCastException, which stops the
                                    // loop and reaches the catch with a partial list. String
                                    // columns go through ToString, which maps NULL to "". The
                                    // count comes from the ArticleCount column.
                                    result.Add(new Category
                                                   {
                                                       CategoryID = (int)reader["CategoryID"],
                                                       PortalID = (int)reader["PortalID"],
                                                       CategoryName = reader["CategoryName"].ToString(),
                                                       Position = (int)reader["Position"],
                                                       ParentCategoryID = (int)reader["ParentCategory"],
                                                       Level = ((int)reader["Level"]),
                                                       CategoryURL = reader["CategoryURL"].ToString(),
                                                       CategoryImage = reader["CategoryImage"].ToString(),
                                                       CategoryText = reader["CategoryText"].ToString(),
                                                       Show = (bool)reader["Show"],
                                                       NewsModuleID = (int)reader["NewsModuleID"],
                                                       TabID = (int)reader["DefaultTabID"],
                                                       Count = (int)reader["ArticleCount"]
                                                   });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(
                    ex, "sp_garratra_News_Category_MenuWithFilterAndCount", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        #endregion




        public static List<Category> CategoryMenuWithFilter_NoCount(StoredProcedure_Parameters p_mc)
        {
            // Uses the same mapping as the counted menu, but calls the _NoCount procedure with
            // fewer optional parameters: no event, social, user, group, author or hide-unlocalized
            // switches. Rows are still read with an ArticleCount column, so the procedure's result
            // must include one; a missing column throws IndexOutOfRangeException, which is logged
            // and yields the partial list.
            var result = new List<Category>();

            try
            {
                using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd =
                        new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_MenuWithFilter_NoCount",
                                       sqlCon))
                    {
                        objCmd.CommandType = CommandType.StoredProcedure;
                        // No command timeout, the same as in the counted menu.
                        objCmd.CommandTimeout = 0;
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = p_mc.PortalID;
                        objCmd.Parameters.Add("@UserID", SqlDbType.Int).Value = p_mc.UserID;
                        objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = p_mc.MenuModuleID;
                        objCmd.Parameters.Add("@DefaultTabID", SqlDbType.Int).Value = p_mc.DefaultTabID;
                        objCmd.Parameters.Add("@DefaultModuleID", SqlDbType.Int).Value = p_mc.DefaultModuleID;
                        // Only a true admin flag is sent, exactly as in the counted variant.
                        if (p_mc.AdminOrSuperUser)
                        {
                            objCmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_mc.AdminOrSuperUser;
                        }

                        if (!string.IsNullOrEmpty(p_mc.LocaleCode))
                        {
                            objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_mc.LocaleCode;
                        }

                        // The same default-omission rules as the counted menu apply to filter
                        // type, permission source and permissions module.
                        if (p_mc.CategoryFilterType != CategoryFilterTypes.All)
                        {
                            objCmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_mc.CategoryFilterType;
                        }

                        if (p_mc.PermissionSettingsSource != PermissionSetting.None)
                        { objCmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.TinyInt).Value = p_mc.PermissionSettingsSource; }

                        if (p_mc.PermissionsModuleID != 0)
                        {
                            objCmd.Parameters.Add("@PermissionsModuleID", SqlDbType.Int).Value = p_mc.PermissionsModuleID;
                        }

                        if (p_mc.IsPortalSharing)
                        {
                            objCmd.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_mc.IsPortalSharing;
                        }

                        using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // The mapping is identical to the counted menu, so the
                                    // Category objects from both methods carry the same fields.
                                    result.Add(new Category
                                                   {
                                                       CategoryID = (int)reader["CategoryID"],
                                                       PortalID = (int)reader["PortalID"],
                                                       CategoryName = reader["CategoryName"].ToString(),
                                                       Position = (int)reader["Position"],
                                                       ParentCategoryID = (int)reader["ParentCategory"],
                                                       Level = ((int)reader["Level"]),
                                                       CategoryURL = reader["CategoryURL"].ToString(),
                                                       CategoryImage = reader["CategoryImage"].ToString(),
                                                       CategoryText = reader["CategoryText"].ToString(),
                                                       Show = (bool)reader["Show"],
                                                       NewsModuleID = (int)reader["NewsModuleID"],
                                                       TabID = (int)reader["DefaultTabID"],
                                                       Count = (int)reader["ArticleCount"]
                                                   });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under the same label as the counted procedure, so the log entry alone
                // does not show which of the two failed.
                DataAccess.LogException(
                    ex, "sp_garratra_News_Category_MenuWithFilterAndCount", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        #region Get news category and others finctions

        /// <summary>
        /// Returns the module's menu image settings when the category exists, or null when the
        /// category or the module's settings row is missing. The ON (1=1) join pairs the category
        /// with every settings row of the module, and SingleRow reads only the first. Both Width
        /// and Height come from the one max-width-or-height value, so a setting of 120 gives a 120
        /// by 120 box. Exceptions reach the caller.
        /// </summary>
        public static CategoryImage GetCategoryMenuImageInfo(int CategoryID, int ModuleID)
        {
            CategoryImage categoryImage = null;
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                "select MenuImageMaxWidthOrHeight,MenuImageResizing FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category " +
                "INNER JOIN (SELECT CategoryMenuImageWidthOrHeight AS MenuImageMaxWidthOrHeight,CategoryMenuImageResizing AS MenuImageResizing FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Settings WHERE ModuleID=@ModuleID) AS s ON (1=1) " +
                "WHERE CategoryID=@CategoryID"
                , objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                    // SingleRow lets the provider stop after one row; only the first pairing is
                    // used.
                    using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.HasRows)
                        {
                            categoryImage = new CategoryImage();
                            reader.Read();
                            // Convert.ToInt32 on a NULL setting throws InvalidCastException from
                            // DBNull.
                            categoryImage.Width = System.Convert.ToInt32(reader["MenuImageMaxWidthOrHeight"]);
                            categoryImage.Height = System.Convert.ToInt32(reader["MenuImageMaxWidthOrHeight"]);
                            categoryImage.Resizing = reader["MenuImageResizing"].ToString();
                        }
                    }

                }
            }
            return categoryImage;
        }

        /// <summary>
        /// Select category info by ID for update
        /// </summary>
        public static Category GetCategory(int portalId, int categoryId)
        {
            // Stays null both when no row matches and when the query throws; in the second case
            // the catch logs first.
            Category category = null;
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd = new SqlCommand("select * from " + owner_qualifier + "garratra_News_Category " +
                              "where PortalID=@PortalID and CategoryID=@CategoryID"
                              , objCon))
                    {
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;

                        // The portal filter means an id from another portal returns null here.
                        using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                category = new Category();
                                category.CategoryID = (int)reader["CategoryID"];
                                category.PortalID = (int)reader["PortalID"];
                                category.CategoryName = reader["CategoryName"].ToString();
                                category.Position = (int)reader["Position"];
                                category.ParentCategoryID = (int)reader["ParentCategory"];
                                category.Level = (int)reader["Level"];
                                category.CategoryURL = reader["CategoryURL"].ToString();
                                category.CategoryImage = reader["CategoryImage"].ToString();
                                // CategoryText is returned as stored, without HTML decoding. Show
                                // and Count are not set by this method.
                                category.CategoryText = reader["CategoryText"].ToString();
                                // NULL columns read through ToString become empty strings, so an
                                // unset Color comes back as "".
                                category.Color = reader["Color"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "GetCategory", 1, PortalController.GetCurrentPortalSettings());
            }
            return category;
        }

        /// <summary>
        /// Loads one category, localized when LocaleCode is given. The localized query takes name
        /// and text from the locale row and everything else from the base row. It uses the locale
        /// URL only when that URL is non-empty and otherwise falls back to the base URL. The inner
        /// join makes the method return null for a category without that locale. There is no portal
        /// filter here. Exceptions are logged and give null.
        /// </summary>
        public static Category GetCategory(int CategoryID, string LocaleCode)
        {
            Category Category = null;
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            string query = string.Empty;
            if (string.IsNullOrEmpty(LocaleCode))
            {
                query = "select * from " + owner_qualifier + "garratra_News_Category" +
                        " where CategoryID=@CategoryID";
            }
            else
            {
                query = "select c.CategoryID, c.PortalID, l.CategoryName, c.Position, c.ParentCategory, c.Level, " +
                            "case when ((l.CategoryURL = '') or (l.CategoryURL is null)) then c.CategoryURL else l.CategoryURL end as CategoryURL, " +
                            "c.CategoryImage, l.CategoryText, c.Color " +
                        "from " + owner_qualifier + "garratra_News_Category c " +
                        "inner join " + owner_qualifier + "garratra_News_Category_Localization l on c.CategoryID = l.CategoryID " +
                        "where c.CategoryID=@CategoryID and l.LocaleCode=@LocaleCode";
            }

            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd = new SqlCommand(query, objCon))
                    {
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                        if (!string.IsNullOrEmpty(LocaleCode))
                        {
                            objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                        }

                        // SingleRow is enough, since CategoryID and LocaleCode pick at most one
                        // pairing in the join.
                        using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                Category = new Category();
                                Category.CategoryID = (int)reader["CategoryID"];
                                Category.PortalID = (int)reader["PortalID"];
                                Category.CategoryName = reader["CategoryName"].ToString();
                                Category.Position = (int)reader["Position"];
                                Category.ParentCategoryID = (int)reader["ParentCategory"];
                                Category.Level = (int)reader["Level"];
                                Category.CategoryURL = reader["CategoryURL"].ToString();
                                Category.CategoryImage = reader["CategoryImage"].ToString();
                                Category.CategoryText = reader["CategoryText"].ToString();
                                Category.Color = reader["Color"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "GetCategory", 1, PortalController.GetCurrentPortalSettings());
            }
            return Category;
        }

        /// <summary>
        /// Returns the category and all of its descendants as full Category objects, in the order
        /// the database returns them, not in tree order. The same recursive CTE as the delete and
        /// count methods is used, with the seed row filtered by portal. Exceptions are logged, and
        /// the rows read so far are returned.
        /// </summary>
        public static List<Category> GetCategoryAndAllChildCategories(int portalId, int categoryId)
        {
            var result = new List<Category>();

            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd = new SqlCommand(
                    "DECLARE @ChildeCategories TABLE (CategoryID int); " +

                    "WITH ChildeCategories(CategoryID,ParentCategory)  as ( " +
                    "select CategoryID,ParentCategory from " + owner_qualifier + "garratra_News_Category " +
                    "where PortalId=@PortalID and CategoryID=@CategoryID " +
                    "UNION ALL " +
                    "SELECT t.CategoryID,t.ParentCategory FROM " + owner_qualifier + "garratra_News_Category t " +
                    "  INNER JOIN ChildeCategories st ON t.ParentCategory = st.CategoryID " +
                    ") " +
                    "INSERT INTO @ChildeCategories SELECT CategoryID from ChildeCategories; " +

                    "select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category where CategoryID in (select CategoryID from @ChildeCategories)"

                   , objCon))
                    {
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;

                        using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    Category category = new Category();
                                    category.CategoryID = (int)reader["CategoryID"];
                                    // PortalID is set from the argument rather than read from the
                                    // row. A descendant stored under another portal is still
                                    // reported with this portal id.
                                    category.PortalID = portalId;
                                    category.CategoryName = System.Convert.ToString(reader["CategoryName"]);
                                    category.Position = (int)reader["Position"];
                                    category.ParentCategoryID = (int)reader["ParentCategory"];
                                    category.Level = (int)reader["Level"];
                                    category.CategoryURL = System.Convert.ToString(reader["CategoryURL"]);
                                    category.CategoryImage = System.Convert.ToString(reader["CategoryImage"]);
                                    category.CategoryText = System.Convert.ToString(reader["CategoryText"]);
                                    category.Color = System.Convert.ToString(reader["Color"]);
                                    // Show is forced to true for every returned category.
                                    category.Show = true;

                                    result.Add(category);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "GetCategoryAndChilds", 1, PortalController.GetCurrentPortalSettings());
            }
            return result;
        }

        /// <summary>
        /// Returns all categories of a portal, unordered, each with Show set to true. Exceptions
        /// are logged, and the rows read so far are returned.
        /// </summary>
        public static List<Category> GetCategories(int portalId)
        {
            var result = new List<Category>();
            try
            {
                using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd = new SqlCommand(
                          "SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category " +
                          "WHERE PortalID = @PortalID "
                          , sqlCon))
                    {
                        objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;

                        using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    Category category = new Category();
                                    category.CategoryID = (int)reader["CategoryID"];
                                    // The portal id comes from the argument; the WHERE clause
                                    // makes it equal to the row's value.
                                    category.PortalID = portalId;
                                    category.CategoryName = System.Convert.ToString(reader["CategoryName"]);
                                    category.Position = (int)reader["Position"];
                                    category.ParentCategoryID = (int)reader["ParentCategory"];
                                    category.Level = (int)reader["Level"];
                                    category.CategoryURL = System.Convert.ToString(reader["CategoryURL"]);
                                    category.CategoryImage = System.Convert.ToString(reader["CategoryImage"]);
                                    category.CategoryText = System.Convert.ToString(reader["CategoryText"]);
                                    category.Color = System.Convert.ToString(reader["Color"]);
                                    category.Show = true;

                                    result.Add(category);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "GetCategories", 1, PortalController.GetCurrentPortalSettings());
            }
            return result;
        }

        /// <summary>
        /// An empty locale delegates to the base overload. Otherwise the inner join keeps only
        /// categories that have this locale. Only id, name, position, parent, level and Show are
        /// filled; PortalID, URL, image, text and color are not set, although the query selects
        /// them. Unlike the base overload, exceptions reach the caller here.
        /// </summary>
        public static List<Category> GetCategories(int portalId, string localeCode)
        {
            if (string.IsNullOrEmpty(localeCode))
            {
                return GetCategories(portalId);
            }

            var result = new List<Category>();
            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                      "select c.CategoryID, c.PortalID, l.CategoryName, c.Position, c.ParentCategory, c.Level, " +
                            "case when ((l.CategoryURL = '') or (l.CategoryURL is null)) then c.CategoryURL else l.CategoryURL end as CategoryURL, " +
                            "c.CategoryImage, l.CategoryText, c.Color " +
                        "from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category c " +
                        "inner join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Localization l on c.CategoryID = l.CategoryID " +
                        "where c.PortalID = @PortalID and l.LocaleCode=@LocaleCode", sqlCon))
                {
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                    using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                Category category = new Category();
                                category.CategoryID = (int)reader["CategoryID"];
                                // This name is the localized one from the locale row, not the base
                                // category name.
                                category.CategoryName = reader["CategoryName"].ToString();
                                category.Position = (int)reader["Position"];
                                category.ParentCategoryID = (int)reader["ParentCategory"];
                                category.Level = (int)reader["Level"];
                                category.Show = true;

                                result.Add(category);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps all locale rows of a category to CategoryLocalization objects; NULL text and URL
        /// become "". Unlike GetCategoryLocales, the text is not HTML-decoded and the URL is not
        /// sorted into link kinds. Exceptions reach the caller.
        /// </summary>
        public static List<CategoryLocalization> GetCategoryLocalizations(int categoryId)
        {
            List<CategoryLocalization> categories = new List<CategoryLocalization>();
            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand("select * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Localization " +
                    "where CategoryID = @CategoryID", sqlCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;
                    using (SqlDataReader objDR = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (objDR.HasRows)
                        {
                            while (objDR.Read())
                            {
                                CategoryLocalization category = new CategoryLocalization();
                                category.CategoryID = (int)objDR["CategoryID"];
                                category.LocaleCode = objDR["LocaleCode"].ToString();
                                category.LocaleString = objDR["LocaleString"].ToString();
                                category.CategoryName = objDR["CategoryName"].ToString();
                                category.CategoryText = objDR["CategoryText"].ToString();
                                category.CategoryURL = objDR["CategoryURL"].ToString();
                                categories.Add(category);
                            }
                        }
                    }
                }
            }
            return categories;
        }

        #endregion

        #region Move category position

        /// <summary>
        /// Sets the level of one row only. The descendants' levels are not changed by this call,
        /// and neither are parent and position.
        /// </summary>
        public static void UpdateNewsCatLevel(int CategoryID, int Level)
        {
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand("update " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category set [Level]=@Level where CategoryID=@CategoryID", objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@Level", SqlDbType.Int).Value = Level;
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets level and parent together in one statement, so the row never holds one without the
        /// other. Position and descendants do not change.
        /// </summary>
        public static void UpdateNewsCatParentLevel(int CategoryID, int Level, int ParentCategory)
        {
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand("update " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category set [Level]=@Level,[ParentCategory]=@ParentCategory where CategoryID=@CategoryID", objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@Level", SqlDbType.Int).Value = Level;
                    objCmd.Parameters.Add("@ParentCategory", SqlDbType.Int).Value = ParentCategory;
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Changes only the parent. The stored level stays as it was, whatever the new parent's
        /// depth.
        /// </summary>
        public static void UpdateNewsCategoryParent(int CategoryID, int ParentCategory)
        {
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand("update " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category set [ParentCategory]=@ParentCategory where CategoryID=@CategoryID", objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@ParentCategory", SqlDbType.Int).Value = ParentCategory;
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the position as given. Siblings are not renumbered, so two categories can end up
        /// with the same position.
        /// </summary>
        public static void UpdateCategoryPosition(int CategoryID, int Position)
        {
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                      "UPDATE " + owner_qualifier + "garratra_News_Category " +
                      "SET Position = @Position " +
                      "WHERE CategoryID = @CategoryID"
                      , objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.Parameters.Add("@Position", SqlDbType.Int).Value = Position;
                    objCmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Update category image

        /// <summary>
        /// Stores the image path as given. Unlike AddCategory, an empty string is stored as empty
        /// rather than NULL. A null value counts as a parameter that was not supplied, so the
        /// command throws. Exceptions reach the caller.
        /// </summary>
        public static void UpdateCategoryImage(int categoryId, string categoryImage)
        {
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand("update " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category set CategoryImage = @CategoryImage where CategoryID = @CategoryID"
                    , objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;
                    objCmd.Parameters.Add("@CategoryImage", SqlDbType.NVarChar, 1500).Value = categoryImage;
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes rows from the images table by CategoryID. The category's own CategoryImage
        /// column is left unchanged.
        /// </summary>
        public static void DeleteCategoryImages(int CategoryID)
        {
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand("Delete from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Images where CategoryID=@CategoryID"
                    , objCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    objCmd.ExecuteNonQuery();

                }
            }
        }

        /// <summary>
        /// Returns at once for an empty locale. It only updates an existing locale row; when none
        /// exists, nothing is inserted and nothing signals it. An empty URL is stored as NULL,
        /// which the localized queries read as "use the base URL". Errors are logged and swallowed.
        /// </summary>
        public static void UpdateCategoryLocalizationCategoryUrl(int categoryId, string localeCode, string categoryUrl)
        {
            if (string.IsNullOrEmpty(localeCode))
            {
                return;
            }

            try
            {
                using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCmd = new SqlCommand("update " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category_Localization " +
                        "set CategoryURL=@CategoryURL where CategoryID=@CategoryID and LocaleCode=@LocaleCode", objCon))
                    {
                        objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;
                        objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                        // NULL, not an empty string, is what the CASE in the localized readers
                        // falls back on; those readers test for both.
                        objCmd.Parameters.Add("@CategoryURL", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(categoryUrl) ? (object)DBNull.Value : categoryUrl;

                        objCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "UpdateCategoryLocalizationCategoryUrl", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        #endregion

        #region Get news category

        /// <summary>
        /// Returns the direct children of a parent in one portal as CategoryShort objects,
        /// unordered. A parent of 0 returns the portal's root categories. Exceptions reach the
        /// caller.
        /// </summary>
        public static List<CategoryShort> GetNewsCategoriesByParent(int PortalID, int ParentCategory)
        {
            List<CategoryShort> categories = new List<CategoryShort>();
            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                        "select * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category " +
                        "WHERE PortalID = @PortalID and ParentCategory = @ParentCategory", objCon))
                {
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    objCmd.Parameters.Add("@ParentCategory", SqlDbType.Int).Value = ParentCategory;
                    using (SqlDataReader objDR = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (objDR.HasRows)
                        {
                            while (objDR.Read())
                            {
                                CategoryShort objInfo = new CategoryShort();

                                objInfo.CategoryID = (int)objDR["CategoryID"];
                                objInfo.PortalID = (int)objDR["PortalID"];
                                objInfo.CategoryName = objDR["CategoryName"].ToString();
                                objInfo.ParentCategoryID = (int)objDR["ParentCategory"];
                                objInfo.Level = (int)objDR["Level"];
                                categories.Add(objInfo);
                            }
                        }
                    }
                }
            }
            return categories;
        }

        public static List<CategoryShort> GetCategoriesByPortals(string PortalIDs)
        {
            List<CategoryShort> categories = new List<CategoryShort>();

            List<string> portalIdParameters = new List<string>();
            List<int> portalIdValues = new List<int>();
            if (!string.IsNullOrEmpty(PortalIDs))
            {
                foreach (string portalIdText in PortalIDs.Split(','))
                {
                    int portalId;
                    // Each piece is trimmed before parsing, so spaces around commas are allowed;
                    // text that does not parse is dropped silently.
                    if (int.TryParse(portalIdText.Trim(), out portalId))
                    {
                        // The name uses the count of values kept so far, so the numbering has no
                        // gaps when entries are skipped.
                        portalIdParameters.Add("@PortalID" + portalIdValues.Count);
                        portalIdValues.Add(portalId);
                    }
                }
            }
            // Null, empty, or no valid id produces "IN (NULL)", which matches no row, so the
            // method returns an empty list.
            string portalIdList = portalIdParameters.Count > 0 ? string.Join(",", portalIdParameters) : "NULL";

            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                        "select * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category " +
                        "WHERE PortalID in (" + portalIdList + ")", objCon))
                {
                    // Each parameter name is paired with its value by index; both lists were
                    // filled together, so they have the same length.
                    for (int i = 0; i < portalIdValues.Count; i++)
                    {
                        objCmd.Parameters.Add(portalIdParameters[i], SqlDbType.Int).Value = portalIdValues[i];
                    }

                    using (SqlDataReader objDR = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (objDR.HasRows)
                        {
                            while (objDR.Read())
                            {
                                CategoryShort objInfo = new CategoryShort();
                                objInfo.CategoryID = (int)objDR["CategoryID"];
                                objInfo.PortalID = (int)objDR["PortalID"];
                                objInfo.CategoryName = objDR["CategoryName"].ToString();
                                objInfo.ParentCategoryID = (int)objDR["ParentCategory"];
                                objInfo.Level = (int)objDR["Level"];
                                categories.Add(objInfo);
                            }
                        }
                    }
                }
            }
            return categories;
        }

        /// <summary>
        /// Returns every category of one portal as CategoryShort objects, unordered. Exceptions
        /// reach the caller.
        /// </summary>
        public static List<CategoryShort> GetCategoriesByPortal(int PortalID)
        {
            List<CategoryShort> categories = new List<CategoryShort>();

            using (SqlConnection objCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                        "select * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_Category " +
                        "WHERE PortalID = @PortalID", objCon))
                {
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    using (SqlDataReader objDR = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (objDR.HasRows)
                        {
                            while (objDR.Read())
                            {
                                CategoryShort objInfo = new CategoryShort();

                                objInfo.CategoryID = (int)objDR["CategoryID"];
                                objInfo.PortalID = (int)objDR["PortalID"];
                                objInfo.CategoryName = objDR["CategoryName"].ToString();
                                objInfo.ParentCategoryID = (int)objDR["ParentCategory"];
                                objInfo.Level = (int)objDR["Level"];
                                categories.Add(objInfo);
                            }
                        }
                    }
                }
            }
            return categories;
        }

        #endregion

        #region CatergoriesWithCache - DotNetNuke Use

        /// <summary>
        /// Get catalog categories by parent category
        /// </summary>
        public static List<CatalogCategory> GetCategories(int PortalID, int ModuleID, int ParentCategory, string LocaleCode)
        {
            List<CatalogCategory> catalogCategories;

            // For portal 0, module 412, parent 0 and no locale the key is
            // "garratra-dnn-categories0_412_0_". Each module, parent and locale is cached
            // separately, even though the query itself does not filter by module.
            var cachekey = "garratra-dnn-categories" + PortalID + "_" + ModuleID + "_" + ParentCategory + "_" + LocaleCode;

            // The as-cast gives null both on a miss and when the key holds some other type; either
            // case queries again.
            catalogCategories = DotNetNuke.Common.Utilities.DataCache.GetCache(cachekey) as List<CatalogCategory>;

            // An empty list is not null, so a cached empty result is served without a query,
            // unlike GetCategoryName's empty string.
            if (catalogCategories != null)
            {
                return catalogCategories;
            }

            catalogCategories = new List<CatalogCategory>();
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            string query = string.Empty;
            if (string.IsNullOrEmpty(LocaleCode))
            {
                // Children are sorted by Position. The localized version uses an inner join, so
                // children without that locale are left out.
                query = "select * from " + owner_qualifier + "garratra_News_Category c " +
                        "where PortalID=@PortalID and ParentCategory=@ParentCategory order by Position";
            }
            else
            {
                query = "select c.CategoryID, c.PortalID, l.CategoryName, c.Position, c.ParentCategory, c.Level, " +
                            "case when ((l.CategoryURL = '') or (l.CategoryURL is null)) then c.CategoryURL else l.CategoryURL end as CategoryURL, " +
                            "c.CategoryImage, l.CategoryText from " + owner_qualifier + "garratra_News_Category c inner join " + owner_qualifier + "garratra_News_Category_Localization l " +
                            "on c.CategoryID = l.CategoryID where c.PortalID=@PortalID and c.ParentCategory=@ParentCategory and l.LocaleCode=@LocaleCode order by Position";
            }

            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(query, sqlCon))
                {
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    objCmd.Parameters.Add("@ParentCategory", SqlDbType.Int).Value = ParentCategory;
                    if (!string.IsNullOrEmpty(LocaleCode))
                    {
                        objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                    }

                    // A missing or NULL int column throws InvalidCastException, and the exception
                    // reaches the caller before anything is cached.
                    using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                catalogCategories.Add(new CatalogCategory(
                                    (int)reader["CategoryID"], (int)reader["PortalID"], reader["CategoryName"].ToString(),
                                    (int)reader["Level"], reader["CategoryURL"].ToString(),
                    reader["CategoryImage"].ToString(), reader["CategoryText"].ToString()));
                            }
                        }
                    }
                }
            }
            // Only a completed database read writes the cache. An exception earlier leaves the key
            // empty, so the next call tries again.
            edsCacheManager.SetCache(cachekey, catalogCategories);

            return catalogCategories;
        }

        /// <summary>
        /// Retrieve inforamtion about a category
        /// </summary>
        /// <param name="CategoryID">Category ID</param>
        /// <param name="LocaleCode">Locale Code</param>
        /// <returns>Information object about a category</returns>
        public static CatalogCategory GetNewsCategory(int CategoryID, string LocaleCode)
        {
            // Stays null when no row matches, including for a category without the requested
            // locale, because of the inner join.
            CatalogCategory objCatalogCategory = null;

            string query = string.Empty;
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            if (string.IsNullOrEmpty(LocaleCode))
            {
                query = "select * from " + owner_qualifier + "garratra_News_Category" +
                        " where CategoryID=@CategoryID";
            }
            else
            {
                query = "select c.CategoryID, c.PortalID, l.CategoryName, c.Position, c.ParentCategory, c.Level, " +
                            "case when ((l.CategoryURL = '') or (l.CategoryURL is null)) then c.CategoryURL else l.CategoryURL end as CategoryURL, " +
                            "c.CategoryImage, l.CategoryText " +
                        "from " + owner_qualifier + "garratra_News_Category c " +
                        "inner join " + owner_qualifier + "garratra_News_Category_Localization l on c.CategoryID = l.CategoryID " +
                        "where c.CategoryID=@CategoryID and l.LocaleCode=@LocaleCode";
            }

            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(query, sqlCon))
                {
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    if (!string.IsNullOrEmpty(LocaleCode))
                    {
                        objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                    }

                    using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            // Each row replaces the previous object, so if more than one row comes
                            // back, the last one wins.
                            while (reader.Read())
                            {
                                objCatalogCategory = new CatalogCategory(
                                    (int)reader["CategoryID"], (int)reader["PortalID"], reader["CategoryName"].ToString(),
                                    (int)reader["Level"], reader["CategoryURL"].ToString(),
                    reader["CategoryImage"].ToString(), reader["CategoryText"].ToString());
                            }
                        }
                    }
                }
            }

            return objCatalogCategory;
        }

        /// <summary>
        /// Get (or start to fill) ordered dictionary for Bread Crumb
        /// </summary>
        public static OrderedDictionary GetCategoriesForBreadCrumb(int PortalID, int ModuleID, int CategoryID, string LocaleCode)
        {
            // The recursive CTE joins C2.ParentCategory to BC.CategoryID, so it walks down from
            // the given category through its descendants. Keys are CategoryID ints and values are
            // names. OrderedDictionary keeps entries in the order they are read. A category
            // outside the portal gives an empty dictionary. Exceptions reach the caller.
            OrderedDictionary breadCrumb = new OrderedDictionary();

            string query = string.Empty;
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // By default SQL Server stops a recursive CTE after 100 levels with an error, so a
            // ParentCategory cycle makes this query throw rather than loop.
            if (string.IsNullOrEmpty(LocaleCode))
            {
                query = "WITH BreadCrumb AS (" +
                        "select * from " + owner_qualifier + "garratra_News_Category" +
                        " WHERE PortalID = @PortalID AND CategoryID = @CategoryID" +
                        " UNION ALL" +
                        " SELECT C2.* FROM " + owner_qualifier + "garratra_News_Category AS C2 INNER JOIN BreadCrumb AS BC ON C2.ParentCategory = BC.CategoryID" +
                        ") SELECT * FROM BreadCrumb";
            }
            else
            {
                // The localized variant joins the CTE result to the locale rows, so categories
                // without the locale are left out and their descendants still appear. The join
                // does not promise the CTE's order.
                query = "WITH BreadCrumb AS (" +
                        "select * from " + owner_qualifier + "garratra_News_Category" +
                         " WHERE PortalID = @PortalID AND CategoryID = @CategoryID" +
                        " UNION ALL" +
                        " SELECT C2.* FROM " + owner_qualifier + "garratra_News_Category AS C2 INNER JOIN BreadCrumb AS BC ON C2.ParentCategory = BC.CategoryID" +
                        ") " +
                        "select c.CategoryID, c.PortalID, l.CategoryName, c.Position, c.ParentCategory, c.Level, " +
                            "case when ((l.CategoryURL = '') or (l.CategoryURL is null)) then c.CategoryURL else l.CategoryURL end as CategoryURL, " +
                            "c.CategoryImage, l.CategoryText from BreadCrumb c " +
                        "inner join " + owner_qualifier + "garratra_News_Category_Localization l on c.CategoryID = l.CategoryID " +
                        " where l.LocaleCode=@LocaleCode";
            }

            using (SqlConnection sqlCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCmd = new SqlCommand(
                query
                , sqlCon))
                {
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // The query text never uses @ModuleID; the module id changes nothing in the
                    // result.
                    objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    if (!string.IsNullOrEmpty(LocaleCode))
                    {
                        objCmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                    }

                    using (SqlDataReader reader = objCmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // OrderedDictionary.Add throws ArgumentException on a repeated
                                // key, so two rows with the same CategoryID would stop the read.
                                breadCrumb.Add((int)reader["CategoryID"], reader["CategoryName"].ToString());
                            }
                        }
                    }
                }
            }

            return breadCrumb;
        }

        #endregion
    }
}
