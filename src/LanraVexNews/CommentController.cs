/*
 * Forwards each comment operation (insert, update, delete, single lookup, listing by picture or by
 * journal, and voting) straight to the matching static CommentsDataDB method with the same
 * arguments, and returns that method's result unchanged. No validation, caching or error handling
 * happens in this layer.
 */
using System.Data;

namespace EvriRen.Modules.LanraVexNews
{
    public class CommentController
    {
        public int Insert(MediaComment c)
        {
            return CommentsDataDB.Insert(c);
        }

        public int Update(MediaComment c)
        {
            return CommentsDataDB.Update(c);
        }

        public int Delete(int CommentID)
        {
            return CommentsDataDB.Delete(CommentID);
        }

        public MediaComment GetComment(int CommentID)
        {
            return CommentsDataDB.GetComment(CommentID);
        }

        public DataSet GetCommentsByPictureID(int PortalID, int PictureID)
        {
            return CommentsDataDB.GetCommentsByPictureID(PortalID, PictureID);
        }

        public DataSet GetJournalCommentsByJournalID(int PortalID, int journalID)
        {
            return CommentsDataDB.GetJournalCommentsByJournalID(PortalID, journalID);
        }

        public void AddCommentVoteUp(int CommentID)
        {
            CommentsDataDB.AddCommentVoteUp(CommentID);
        }

        public void AddCommentVoteDown(int CommentID)
        {
            CommentsDataDB.AddCommentVoteDown(CommentID);
        }

        /// <summary>
        /// Both vote values are passed through exactly as given. How they are applied to the
        /// comment is decided entirely inside CommentsDataDB.VoteOnComment.
        /// </summary>
        public void VoteOnComment(int CommentID, int GoodVote, int BadVote)
        {
            CommentsDataDB.VoteOnComment(CommentID, GoodVote, BadVote);
        }
    }
}
