namespace EvriRen.Modules.LanraVexNews.Defaults
{
    /// <summary>
    /// Prefix of the module's cache keys.
    /// </summary>
    public static class ModuleCache
    {
        public const string CacheKey = "LanraVexNews_";
    }
}
