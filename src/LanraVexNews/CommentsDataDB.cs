/*
 * Reads and writes rows of the LanraVexnewsComments table with ADO.NET. Insert, Update and Delete
 * take a MediaComment or its key; GetComment and GetMediaCommentsByPictureID map reader rows back
 * into MediaComment objects; the two DataSet methods return joined rows untyped. Table names are
 * concatenated from the prefix returned by QuasaRiaConnectionManager.GetOwnerAndQualifier, while
 * caller values travel as typed parameters. The methods share no state; each takes a connection
 * from QuasaRiaConnectionManager.GetDBConnection inside a using block. Only Insert, Update and
 * Delete catch exceptions; the read and vote methods let them reach the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace EvriRen.Modules.LanraVexNews
{
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// Static data access for the LanraVexnewsComments table. Every query builds table names from
    /// the owner and qualifier prefix, and each call opens its own connection.
    /// </summary>
    public class CommentsDataDB
    {
        /// <summary>
        /// Inserts one comment and returns the identity value the database assigned to it. It
        /// returns 0 on any exception, whether from the connection, the command or the conversion
        /// of the result.
        /// </summary>
        public static int Insert(MediaComment mc)
        {
            int commentID = 0;
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The trailing SELECT SCOPE_IDENTITY() runs in the same batch as the INSERT.
                    // It returns the identity generated by this insert, so the new CommentID comes
                    // back in a single round trip.
                    SqlCommand cmd = new SqlCommand(@"INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsComments" +
                " (PortalID,PictureID,UserID,AuthorName,RawComment,"+
                " FormatedComment,DateAdded,GoodVotes,BadVotes,"+
                " Approved,AuthorEmail,IsAuthorRegistrated,AuthorIP) VALUES "+
                "(@PortalID,@PictureID,@UserID,@AuthorName,@RawComment," +
                "@FormatedComment,@DateAdded,@GoodVotes,@BadVotes," +
                "@Approved,@AuthorEmail,@IsAuthorRegistrated,@AuthorIP) SELECT SCOPE_IDENTITY();", conn);
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = mc.PortalID;
                    cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = mc.PictureID;
                    
                                // A null UserID and the value -1 both mean no linked user, and
                                // both are stored as SQL NULL. GetComment and
                                // GetMediaCommentsByPictureID skip the assignment when they read
                                // NULL, so they never turn it back into -1.
                                if (mc.UserID != null && mc.UserID != -1)
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = mc.UserID;
                    else
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = DBNull.Value;

                    
                    cmd.Parameters.Add("@AuthorName", SqlDbType.NVarChar,100).Value = mc.AuthorName;
                    cmd.Parameters.Add("@RawComment", SqlDbType.NVarChar,2000).Value = mc.RawComment;
			        cmd.Parameters.Add("@FormatedComment", SqlDbType.NVarChar,2000).Value = mc.FormatedComment;
                    cmd.Parameters.Add("@DateAdded", SqlDbType.DateTime).Value = mc.DateAdded;
                    cmd.Parameters.Add("@GoodVotes", SqlDbType.Int).Value = mc.GoodVotes;
                    cmd.Parameters.Add("@BadVotes", SqlDbType.Int).Value = mc.BadVotes;
                    cmd.Parameters.Add("@Approved", SqlDbType.Bit).Value  = mc.Approved;
                    cmd.Parameters.Add("@AuthorEmail", SqlDbType.NVarChar,250).Value = mc.AuthorEmail;
                    cmd.Parameters.Add("@IsAuthorRegistrated", SqlDbType.Bit).Value = mc.IsAuthorRegistrated;
                    cmd.Parameters.Add("@AuthorIP", SqlDbType.NVarChar, 50).Value = mc.AuthorIP;
                    
                    // The INSERT itself produces no result set, so ExecuteScalar returns the first
                    // column of the first row of the SELECT. That value is the new identity, for
                    // example 57.
                    object objCommentID = cmd.ExecuteScalar();
                    // Convert.ToInt32 also handles the decimal that SCOPE_IDENTITY yields. If the
                    // value is DBNull, the conversion throws and the catch below leaves commentID
                    // at 0.
                    commentID = Convert.ToInt32(objCommentID);   
                    cmd.Dispose();
                }
            }
            catch (Exception)
            {
            }
            // Callers can treat 0 as a failed insert, since the value is only replaced after a
            // successful scalar read.
            return commentID;
        }

        /// <summary>
        /// Overwrites every column except DateAdded on the row matching mc.CommentID. It returns
        /// the affected row count: 1 for a match, 0 when no row has that ID or when an exception
        /// was caught.
        /// </summary>
        public static int Update(MediaComment mc)
        {
            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int rowsAffected = 0;

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // DateAdded is absent from the SET list, so the original creation time
                    // survives an update even when mc.DateAdded differs.
                    SqlCommand cmd = new SqlCommand(@"UPDATE " + ownerQualifier + "LanraVexnewsComments set " +
                      " PortalID=@PortalID,PictureID=@PictureID, " +
                      " UserID=@UserID,AuthorName=@AuthorName,RawComment=@RawComment, " +
                      " FormatedComment=@FormatedComment,GoodVotes=@GoodVotes,BadVotes=@BadVotes, " +
                      " Approved=@Approved,AuthorEmail=@AuthorEmail,IsAuthorRegistrated=@IsAuthorRegistrated, " +
                      " AuthorIP=@AuthorIP WHERE CommentID=@CommentID", conn);

                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = mc.CommentID;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = mc.PortalID;
                    cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = mc.PictureID;
                    
                    
                    // Same rule as in Insert: null or -1 clears the stored UserID to NULL.
                    if (mc.UserID != null && mc.UserID != -1)
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = mc.UserID;
                    else
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = DBNull.Value;
                    
                    cmd.Parameters.Add("@AuthorName", SqlDbType.NVarChar,100).Value = mc.AuthorName;

                    // Unlike Insert, RawComment and FormatedComment are added without a size, so
                    // ADO.NET sizes each parameter from the string it holds.
                    cmd.Parameters.Add("@RawComment", SqlDbType.NVarChar).Value = mc.RawComment;
			        cmd.Parameters.Add("@FormatedComment", SqlDbType.NVarChar).Value = mc.FormatedComment;
                    
                    cmd.Parameters.Add("@GoodVotes", SqlDbType.Int).Value = mc.GoodVotes;
                    cmd.Parameters.Add("@BadVotes", SqlDbType.Int).Value = mc.BadVotes;
                    cmd.Parameters.Add("@Approved", SqlDbType.Bit).Value = mc.Approved;
                    cmd.Parameters.Add("@AuthorEmail", SqlDbType.NVarChar,250).Value = mc.AuthorEmail;
                    cmd.Parameters.Add("@IsAuthorRegistrated", SqlDbType.Bit).Value = mc.IsAuthorRegistrated;
                    cmd.Parameters.Add("@AuthorIP", SqlDbType.NVarChar, 50).Value = mc.AuthorIP;


                    // ExecuteNonQuery reports how many rows the WHERE matched, so a stale
                    // CommentID yields 0 rather than an error.
                    rowsAffected = cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            }
            catch
            {
                // rowsAffected is still 0 here, because the assignment above never completed.
                return rowsAffected;
            }
            return rowsAffected;
        }

        /// <summary>
        /// Deletes the comment with the given ID in one batch that also touches the table's primary
        /// key constraint and indexes. It returns -1 when an exception is caught, so a caller can
        /// tell a failure apart from a row count.
        /// </summary>
        public static int Delete(int CommentID)
        {
            int rowsAffected = 0;
            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    
                    // The batch runs in a fixed order. It conditionally drops an index and the
                    // PK_CommentID constraint, deletes the row, re-adds PK_CommentID as a
                    // nonclustered primary key when OBJECT_ID finds none, then reorganizes two
                    // named indexes. The pieces are built from both GetOwnerAndQualifier and
                    // dbObjectQualifier, so all of those objects must exist under those names for
                    // the batch to succeed.
                    SqlCommand cmd = new SqlCommand(
                        "if (OBJECT_ID('" + QuasaRiaConnectionManager.dbObjectQualifier() + "' + '" + ownerQualifier + "PK_CommentID') IS NOT NULL) DROP INDEX ["+QuasaRiaConnectionManager.dbObjectQualifier() +"] ON " + ownerQualifier + "LanraVexnewsComments;" +
                        "if (OBJECT_ID('" + QuasaRiaConnectionManager.dbObjectQualifier() + "' + '" + ownerQualifier + "PK_CommentID') IS NOT NULL) ALTER TABLE " + ownerQualifier + "LanraVexnewsComments DROP CONSTRAINT [" + QuasaRiaConnectionManager.dbObjectQualifier() + "PK_CommentID]; " +
                        "DELETE FROM " + ownerQualifier + "LanraVexnewsComments where CommentID=@CommentID;" +
                        "if (OBJECT_ID('" + ownerQualifier + "PK_CommentID') IS NULL) ALTER TABLE " + ownerQualifier + "LanraVexnewsComments ADD CONSTRAINT [" + QuasaRiaConnectionManager.dbObjectQualifier() + "PK_CommentID] PRIMARY KEY NONCLUSTERED([CommentID]); " +
                        "ALTER INDEX PK_" + QuasaRiaConnectionManager.dbObjectQualifier() + "LanraVexnewsComments ON " + ownerQualifier + "LanraVexnewsComments REORGANIZE;" +
                        "ALTER INDEX IDX_" + QuasaRiaConnectionManager.dbObjectQualifier() + "LanraVexnewsComments_001 ON " + ownerQualifier + "LanraVexnewsComments REORGANIZE;", conn);

                    // Only the comment ID is parameterized; every object name in the batch comes
                    // from the qualifier calls.
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                    rowsAffected = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch
            {
                // Any failure anywhere in the batch lands here, including from the index
                // statements after the DELETE has run.
                rowsAffected = -1;
            }
            return rowsAffected;
        }

        /// <summary>
        /// Loads one comment by ID. When no row matches, it returns a new MediaComment with default
        /// values and CommentID left unset, not null, so callers must check the fields to detect a
        /// miss.
        /// </summary>
        public static MediaComment GetComment(int CommentID)
        {
            MediaComment jpc = new MediaComment();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(@"SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsComments " +
                " where CommentID=@CommentID", conn);

                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                // SingleRow tells the provider to expect at most one row, which fits a lookup on
                // the primary key.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);

                // HasRows is checked first so that Read and the casts below only run when a row
                // exists.
                if (dr.HasRows)
                {
                    dr.Read();

                    // CommentID is copied from the argument rather than read from the row, since
                    // the WHERE guarantees they are equal.
                    jpc.CommentID = CommentID;
                    jpc.PortalID = (int)dr["PortalID"];
                    jpc.PictureID = (int)dr["PictureID"];
                    // UserID is left at its default when the column is NULL, because casting
                    // DBNull to int would throw.
                    if (dr["UserID"] != DBNull.Value)
                        jpc.UserID = (int)dr["UserID"];
                    // The remaining casts assume these columns are non-NULL; a NULL in any of them
                    // throws InvalidCastException to the caller.
                    jpc.AuthorName = (string)dr["AuthorName"];
                    jpc.RawComment = (string)dr["RawComment"];
                    jpc.FormatedComment = (string)dr["FormatedComment"];
                    jpc.DateAdded = (DateTime)dr["DateAdded"];
                    jpc.GoodVotes = (int)dr["GoodVotes"];
                    jpc.BadVotes = (int)dr["BadVotes"];
                    jpc.Approved = (bool)dr["Approved"];
                    jpc.AuthorEmail = (string)dr["AuthorEmail"];
                    jpc.IsAuthorRegistrated = (bool)dr["IsAuthorRegistrated"];
                    jpc.AuthorIP = (string)dr["AuthorIP"];
                    dr.Close();
                }
                cmd.Dispose();
            }
            return jpc;
        }

        /// <summary>
        /// Returns all comments for one picture in one portal, ascending by CommentID, as a DataSet
        /// table named "RawData".
        /// </summary>
        public static DataSet GetCommentsByPictureID(int PortalID, int PictureID)
        {
            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // SELECT * over a LEFT OUTER JOIN returns the columns of both tables, so PictureID
                // appears twice. Comments whose picture row is missing still appear, with the
                // picture columns set to DBNull.
                string sqlString = @"SELECT * FROM " + ownerQualifier + "LanraVexnewsComments " +
            " LEFT OUTER JOIN " + ownerQualifier + "LanraVexnewsPictures " +
            " ON " + ownerQualifier + "LanraVexnewsComments.PictureID=" + ownerQualifier + "LanraVexnewsPictures.PictureID WHERE " + ownerQualifier + "LanraVexnewsComments.PictureID=@PictureID" +
            " AND " + ownerQualifier + "LanraVexnewsComments.PortalID=@PortalID ORDER BY " + QuasaRiaConnectionManager.dbObjectQualifier() + "LanraVexnewsComments.CommentID;";

                SqlCommand cmd = new SqlCommand(sqlString, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                SqlDataAdapter sqlDA = new SqlDataAdapter(cmd);
                // Fill names the table "RawData", so callers index the DataSet by that name. With
                // no matching comments the table exists but has zero rows.
                sqlDA.Fill(ds, "RawData");
            }
            return ds;
        }


        /// <summary>
        /// Builds a list of MediaComment objects for one picture in one portal, newest CommentID
        /// first. It returns an empty list when nothing matches.
        /// </summary>
        public static List<MediaComment> GetMediaCommentsByPictureID(int PortalID, int PictureID)
        {
            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            List<MediaComment> list = new List<MediaComment>();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // This is the same join as GetCommentsByPictureID, but ordered DESC, so the list
                // runs opposite to that DataSet's order.
                string sqlString = @"SELECT * FROM " + ownerQualifier + "LanraVexnewsComments " +
            " LEFT OUTER JOIN " + ownerQualifier + "LanraVexnewsPictures " +
            " ON " + ownerQualifier + "LanraVexnewsComments.PictureID=" + ownerQualifier + "LanraVexnewsPictures.PictureID WHERE " + ownerQualifier + "LanraVexnewsComments.PictureID=@PictureID" +
            " AND " + ownerQualifier + "LanraVexnewsComments.PortalID=@PortalID ORDER BY " + QuasaRiaConnectionManager.dbObjectQualifier() + "LanraVexnewsComments.CommentID DESC;";

                SqlCommand cmd = new SqlCommand(sqlString, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                SqlDataReader dr = cmd.ExecuteReader();
                // The HasRows test only guards the loop; with no rows, the list is returned empty.
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {

                        MediaComment jpc = new MediaComment();
                        jpc.CommentID = (int)dr["CommentID"];
                        // Because the comments table comes first in SELECT *, the name lookup
                        // finds the comment's PictureID column before the joined picture table's
                        // column of the same name.
                        jpc.PictureID = (int)dr["PictureID"];
                        // NULL UserID leaves the property unset, matching GetComment.
                        if (dr["UserID"] != DBNull.Value)
                            jpc.UserID = (int)dr["UserID"];

                        jpc.IsAuthorRegistrated = (bool)dr["IsAuthorRegistrated"];
                        jpc.AuthorEmail = (string)dr["AuthorEmail"];
                        jpc.AuthorName = (string)dr["AuthorName"];
                        jpc.RawComment = (string)dr["RawComment"];
                        jpc.FormatedComment = (string)dr["FormatedComment"];
                        jpc.DateAdded = (DateTime)dr["DateAdded"];
                        jpc.GoodVotes = (int)dr["GoodVotes"];
                        jpc.BadVotes = (int)dr["BadVotes"];
                        jpc.Approved = (bool)dr["Approved"];
                        // This second read of AuthorEmail only assigns when the column is not
                        // NULL; the unconditional cast above has already run by then.
                        if (dr["AuthorEmail"] != DBNull.Value)
                            jpc.AuthorEmail = (string)dr["AuthorEmail"];
                        list.Add(jpc);
                    }
                }
                cmd.Dispose();
            }
            return list;
        }

        /// <summary>
        /// Returns comments in a portal whose PictureID matches a LanraVexnewsJournal row with the
        /// given JournalID, ascending by CommentID, as table "RawData".
        /// </summary>
        public static DataSet GetJournalCommentsByJournalID(int PortalID, int journalID)
        {
            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The WHERE tests a column of LanraVexnewsJournal. Rows without a matching journal
                // row have NULL there and drop out, so only comments joined to that journal are
                // returned.
                string sqlString = @"SELECT * FROM " + ownerQualifier + "LanraVexnewsComments " +
            " LEFT OUTER JOIN " + ownerQualifier + "LanraVexnewsJournal " +
            " ON " + ownerQualifier + "LanraVexnewsComments.PictureID=" + ownerQualifier + "LanraVexnewsJournal.PictureID WHERE " + ownerQualifier + "LanraVexnewsComments.PortalID=@PortalID AND " + ownerQualifier + "LanraVexnewsJournal.JournalID=@journalID  ORDER BY " + QuasaRiaConnectionManager.dbObjectQualifier() + "LanraVexnewsComments.CommentID;";

                SqlCommand cmd = new SqlCommand(sqlString, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@journalID", SqlDbType.Int).Value = journalID;
                SqlDataAdapter sqlDA = new SqlDataAdapter(cmd);
                // As in GetCommentsByPictureID, an empty result still yields a "RawData" table
                // with zero rows.
                sqlDA.Fill(ds, "RawData");
            }
            return ds;
        }

        /// <summary>
        /// Adds one good vote to the comment. The increment happens inside the UPDATE, so
        /// concurrent votes each add 1 without a separate read. An unknown ID changes nothing and
        /// raises no error.
        /// </summary>
        public static void AddCommentVoteUp(int CommentID)
        {

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(@"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsComments " +
                " SET GoodVotes=GoodVotes+1 WHERE CommentID=@CommentID", conn);

                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                // The affected row count overwrites the local CommentID and is not returned.
                CommentID = cmd.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Adds one bad vote. It works exactly like AddCommentVoteUp but on the BadVotes column.
        /// </summary>
        public static void AddCommentVoteDown(int CommentID)
        {

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(@"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsComments " +
                " SET BadVotes=BadVotes+1 WHERE CommentID=@CommentID", conn);
                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                // As in AddCommentVoteUp, the row count is assigned to the parameter and not
                // returned.
                CommentID = cmd.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Adds arbitrary amounts to both vote counters in one UPDATE. For example, GoodVote=1 and
        /// BadVote=0 on a row with 4 good and 2 bad votes leaves 5 and 2. A negative argument
        /// subtracts from its counter.
        /// </summary>
        public static void VoteOnComment(int CommentID, int GoodVote, int BadVote)
        {

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(@"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsComments " +
                " SET BadVotes=BadVotes+@BadVote,GoodVotes=GoodVotes+@GoodVote WHERE CommentID=@CommentID", conn);

                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                cmd.Parameters.Add("@GoodVote", SqlDbType.Int).Value = GoodVote;
                cmd.Parameters.Add("@BadVote", SqlDbType.Int).Value = BadVote;
                // As in the other vote methods, the affected row count is assigned to the local
                // parameter and not returned.
                CommentID = cmd.ExecuteNonQuery();

            }
        }
    }
}
