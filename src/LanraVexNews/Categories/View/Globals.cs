namespace EvriRen.Modules.LanraVexNews.Categories.View
{
    /// <summary>
    /// Query-string parts of the category links (friendly-URL form with "&amp;", and the
    /// NavigateURL form without).
    /// </summary>
    internal static class Globals
    {
        public const string QueryStringHome = "?tabid=";
        public const string QueryStringAmp = "&";
        public const string QueryStringAmpModule = "&mid=";
        public const string QS_GarleRioMID = "mid=";

        internal static class QueryStrings
        {
            public const string FromModuleID = "mid=";
            public const string FromModuleIDFURL = "&mid=";
            public const string UserModuleID = "amid=";
            public const string UserModuleIDFURL = "&amid=";
            public const string AuthorsInMenu = "am=1";
            public const string ModuleIDFURL = "&am=1";
            public const string HideUnlocalized = "hidenotcurlang=yes";
            public const string HideUnlocalizedFURL = "&hidenotcurlang=yes";
            public const string CategoryID = "cat=";
            public const string CategoryIDFURL = "&cat=";
        }
    }
}
