// Stand-in for the maker's cache-name library (another assembly of the maker, not served by any
// registry): only the cache key prefix that the module's settings controller uses.
namespace EvriRen.Cache
{
    public static class DNNSolutionName
    {
        public static class Cache
        {
            public static class ModuleSettings
            {
                /// <summary>
                /// Prefix of the cached portal and module settings ("edsNews-{portal}-..."), the
                /// prefix that edsCacheManager clears for a portal.
                /// </summary>
                public const string NewsPortal = "edsNews-";
            }
        }
    }
}
