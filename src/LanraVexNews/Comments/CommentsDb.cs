using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;

namespace EvriRen.Modules.LanraVexNews.Comments
{
    public class CommentsDb
    {
        /// <summary>
        /// Gets the comments by PortalID and ArticleID. As AspNet Repeaters cant show more than one level comments, I decided
        /// to have 2 method, this method will get nested comments one after another (nested differnce) and the other method wiil get comments in two level
        /// the level is saved onto each comment level
        ///
        /// Also the important point is with the ability of sorting ASC or DESC, At the time we want to load more comments for exmaple the option is comment
        /// is the order is ascending, then if we just say get me first 10 comments, it will return the oldest and we have no access to the latest we should send
        /// get me the total comments order by DESC and take 10, and when we want the second 10 we need to say get me the total comments order by DESC and take the first 20, and get the top latest 10
        /// these stuff are handled here
        /// </summary>
        /// <param name="PortalID">The portal identifier.</param>
        /// <param name="ArticleID">The article identifier.</param>
        /// <param name="ShowCommentsFromAllPortals">if set to <c>true</c> [show comments from all portals].</param>
        /// <param name="nested">if set to <c>true</c> [nested] means all comments (nested comments), else two level</param>
        /// <param name="startPosition">The start position.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="sortingOrder">The sorting order.</param>
        /// <returns></returns>
        public static List<Comment> GetCommentsbyArticleID(int PortalID, int ArticleID, bool ShowCommentsFromAllPortals, bool nested, int startPosition, int pageSize, int sortingOrder)
        {

            // Nested mode loads every comment of the article once and pages in memory, while
            // two-level mode asks the database for one page of root comments at a time.
            if (nested)
            {
                // The key leaves out paging, so every page of one article shares the single full
                // list that is cached here.
                string cacheKey = "GARRATRA_Comments_PortalID" + PortalID.ToString() + "_ArticleID" + ArticleID.ToString() + "_ShowCommentsFromAllPortals" + ShowCommentsFromAllPortals.ToString() + "_nested" + nested.ToString();
                List<Comment> comments = (List<Comment>)DataCache.GetCache(cacheKey);

                if (comments == null)
                {
                    comments = new List<Comment>();

                    string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                    // Ascending order is by CommentID only, so replies come in the list in insert
                    // order rather than directly under their root.
                    string Query = "Select * From " + OwnerAndQualifier + "LanraVexnews_Comments WITH(NOLOCK) Where (PortalID=@PortalID OR @ShowCommentsFromAllPortals=1) And ArticleID = @ArticleID AND IsDeleted = 0 Order by CommentID ASC";
                    // For sortingOrder 1, roots come newest first, and within the same CommentID
                    // the ties are broken by level and parent.
                    if (sortingOrder == 1)
                        Query = "Select * From " + OwnerAndQualifier + "LanraVexnews_Comments WITH(NOLOCK) Where (PortalID=@PortalID OR @ShowCommentsFromAllPortals=1) And ArticleID = @ArticleID AND IsDeleted = 0 Order by CommentID DESC, [ReplayLevel] ASC, [ReplayCommentID] ASC";


                    using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                    {
                        using (SqlCommand cmd = new SqlCommand(Query, con))
                        {
                            cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                            cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                            cmd.Parameters.Add("ShowCommentsFromAllPortals", SqlDbType.Bit).Value = ShowCommentsFromAllPortals;

                            using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                            {
                                if (dr.HasRows)
                                {
                                    while (dr.Read())
                                    {
                                        var _comment = new Comment
                                        {
                                            CommentID = (int)dr["CommentID"],
                                            PortalID = (int)dr["PortalID"],
                                            ArticleID = (int)dr["ArticleID"],
                                            UserID = (int)dr["UserID"],
                                            AnonymName = Convert.ToString(dr["AnonymName"]),
                                            CommentText = Convert.ToString(dr["CommentText"]),
                                            DateAdded = Convert.ToDateTime(dr["DateAdded"]),
                                            GoodVotes = (int)dr["GoodVotes"],
                                            BadVotes = (int)dr["BadVotes"],
                                            Approved = Convert.ToBoolean(dr["Approved"]),
                                            CommentersEmail = Convert.ToString(dr["CommentersEmail"]),
                                            ReplayCommentID = (int)dr["ReplayCommentID"],
                                            ReplayLevel = (int)dr["ReplayLevel"],
                                            IsDeleted = Convert.ToBoolean(dr["IsDeleted"])
                                        };
                                        comments.Add(_comment);
                                    }
                                }
                                // The list is cached even when empty, so an article with no
                                // comments is not queried again until the cache entry expires.
                                edsCacheManager.SetCache(cacheKey, comments);
                            }
                        }
                    }
                }
                List<Comment> result = new List<Comment>();

                int countOfRootComments = 0;
                int counter = 0;
                // startPosition counts flat list entries, roots and replies alike, not root
                // comments.
                foreach (var item in comments)
                {
                    counter++;
                    // Entries up to startPosition are skipped. For example, startPosition 3 starts
                    // the page at the fourth entry of the cached list.
                    if (counter > startPosition)//here the cached one is ordered based on the commentedid and replay comment id and the replay level
                    {
                        //this is the way that I order the comments and their replies, the root coments has -1, giving the ability to skip other comments(replies) when composing for the view
                        if (item.ReplayCommentID == -1)
                            countOfRootComments++;

                        // The page stops just before the root that would be number pageSize + 1,
                        // so each included root keeps the replies that follow it. For example,
                        // with pageSize 2 and the list R1, a, R2, b, R3, the page is R1, a, R2, b.
                        if (countOfRootComments > pageSize)
                            break;

                        result.Add(item);

                    }
                }
                return result;
            }
            else
            {

                // Unlike nested mode, this key includes startPosition and pageSize, so each page
                // is cached on its own.
                string cacheKey = "GARRATRA_Comments_PortalID" + PortalID.ToString() + "_ArticleID" + ArticleID.ToString() + "_ShowCommentsFromAllPortals" + ShowCommentsFromAllPortals.ToString() + "_nested" + nested.ToString() + "_startPosition" + startPosition + "_pageSize" + pageSize;

                List<Comment> comments = (List<Comment>)DataCache.GetCache(cacheKey);
                if (comments == null)
                {
                    int endPosition;
                    // ROW_NUMBER starts at 1 and BETWEEN includes both ends. A first page of 0 and
                    // 10 gives rows 1 to 10, because row 0 does not exist. A later page of 10 and
                    // 10 becomes 11 and 9, which gives rows 11 to 20 and so avoids repeating row
                    // 10.
                    if (startPosition > 0)
                    {
                        startPosition++;// to fetch the row index right after the last row
                        pageSize--;
                    }

                    endPosition = startPosition + pageSize;

                    comments = new List<Comment>();//the cached comment list for the article
                    string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                    // Only root comments (ReplayCommentID = -1) are numbered and returned; replies
                    // are not loaded in this mode.
                    string Query = @"WITH SortedComments AS (
	                                        Select ROW_NUMBER() OVER (ORDER BY " + (sortingOrder == 0 ? "DateAdded DESC" : "CommentID DESC") + ") AS Row_Num, * From " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexnews_Comments WITH(NOLOCK) Where (PortalID=@PortalID OR @ShowCommentsFromAllPortals=1) And ArticleID = @ArticleID AND IsDeleted = 0 AND ReplayCommentID = -1)
                                                   SELECT *
                                                    FROM SortedComments
                                                    where Row_Num Between @startPosition And @endPosition";


                    using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                    {
                        using (SqlCommand cmd = new SqlCommand(Query, con))
                        {
                            cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                            cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                            cmd.Parameters.Add("ShowCommentsFromAllPortals", SqlDbType.Bit).Value = ShowCommentsFromAllPortals;
                            cmd.Parameters.Add("startPosition", SqlDbType.Int).Value = startPosition;
                            cmd.Parameters.Add("endPosition", SqlDbType.Int).Value = endPosition;

                            using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                            {
                                if (dr.HasRows)
                                {
                                    while (dr.Read())
                                    {
                                        var _comment = new Comment
                                        {
                                            CommentID = (int)dr["CommentID"],
                                            PortalID = (int)dr["PortalID"],
                                            ArticleID = (int)dr["ArticleID"],
                                            UserID = (int)dr["UserID"],
                                            AnonymName = Convert.ToString(dr["AnonymName"]),
                                            CommentText = Convert.ToString(dr["CommentText"]),
                                            DateAdded = Convert.ToDateTime(dr["DateAdded"]),
                                            GoodVotes = (int)dr["GoodVotes"],
                                            BadVotes = (int)dr["BadVotes"],
                                            Approved = Convert.ToBoolean(dr["Approved"]),
                                            CommentersEmail = Convert.ToString(dr["CommentersEmail"]),
                                            ReplayCommentID = (int)dr["ReplayCommentID"],
                                            ReplayLevel = (int)dr["ReplayLevel"],
                                            IsDeleted = Convert.ToBoolean(dr["IsDeleted"])
                                        };
                                        comments.Add(_comment);
                                    }
                                    // The cache is written only inside the HasRows branch, so a
                                    // page that returns no rows is not cached and is queried again
                                    // each time.
                                    edsCacheManager.SetCache(cacheKey, comments);
                                }
                            }
                        }
                    }
                }
                return comments;
            }
        }

