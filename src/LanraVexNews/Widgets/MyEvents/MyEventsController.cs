/*
 * Loads My Events widget settings from MyEventsDB through a read-through cache keyed by portal and
 * module. Saving writes to the repository and then clears that cache entry, so the next read
 * reloads the settings.
 */
using DotNetNuke.Common.Utilities;
using System.Web.Caching;

namespace EvriRen.Modules.LanraVexNews.Widgets.MyEvents
{
    public class MyEventsController
    {
        private static readonly IMyEventsRepository _myEventsRepository = new MyEventsDB();

        public MyEventsSettings GetSettings(int portalId, int moduleId)
        {
            string cachekey = MyEventsCacheKeyPrefix(portalId, moduleId);
            object objObject = DataCache.GetCache(cachekey);
            
            if (objObject == null)
            {
                // A null result is not cached, so a missing record is queried again on every call.
                MyEventsSettings settings = _myEventsRepository.Get(moduleId);
                
                if (settings != null)
                {
                    edsCacheManager.SetCache(cachekey, settings);
                }
                
                return settings;
            }
            
            // The as-cast yields null if an object of another type is stored under this key.
            return (objObject as MyEventsSettings);
        }

        public void SaveSettings(int portalId, MyEventsSettings myEventsSettings)
        {
            _myEventsRepository.CreateOrUpdate(myEventsSettings);
            ClearSettingsCache(portalId, myEventsSettings.ModuleId);
        }

        public static void ClearSettingsCache(int portalId, int moduleId)
        {
            edsCacheManager.ClearCache(MyEventsCacheKeyPrefix(portalId, moduleId));
        }

        private static string MyEventsCacheKeyPrefix(int portalId, int moduleId)
        {
            // Gives the same string as MyEventsCache.GetHtmlPrefixCacheKey, so the settings
            // entry's key is also the start of every HTML cache key for the module.
            return Modules.LanraVexNews.Defaults.ModuleCache.CacheKey + portalId + "_" + moduleId + "_";
        }
    }
}
