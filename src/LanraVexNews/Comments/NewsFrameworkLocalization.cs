namespace EvriRen.Modules.LanraVexNews.Comments
{
    /// <summary>
    /// Resource keys of the comment texts, looked up in the comments resource file.
    /// </summary>
    internal static class NewsFrameworkLocalization
    {
        public const string Comments_Visible_Only_To_Subscribers = "Comments_Visible_Only_To_Subscribers";
        public const string Comments_Load_More_Threaded = "Comments_Load_More_Threaded";
        public const string Comments_Load_More = "Comments_Load_More";
        public const string Comments_Load_Rest = "Comments_Load_Rest";
        public const string Comments_Loading = "Comments_Loading";
        public const string Comments_Deleted = "Comments_Deleted";
        public const string Comments_Respond = "Comments_Respond";
        public const string Comments_Edit = "Comments_Edit";
        public const string Comments_Delete_Link = "Comments_Delete_Link";
    }
}
