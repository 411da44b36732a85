/*
 * Caches the news module's settings, permissions, gallery configurations, author profiles and
 * activation data in the DotNetNuke data cache, and removes groups of those entries when the
 * underlying data changes. Each getter builds a key, reads the cache, and on a miss loads the
 * value from a controller or data-access call and stores it through SetCache, whose lifetime
 * follows the host performance setting. Most keys start with "edsNews-", the portal ID and a dash,
 * so the Clear methods can drop whole groups by key prefix with DataCache.ClearCache. Some getters
 * return the value and others hand it back through a ref parameter.
 */
using System;
using System.Web;
using System.Data;
using System.Web.Caching;
using System.Collections.Generic;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews
{
    public static class edsCacheManager
    {
        /// <summary>
        /// The module's cache key prefix, for keys that are not portal-scoped.
        /// </summary>
        public const string CachePrefix = "edsNews";

        /// <summary>
        /// Every getter in this class stores through this method. With caching turned off, each
        /// getter therefore reloads from its source on every call, and any leftover entry under the
        /// key is removed rather than refreshed.
        /// </summary>
        public static void SetCache(string cacheKey, object cacheValue)
        {
            // Lifetime scales with the host performance setting. For example, a setting of 3 gives
            // 60 minutes and 1 gives 20; a setting of 0 caches nothing.
            if (Convert.ToInt32(Host.PerformanceSetting) <= 0)
                DataCache.RemoveCache(cacheKey);
            else
                DataCache.SetCache(cacheKey, cacheValue, TimeSpan.FromMinutes(20 * Convert.ToInt32(Host.PerformanceSetting)));
        }

        [Obsolete("This methode is obsolete. Exists because of maps module.")]
        public static void GetNewsPortalSettingsFromCache(int PortalID, ref SettingsController.NewsPortalSettings NewsPortalSettings)
        {
            string CacheKey = "edsNews-" + PortalID + "-PortalSettings";
            object duu = DataCache.GetCache(CacheKey);
            if (duu == null)
            {
                NewsPortalSettings = new SettingsController().GetPortalSettings(PortalID);
                if (NewsPortalSettings != null)
                {
                    SetCache(CacheKey, NewsPortalSettings);
                }
            }
            else
            {
                NewsPortalSettings = duu as SettingsController.NewsPortalSettings;
            }
        }

        [Obsolete("This methode is obsolete. Exists because of maps module.")]
        public static void GetNewsModuleSettingsFromCache(int PortalID, int ModuleID, ref SettingsController.NewsModuleSettings NewsModuleSettings)
        {
            // Module settings are keyed per portal and module, for example
            // "edsNews-0-ModuleSettings:412". The loaded value merges portal-level and
            // module-level settings, and a null result is not cached.
            string CacheKey = "edsNews-" + PortalID + "-ModuleSettings:" + ModuleID;
            object duu = DataCache.GetCache(CacheKey);
            if (duu == null)
            {
                NewsModuleSettings = new SettingsController().CombinedPortalModuleSettings(PortalID, ModuleID);
                if (NewsModuleSettings != null)
                {
                    SetCache(CacheKey, NewsModuleSettings);
                }
            }
            else
            {
                NewsModuleSettings = duu as SettingsController.NewsModuleSettings;
            }
        }

        public static void GetUnregisteredUserPortalPermissionsFromCache(int PortalID, PermissionsController permissionsController, ref PermissionsController.Permissions Permissions, UserInfo userInfo, PortalSettings portalSettings)
        {
            // The key holds only the portal ID, not the user. The permissions computed from the
            // first caller's userInfo are returned to every later caller for that portal until the
            // entry expires or is cleared.
            string CacheKey = "edsNews-" + PortalID + "-UnregisteredUserPortalPermissions";
            object duu = DataCache.GetCache(CacheKey);
            if (duu == null)
            {
                // Passing null as the module ID asks for portal-level permissions. Unlike the
                // settings loaders, the result is cached even when it is null.
                Permissions = permissionsController.GetPermissions(PortalID, null, userInfo, portalSettings);
                SetCache(CacheKey, Permissions);
            }
            else
            {
                // A direct cast is used here, so an object of another type under this key throws
                // InvalidCastException rather than returning null.
                Permissions = (PermissionsController.Permissions)duu;
            }
        }

        public static void GetUnregisteredUserModulePermissionsFromCache(int PortalID, PermissionsController permissionsController, ref PermissionsController.Permissions Permissions, UserInfo userInfo, PortalSettings portalSettings, int ModuleID)
        {
            // This is the module-scoped form of the portal permissions entry, for example
            // "edsNews-2-UnregisteredUserModule:57-Permissions". It is likewise shared by every
            // caller for that portal and module.
            string CacheKey = "edsNews-" + PortalID + "-UnregisteredUserModule:" + ModuleID + "-Permissions";
            object duu = DataCache.GetCache(CacheKey);
            if (duu == null)
            {
                Permissions = permissionsController.GetPermissions(PortalID, ModuleID, userInfo, portalSettings);
                SetCache(CacheKey, Permissions);
            }
            else
            {
                Permissions = (PermissionsController.Permissions)duu;
            }
        }

        public static Dictionary<string, string> GetSEOReplaceCharacters(int PortalID)
        {
            // Replacement characters are cached per portal, and a ClearNewsCacheByPortal call for
            // that portal removes them.
            string CacheKey = "edsNews-" + PortalID + "-SEO_ReplaceCharacters";
            object duu = DataCache.GetCache(CacheKey);
            if (duu == null)
            {
                Dictionary<string, string> seoRepCharacters = SettingsDB.GetSEOReplaceCharacters(PortalID);
                SetCache(CacheKey, seoRepCharacters);

                return seoRepCharacters;
            }
            else
            {
                return (Dictionary<string, string>)duu;
            }
        }

        public static DataSet GetAuthorProfileAndUserInfoFromCache(int UserID, int PortalID)
        {
            // One DataSet is cached per author and portal, for example "edsNews-3-UserInfo-15" for
            // user 15 on portal 3.
            string CacheKey = "edsNews-" + PortalID + "-UserInfo-" + UserID;
            object duu = DataCache.GetCache(CacheKey);
            if (duu == null)
            {
                DataSet authorProfile = DataAccess.GetAuthorProfileAndUserInfo(UserID, PortalID);
                SetCache(CacheKey, authorProfile);

                return authorProfile;
            }
            else
            {
                return (DataSet)duu;
            }
        }

        public static string[] GetInstallActivationCachedData()
        {
            // This key carries no portal ID, so the install data is shared across all portals and
            // is removed by ClearActivationData.
            string CacheKey = "edsNews-Install_ActivationData";
            object duu = DataCache.GetCache(CacheKey);
            if (duu == null)
            {
                string[] InstallActivationData = DataAccess.SelectInstallSettingsData();
                SetCache(CacheKey, InstallActivationData);

                return InstallActivationData;
            }
            else
            {
                return (string[])duu;
            }
        }

        public static string GetPortalActivationDataFromCache(int PortalID, string CodeData)
        {
            // CodeData is not part of the key. After the first call for a portal, later calls for
            // that portal return the cached string whatever CodeData they pass.
            string CacheKey = "edsNews-" + PortalID + "-ActivationData";
            object duu = DataCache.GetCache(CacheKey);
            if (duu == null)
            {
                string ActivationData = DataAccess.GetInfoData(CodeData);
                SetCache(CacheKey, ActivationData);

                return ActivationData;
            }
            else
            {
                return (string)duu;
            }
        }
        public static string GetDemoActivationDataFromCache()
        {
            // This is a host-wide key like the install activation entry, and ClearActivationData
            // clears it as well.
            string CacheKey = "edsNews-DemoActivationData";
            object duu = DataCache.GetCache(CacheKey);
            if (duu == null)
            {
                string DemoActivationData = DataAccess.SelectSettingsData(5);
                SetCache(CacheKey, DemoActivationData);

                return DemoActivationData;
            }
            else
            {
                return (string)duu;
            }
        }

        public static void GetGravityGallerySettingsFromCache(ref GravityGallerySettings gravityGallerySettings, bool UseGalleryDefault, int PortalId, int ModuleId, int? ArticleID)
        {
            // A null ArticleID leaves the article part off the key. Module 12 on portal 0 gives
            // "edsNews-0-GravityGallery-12", and with article 99 it gives
            // "edsNews-0-GravityGallery-12:99".
            string CacheKey = "edsNews-" + PortalId + "-GravityGallery-" + ModuleId + (!ArticleID.HasValue ? "" : ":" + ArticleID);
            gravityGallerySettings = (GravityGallerySettings)DataCache.GetCache(CacheKey);
            if (gravityGallerySettings == null)
            {
                gravityGallerySettings = GravityGalleryDB.LoadSettingsByControl(PortalId, ModuleId, ArticleID);
                // The loaded settings are stored even when null, so a null result is not
                // remembered and the next call loads again.
                SetCache(CacheKey, gravityGallerySettings);
            }
        }

        public static ChameleonController.ChameleonSettings GetChameleonGallerySettingsFromCache(bool UseGalleryDefault, int PortalId, int ModuleId, int ArticleID, bool IsChameleonNeasted)
        {
            ChameleonController.ChameleonSettings chameleonSettings = null;
            // The nested flag is lowercased into the key. With UseGalleryDefault false, portal 1,
            // module 8, article 42 and nesting on give "edsNews-1-Chameleon-8:true:42". With
            // UseGalleryDefault true the article is dropped, so every article of the module shares
            // the entry loaded for the first one requested.
            string CacheKey = "edsNews-" + PortalId + "-Chameleon-" + ModuleId + ":" + IsChameleonNeasted.ToString().ToLowerInvariant() + (UseGalleryDefault ? "" : ":" + ArticleID);
            chameleonSettings = (ChameleonController.ChameleonSettings)DataCache.GetCache(CacheKey);
            if (chameleonSettings == null)
            {
                chameleonSettings = new ChameleonController().GetSettingsByControl(PortalId, ModuleId, ArticleID, IsChameleonNeasted);
                SetCache(CacheKey, chameleonSettings);
            }

            return chameleonSettings;
        }

        public static void GetLightboxGallerySettingsFromCache(ref LightboxController.LightboxSettings lightboxSettings, bool UseGalleryDefault, int PortalId, int ModuleId, int ArticleID)
        {
            // As with the Chameleon key, UseGalleryDefault true omits the article ID. All articles
            // in the module then share one lightbox settings entry, though the loader still
            // receives ArticleID on a miss.
            string CacheKey = "edsNews-" + PortalId + "-LightboxGallery-" + ModuleId + (UseGalleryDefault ? "" : ":" + ArticleID);
            lightboxSettings = (LightboxController.LightboxSettings)DataCache.GetCache(CacheKey);
            if (lightboxSettings == null)
            {
                lightboxSettings = new LightboxController().GetSettingsByControl(PortalId, ModuleId, ArticleID);
                SetCache(CacheKey, lightboxSettings);
            }
        }

        public static void GetVideoGallerySettingsFromCache(ref VideoGalleryController.VideoGallerySettings videoGallerySettings, bool UseGalleryDefault, int PortalId, int ModuleId, int ArticleID)
        {
            // Video gallery settings follow the same key shape as the lightbox entry: per module,
            // and per article only when UseGalleryDefault is false.
            string cacheKey = "edsNews-" + PortalId + "-VideoGallery-" + ModuleId + (UseGalleryDefault ? "" : ":" + ArticleID);
            videoGallerySettings = (VideoGalleryController.VideoGallerySettings)DataCache.GetCache(cacheKey);
            if (videoGallerySettings == null)
            {
                videoGallerySettings = new VideoGalleryController().GetSettingsByControl(PortalId, ModuleId, ArticleID);
                SetCache(cacheKey, videoGallerySettings);
            }
        }

        public static void GetAudioGallerySettingsFromCache(ref AudioGalleryController.AudioGallerySettings audioGallerySettings, bool UseGalleryDefault, int PortalId, int ModuleId, int ArticleID)
        {
            // Audio gallery settings follow the same key shape as the video gallery entry.
            string cacheKey = "edsNews-" + PortalId + "-AudioGallery-" + ModuleId + (UseGalleryDefault ? "" : ":" + ArticleID);
            audioGallerySettings = (AudioGalleryController.AudioGallerySettings)DataCache.GetCache(cacheKey);
            if (audioGallerySettings == null)
            {
                audioGallerySettings = new AudioGalleryController().GetSettingsByControl(PortalId, ModuleId, ArticleID);
                SetCache(cacheKey, audioGallerySettings);
            }
        }

        /// <summary>
        /// The argument is a key prefix, so every cached entry whose key begins with it is removed.
        /// </summary>
        public static void ClearCache(string cacheKeyPrefix)
        {
            DataCache.ClearCache(cacheKeyPrefix);
        }

        public static void ClearNewsArticleAndRotatorCacheByPortal(int portalId, int articleId)
        {
            // The article rotator prefix, the site rotators prefix and the rotator module-instance
            // prefix are cleared. The trailing dash on the third keeps portal 1 from also clearing
            // portal 10.
            DataCache.ClearCache("edsNews-" + portalId + "-Article-" + articleId + "-Rotator");
            DataCache.ClearCache("edsNews-" + portalId + "-SteRotators");
            DataCache.ClearCache("eds-rotator-module-instance-cache-" + portalId + "-");
        }

        public static void ClearNewsAndRotatorCacheByPortal(int PortalID)
        {
            // Every key built above with the "edsNews-{portal}-" shape goes, including settings,
            // permissions, galleries and author profiles. The host-wide activation keys and the
            // URL provider keys, which place the portal ID elsewhere, are untouched.
            DataCache.ClearCache("edsNews-" + PortalID + "-");
            DataCache.ClearCache("eds-rotator-module-instance-cache-" + PortalID + "-");
            // The same clearing is repeated for each portal returned as sharing this portal's
            // news, so their cached copies do not outlive a change here.
            var sharedPortals = SettingsDB.GetSharedOnPortals(PortalID);
            foreach (int sharedPortalId in sharedPortals)
            {
                DataCache.ClearCache("edsNews-" + sharedPortalId + "-");
                DataCache.ClearCache("eds-rotator-module-instance-cache-" + sharedPortalId + "-");
            }
        }

        public static void ClearSearchSettings(int portalId, int moduleId)
        {
            // The search-index key ends in a dash and the search-documents key does not, so the
            // two prefixes match differently shaped keys.
            DataCache.ClearCache("edsNews-" + portalId + "-SettingsForSearchDocs-" + moduleId);
            DataCache.ClearCache("edsNews-" + portalId + "-SettingsForSearchIndex-" + moduleId + "-");
        }

        public static void ClearNewsCacheByPortal(int PortalID)
        {
            // Only the news entries for the portal are cleared here; the rotator module-instance
            // cache is left as is, unlike ClearNewsAndRotatorCacheByPortal.
            DataCache.ClearCache("edsNews-" + PortalID.ToString() + "-");
        }

        public static void ClearNewsArticleCommentCacheByArticleID(int PortalID, int ArticleID)
        {
            // Only the comment entries for this one article are cleared, leaving the rest of the
            // portal's cache in place.
            DataCache.ClearCache("edsNews-" + PortalID + "-ArticleComments:" + ArticleID);
        }

        public static void ClearActivationData(int PortalID)
        {
            // The install and demo entries are host-wide, so clearing activation data for one
            // portal also drops them for every portal.
            DataCache.ClearCache("edsNews-Install_ActivationData");
            DataCache.ClearCache("edsNews-DemoActivationData");
            DataCache.ClearCache("edsNews-" + PortalID.ToString() + "-ActivationData");
        }

        public static void ClearTagCloudSettings(int PortalID, int ModuleID)
        {
            // Both the tag cloud settings and its cached top list are cleared, so the list is
            // rebuilt with the new settings.
            DataCache.ClearCache("edsNews-" + PortalID + "-TagsSettings:" + ModuleID);
            DataCache.ClearCache("edsNews-" + PortalID + "-TagsTopList:" + ModuleID);
        }
        public static void ClearMenuSettings(int PortalID, int ModuleID)
        {
            // Menu settings and menu items are cleared together so cached items never outlive the
            // settings they were built from.
            DataCache.ClearCache("edsNews-" + PortalID + "-MenuSettings:" + ModuleID);
            DataCache.ClearCache("edsNews-" + PortalID + "-MenuItems:" + ModuleID);
        }
        public static void ClearCalendarSettings(int PortalID, int ModuleID)
        {
            // All calendar views for the module are cleared, followed by the module's Ste settings
            // and list entries.
            DataCache.ClearCache("edsNews-" + PortalID + "-CalendarSettings:" + ModuleID);
            DataCache.ClearCache("edsNews-" + PortalID + "-CalendarMainView:" + ModuleID);
            DataCache.ClearCache("edsNews-" + PortalID + "-CalendarMonthsofArticles:" + ModuleID);
            DataCache.ClearCache("edsNews-" + PortalID + "-DatesofMonth:" + ModuleID);


            DataCache.ClearCache("edsNews-" + PortalID + "-SteSettings:" + ModuleID);
            DataCache.ClearCache("edsNews-" + PortalID + "-SteList-" + ModuleID);
        }

        public static void ClearWidgetSocialEvents(int PortalID, int ModuleID)
        {
            // Only the social event settings entry for this module is cleared.
            DataCache.ClearCache("edsNews-" + PortalID + "-SocialEventSettings:" + ModuleID);
        }

        public static void ClearModuleCategoryAuthorGroupArticleList(int portalId, int moduleId)
        {
            // These three per-module article lists are cleared as one group: category, author and
            // group.
            DataCache.ClearCache("edsNews-" + portalId + "-Module-" + moduleId + "-CatArticleList");
            DataCache.ClearCache("edsNews-" + portalId + "-Module-" + moduleId + "-AuthorArticleList");
            DataCache.ClearCache("edsNews-" + portalId + "-Module-" + moduleId + "-GroupArticleList");
        }

        public static void ClearModuleTagArticleList(int portalId, int moduleId)
        {
            // The tag article list is cleared separately from the category, author and group
            // lists.
            DataCache.ClearCache("edsNews-" + portalId + "-Module-" + moduleId + "-TagArticleList");
        }

        public static void ClearModuleDateMonthYearArticleList(int portalId, int moduleId)
        {
            // The year, month and date article lists for the module are cleared together.
            DataCache.ClearCache("edsNews-" + portalId + "-Module-" + moduleId + "-YearArticleList");
            DataCache.ClearCache("edsNews-" + portalId + "-Module-" + moduleId + "-MonthArticleList");
            DataCache.ClearCache("edsNews-" + portalId + "-Module-" + moduleId + "-DateArticleList");
        }

        public static void ClearUrlProviderCacheByPortal(int portalId)
        {
            // These keys end with the portal ID rather than starting "edsNews-{portal}-", so the
            // portal-wide clears do not reach them and this method must be called on its own.
            DataCache.ClearCache("edsNews-AllUrls-" + portalId);
            DataCache.ClearCache("edsNews-CategoryIDs-" + portalId);
            DataCache.ClearCache("edsNews-AuthorIDs-" + portalId);
        }
    }
}
