namespace EvriRen.Modules.LanraVexNews.Comments
{
    /// <summary>
    /// Setting values and markup pieces of the module's own (internal) comments.
    /// </summary>
    internal static class NewsFrameworkComments
    {
        /// <summary>CommentsSource value for the module's own comments (as Comments.ashx checks).</summary>
        public const string INDIVIDUAL_COMMENTS = "internal";
        /// <summary>CommentsAvatarProvider value for Gravatar images.</summary>
        public const string AVATAR_GRAVATAR = "gravatar";
        public const string GRAVATAR_HASH_ALGORITHM = "MD5";
        /// <summary>{0} is the hash of the commenter's e-mail.</summary>
        public const string GRAVATAR_TEMPLATE = "https://www.gravatar.com/avatar/{0}";
        /// <summary>Opens the comments wrapper; the article id and count follow as its data attribute.</summary>
        public const string NEWS_COMMENTS_JASON = "<div class=\"edn_comments\" data-comments=";
        public const string TOKEN_ARTICLE_ID = "articleId";
        public const string TOKEN_COMMENTS_COUNT = "commentsCount";
    }
}
