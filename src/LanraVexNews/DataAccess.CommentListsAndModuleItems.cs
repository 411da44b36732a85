/*
 * Reads and writes the comment, category, author and group data of a news module through ADO.NET,
 * one short-lived connection per call from QuasaRiaConnectionManager. Each query is built as text,
 * with the owner and qualifier prefix placed before every table name, while the values it filters
 * on are passed as typed SQL parameters. The three comment readers page their results in two
 * steps: first they number the matching comment ids, newest first, in an IDENTITY table variable,
 * then they select only the numbered range. The other methods read, add or clear rows in the link
 * tables that tie a module or portal to categories, authors and groups. Only InsertModuleCategory
 * and GetCategoriesToDisplayAutoAdd catch exceptions, which they log; every other method lets
 * database errors reach its caller.
 */
namespace EvriRen.Modules.LanraVexNews
{

    using DotNetNuke.Entities.Portals;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;

    public static partial class DataAccess
    {
        /// <summary>
        /// Pages through comments from one portal, or from several when portalIds holds a comma
        /// list, optionally narrowed to a category and an approval state. Rows come back newest
        /// first. The dataset table is named QuasaRia_ArticleComments.
        /// </summary>
        public static DataSet GetAllComments(int portalId, string portalIds, int maximumRows, int startRowIndex, int categoryId, int approved)
        {
            // The prefix is joined into the SQL text, not passed as a parameter, so it shapes
            // every table name in both statements of the batch.
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();

            // The approved argument chooses the filter: -1 adds none, 1 keeps only approved
            // comments, and 2 keeps comments whose Approved value is 0 or null. Any other value
            // also adds no filter, so it behaves like -1.
            string approvalFilter = "";
            if (approved != -1)
            {
                if (approved == 1)
                {
                    approvalFilter = "AND c.Approved = 1 ";
                }
                else if (approved == 2)
                {
                    approvalFilter = "AND (c.Approved = 0 or c.Approved is null) ";
                }
            }

            // The using block disposes the connection when the method leaves; the command is
            // disposed separately in the finally below.
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                // One batch runs two statements. The INSERT numbers the matching comment ids from
                // 1 upward in CreatedDate DESC order, and the final SELECT joins that table
                // variable back to comments and articles to return only the requested range, with
                // nulls replaced. This query has no WHERE keyword: the approval, category and
                // portal conditions begin with AND and so join the ON clause of the inner join to
                // Modules, where they drop rows just as a WHERE would. The category join and its
                // condition are only added when categoryId is not -1.
                SqlCommand cmd = new SqlCommand(
                    @"DECLARE @TempItems TABLE (
                        ID int IDENTITY,
                        CommentID int
                    )
        
                    INSERT INTO @TempItems (CommentID) " +
                            @"SELECT c.CommentID FROM " + ownerAndQualifier + "QuasaRia_ArticleComments c " +
                            "INNER JOIN " + ownerAndQualifier + "QuasaRia_Articles a " +
                            "ON c.ArticleId = a.ArticleId " +
                            (categoryId != -1 ? "INNER JOIN " + ownerAndQualifier + "QuasaRia_ArticleCategories ac ON a.ArticleID=ac.ArticleId " : "") +
                            "INNER JOIN " + ownerAndQualifier + "Modules m ON a.ModuleId = m.ModuleId " +
                            approvalFilter +
                            (categoryId != -1 ? "AND ac.CategoryId = @CategoryID " : "") +
                            (string.IsNullOrEmpty(portalIds) ? "AND a.PortalId = @PortalId " : "AND a.PortalId in (" + ToSafeIdList(portalIds) + ") ") + 
                            "AND m.IsDeleted = 'False' ORDER BY c.CreatedDate DESC " +


                @"SELECT  'CommentID' =
		                CASE WHEN c.CommentID IS NULL THEN -1
		                ELSE c.CommentID END,
                'AuthorUserId' =
		                CASE WHEN a.AuthorUserId IS NULL THEN -1
		                ELSE a.AuthorUserId END,
                'ArticleID' =
		                CASE WHEN c.ArticleID IS NULL THEN -1
		                ELSE c.ArticleID END,
                'IPAddress' =
		                CASE WHEN c.IPAddress IS NULL THEN 'Unknown'
		                ELSE c.IPAddress END,
                'CreatedByUserID' =
		                CASE WHEN c.CreatedByUserID IS NULL THEN -1
		                ELSE c.CreatedByUserID END,
 	            'CreatedDate' =
		                CASE WHEN c.CreatedDate IS NULL THEN GetDate()
		                ELSE c.CreatedDate END,
	            'LastModifiedByUserID' =
		                CASE WHEN c.LastModifiedByUserID IS NULL THEN -1
		                ELSE c.LastModifiedByUserID END,
	            'LastModifiedDate' =
		                CASE WHEN c.LastModifiedDate IS NULL THEN GetDate()
		                ELSE c.LastModifiedDate END, 
	            'AttachmentFilename' =  c.AttachmentFilename,
                'Comment' =
		                CASE WHEN c.Comment  IS NULL THEN ''
		                ELSE c.Comment END,
                'AuthorDisplayName' =
		                CASE WHEN c.AuthorDisplayName IS NULL THEN 'N/A'
		                ELSE c.AuthorDisplayName END,
                'AuthorEmail' =
		                CASE WHEN c.AuthorEmail IS NULL THEN 'N/A'
		                ELSE c.AuthorEmail END,
                'AuthorWebSite' =
		                CASE WHEN c.AuthorWebSite  IS NULL THEN 'N/A'
		                ELSE c.AuthorWebSite END,
                 'IsActive' =
		                CASE WHEN c.IsActive  IS NULL THEN 0
		                ELSE c.IsActive END,
			    'Approved' =
		                CASE WHEN c.Approved IS NULL THEN 0
		                ELSE c.Approved END,
                'Title' =
		                CASE WHEN a.Title  IS NULL THEN 'N/A'
		                ELSE a.Title END,
			    'PostedBy' =
		                CASE WHEN a.PostedBy  IS NULL THEN 'N/A'
		                ELSE a.PostedBy END 

                FROM " + ownerAndQualifier + "QuasaRia_ArticleComments c " +
            "INNER JOIN " + ownerAndQualifier + "QuasaRia_Articles a " +
            "ON c.ArticleID = a.ArticleID " +
            "INNER JOIN @TempItems t " +
            "ON c.CommentID = t.CommentID " +
            "WHERE t.ID >= @Lower " +
            "AND t.ID <= @Upper ORDER BY t.ID", conn);

