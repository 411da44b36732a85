namespace EvriRen.Modules.LanraVexNews.Services
{
    /// <summary>
    /// Request keys, session keys, vote values and journal XML names of the social media box
    /// handler (SocialMediaBox).
    /// </summary>
    public static class GarratraStrings
    {
        // Request keys; "language" and "journalid" as the handler's own links name them.
        public const string PortalId = "PortalId";
        public const string ModuleId = "ModuleId";
        public const string Culture = "language";
        public const string Method = "method";
        public const string Action = "action";
        public const string PictureID = "pictureID";
        public const string MediaID = "mediaId";
        public const string JournalItemID = "journalid";
        public const string JournalModuleId = "journalModuleId";
        public const string IsJournal = "isJournal";
        public const string NewComment = "newComment";
        public const string PictureCommentId = "pictureCommentId";
        public const string Direction = "direction";
        public const string Rate = "rate";
        public const string UserId = "userId";

        // The DNN user that the host puts in the request items (as HttpHandlerBase reads it).
        public const string CurrentUser = "UserInfo";

        // Votes: a session entry CommentVote + comment id holds the visitor's last vote.
        public const string CommentVote = "CommentVote";
        public const string Up = "up";
        public const string Down = "down";
        public const string ResultDown = "result-";

        // Likes in a journal item's XML, as SocialMediaBoxController reads them: likeUserID
        // nodes with the user id in their Value attribute.
        public const string LikeAddNote = "likeUserID";
        public const string UserIdEn = "Value";
    }
}
