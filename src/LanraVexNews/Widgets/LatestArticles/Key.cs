namespace EvriRen.Modules.LanraVexNews.Widgets.LatestArticles
{
    /// <summary>
    /// Pieces of the Latest Articles widget's cache keys.
    /// </summary>
    internal static class Key
    {
        public const string LatestArticles = "LanraVexNews_LatestArticles_";
        public const string Separator = "|";
    }
}
