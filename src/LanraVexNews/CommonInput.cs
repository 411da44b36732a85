namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Names of the request parameters and context items the gallery handler reads, and the key of
    /// its JSON answer.
    /// </summary>
    internal static class CommonInput
    {
        public const string ItemId = "ItemId";
        public const string ModuleId = "ModuleId";
        public const string TabId = "TabId";
        public const string TabModuleId = "TabModuleId";
        public const string ImagePositioningDisabled = "ImagePositioningDisabled";
        /// <summary>Query-string part "&amp;AdminGallery"; the handler reads it without the "&amp;".</summary>
        public const string AdminGallery = "&AdminGallery";
        /// <summary>Context items DNN fills for each request.</summary>
        public const string PortalSettings = "PortalSettings";
        public const string UserInfo = "UserInfo";
        /// <summary>Opening quote and name of the answer's result member.</summary>
        public const string Result = "\"result";
    }
}
