namespace EvriRen.Modules.LanraVexNews.Categories.View
{
    /// <summary>
    /// Query-string keys and image folder names of the category tree.
    /// </summary>
    internal static class CommonKeys
    {
        // Read from the request.
        public const string QS_Article = "ArticleID";
        public const string QS_RecurringEvent = "Recurring";

        // Parts of the category links.
        public const string QS_Category = "&cat=";
        public const string QS_CategoryName = "&CategoryName=";
        public const string QS_Locale = "&language=";
        public const string QS_Author = "&amid=";
        public const string QS_AuthorDisplay = "am";
        public const string AuthorDisplay_One = "1";
        public const string QS_LocalizedView = "hidenotcurlang";
        public const string LocalizedView_Yes = "yes";
        public const string QS_LocalizedViewAmp_Yes = "&hidenotcurlang=yes";

        // Category thumbnails, under the portal's home folder.
        public const string Category_ImageFolderName = "CategoryImages/";
        public const string Category_ImageFolderWid = "s";
        public const string Category_ImageDefaultName = "_";
    }
}