        /// <summary>
        /// Gets the comment count by article identifier.
        /// </summary>
        /// <param name="PortalID">The portal identifier.</param>
        /// <param name="ArticleID">The article identifier.</param>
        /// <param name="ShowCommentsFromAllPortals">if set to <c>true</c> [show comments from all portals].</param>
        /// <param name="nested">if set to <c>true</c> [nested].</param>
        /// <returns></returns>
        public static int GetCommentCountbyArticleID(int PortalID, int ArticleID, bool ShowCommentsFromAllPortals, bool nested)
        {
            int result = 0;
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            string Query = string.Empty;
            // The nested count includes replies, while the two-level count includes root comments
            // only, matching what each read mode pages over.
            if (nested)
                Query = "Select count(*) From " + OwnerAndQualifier + "LanraVexnews_Comments WITH(NOLOCK) Where (PortalID=@PortalID OR @ShowCommentsFromAllPortals=1) And ArticleID = @ArticleID AND IsDeleted = 0";
            else
                Query = "Select Count(*) From " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_Comments WITH(NOLOCK) Where (PortalID=@PortalID OR @ShowCommentsFromAllPortals=1) And ArticleID = @ArticleID AND IsDeleted = 0 And ReplayCommentID = -1";

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(Query, con))
                {
                    cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("ShowCommentsFromAllPortals", SqlDbType.Bit).Value = ShowCommentsFromAllPortals;
                    // COUNT(*) always returns one int row, so the cast does not see null.
                    result = (int)cmd.ExecuteScalar();
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the comment by identifier.
        /// </summary>
        /// <param name="commentId">The comment identifier.</param>
        /// <returns></returns>
        public static Comment GetCommentById(int commentId)
        {
            Comment result = null;
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // IsDeleted is not filtered here, so a comment flagged as deleted is still
                // returned.
                using (SqlCommand cmd = new SqlCommand("Select * From " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_Comments Where CommentID = @CommentID", con))
                {
                    cmd.Parameters.Add("CommentID", SqlDbType.Int).Value = commentId;

                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {

                        // When no row matches, the method returns null.
                        if (dr.HasRows)
                        {
                            dr.Read();
                            result = new Comment
                            {
                                CommentID = (int)dr["CommentID"],
                                PortalID = (int)dr["PortalID"],
                                ArticleID = (int)dr["ArticleID"],
                                UserID = (int)dr["UserID"],
                                AnonymName = Convert.ToString(dr["AnonymName"]),
                                CommentText = Convert.ToString(dr["CommentText"]),
                                DateAdded = Convert.ToDateTime(dr["DateAdded"]),
                                GoodVotes = (int)dr["GoodVotes"],
                                BadVotes = (int)dr["BadVotes"],
                                Approved = Convert.ToBoolean(dr["Approved"]),
                                CommentersEmail = Convert.ToString(dr["CommentersEmail"]),
                                ReplayCommentID = (int)dr["ReplayCommentID"],
                                ReplayLevel = (int)dr["ReplayLevel"],
                                IsDeleted = Convert.ToBoolean(dr["IsDeleted"])
                            };
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Votes the on comment.
        /// </summary>
        /// <param name="commentId">The comment identifier.</param>
        /// <param name="goodVote">The good vote.</param>
        /// <param name="badVote">The bad vote.</param>
        public static void VoteOnComment(int commentId, int goodVote, int badVote)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The vote values are added to the stored counts in a single UPDATE, so concurrent
                // votes do not overwrite each other. Passing 1 and 0 records one good vote.
                SqlCommand cmd = new SqlCommand("Update " + OwnerAndQualifier + "LanraVexnews_Comments Set GoodVotes = GoodVotes + @GoodVote, BadVotes = BadVotes + @BadVote Where CommentID = @CommentID", con);
                cmd.Parameters.Add("CommentID", SqlDbType.Int).Value = commentId;
                cmd.Parameters.Add("GoodVote", SqlDbType.Int).Value = goodVote;
                cmd.Parameters.Add("BadVote", SqlDbType.Int).Value = badVote;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds the new comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <returns></returns>
        public static int AddNewComment(Comment comment)
        {
            int commnetId = 0;
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // If the author has no row in BrivaTia_Users, one is created first from the
                // DisplayName in Users, or from an empty string when there is no such user. The
                // comment is inserted in the same batch, so both share one round trip.
                using (SqlCommand cmd = new SqlCommand("IF (NOT EXISTS(Select Top 1 UserID from " + OwnerAndQualifier + "BrivaTia_Users Where UserID = @UserID)) BEGIN DECLARE @AuthorFullname NVARCHAR(50) = (Select Top 1 DisplayName From " + OwnerAndQualifier + "Users Where UserID = @UserID); Insert into " + OwnerAndQualifier + "BrivaTia_Users (UserID, UserDisplayName, DateCreated, Reserved) Values(@UserID, ISNULL(@AuthorFullname, ''), GETDATE(), 'DefaultInserted') END; Insert into " + OwnerAndQualifier + "LanraVexnews_Comments (ArticleID, UserID, AnonymName, CommentText, DateAdded, Approved, GoodVotes, BadVotes, CommentersEmail, ReplayCommentID, CommenterIP, PortalID) OutPut Inserted.CommentID Values(@ArticleID, @UserID, @AnonymName, @CommentText, @DateAdded, @Approved, @GoodVotes, @BadVotes, @CommentersEmail, @ReplayCommentID, @CommenterIP, @PortalID)", con))
                {
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = comment.ArticleID;
                    cmd.Parameters.Add("UserID", SqlDbType.Int).Value = comment.UserID;
                    // The NVarChar sizes here (128, 250 and 150) set the parameter lengths the
                    // values are sent with.
                    cmd.Parameters.Add("AnonymName", SqlDbType.NVarChar, 128).Value = comment.AnonymName;
                    // Size -1 means NVARCHAR(MAX). The text is cut to 100000 characters, so a
                    // 150000-character comment stores only its first 100000.
                    cmd.Parameters.Add("CommentText", SqlDbType.NVarChar, -1).Value = comment.CommentText.Length > 100000 ? comment.CommentText.Substring(0, 100000) : comment.CommentText;
                    cmd.Parameters.Add("DateAdded", SqlDbType.DateTime).Value = comment.DateAdded;
                    cmd.Parameters.Add("Approved", SqlDbType.Bit).Value = comment.Approved;
                    cmd.Parameters.Add("GoodVotes", SqlDbType.Int).Value = comment.GoodVotes;
                    cmd.Parameters.Add("BadVotes", SqlDbType.Int).Value = comment.BadVotes;
                    cmd.Parameters.Add("CommentersEmail", SqlDbType.NVarChar, 250).Value = comment.CommentersEmail;
                    cmd.Parameters.Add("ReplayCommentID", SqlDbType.Int).Value = comment.ReplayCommentID;
                    cmd.Parameters.Add("CommenterIP", SqlDbType.NVarChar, 150).Value = comment.CommenterIP;
                    cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = comment.PortalID;
                    commnetId = Convert.ToInt32(cmd.ExecuteScalar());//the commentID
                }
            }
            return commnetId;
        }

        /// <summary>
        /// Deletes the comment.
        /// </summary>
        /// <param name="CommentID">The comment identifier.</param>
        /// <returns></returns>
        public static int DeleteComment(int CommentID)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int result = 0;
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Votes of the comment and of its direct replies are removed first, while the
                // comment rows still exist for the subquery to find them.
                using (SqlCommand cmd = new SqlCommand(@"Delete From " + OwnerAndQualifier + "LanraVexnews_CommentVotes WHERE CommentID In (Select CommentID From " + OwnerAndQualifier + "LanraVexnews_Comments Where CommentID = @CommentID OR ReplayCommentID = @CommentID); SELECT [ArticleID] FROM " + OwnerAndQualifier + "LanraVexnews_Comments WHERE CommentID = @CommentID; Delete From " + OwnerAndQualifier + "LanraVexnews_Comments Where CommentID = @CommentID OR ReplayCommentID = @CommentID;", con))
                {
                    cmd.Parameters.Add("CommentID", SqlDbType.Int).Value = CommentID;
                    object scalar = cmd.ExecuteScalar();
                    // The method returns 0 when no comment with this ID exists.
                    if (scalar != null && scalar != DBNull.Value)
                        result = Convert.ToInt32(scalar);
                }
            }
            return result;
        }

        /// <summary>
        /// Updates the comment text.
        /// </summary>
        /// <param name="commentId">The comment identifier.</param>
        /// <param name="commentText">The comment text.</param>
        public static void UpdateCommentText(int commentId, string commentText)
        {
            // Null or empty text leaves the stored comment unchanged instead of clearing it.
            if (!string.IsNullOrEmpty(commentText))
            {
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("Update " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_Comments Set CommentText = @CommentText Where CommentID = @CommentID", con))
                    {
                        cmd.Parameters.Add("CommentID", SqlDbType.Int).Value = commentId;
                        // This uses the same 100000-character cut as when a comment is added.
                        cmd.Parameters.Add("CommentText", SqlDbType.NVarChar, -1).Value = commentText.Length > 100000 ? commentText.Substring(0, 100000) : commentText;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
