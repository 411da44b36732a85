/*
 * Reads and saves per-module settings for a filter menu. Static methods go straight to
 * FilterMenuDB, while the instance method puts DataCache in front of the read. Cache keys place
 * the portal id and module id between fixed string pieces. The category and author/group keys
 * append a locale code to a per-module prefix, so all locale entries for one module share that
 * prefix. FilterMenuSettings is the serializable settings object, and its constructor sets the
 * defaults.
 */
using System;
using System.Collections.Generic;
using DotNetNuke.Common.Utilities;


namespace EvriRen.Modules.LanraVexNews.Widgets.FilterMenu
{
    public sealed class FilterMenuController
    {
        public FilterMenuController()
        {
            RuntimeSupport.RuntimeInitializer.Initialize();
        }

        public static FilterMenuSettings GetFilterMenuSettings(int ModuleID)
        {

            return FilterMenuDB.GetFilterMenuSettings(ModuleID);

        }

        /// <summary>
        /// Key layout is a fixed head, portalId, a fixed middle, moduleId and a fixed tail. The
        /// three key builders differ only in their middle piece.
        /// </summary>
        public static string CacheKey(int portalId, int moduleId)
        {
            return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(32244) + portalId + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1432056) + moduleId + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(13594);
        }

        public static string GetCategoryListPrefixCacheKey(int portalId, int moduleId)
        {
            return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(32244) + portalId + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1432100) + moduleId + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(13594);
        }

        /// <summary>
        /// Appends the locale code to the prefix, so portal 0 and module 12 give the (0, 12) prefix
        /// followed by that code. A null locale code adds nothing to the concatenation.
        /// </summary>
        public static string GetCategoryListCacheKey(int portalId, int moduleId, string localeCode)
        {
            return GetCategoryListPrefixCacheKey(portalId, moduleId) + localeCode;

        }

        public static string GetAuthorsAndGroupsListPrefixCacheKey(int portalId, int moduleId)
        {
            return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(32244) + portalId + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1432152) + moduleId + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(13594);
        }

        public static string GetAuthorsAndGroupsListCacheKey(int portalId, int moduleId, string localeCode)
        {
            return GetAuthorsAndGroupsListPrefixCacheKey(portalId, moduleId) + localeCode;

        }

        /// <summary>
        /// Read-through cache: on a miss it loads through the static overload and stores the result
        /// with edsCacheManager under the same key.
        /// </summary>
        public FilterMenuSettings GetFilterMenuSettings(int portalId, int moduleId)
        {
            object cacheItem = DataCache.GetCache(CacheKey(portalId, moduleId));
            if (cacheItem == null)
            {
                FilterMenuSettings fs = FilterMenuController.GetFilterMenuSettings(moduleId);
                // A null result is not cached, so a module without saved settings goes to
                // FilterMenuDB on every call.
                if (fs != null)
                {
                    edsCacheManager.SetCache(CacheKey(portalId, moduleId), fs);
                }
                return fs;

            }
            // A cached object of any other type comes back as null through the as cast.
            return cacheItem as FilterMenuSettings;
        }

        /// <summary>
        /// Writes straight to FilterMenuDB and leaves any entry under CacheKey as it is.
        /// </summary>
        public static bool SaveFilterMenuSettings(FilterMenuSettings fs)
        {
            return FilterMenuDB.SaveFilterMenuSettings(fs);
        }

        [Serializable]
        public sealed class FilterMenuSettings
        {
            /// <summary>
            /// Defaults: both filters are shown, both articles and events are filtered, Visibility
            /// is Always, the sharing list is empty, and events are limited to a number of days in
            /// the past.
            /// </summary>
            public FilterMenuSettings()
            {
                RuntimeSupport.RuntimeInitializer.Initialize();

                HTMLTemplate = string.Empty;
                SelectionType = 0;
                PostBackType = 0;
                ShowOrderBy = true;
                OrderBySelection = string.Empty;
                ShowCategoryFilter = true;
                ShowAuthorFilter = true;
                FilterByArticles = true;
                FilterByEvents = true;
                Visibility = Visibility.Always;
                PortalSharingIdList = new List<int>();
                EventsFilterType = EventsFilterType.LimitToNumberOfDaysInPast;
            }

            public int ModuleID { get; set; }
            public string Theme { get; set; }
            public string ThemeStyle { get; set; }
            public string HTMLTemplate { get; set; }
            public bool ShowAllCategories { get; set; }
            public bool AutoAddChildCategories { get; set; }
            public int? OpenInTabID { get; set; }
            public int? OpenInModuleID { get; set; }
            public bool DisplayAllAuthors { get; set; }
            public bool Imported { get; set; }
            public byte SelectionType { get; set; }
            public byte PostBackType { get; set; }
            public bool ShowOrderBy { get; set; }
            public string OrderBySelection { get; set; }
            public bool UseANDOperatorByCategory { get; set; }
            public bool ShowCategoryFilter { get; set; }
            public bool ShowAuthorFilter { get; set; }
            public bool ExpandAllCategories { get; set; }
            public bool ExpandAllAuthors { get; set; }
            public bool ArticlesCountByCategory { get; set; }
            public bool ArticlesCountByAuthor { get; set; }
            public bool FilterByArticles { get; set; }
            public bool FilterByEvents { get; set; }
            /// <summary>
            /// This is nullable, and the constructor leaves it null.
            /// </summary>
            public int? FilterByEventsLimitByDays { get; set; }
            public Visibility Visibility { get; set; }
            /// <summary>
            /// It is derived rather than stored: true when PortalSharingIdList has any entry. The
            /// list must be non-null when this is read, because Count is taken directly.
            /// </summary>
            public bool IsPortalSharing
            {
                get
                {
                    return PortalSharingIdList.Count > 0;
                }
            }
            public List<int> PortalSharingIdList { get; set; }
            public EventsFilterType EventsFilterType { get; set; }
        }
    }
}