                try
                {
                    // Always bound. When categoryId is -1 the SQL never refers to @CategoryID, so
                    // the value goes unused.
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;
                    // The range covers table-variable ids startRowIndex + 1 through startRowIndex
                    // + maximumRows, inclusive. For example, startRowIndex 20 and maximumRows 10
                    // give @Lower 21 and @Upper 30, which is the third page of ten. A start past
                    // the last numbered row gives an empty table.
                    cmd.Parameters.Add("@Upper", SqlDbType.Int).Value = startRowIndex + maximumRows;
                    cmd.Parameters.Add("@Lower", SqlDbType.Int).Value = startRowIndex + 1;
                    // Binding @PortalID is only needed when the query uses the single-portal
                    // condition; with a portal list, the ids are written into the IN clause as
                    // text.
                    if (string.IsNullOrEmpty(portalIds))
                    {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    }
 
                    using (SqlDataAdapter sqlDA = new SqlDataAdapter(cmd))
                    {
                        // The DECLARE and INSERT statements return no rows, so the final SELECT
                        // fills the only table, which gets this name.
                        sqlDA.Fill(ds, "QuasaRia_ArticleComments");
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
            }

            // The dataset is returned even when the page is empty, and the table then has its
            // columns but no rows.
            return ds;

        }




        /// <summary>
        /// Pages through the comments of one article, newest first, using the same numbered table
        /// variable and range as GetAllComments. The rows carry every column of
        /// QuasaRia_ArticleComments, with no null substitution, plus the ID and CommentID columns of
        /// the table variable.
        /// </summary>
        public static DataSet GetCommentsByArticleID(int ArticleID, int maximumRows, int startRowIndex)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                // The numbering takes in every comment of the article, with no approval, portal or
                // module filter, unlike GetAllComments.
                SqlCommand cmd = new SqlCommand(
                    @"DECLARE @Comments TABLE (
                        ID int IDENTITY,
                        CommentID int
                    )
        
