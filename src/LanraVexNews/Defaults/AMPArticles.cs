namespace EvriRen.Modules.LanraVexNews.Defaults
{
    public static class AMPArticles
    {
        /// <summary>
        /// Public and not readonly, so any code can change this value for the whole application.
        /// </summary>
        public static string DefaultFolder = "/";
    }
}
