using System;
namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// class to store settings of transducer(slideshow media box)
    /// </summary>
    public class SmbSettings
    {
        /// <summary>
        /// information about module of this id
        /// </summary>
        private int _iModuleID;
        public int ModuleID
        {
            get { return _iModuleID; }
            set { _iModuleID = value; }
        }

        /// <summary>
        /// option to show\hide details panel
        /// </summary>
        private bool _bShowDetails;
        /// <summary>
        /// Unlike its neighbours, this property starts in lowercase. Anything that binds by name
        /// must use this exact spelling, as with ShowFacbook and ShowPinterst.
        /// </summary>
        public bool showDetailsPanel
        {
            get { return _bShowDetails; }
            set { _bShowDetails = value; }
        }

        /// <summary>
        /// show or not item's title in the center of slidshow
        /// </summary>
        private bool _showTitle;
        public bool ShowTitle
        {
            get { return _showTitle; }
            set { _showTitle = value; }
        }

        /// <summary>
        /// show or not item's description in the center of slidshow
        /// </summary>
        private bool _showDescription;
        public bool ShowDescription
        {
            get { return _showDescription; }
            set { _showDescription = value; }
        }

        /// <summary>
        /// show or not slidshow items thumbnails at the footer of slidshow 
        /// </summary>
        private bool _showThumbnails;
        public bool ShowThumbnails
        {
            get { return _showThumbnails; }
            set { _showThumbnails = value; }
        }

        /// <summary>
        /// show social sharing buttons to let user to share the post on social media.
        /// </summary>
        private bool _showSocialSharing;
        public bool ShowSocialSharing
        {
            get { return _showSocialSharing; }
            set { _showSocialSharing = value; }
        }

        /// <summary>
        /// show or not facebook sharing button to let user to share the post on social media.
        /// </summary>
        private bool _showFacbook;
        public bool ShowFacbook
        {
            get { return _showFacbook; }
            set { _showFacbook = value; }
        }

        /// <summary>
        /// show or not twitter sharing button to let user to share the post on social media.
        /// </summary>
        private bool _showTwitter;
        public bool ShowTwitter
        {
            get { return _showTwitter; }
            set { _showTwitter = value; }
        }

        /// <summary>
        /// show or not googleplus sharing button to let user to share the post on social media.
        /// </summary>
        private bool _showGooglePlus;
        public bool ShowGooglePlus
        {
            get { return _showGooglePlus; }
            set { _showGooglePlus = value; }
        }

        /// <summary>
        /// show or not pinterst sharing button to let user to share the post on social media.
        /// </summary>
        private bool _showPinterst;
        public bool ShowPinterst
        {
            get { return _showPinterst; }
            set { _showPinterst = value; }
        }

        /// <summary>
        /// show or not LinkedIn sharing button to let user to share the post on social media.
        /// </summary>
        private bool _showLinkedin;
        public bool ShowLinkedin
        {
            get { return _showLinkedin; }
            set { _showLinkedin = value; }
        }        

        /// <summary>
        /// show or not uploader info.
        /// </summary>
        private bool _ShowUploaderInfo;
        public bool ShowUploaderInfo
        {
            get { return _ShowUploaderInfo; }
            set { _ShowUploaderInfo = value; }
        }      

        /// <summary>
        /// show or not link to email the post
        /// </summary>
        private bool _showEmailLink;
        public bool ShowEmailLink
        {
            get { return _showEmailLink; }
            set { _showEmailLink = value; }
        }

        /// <summary>
        /// Avatar Provider
        /// </summary>
        private int _iAvatarProvider;
        public int AvatarProvider
        {
            get { return _iAvatarProvider; }
            set { _iAvatarProvider = value; }
        }

        /// <summary>
        /// Wether include comment to the journal item
        /// </summary>
        private bool _bPostCommentToJournal;
        public bool PostCommentToJournal
        {
            get { return _bPostCommentToJournal; }
            set { _bPostCommentToJournal = value; }
        }

        /// <summary>
        /// Show or not download link
        /// </summary>
        /// <returns></returns>
        private bool _ShowDownloadLink;
        public bool ShowDownloadLink
        {
            get { return _ShowDownloadLink; }
            set { _ShowDownloadLink = value; }
        }

        /// <summary>
        /// A new instance has every flag false and ModuleID 0. Only AvatarProvider starts non-zero,
        /// at 1.
        /// </summary>
        public SmbSettings()
            : base()
        {
            this._iAvatarProvider = 1;
        }
    }

    /// <summary>
    /// Item init options for slideshow media box server side initializaion
    /// </summary>
    public class SmbItemInitOptions
    {
        /// <summary>
        /// Public fields rather than properties. A new instance has zero ids, null strings and
        /// DateTime.MinValue for DateUploaded, apart from the values set in the constructor.
        /// </summary>
        public int tabID;
        public int portalID;
        public int moduleID;
        public int articleID;
        public int mediaID;
        public int userIDUploader;
        public int userIDVisitor;
        public int mediaPosition;

        public string itemResource;
        public string videoType;
        /// <summary>
        /// Width and height are kept as strings, not numbers.
        /// </summary>
        public string mWidth;
        public string mHeight;
        public string thumbnailPath;
        public string title;
        public string description;
        public string type;
        public string ratingValue;
        public string downloadUrl;
        public string mediaBackURL;

        public DateTime DateUploaded;

        /// <summary>
        /// Both journal ids are nullable and stay null unless assigned.
        /// </summary>
        public int? journaID;
        /// <summary>
        /// A string, not a bool; it starts as the text "false".
        /// </summary>
        public string isRatedByCurrentUser;

        public int? journalModuleId;

        public SmbItemInitOptions()
            : base()
        {
            // These two start empty rather than null, unlike the other string fields.
            this.downloadUrl = string.Empty;
            this.mediaBackURL = string.Empty;
            this.isRatedByCurrentUser = "false";
        }
    }

    /// <summary>
    /// Init options of slideshow script for server side initialization
    /// </summary>
    public class SmbScriptInitOptions
    {
        /// <summary>
        /// No constructor: fields start at 0, null and false.
        /// </summary>
        public int moduleID;
        public string containerID;

        public bool requireAuthorInfo;

        public bool notifySocialGroup;
    }

    /// <summary>
    /// frields relationship to allow module to comment on journal posts(item)
    /// </summary>
    public class FriendRelatios
    {
        /// <summary>
        /// usersRaltionShip is null unless assigned.
        /// </summary>
        public int userIDUploader;
        public int userIDVisitor;
        public DotNetNuke.Entities.Users.Social.UserRelationship usersRaltionShip;
    }

    public class LikeMessageLocalization
    {
        public string Nobodylikedthisitem;
        public string Youlikedthisitem;
        public string Youandoneotherperson;
        public string Onepersonlikedthisitem;
        public string Youand;
        public string Otherpeoplelikedthisitem;
        public string Peoplelikedthisitem;

        /// <summary>
        /// English default texts; each can be replaced with a localized string.
        /// </summary>
        public LikeMessageLocalization() : base()
        {
            this.Nobodylikedthisitem = "Nobody liked this item";
            this.Youlikedthisitem = "You liked this item";
            this.Youandoneotherperson = "You and 1 other person";
            this.Onepersonlikedthisitem = "1 person liked this item";
            // "You and" has no trailing space, so whatever follows must bring its own.
            this.Youand = "You and";
            // The two plural texts start with a space so a count can go directly in front: 3
            // followed by " People liked this item" gives "3 People liked this item".
            this.Otherpeoplelikedthisitem = " Other people liked this item";
            this.Peoplelikedthisitem = " People liked this item";
        }
    }
}
