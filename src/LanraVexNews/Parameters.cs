namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Query string keys of the module's links: the module id, and the category id and name that
    /// the list handlers also read (GetContentList's "catid" and "category").
    /// </summary>
    public static class Parameters
    {
        public const string NewsModuleId = "mid";
        public const string QueryStringCategoryID = "catid";
        public const string QueryStringCategoryName = "category";
    }
}
