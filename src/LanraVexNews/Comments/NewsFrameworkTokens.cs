namespace EvriRen.Modules.LanraVexNews.Comments
{
    /// <summary>
    /// Template tokens that the comments controller replaces.
    /// </summary>
    internal static class NewsFrameworkTokens
    {
        public const string CommentsToken = "[Comments]";
    }
}
