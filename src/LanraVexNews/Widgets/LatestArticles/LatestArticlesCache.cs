/*
 * Caches one page of a Latest Articles list under a key built from portal, module, locale, WebP
 * support, optional filter pairs and the page's item span. CacheExists looks the key up with
 * DataCache and keeps what it finds in CachedValue, so callers read CachedValue after it returns
 * true. CreateCache stores a value under the same key through CacheManager. IsCacheAllowed refuses
 * PlainHtml ordering, social instances, page indexes above 3 and spans ending past item 200.
 */
using DotNetNuke.Common.Utilities;
using EvriRen.Modules.LanraVexNews.Cache;
using EvriRen.Modules.LanraVexNews.ListHelpers;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace EvriRen.Modules.LanraVexNews.Widgets.LatestArticles
{
    /// <summary>
    /// Handles caching of the Latest Articles list pages.
    /// </summary>  
    public sealed class LatestArticlesCache
    {
        #region Private Fields
        private readonly SettingsController.NewsModuleSettings _newsModuleSettings;
        private readonly CalculateListArticlesFromTo _listArticlesSettings;
        private readonly NameValueCollection _queryString;
        private readonly int _portalId;
        private readonly string _controlPath;
        private readonly string _localeCode;
        private readonly Dictionary<string, string> _filterKeyValue;
        /// <summary>
        /// Compared with ItemsTo, so it limits the last item number, not a page count.
        /// </summary>
        private int _maxPagesToCache = 200;
        /// <summary>
        /// Limit on the number of keys recorded under CacheExpiryKey, checked by
        /// CachedPagesCanBeCreated.
        /// </summary>
        private int _maxDistinctPagesToCachePerSession = 50;
        /// <summary>
        /// Null until CacheExists first runs. After that, the stored answer is returned without
        /// another cache lookup.
        /// </summary>
        private bool? _cacheExists;
        /// <summary>
        /// Built once by CacheKey. Every part comes from readonly fields, so the key cannot change
        /// for this instance.
        /// </summary>
        private string _cacheKey;
        private readonly bool _supportsWebp;
        private object _cachedValue;

        #endregion

        #region Constructor

        public LatestArticlesCache(NameValueCollection queryString, SettingsController.NewsModuleSettings newsModuleSettings, CalculateListArticlesFromTo listArticlesSettings, string controlPath, int portalId, string localeCode, bool supportsWebp
            )
        {
            this._queryString = queryString;
            this._newsModuleSettings = newsModuleSettings;
            this._listArticlesSettings = listArticlesSettings;
            this._portalId = portalId;
            this._controlPath = controlPath;
            this._localeCode = localeCode;
            // No filter pairs, so the key holds only locale, WebP flag and item span.
            this._filterKeyValue = null;
            this._supportsWebp = supportsWebp;
        }


        public LatestArticlesCache(NameValueCollection queryString, SettingsController.NewsModuleSettings newsModuleSettings, CalculateListArticlesFromTo listArticlesSettings, string controlPath, int portalId, string localeCode, Dictionary<string, string> filterKeyValue = null, bool supportsWebp = false)
        {
            this._queryString = queryString;
            this._newsModuleSettings = newsModuleSettings;
            this._listArticlesSettings = listArticlesSettings;
            this._portalId = portalId;
            this._controlPath = controlPath;
            this._localeCode = localeCode;
            // Filter pairs become part of the key, so each filter combination gets its own entry.
            this._filterKeyValue = filterKeyValue;
            this._supportsWebp = supportsWebp;
        }
        #endregion

        #region Public Methods

        public object CachedValue
        {
            // Set only by CacheExists; it stays null until then or when the lookup finds nothing.
            get { return _cachedValue; }
            private set { _cachedValue = value; }
        }

        /// <summary>
        /// Checks whether the list exists in the cache.
        /// </summary>
        /// <returns></returns>
        public bool CacheExists()
        {
            if (_cacheExists.HasValue)
            {
                return _cacheExists.Value;
            }

            if (!IsCacheAllowed())
            {
                _cacheExists = false;
                return _cacheExists.Value;
            }

            // Loading the value in the same step as the check saves a second lookup when the
            // caller reads CachedValue.
            CachedValue = DataCache.GetCache(CacheKey);

            if (CachedValue != null)
            {
                _cacheExists = true;
            }
            else
            {
                _cacheExists = false;
            }

            return _cacheExists.Value;
        }

        public void CreateCache<T>(T cacheValue)
        {
            // Does not reset _cacheExists, so after a miss this instance's CacheExists keeps
            // returning false.
            CacheManager.Set(CacheKey, cacheValue);
        }

        public bool IsCacheAllowed()
        {
            // Example: page index 4 is refused, while page 2 with 10 per page from item 1 ends at
            // 20 and is allowed.
            if (this._newsModuleSettings.OrderPosts.Contains("PlainHtml") ||
               this._newsModuleSettings.IsSocialInstance ||
               this._listArticlesSettings.PagingIndex > 3 ||
               this._listArticlesSettings.ItemsTo > _maxPagesToCache)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Private Properties

        private bool CachedPagesCanBeCreated()
        {
            // False when nothing has been recorded yet or the stored value is not a List<string>.
            // True only while fewer than 50 keys are listed.
            var cachedPages = DataCache.GetCache(CacheExpiryKey);
            if (cachedPages == null)
            {
                return false;
            }

            List<string> cacheKeys = cachedPages as List<string>;
            if (cacheKeys == null)
            {
                return false;
            }

            if (cacheKeys.Count >= _maxDistinctPagesToCachePerSession)
            {
                return false;    // too many caches already created - I should not create a new cache
            }

            return true;
        }

        private void InsertCacheExpiry(string cacheExpiry)
        {
            List<string> cacheKeys;
            var cachedPages = DataCache.GetCache(CacheExpiryKey);
            if (cachedPages != null)
            {
                cacheKeys = cachedPages as List<string>;
                // A stored value of another type is replaced by a new list holding only this
                // entry.
                if (cacheKeys == null)
                {
                    cacheKeys = new List<string>();
                    cacheKeys.Add(cacheExpiry);
                }
                else if (!cacheKeys.Contains(cacheExpiry))
                {
                    cacheKeys.Add(cacheExpiry);
                }
            }
            else
            {
                cacheKeys = new List<string>();
                cacheKeys.Add(cacheExpiry);
            }

            // The list is written back even when nothing was added.
            CacheManager.Set(CacheExpiryKey, cacheKeys);
        }

        private string CacheQuerystring
        {
            get
            {
                string extraKey = string.Empty;

                if (_filterKeyValue != null)
                {
                    foreach (var item in _filterKeyValue)
                    {
                        // Each pair adds key, separator, value, separator, in the dictionary's
                        // enumeration order.
                        extraKey += item.Key + Key.Separator + item.Value + Key.Separator;
                    }
                }

                // With no filters and items 11 to 20, this gives a separator, 11, a separator,
                // then 20.
                return Key.Separator + extraKey + _listArticlesSettings.ItemsFrom + Key.Separator + _listArticlesSettings.ItemsTo;
            }
        }

        private string CacheKey
        {
            get
            {
                if (_cacheKey == null)
                {
                    // bool concatenates as "True" or "False", so WebP and non-WebP pages get
                    // separate keys.
                    _cacheKey = GetLatestArticlesPrefixCacheKey(_portalId, _newsModuleSettings.ModuleID) + _localeCode + "_" + _supportsWebp + Key.Separator + CacheQuerystring;
                }

                return _cacheKey;
            }
        }

        private string CacheExpiryKey
        {
            get
            {
                // Shares the module prefix with CacheKey and adds "Panels".
                return GetLatestArticlesPrefixCacheKey(_portalId, _newsModuleSettings.ModuleID) + "Panels";
            }
        }

        #endregion

        public static string GetLatestArticlesPrefixCacheKey(int portalId, int moduleId)
        {
            // Ends with the separator, so it is the settings cache key from
            // LatestArticlesController plus one separator.
            return Key.LatestArticles + portalId + "_" + moduleId + Key.Separator;
        }
    }
}
