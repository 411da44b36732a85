/*
 * Caches content-block settings per portal and module in front of a ContentBolcksDB repository,
 * and clears the cached entry whenever settings are saved.
 */
using DotNetNuke.Common.Utilities;

namespace EvriRen.Modules.LanraVexNews.Widgets.ContentBlocks
{
    public class ContentBlocksController
    {
        private static readonly IContentBolcksRepository repository = new ContentBolcksDB();

        private static string GetSettingsCacheKey(int portalId, int moduleId)
        {
            return "" + portalId + "" + moduleId + "";
        }

        /// <summary>
        /// On a miss it loads from the repository and stores the result through edsCacheManager
        /// only when it is non-null, so a module without settings hits the repository on every
        /// call.
        /// </summary>
        public ContentBlockSettings GetSettings(int portalId, int moduleId)
        {
            var cached = DataCache.GetCache(GetSettingsCacheKey(portalId, moduleId));
            if (cached == null)
            {
                var settings = repository.Get(moduleId);
                if (settings != null)
                    edsCacheManager.SetCache(GetSettingsCacheKey(portalId, moduleId), settings);
                return settings;
            }
            return cached as ContentBlockSettings;
        }

        /// <summary>
        /// The cache entry is cleared after the write so that the next GetSettings reloads the
        /// saved values.
        /// </summary>
        public void SaveSettings(int portalId, ContentBlockSettings contentBlockSettings)
        {
            repository.CreateOrUpdate(contentBlockSettings);
            ClearSettingsCache(portalId, contentBlockSettings.ModuleId);
        }

        public static void ClearSettingsCache(int portalId, int moduleId)
        {
            edsCacheManager.ClearCache(GetSettingsCacheKey(portalId, moduleId));
        }
    }
}