                    INSERT INTO @Comments (CommentId) " +
                            @"SELECT CommentID FROM " + ownerAndQualifier + "QuasaRia_ArticleComments " +
                            "WHERE ArticleID = @ArticleID " +
                            "ORDER BY CreatedDate DESC " +


                            @"SELECT * FROM " +
                            ownerAndQualifier + "QuasaRia_ArticleComments c " +
                            "INNER JOIN @Comments t " +
                            "ON c.CommentId = t.CommentId " +
                            "WHERE t.ID >= @Lower " +
                            "AND t.ID <= @Upper " +
                            "ORDER BY t.ID", conn);

                try
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // The same inclusive range arithmetic as GetAllComments: startRowIndex 0 and
                    // maximumRows 5 give rows 1 to 5.
                    cmd.Parameters.Add("@Upper", SqlDbType.Int).Value = startRowIndex + maximumRows;
                    cmd.Parameters.Add("@Lower", SqlDbType.Int).Value = startRowIndex + 1;

                    using (SqlDataAdapter sqlDA = new SqlDataAdapter(cmd))
                    {
                        // SELECT * returns the columns of both joined tables, so the result holds
                        // a second CommentID column taken from the table variable.
                        sqlDA.Fill(ds, "QuasaRia_ArticleComments");
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
            }

