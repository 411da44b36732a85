/*
 * Holds a rendered HTML block and its masonry-template flag as a serializable object, and builds
 * cache key strings from portal, module, page, locale and category values.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.Widgets.ContentBlocks
{
    [Serializable]
    public class ContentBlockCache
    {
        public string Html { get; set; }

        public bool HasMasonryTemplate { get; set; }

        public static string GetHtmlPrefixCacheKey(int portalId, int moduleId)
        {
            return "" + portalId + "" + moduleId + "";
        }

        /// <summary>
        /// Page indexes below 1 are treated as page 1, so 0 and -3 give the same key as 1.
        /// categoryId is appended only when it has a value.
        /// </summary>
        public static string GetHtmlCacheKey(int portalId, int moduleId, int? categoryId, int pageIndex, string localeCode)
        {
            if (pageIndex < 1)
                pageIndex = 1;

            if (categoryId.HasValue)
                return GetHtmlPrefixCacheKey(portalId, moduleId) + "" + pageIndex + "" + localeCode + "" + categoryId.Value;

            return GetHtmlPrefixCacheKey(portalId, moduleId) + "" + pageIndex + "" + localeCode;
        }
    }
}
