/*
 * Reads and writes tag cloud module settings and tag localizations by passing the calls to
 * TagCloudDB, with TagCloudSettings as the settings record. The overload of GetTagCloudSettings
 * that takes a portal and a module puts a cache in front of the database read. It looks up a key
 * built from both ids through DataCache and, on a miss, loads by module id and stores the result
 * through edsCacheManager. The other methods hold no state and pass their arguments on unchanged.
 */
using System;
using EvriRen.Modules.LanraVexNews;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using System.Web.Caching;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security.Permissions;
using System.Security;
using DotNetNuke.Security;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed class TagCloudController
    {
        /// <summary>
        /// Instances are put in the cache by GetTagCloudSettings; Serializable allows them to be
        /// serialized.
        /// </summary>
        [Serializable]
        public sealed class TagCloudSettings
        {
            public int ModuleID { get; set; }
            /// <summary>
            /// These three flags are fields that start true. The bool auto-properties below, such
            /// as ShowTagCount, start false unless the constructor sets them.
            /// </summary>
            public bool DisplayAllAuthors = true;
            public bool FilterByArticles = true;
            public bool FilterByEvents = true;
            public bool ShowTagCount { get; set; }
            public bool TagsByCategory { get; set; }//not for enterprise clouds
            public bool DisplayHeader { get; set; }//not for enterprise clouds
            public int PermissionSourceID { get; set; }
            public int PermissionSource { get; set; }
            public string DisplayStyle { get; set; }
            public bool AutoAddChildCategories { get; set; }
            public string WhereToOpen { get; set; }
            public int NumberOfTags { get; set; }
            public string Sorting { get; set; }
            public string OpenInModule { get; set; }
            public string TagsTheme { get; set; }
            public bool ShowAllCategories { get; set; }
            public bool IsSocialInstance { get; set; }
            public string HtmTemplate { get; set; }
            public bool HideUnlocalizedItems { get; set; }
            public bool Imported { get; set; }
            public string TemplateGroup { get; set; }//not for ent clouds
            public Visibility Visibility { get; set; }
            public int? FilterByEventsLimitByDays { get; set; }
            public EventsFilterType EventsFilterType { get; set; }

            /// <summary>
            /// Sets non-null string defaults, ten tags, A-to-Z sorting and "_top" targets, so a new
            /// record is usable before any value is loaded into it.
            /// </summary>
            public TagCloudSettings()
            {
                DisplayHeader = true;
                DisplayStyle = string.Empty;
                WhereToOpen = "_top";
                NumberOfTags = 10;
                Sorting = "tagA-Z";
                OpenInModule = "_top";
                TagsTheme = string.Empty;
                ShowAllCategories = true;
                HtmTemplate = string.Empty;
                Visibility = Visibility.Always;
                EventsFilterType = EventsFilterType.LimitToNumberOfDaysInPast;
            }
        }

        public void InsertUpdateSettings(TagCloudSettings tagCloudSettings)
        {
            TagCloudDB.InsertUpdateSettings(tagCloudSettings);
        }

        public TagCloudSettings GetTagCloudSettings(int ModuleID)
        {
            return TagCloudDB.GetTagCloudSettings(ModuleID);

        }
        /// <summary>
        /// Example: portal 0, module 5 gives "garratra-tc-s-pid=0&amp;mid=5".
        /// </summary>
        private static string genTagCloudCacheKey(int portalId, int moduleId)
        {
            return "garratra-tc-s-pid=" + portalId + "&mid=" + moduleId;
        }
        /// <summary>
        /// Cached settings are keyed by both ids, while the database read uses only moduleId.
        /// </summary>
        public TagCloudSettings GetTagCloudSettings(int portalId, int moduleId)
        {
            var tsettings = DataCache.GetCache(genTagCloudCacheKey(portalId, moduleId));

            if (tsettings == null)
            {
                var tcs = new TagCloudController().GetTagCloudSettings(moduleId);
                // A null result is not cached, so a module with no stored settings queries the
                // database on every call.
                if (tcs != null)
                {
                    edsCacheManager.SetCache(genTagCloudCacheKey(portalId, moduleId), tcs);
                }
                return tcs;
            }
            // The "as" cast gives null if the cache holds an object of another type under this
            // key.
            return tsettings as TagCloudSettings;
        }


        public TagItem GetTag(int tagId)
        {
            return TagCloudDB.GetTag(tagId);
        }


        public string GetLocalizedTagName(int tagId, string localCode)
        {
            return TagCloudDB.GetLocalizedTagName(tagId, localCode);
        }

        public void IUTagLocalization(int tagId, string localCode, string name)
        {
            TagCloudDB.IUTagLocalization(tagId, localCode, name);
        }


        /// <summary>
        /// Removes only the tag's localization for localCode; the tag itself is left in place.
        /// </summary>
        public void DeleteTag(int tagId, string localCode)
        {
            TagCloudDB.DeleteTagLocalizationByLocalCode(tagId, localCode);
        }

    }
}
