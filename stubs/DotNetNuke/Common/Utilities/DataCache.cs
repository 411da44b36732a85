// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Caches in HttpRuntime.Cache.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;

namespace DotNetNuke.Common.Utilities
{
    public class DataCache
    {
        public static object GetCache(string cacheKey)
        {
            return HttpRuntime.Cache[cacheKey];
        }

        public static T GetCache<T>(string cacheKey)
        {
            var value = GetCache(cacheKey);
            return value is T ? (T)value : default(T);
        }

        /// <summary>Keeps the value while it is read within the sliding time; a null value removes the key.</summary>
        public static void SetCache(string cacheKey, object value, TimeSpan slidingExpiration)
        {
            if (value == null)
                HttpRuntime.Cache.Remove(cacheKey);
            else
                HttpRuntime.Cache.Insert(cacheKey, value, null, Cache.NoAbsoluteExpiration, slidingExpiration);
        }

        public static void RemoveCache(string cacheKey)
        {
            HttpRuntime.Cache.Remove(cacheKey);
        }

        /// <summary>Removes every key that starts with the prefix.</summary>
        public static void ClearCache(string cachePrefix)
        {
            var keys = new List<string>();
            foreach (DictionaryEntry entry in HttpRuntime.Cache)
            {
                var key = (string)entry.Key;
                if (key.StartsWith(cachePrefix, StringComparison.Ordinal))
                    keys.Add(key);
            }
            foreach (var key in keys)
                HttpRuntime.Cache.Remove(key);
        }
    }
}
