/*
 * Reads and saves Latest Articles settings through a repository, with a cache keyed by portal and
 * module in front. GetSettings tries DataCache first, loads from the repository on a miss and
 * caches only non-null results. SaveSettings writes through the repository, then clears the cache
 * entry so the next read reloads.
 */
using DotNetNuke.Common.Utilities;

namespace EvriRen.Modules.LanraVexNews.Widgets.LatestArticles
{
    public class LatestArticlesController
    {
        /// <summary>
        /// One static repository instance is shared by every controller.
        /// </summary>
        private static readonly ILatestArticlesRepository _repository = new LatestArticlesDB();

        private static string GetSettingsCacheKey(int portalId, int moduleId)
        {
            return Key.LatestArticles + portalId + "_" + moduleId;
        }
        /// <summary>
        /// Obtains the Latest Articles module settings
        /// </summary>
        public LatestArticlesSettings GetSettings(int portalId, int moduleId)
        {
            var latestArticlesSettingsCached = DataCache.GetCache(GetSettingsCacheKey(portalId, moduleId));

            if (latestArticlesSettingsCached == null)
            {
                var latestArticlesSettings = _repository.Get(moduleId);
                // Null results are not cached, so missing settings reach the repository on each
                // call.
                if (latestArticlesSettings != null)
                {
                    edsCacheManager.SetCache(GetSettingsCacheKey(portalId, moduleId), latestArticlesSettings);
                }

                return latestArticlesSettings;
            }
            else
            {
                // A cached object of another type comes back as null.
                return latestArticlesSettingsCached as LatestArticlesSettings;
            }
        }

        /// <summary>
        /// Save the Latest Articles module settings
        /// </summary>
        public void SaveSettings(int portalId, LatestArticlesSettings latestArticlesSettings)
        {
            _repository.CreateOrUpdate(latestArticlesSettings);
            // Cleared after the write, so the next GetSettings reads the saved values.
            ClearSettingsCache(portalId, latestArticlesSettings.ModuleId);
        }

        public static void ClearSettingsCache(int portalId, int moduleId)
        {
            edsCacheManager.ClearCache(GetSettingsCacheKey(portalId, moduleId));
        }
    }
}
