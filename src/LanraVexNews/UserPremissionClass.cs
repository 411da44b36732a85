using System.Web;
namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Permissions of a user.
    /// </summary>
    public class UserPremissionClass
    {
        /// <summary>
        /// id of user.
        /// </summary>
        private int _iUserID;
        /// <summary>
        /// A new instance has UserID 0 and every permission false, so it grants nothing until each
        /// flag is set.
        /// </summary>
        public int UserID
        {
            get { return this._iUserID; }
            set { this._iUserID = value; }
        }

        //Comments View-Addition-Editing-Deleting:
        //---------------------------------------

        /// <summary>
        /// Whether user can or can't see comments.
        /// </summary>
        private bool _bShowComments;
        /// <summary>
        /// Each flag is stored on its own. Nothing here makes adding, editing or deleting comments
        /// depend on being allowed to see them.
        /// </summary>
        public bool ShowComments
        {
            get { return _bShowComments; }
            set { _bShowComments = value; }
        }

        /// <summary>
        /// Whether user can or can't add comments.
        /// </summary>
        private bool _bAllowToComment;
        public bool AllowToComment
        {
            get { return _bAllowToComment; }
            set { _bAllowToComment = value; }
        }

        /// <summary>
        /// Whether user can or can't edit comments.
        /// </summary>
        private bool _bCommentEditing;
        public bool CommentEditing
        {
            get { return _bCommentEditing; }
            set { _bCommentEditing = value; }
        }

        /// <summary>
        /// Whether user can or can't delete comments.
        /// </summary>
        private bool _bCommentDeleting;
        public bool CommentDeleting
        {
            get { return _bCommentDeleting; }
            set { _bCommentDeleting = value; }
        }

        //Ratings View-Addition
        //----------------------

        /// <summary>
        /// Whether user can or can't see the ratings of article/media items.
        /// </summary>
        private bool _bShowRating;
        /// <summary>
        /// The same holds for ratings: AllowToRate does not require ShowRating in this class.
        /// </summary>
        public bool ShowRating
        {
            get { return _bShowRating; }
            set { _bShowRating = value; }
        }

        /// <summary>
        /// Whether user can or can't rate the article/media items.
        /// </summary>
        private bool _bAllowToRate;
        public bool AllowToRate
        {
            get { return _bAllowToRate; }
            set { _bAllowToRate = value; }
        }

        //Media Download Line
        //--------------------

        /// <summary>
        /// Whether user can or can't download media items.
        /// </summary>
        private bool _bAllowToDownload;
        public bool AllowToDownload
        {
            get { return _bAllowToDownload; }
            set { _bAllowToDownload = value; }
        }       

        //Media Sharing Line
        //------------------

        /// <summary>
        /// Whether user can or can't like media items.
        /// </summary>
        private bool _bAllowToLike;
        public bool AllowToLike
        {
            get { return _bAllowToLike; }
            set { _bAllowToLike = value; }
        }
    }
}
