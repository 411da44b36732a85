/*
 * Holds a rendered events widget's HTML and its masonry flag as a serializable cache entry, and
 * builds the keys for such entries per portal, module, page, locale, filter and category.
 */
using System;
using DotNetNuke.Common.Utilities;
using System.Web.Caching;

namespace EvriRen.Modules.LanraVexNews.Widgets.MyEvents
{
    [Serializable]
    public class MyEventsCache
    {
        public MyEventsCache() { }
        public string Html { get; set; }
        public bool HasMasonryTemplate { get; set; }

        public static string GetHtmlPrefixCacheKey(int portalId, int moduleId)
        {
            // The shared prefix groups every key for one portal and module.
            return EvriRen.Modules.LanraVexNews.Defaults.ModuleCache.CacheKey + portalId + "_" + moduleId + "_";
        }

        /// <summary>
        /// A page index below 1 is treated as 1. With prefix P, portal 0, module 12, page 2, locale
        /// "en-US", filter "past" and category 3, the key is "P0_12_Html2_en-US_past_CategoryId3";
        /// without a category the key ends after "past_".
        /// </summary>
        public static string GetHtmlCacheKey(int portalId, int moduleId, int? categoryId, string filterEventsBy, int pageIndex, string localeCode)
        {
            if (pageIndex < 1) pageIndex = 1;
            if (categoryId != null)
            {       
                return GetHtmlPrefixCacheKey(portalId, moduleId) + "Html" + pageIndex + "_" + localeCode + "_" + filterEventsBy + "_" + "CategoryId" + categoryId.Value;
            }
            else
            {
                return GetHtmlPrefixCacheKey(portalId, moduleId) + "Html" + pageIndex + "_" + localeCode + "_" + filterEventsBy + "_";
            }
        }
    }
}
