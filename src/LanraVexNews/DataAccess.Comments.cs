/*
 * Reads and writes article comments, their votes and comment counts through hand-built SQL text
 * run against connections from QuasaRiaConnectionManager. Every table or view name is built by
 * putting the string from GetOwnerAndQualifier() in front of a fixed base name, and every caller
 * value except the category list in ExistsAtLeastOneCategory is passed as a typed parameter. Each
 * method opens its own connection and command in using blocks, so no connection or transaction is
 * shared between calls. Several write batches end with a SELECT, so ExecuteScalar returns an
 * ArticleID rather than a row count. The two cached count methods read from DataCache and write
 * back through edsCacheManager.
 */
#region " Default using's "

using System.Data;
using System.Data.SqlClient;
using System;

#endregion

namespace EvriRen.Modules.LanraVexNews
{

    public static partial class DataAccess
    {

        #region " Comments Retrievel "  

        /// <summary>
        /// Returns approved-or-admin comments for one article, numbered by DateAdded (oldest first
        /// when sortingOrder is 0, newest first for any other value) and cut to the first
        /// maximumRows rows.
        /// </summary>
        public static DataSet GetComments(int PortalID, int ArticleID, bool ShowCommentsFromAllPortals, int sortingOrder, int maximumRows = 0)
        {
            int startRowIndex = 0;
            // A value of 0 means "no limit" and is replaced by 10000, so a page never holds more
            // than 10000 rows.
            if (maximumRows == 0)
            {
                maximumRows = 10000;
            }
            DataSet dsComments = new DataSet();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // WITH (NOLOCK) is a SQL Server table hint that lets the read see uncommitted rows
                // without waiting on locks. The outer filter keeps RowNumber 1 through
                // maximumRows, because ROW_NUMBER starts at 1.
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM (SELECT *,  ROW_NUMBER() OVER (ORDER BY DateAdded" + (sortingOrder == 0 ? "" : " DESC") + ") As RowNumber FROM vw" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsComments WITH (NOLOCK) WHERE ArticleID = @ArticleID AND ApprovedorIsAdmin = 1 AND (@ShowCommentsFromAllPortals = 1 OR PortalID = @PortalID)) vw WHERE RowNumber BETWEEN (@StartRowIndex) AND (@StartRowIndex + @MaximumRows - 1)", cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@ShowCommentsFromAllPortals", SqlDbType.Bit).Value = ShowCommentsFromAllPortals;
                    // startRowIndex is fixed at 0, so the window starts at row 1. Example:
                    // maximumRows 5 gives BETWEEN 1 AND 1+5-1, which is rows 1 to 5. A negative
                    // value gives an upper bound below 1, so no rows come back.
                    cmd.Parameters.Add("@StartRowIndex", SqlDbType.Int).Value = (startRowIndex + 1);
                    cmd.Parameters.Add("@MaximumRows", SqlDbType.Int).Value = (startRowIndex + maximumRows);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        // Callers find the table under this literal name, including the braces. It
                        // is not replaced with the real qualifier.
                        da.Fill(dsComments, "vw_{objectQualifier}EasyDNNnewsComments_Select");
                        //^^^^^^^ tableName
                    }
                }
            }
            return dsComments;
        }

        /// <summary>
        /// Loads every matching comment for the article, then, when a real limit was given, marks
        /// rows past the maximumRows-th approved comment as deleted instead of limiting the query.
        /// </summary>
        public static DataSet GetCommentsbyArticleID(int PortalID, int ArticleID, bool ShowCommentsFromAllPortals, int sortingOrder, int maximumRows = 0)
        {
            if (maximumRows == 0)
            {
                maximumRows = 10000;
            }
            DataSet dsComments = new DataSet();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // With the default ordering, only ApprovedorIsAdmin rows are returned, newest
            // CommentID first. The IN subquery drops comments whose article row no longer exists.
            string sql = "SELECT * FROM vw" + owner + "EasyDNNnewsComments WITH (NOLOCK) WHERE ArticleID = @ArticleID AND (@ShowCommentsFromAllPortals = 1 OR PortalID = @PortalID) AND ApprovedorIsAdmin = 1 AND ArticleID IN (SELECT ArticleID FROM " + owner + "EasyDNNnewsArticles) ORDER BY CommentID DESC";
            if (sortingOrder == 1)
            {
                // sortingOrder 1 removes the approval filter and sorts approved comments ahead of
                // unapproved ones, each group newest first. Moderators therefore see pending
                // comments after the approved ones.
                sql = "SELECT * FROM vw" + owner + "EasyDNNnewsComments WITH (NOLOCK) WHERE ArticleID = @ArticleID AND (@ShowCommentsFromAllPortals = 1 OR PortalID = @PortalID) AND ArticleID IN (SELECT ArticleID FROM " + owner + "EasyDNNnewsArticles) ORDER BY Approved DESC, DateAdded DESC";
            }

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(sql, cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@ShowCommentsFromAllPortals", SqlDbType.Bit).Value = ShowCommentsFromAllPortals;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(dsComments, "vw_{objectQualifier}EasyDNNnewsComments_Select");
                    }
                }
            }

            // The trim runs only for an explicit limit other than 10000. Both 0 and 10000 return
            // the full result.
            if (maximumRows != 10000)
                if (dsComments.Tables != null)
                    if (dsComments.Tables[0].Rows.Count > 0)
                        if (dsComments.Tables[0].Rows.Count > maximumRows)
                        {
                            int ApprovedComments = 0;
                            // Only approved rows advance the counter, but once it passes the limit
                            // every later row is marked, unapproved ones included. Example with
                            // limit 2 and rows A(approved) B(unapproved) C(approved) D(approved)
                            // E(unapproved): the counter goes 1, 1, 2, 3, 3, so D and E are
                            // marked.
                            foreach (DataRow drComment in dsComments.Tables[0].Rows)
                            {
                                // The Approved column is compared through its string form, and a
                                // SQL bit column becomes a boolean whose ToString() is "True".
                                if (drComment["Approved"].ToString() == "True")
                                    ApprovedComments = ApprovedComments + 1;

                                // DataRow.Delete on a freshly filled row only sets its RowState to
                                // Deleted and leaves it in Rows, which is why this is safe inside
                                // the foreach. Callers must skip deleted rows, because reading
                                // their fields throws.
                                if (ApprovedComments > maximumRows)
                                    drComment.Delete();
                            }
                        }


            return dsComments;
        }

        /// <summary>
        /// Permanently removes a comment and its votes in one batch and returns the first ArticleID
        /// from the trailing query, or 0 when that query yields no row.
        /// </summary>
        public static int DeleteComment(int CommentID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int numberOfRowEffected = 0;

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Votes are deleted before the comment so that no vote rows are left pointing at a
                // CommentID that is gone. DELETE statements produce no result set, so
                // ExecuteScalar reads the first column of the final SELECT.
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + owner + "EasyDNNnewsCommentsVotes WHERE CommentID = @CommentID; DELETE FROM " + owner + "EasyDNNnewsComments WHERE CommentID =  @CommentID;" +
                    "SELECT  distinct " + owner + "EasyDNNnewsArticles.ArticleID FROM  " + owner + "EasyDNNnewsArticles INNER JOIN " + owner + "EasyDNNnewsComments ON " + owner + "EasyDNNnewsArticles.ArticleID = " + owner + "EasyDNNnewsComments.ArticleID " +
                    "INNER JOIN " + owner + "EasyDNNnewsCommentsVotes ON " + owner + "EasyDNNnewsComments.CommentID = " + owner + "EasyDNNnewsCommentsVotes.CommentID " +
                    "WHERE " + owner + "EasyDNNnewsArticles.ArticleID NOT IN (SELECT " + owner + "EasyDNNnewsComments.ArticleID FROM " + owner + "EasyDNNnewsComments INNER JOIN " +
                    "" + owner + "EasyDNNnewsCommentsVotes ON " + owner + "EasyDNNnewsComments.CommentID = " + owner + "EasyDNNnewsCommentsVotes.CommentID WHERE " + owner + "EasyDNNnewsComments.ArticleID IS NOT NULL)", cn))
                {
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                    object result = cmd.ExecuteScalar();
                    // Both null (no row) and DBNull leave the return value at 0.
                    if (result != null && result != DBNull.Value)
                    {
                        numberOfRowEffected = Convert.ToInt32(result);
                    }
                }
            }

            return numberOfRowEffected;
        }

        /// <summary>
        /// Removes a comment and its votes exactly as DeleteComment does, so a rejected comment is
        /// gone rather than flagged. Only the trailing SELECT's filters differ.
        /// </summary>
        public static int RejectComment(int CommentID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int numberOfRowEffected = 0;

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + owner + "EasyDNNnewsCommentsVotes WHERE CommentID = @CommentID; DELETE FROM " + owner + "EasyDNNnewsComments WHERE CommentID =  @CommentID;" +
                    "SELECT  distinct " + owner + "EasyDNNnewsArticles.ArticleID FROM  " + owner + "EasyDNNnewsArticles INNER JOIN " + owner + "EasyDNNnewsComments ON " + owner + "EasyDNNnewsArticles.ArticleID = " + owner + "EasyDNNnewsComments.ArticleID " +
                    "INNER JOIN " + owner + "EasyDNNnewsCommentsVotes ON " + owner + "EasyDNNnewsComments.CommentID = " + owner + "EasyDNNnewsCommentsVotes.CommentID " +
                    "WHERE " + owner + "EasyDNNnewsArticles.ArticleID NOT IN (SELECT " + owner + "EasyDNNnewsComments.ArticleID FROM " + owner + "EasyDNNnewsComments INNER JOIN " +
                    "" + owner + "EasyDNNnewsCommentsVotes ON " + owner + "EasyDNNnewsComments.CommentID = " + owner + "EasyDNNnewsCommentsVotes.CommentID)" +
                    "AND " + owner + "EasyDNNnewsComments.CommentID NOT IN (SELECT CommentID FROM " + owner + "EasyDNNnewsComments)" +
                    " AND " + owner + "EasyDNNnewsComments.ArticleID IN (SELECT ArticleID FROM " + owner + "EasyDNNnewsArticles)", cn))
                {
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                    // The result is read the same way as in DeleteComment: the first ArticleID of
                    // the last SELECT, otherwise 0.
                    object result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        numberOfRowEffected = Convert.ToInt32(result);
                    }
                }
            }
            return numberOfRowEffected;
        }

        /// <summary>
        /// Inserts a comment only if its article exists and returns the new CommentID, or 0 when
        /// the article is missing.
        /// </summary>
        public static int AddNewComment(int ArticleID, int UserID, string AnonymName, string Comment, DateTime DateAdded,
                                                    int GoodVotes, int BadVotes, bool Approved, string CommentersEmail, int ReplayCommentID, string CommenterIP,
                                                    int PortalID)
        {


            int newID = 0;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // When IF EXISTS fails, nothing is inserted and SCOPE_IDENTITY() is NULL, so the
                // trailing SELECT returns no row.
                using (SqlCommand cmd = new SqlCommand("IF EXISTS (SELECT ArticleID FROM " + owner + "EasyDNNnewsArticles WHERE ArticleID = @ArticleID) INSERT INTO " + owner + "EasyDNNnewsComments( ArticleID, UserID, AnonymName, Comment, DateAdded, Approved, GoodVotes, BadVotes, CommentersEmail, ReplayCommentID, CommenterIP,PortalID)" +
                    " VALUES (@ArticleID, @UserID, @AnonymName, @Comment, @DateAdded, @Approved, @GoodVotes, @BadVotes, @CommentersEmail, @ReplayCommentID, @CommenterIP, @PortalID); SELECT CommentID FROM " + owner + "EasyDNNnewsComments WHERE CommentID = SCOPE_IDENTITY() AND ArticleID IN (SELECT ArticleID FROM " + owner + "EasyDNNnewsArticles)", cn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    cmd.Parameters.Add("@AnonymName", SqlDbType.NVarChar, 128).Value = AnonymName;
                    // Comment must not be null because its Length is read. Text longer than 100000
                    // characters is cut to that length, and size -1 sends the value as
                    // nvarchar(max).
                    cmd.Parameters.Add("@Comment", SqlDbType.NVarChar, -1).Value = Comment.Length > 100000 ? Comment.Substring(0, 100000) : Comment;
                    cmd.Parameters.Add("@DateAdded", SqlDbType.DateTime).Value = DateAdded;
                    cmd.Parameters.Add("@Approved", SqlDbType.Bit).Value = Approved;
                    cmd.Parameters.Add("@GoodVotes", SqlDbType.Int).Value = GoodVotes;
                    cmd.Parameters.Add("@BadVotes", SqlDbType.Int).Value = BadVotes;
                    cmd.Parameters.Add("@CommentersEmail", SqlDbType.NVarChar, 250).Value = CommentersEmail;
                    cmd.Parameters.Add("@ReplayCommentID", SqlDbType.Int).Value = ReplayCommentID;
                    cmd.Parameters.Add("@CommenterIP", SqlDbType.NVarChar, 150).Value = CommenterIP;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    // Convert.ToInt32 turns a null scalar (no row) into 0, which is how the
                    // missing-article case reaches the caller.
                    newID = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            return newID;
        }

        /// <summary>
        /// Sets the comment's Approved bit to TrueFalse. ExecuteNonQuery is used, so the SELECT at
        /// the end of the batch produces no value for the caller.
        /// </summary>
        public static void CommentApproveUnApprove(int CommentID, bool TrueFalse)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + owner + "EasyDNNnewsComments SET Approved = @Approved WHERE CommentID = @CommentID;" +
                    "SELECT distinct " + owner + "EasyDNNnewsComments.ArticleID FROM " + owner + "EasyDNNnewsComments WHERE " +
                    "" + owner + "EasyDNNnewsComments.CommentID = @CommentID AND " + owner + "EasyDNNnewsComments.ArticleID IS NOT NULL", cn))
                {
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                    cmd.Parameters.Add("@Approved", SqlDbType.Bit).Value = TrueFalse;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts one vote row per call. Nothing here checks for an earlier vote on the same
        /// comment. The method returns the comment's ArticleID, or 0 when the comment is not found.
        /// </summary>
        public static int AddCommentVote(int CommentID, bool GoodVote)
        {
            int ArticleIDforCache = 0;


            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The vote is inserted before the lookup, so the ArticleID is read after the vote
                // exists.
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + owner + "EasyDNNnewsCommentsVotes (CommentID, GoodVote) VALUES (@CommentID, @GoodVote);" +
                    "SELECT distinct " + owner + "EasyDNNnewsComments.ArticleID FROM " + owner + "EasyDNNnewsComments WHERE " +
                    "" + owner + "EasyDNNnewsComments.CommentID = @CommentID", cn))
                {
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                    cmd.Parameters.Add("@GoodVote", SqlDbType.Bit).Value = GoodVote;

                    object result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        ArticleIDforCache = Convert.ToInt32(result);

                    }

                }
            }

            return ArticleIDforCache;
        }

        /// <summary>
        /// Counts every comment on the article regardless of approval or portal. COUNT always
        /// returns one row, so the result is 0 rather than null when there are none.
        /// </summary>
        public static int GetnumberOfCommentsByArticle(int ArticleID)
        {
            int NumberOfComments = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT(CommentID) AS NumberOfComments FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsComments WHERE ArticleID = @ArticleID", cn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                    object result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        NumberOfComments = Convert.ToInt32(result);
                    }
                }
            }

            return NumberOfComments;
        }

        public static int GetNumberOfCommentsByArticle(int portalId, int articleId, bool showCommentsFromAllPortals)
        {
            // The key includes portal, article and the all-portals flag, and the boolean is
            // written as "True" or "False". Example: portal 3, article 42, false gives
            // EDNews_CX3_NC_42_False.
            string cachekey = "EDNews_CX" + portalId + "_NC_" + articleId + "_" + showCommentsFromAllPortals;
            // The cast yields null on a cache miss. A cached object that is not an int would make
            // the cast throw.
            int? numberOfComments = (int?)DotNetNuke.Common.Utilities.DataCache.GetCache(cachekey);
            if (numberOfComments.HasValue)
            {
                return numberOfComments.Value;
            }
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The portal filter is added only when comments from other portals are excluded.
                // @PortalID is still sent either way, and SQL Server accepts the unused parameter.
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT(CommentID) AS NumberOfComments FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsComments WHERE ArticleID = @ArticleID" + (showCommentsFromAllPortals ? "" : " AND PortalID = @PortalID"), cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;

                    numberOfComments = Convert.ToInt32(cmd.ExecuteScalar());
                    // The count is stored under the same key, so later calls with the same three
                    // arguments skip the query. Approval is not considered in the count.
                    edsCacheManager.SetCache(cachekey, numberOfComments);
                }
            }
            return numberOfComments.Value;
        }

        /// <summary>
        /// Counts only top-level comments for the article, cached separately from the full count.
        /// </summary>
        public static int GetNumberOfParentCommentsByArticle(int portalId, int articleId, bool showCommentsFromAllPortals)
        {
            // "_NPC_" keeps this key apart from the "_NC_" key of the full count, so the two
            // numbers for the same article do not overwrite each other.
            string cachekey = "EDNews_CX" + portalId + "_NPC_" + articleId + "_" + showCommentsFromAllPortals;
            int? numberOfComments = (int?)DotNetNuke.Common.Utilities.DataCache.GetCache(cachekey);
            if (numberOfComments.HasValue)
            {
                return numberOfComments.Value;
            }
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // A comment counts as top-level when ReplayCommentID is NULL or 0. The quoted ' 0'
                // is converted by SQL Server to the integer 0 for the comparison.
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT(CommentID) AS NumberOfComments FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsComments WHERE ArticleID = @ArticleID AND (ReplayCommentID IS NULL or ReplayCommentID = ' 0')" + (showCommentsFromAllPortals ? "" : " AND PortalID = @PortalID"), cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;

                    numberOfComments = Convert.ToInt32(cmd.ExecuteScalar());
                    edsCacheManager.SetCache(cachekey, numberOfComments);
                }
            }
            return numberOfComments.Value;
        }

        /// <summary>
        /// Returns the ArticleID that owns a comment, or 0 when the comment does not exist or its
        /// ArticleID is NULL.
        /// </summary>
        public static int SelectArticleIDFromComment(int CommentID)
        {
            int ArticleID = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT ArticleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsComments WHERE CommentID = @CommentID", cn))
                {
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                    object result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        ArticleID = Convert.ToInt32(result);
                    }
                }
            }

            return ArticleID;
        }

        /// <summary>
        /// Replaces a comment's text. A null or empty Comment is ignored silently, so this method
        /// cannot blank a comment.
        /// </summary>
        public static void UpdateComment(int CommentID, string Comment)
        {
            if (!String.IsNullOrEmpty(Comment))
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsComments SET Comment = @Comment WHERE CommentID = @CommentID",cn))
                    {
                        cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                        // The same 100000-character cut as AddNewComment is applied, so both edit
                        // and insert keep the same maximum length.
                        cmd.Parameters.Add("@Comment", SqlDbType.NVarChar, -1).Value = Comment.Length > 100000 ? Comment.Substring(0, 100000) : Comment;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored AnonymName column, not a user account name.
        /// </summary>
        public static string SelectCommentAuthor(int CommentID)
        {
            var author = "";
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT AnonymName AS Author FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsComments WHERE CommentID = @CommentID", cn))
                {
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                    // Convert.ToString gives an empty string for both a missing row (null) and a
                    // NULL column (DBNull), so callers cannot tell those cases apart.
                    author = Convert.ToString(cmd.ExecuteScalar());
                }
            }

            return author;
        }

        /// <summary>
        /// -1 is returned when the comment does not exist or its UserID is NULL, which keeps those
        /// cases apart from a stored 0.
        /// </summary>
        public static int SelectCommentAuthorUserID(int CommentID)
        {
            int authorsUserId = -1;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT UserID AS Author FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsComments WHERE CommentID = @CommentID", cn))
                {
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                    object result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        authorsUserId = Convert.ToInt32(result);
                    }
                }
            }

            return authorsUserId;
        }

        /// <summary>
        /// Tells whether at least one of the listed category IDs exists in the given portal. An
        /// empty list returns false without a query, and a null list throws at Count.
        /// </summary>
        public static bool ExistsAtLeastOneCategory(int portalId, System.Collections.Generic.List<int> categoryIds)
        {
            if (categoryIds.Count == 0)
                return false;
            bool exists = false;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The ID list is written directly into the IN clause through
                // StringHelpers.ToString, not passed as parameters. The CASE expression always
                // returns exactly one int, either 1 or 0.
                using (SqlCommand cmd = new SqlCommand("SELECT CASE WHEN EXISTS (SELECT CategoryID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsCategories Where PortalID=@PortalID And CategoryID In (" + StringHelpers.ToString(categoryIds, ',') + ")) THEN 1 ELSE 0 END",cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    // The direct (int) unboxing works because CASE with integer literals yields a
                    // SQL int, which arrives as a boxed Int32.
                    exists = (int)cmd.ExecuteScalar() == 1;
                }
            }
            return exists;
        }
        #endregion
    }
}