            return ds;

        }
        #region Standard Module Operations

        /// <summary>
        /// Counts every comment of the article. maximumRows and startRowIndex do not enter the
        /// query, so the result is the total, not the size of one page.
        /// </summary>
        public static int SelectNumberOfCommentsByArticleID(int ArticleID, int maximumRows, int startRowIndex)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int numberOfRows = 0;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT count(*) FROM " + ownerAndQualifier + "QuasaRia_ArticleComments " +
                    "WHERE ArticleID = @ArticleID", conn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // COUNT(*) returns an SQL int, so the cast to int is exact, and an article
                    // with no comments yields 0.
                    numberOfRows = (int)cmd.ExecuteScalar();
                }
            }
            return numberOfRows;
        }

        public static DataSet GetCommentsByCategoryID(int CategoryID, int maximumRows, int startRowIndex)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                // The only filter is the category link. There is no portal, approval or
                // deleted-module condition, and the SELECT has no Approved column, unlike
                // GetAllComments. A comment shows up once for each QuasaRia_ArticleCategories row
                // that links its article to the category.
                SqlCommand cmd = new SqlCommand(
                    @"DECLARE @TempItems TABLE (
                        ID int IDENTITY,
                        CommentID int
                    )
        
                    INSERT INTO @TempItems (CommentID) " +
                            @"SELECT c.CommentID FROM " + ownerAndQualifier + "QuasaRia_ArticleComments c " +
                            "INNER JOIN " + ownerAndQualifier + "QuasaRia_Articles a " +
                            "ON c.ArticleId = a.ArticleId " +
                            "INNER JOIN " + ownerAndQualifier + "QuasaRia_ArticleCategories ac " +
                            "ON a.ArticleID = ac.ArticleId " +
                            "WHERE ac.CategoryId = @CategoryId " +
                            "ORDER BY c.CreatedDate DESC " +


                            @"SELECT 'CommentID' =
                                CASE WHEN c.CommentID IS NULL THEN -1
                                ELSE c.CommentID END,
                            'AuthorUserId' =
                                CASE WHEN a.AuthorUserId IS NULL THEN -1
                                ELSE a.AuthorUserId END,
                            'ArticleID' =
                                CASE WHEN c.ArticleID IS NULL THEN -1
                                ELSE c.ArticleID END,
                            'IPAddress' =
                                CASE WHEN c.IPAddress IS NULL THEN 'Unknown'
                                ELSE c.IPAddress END,
                            'CreatedByUserID' =
                                CASE WHEN c.CreatedByUserID IS NULL THEN -1
                                ELSE c.CreatedByUserID END,
 	                        'CreatedDate' =
                                CASE WHEN c.CreatedDate IS NULL THEN GetDate()
                                ELSE c.CreatedDate END,
	                        'LastModifiedByUserID' =
                                CASE WHEN c.LastModifiedByUserID IS NULL THEN -1
                                ELSE c.LastModifiedByUserID END,
	                        'LastModifiedDate' =
                                CASE WHEN c.LastModifiedDate IS NULL THEN GetDate()
                                ELSE c.LastModifiedDate END, 
	                        'AttachmentFilename' = c.AttachmentFilename,
		                    'Comment' =
                                CASE WHEN c.Comment  IS NULL THEN ''
                                ELSE c.Comment END,
                            'AuthorDisplayName' =
                                CASE WHEN c.AuthorDisplayName IS NULL THEN 'N/A'
                                ELSE c.AuthorDisplayName END,
                            'AuthorEmail' =
                                CASE WHEN c.AuthorEmail IS NULL THEN 'N/A'
                                ELSE c.AuthorEmail END,
                            'AuthorWebSite' =
                                CASE WHEN c.AuthorWebSite  IS NULL THEN 'N/A'
                                ELSE c.AuthorWebSite END,
                            'IsActive' =
                                CASE WHEN c.IsActive  IS NULL THEN 0
                                ELSE c.IsActive END,
		                    'Title' =
                                CASE WHEN a.Title  IS NULL THEN 'N/A'
                                ELSE a.Title END,
		                    'PostedBy' =
                                CASE WHEN a.PostedBy  IS NULL THEN 'N/A'
                                ELSE a.PostedBy END 

                    FROM " + ownerAndQualifier + "QuasaRia_ArticleComments c " +
                    "INNER JOIN " + ownerAndQualifier + "QuasaRia_Articles a " +
                    "ON c.ArticleID = a.ArticleID " +
                    "INNER JOIN @TempItems t " +
                    "ON c.CommentID = t.CommentID " +
                    "WHERE t.ID >= @Lower " +
                    "AND t.ID <= @Upper ORDER BY t.ID", conn);

                try
                {
                    // The SQL writes @CategoryId, while the value is bound as @CategoryID.
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    cmd.Parameters.Add("@Upper", SqlDbType.Int).Value = startRowIndex + maximumRows;
                    // @Lower is one more than startRowIndex because IDENTITY numbering in the
                    // table variable starts at 1.
                    cmd.Parameters.Add("@Lower", SqlDbType.Int).Value = startRowIndex + 1;

                    using (SqlDataAdapter sqlDA = new SqlDataAdapter(cmd))
                    {
                        sqlDA.Fill(ds, "QuasaRia_ArticleComments");
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
            }

            return ds;

        }

        /// <summary>
        /// Links a module to a category and returns the id of the new link row as a byte, or 0 if
        /// any step throws.
        /// </summary>
        public static byte InsertModuleCategory(int ModuleID, int CategoryID)
        {
            byte ModuleCategoryID = 0;
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // @@Identity, read in the same batch, returns the last identity value created
                    // on this connection, which is the new link row's id.
                    SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerAndQualifier + "QuasaRia_ModuleCategories " +
                            "(ModuleID, CategoryID) VALUES (@ModuleID, @CategoryID) " +
                            "Select @@Identity", conn);
                    try
                    {
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                        // Convert.ToByte throws OverflowException for a value above 255. The row
                        // is already inserted by then, and the catch below leaves the return value
                        // at 0.
                        ModuleCategoryID = System.Convert.ToByte(cmd.ExecuteScalar());
                    }
                    finally
                    {
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged against the current portal's settings and not rethrown, so
                // callers have to treat 0 as failure.
                DataAccess.LogException(ex, "DataAccess.InsertModuleCategory(ByVal PortalID As Integer, ByVal CategoryName As String, ByVal CategoryDescription As String)", 1, PortalController.GetCurrentPortalSettings());
            }
            return ModuleCategoryID;
        }


        #region Module Cateogry Operations

        /// <summary>
        /// Returns the category ids linked to the module as strings, in the order the reader yields
        /// them; a module with no links gives an empty list.
        /// </summary>
        public static List<string> GetModuleCategories(int moduleId)
        {

            List<string> ret = new List<string>();
            
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT [CategoryId] " +
                                                       "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleCategories] " +
                                                       "WHERE " +
                                                       "[ModuleId] = @ModuleID", conn))
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // Each value is turned into text with ToString, so callers have to
                                // parse it back if they need the number.
                                ret.Add(dr["CategoryId"].ToString());
                            }
                        }
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Removes every category link of the module in one statement; a module with no links
        /// affects no rows and raises no error.
        /// </summary>
        public static void DeleteModuleCategories(int ModuleID)
        {
            //Database Interaction 
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleCategories] " +
                                                       "WHERE " +
                                                       "[ModuleId] = @ModuleID", conn))
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Calls the QuasaRia_CategoriesToDisplayAutoAdd stored procedure. Exceptions are logged and
        /// not rethrown, so on failure the returned dataset may be empty or lack the table.
        /// </summary>
        public static DataSet GetCategoriesToDisplayAutoAdd(int PortalID, int ModuleID)
        {
            // The dataset is created before the try block, so it can be returned even when the
            // call fails.
            DataSet ds = new DataSet();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_CategoriesToDisplayAutoAdd", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        using (SqlDataAdapter sqlDA = new SqlDataAdapter(cmd))
                        {
                            sqlDA.Fill(ds, "QuasaRia_GetCategoriesToDisplayAutoAdd");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "DataAccess.GetCategoriesToDisplayAutoAdd(ByVal PortalID As Integer)", 1, PortalController.GetCurrentPortalSettings());
            }

            return ds;

        }

        #endregion


        /// <summary>
        /// Adds the user as an author of the module unless that exact pair is already present, so
        /// calling it twice leaves one row.
        /// </summary>
        public static void InsertModuleAuthorUserItem(int ModuleID, int UserID)
        {
            //Database Interaction 
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The existence check and the insert run in the server as one batch, so there is
                // no extra round trip for the check.
                SqlCommand cmd = new SqlCommand("IF NOT EXISTS ( " +
                                                       "SELECT [UserId] " +
                                                       "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleAuthors] " +
                                                       "WHERE [ModuleId] = @ModuleId AND [UserId] = @UserId) " +
                                                       "BEGIN " +
                                                       "INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleAuthors] " +
                                                       "(ModuleID , UserID) " +
                                                       "VALUES(@ModuleID, @UserID) " +
                                                       "END", conn);
                try
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike InsertModuleAuthorUserItem, this has no existence check, so repeating the same
        /// module and group pair inserts another row unless the table rejects it.
        /// </summary>
        public static void InsertModuleGroupItem(int ModuleID, int GroupID)
        {
                        //Database Interaction
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleGroups] " +
                                                       "([ModuleId], [GroupId] ) " +
                                                       "VALUES (@ModuleID, @GroupId)", conn))
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@GroupId", SqlDbType.Int).Value = GroupID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a portal author row without checking for an existing pair, so a repeated call
        /// inserts again unless the table rejects it.
        /// </summary>
        public static void InsertPortalAuthorUserItem(int PortalID, int UserID)
        {
            //Database Interaction 
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_PortalAuthors] " +
                                                        "([PortalId] ,[UserId]) " +
                                                        "VALUES(@PortalID, @UserID) ", conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a portal group row in the same way, with no duplicate check.
        /// </summary>
        public static void InsertPortalGroupItem(int PortalID, int GroupID)
        {
            //Database Interaction 
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_PortalGroups] " +
                                                       "([PortalID], [GroupID] ) " +
										               "VALUES (@PortalID, @GroupId)", conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@GroupId", SqlDbType.Int).Value = GroupID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the user ids of the module's authors as strings; a module with no authors gives
        /// an empty list.
        /// </summary>
        public static List<string> GetModuleAuthorItems(int ModuleID)
        {
            List<string> ret = new List<string>();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT [UserId] " +
                                                       "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleAuthors] " +
                                                       "WHERE " +
                                                       "[ModuleId] = @ModuleID", conn))
                {
	                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
	                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
	                {
	                    if (dr.HasRows)
	                    {
                            while (dr.Read())
                            {
                                ret.Add(dr["UserId"].ToString());
                            }
	                    }
	                }
                }
            }

            return ret;
        }

        /// <summary>
        /// Pairs each author of the module with each group of the same module, because the LEFT
        /// JOIN matches on ModuleId alone and not on any user-to-group link.
        /// </summary>
        public static List<AuthorInGroup> GetModuleAuthorGroupItems(int moduleId)
        {
            var ret = new List<AuthorInGroup>();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // For example, 2 authors and 3 groups give 6 items. 2 authors and no groups give 2
                // items with null GroupId, and a module with no authors gives none.
                SqlCommand cmd = new SqlCommand("SELECT au.[UserId], gr.[GroupId] " +
                                                       "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleAuthors] au " +
                                                       "LEFT JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleGroups] gr ON " +
                                                       "gr.[ModuleId] = au.[ModuleId] " +
                                                       "WHERE " +
                                                       "au.[ModuleId] = @ModuleID", conn);
                try 
                {
	                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
	                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
	                {
	                    if (dr.HasRows)
	                    {
	                        while (dr.Read())
	                        {
                                // The null check is needed because a module with no group rows
                                // produces a DBNull GroupId from the LEFT JOIN, and a direct cast
                                // would throw.
                                ret.Add(new AuthorInGroup()
                                {
                                    UserId = (int) dr["UserId"],
                                    GroupId = dr["GroupId"] != DBNull.Value ? (int?)dr["GroupId"] : null
                                });
                            }
	                    }
	                }
                }
                finally 
                {
	                cmd.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the group ids linked to the module as strings; a module with no groups gives an
        /// empty list.
        /// </summary>
        public static List<string> GetModuleGroupItems(int ModuleID)
        {
            List<string> ret = new List<string>();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT [GroupId] " +
			                                            "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleGroups] " +
                                                         "WHERE [ModuleID] = @ModuleID", conn))
                {
	                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
	                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
	                {
	                    if (dr.HasRows)
	                    {
                            while (dr.Read())
                            {
                                ret.Add(dr["GroupId"].ToString());
                            }
	                    }
	                }
                }
            }

            return ret;
        }

        /// <summary>
        /// Portal counterpart of GetModuleAuthorGroupItems: every portal author is paired with
        /// every portal group, and GroupId is null when the portal has no groups.
        /// </summary>
        public static List<AuthorInGroup> GetPortalAuthorItems(int portalId)
        {
            var ret = new List<AuthorInGroup>();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The join matches on PortalId alone, so 3 authors and 2 groups give 6 items.
                SqlCommand cmd = new SqlCommand("SELECT au.[UserId], gr.[GroupId] " +
                                                       "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_PortalAuthors] au " +
                                                       "LEFT JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_PortalGroups] gr ON " +
                                                       "gr.[PortalId] = au.[PortalId] " +
                                                       "WHERE " +
                                                       "au.[PortalId] = @PortalID", conn);

                try
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                ret.Add(new AuthorInGroup()
                                {
                                    UserId = (int) dr["UserId"],
                                    GroupId = dr["GroupId"] != DBNull.Value ? (int?)dr["GroupId"] : null
                                });
                            }
                        }
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the group ids linked to the portal as strings, empty when there are none.
        /// </summary>
        public static List<string> GetPortalGroupItems(int PortalID)
        {
            List<string> ret = new List<string>();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT [GroupId] " +
			                                            "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_PortalGroups] " +
                                                         "WHERE [PortalID] = @PortalID", conn))
                {
	                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
	                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
	                {
	                    if (dr.HasRows)
	                    {
                            while (dr.Read())
                            {
                                ret.Add(dr["GroupId"].ToString());
                            }
	                    }
	                }
                }
            }

            return ret;
        }

        /// <summary>
        /// Clears every author row of the module; callers can follow this with
        /// InsertModuleAuthorUserItem to rebuild the list.
        /// </summary>
        public static void DeleteModuleAuthorItems(int ModuleID)
        {
                        //Database Interaction 
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleAuthors]" +
                                                       " WHERE [ModuleId] = @ModuleID", conn))
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clears every group row of the module in one statement; no matching rows is not an error.
        /// </summary>
        public static void DeleteModuleGroupItems(int ModuleID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ModuleGroups]" +
                                                       " WHERE [ModuleId] = @ModuleID", conn))
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clears every author row of the portal in one statement; a portal with no author rows
        /// affects nothing.
        /// </summary>
        public static void DeletePortalAuthorItems(int PortalID)
        {
            //Database Interaction 
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_PortalAuthors]" +
                                                       " WHERE [PortalId] = @PortalID", conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.ExecuteNonQuery();
                }
            }
        }



        #endregion

    }
}
