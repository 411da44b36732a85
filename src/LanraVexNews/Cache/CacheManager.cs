using System;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Cache
{
    public static class CacheManager
    {
        public static string GetCacheKey(string key)
        {
            return "EasyDNNnew" + key;
        }

        public static void Set<T>(string key, T value)
        {
            // Lifetime is 20 minutes per step of the host performance setting, so a setting of 3
            // caches for 60 minutes and 0 caches nothing.
            edsCacheManager.SetCache(key, value);
        }
    }
}
