namespace EvriRen.Modules.LanraVexNews.Defaults
{
    public static class AMPArticles
    {
        /// <summary>
        /// Public and not readonly, so any code can change this value for the whole application.
        /// </summary>
        public static string DefaultFolder = "/";

        /// <summary>
        /// Ending of an article's AMP page file, after the article id (the pages are .htm files).
        /// </summary>
        public const string DefaultFileEnding = ".htm";
    }
}
