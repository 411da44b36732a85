/*
 * Caches the RecentComments widget settings per portal and module. GetSettings returns the cached
 * object, or loads it from the repository by module id and caches it. SaveSettings writes through
 * the repository and then drops the cached entry, so the next read reloads it. Reads go through
 * DataCache, while writes and clears go through edsCacheManager, and both use the key from
 * GenerateSettingsCacheKey.
 */
using DotNetNuke.Common.Utilities;
using EvriRen.Modules.LanraVexNews.Widgets.RecentComments;

namespace EvriRen.Modules.LanraVexNews.Widgets.RecentComments
{
    public class RecentCommentsController : IModuleSettings<RecentCommentsSettings>
    {
        private static readonly IRecentCommentsRepository _repository = new RecentCommentsDB();

        private static string GenerateSettingsCacheKey(int portalId, int moduleId)
        {
            return "LanraVexnewsRecentComments:" + portalId + ":" + moduleId;
        }
        /// <summary>
        /// The HTML prefix is the settings key plus a trailing ':'. For portal 0, module 5 the
        /// settings key is "LanraVexnewsRecentComments:0:5" and an HTML key is
        /// "LanraVexnewsRecentComments:0:5:en-US", so the two kinds of key never collide.
        /// </summary>
        public static string GetHtmlPrefixCacheKey(int portalId, int moduleId)
        {
            return "LanraVexnewsRecentComments:" + portalId + ":" + moduleId + ":";
        }
        public static string GetHtmlCacheKey(int portalId, int moduleId, string localeCode)
        {
            return GetHtmlPrefixCacheKey(portalId, moduleId) + localeCode;
        }
        public RecentCommentsSettings GetSettings(int portalId, int moduleId)
        {
            var oRecentComments = DataCache.GetCache(GenerateSettingsCacheKey(portalId, moduleId));
            if (oRecentComments == null)
            {
                var recentComments = _repository.Get(moduleId);
                // A null result is returned but not cached, so a missing row is looked up again on
                // every call.
                if (recentComments != null)
                {
                    edsCacheManager.SetCache(GenerateSettingsCacheKey(portalId, moduleId), recentComments);
                }
                return recentComments;
            }
            return oRecentComments as RecentCommentsSettings;
        }

        public void SaveSettings(int portalId, RecentCommentsSettings recentCommentsSettings)
        {
            _repository.CreateOrUpdate(recentCommentsSettings);
            ClearSettingsCache(portalId, recentCommentsSettings.ModuleId);
        }

        public static void ClearSettingsCache(int portalId, int moduleId)
        {
            edsCacheManager.ClearCache(GenerateSettingsCacheKey(portalId, moduleId));
        }

    }
}
