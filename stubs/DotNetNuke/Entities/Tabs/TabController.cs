// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Keeps the pages in memory; the host example adds its page with AddTab.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotNetNuke.Entities.Tabs
{
    public class TabController
    {
        private static readonly List<TabInfo> Tabs = new List<TabInfo>();

        /// <summary>Keeps the page, replacing one of the same id.</summary>
        public static void AddTab(TabInfo tab)
        {
            lock (Tabs)
            {
                Tabs.RemoveAll(t => t.TabID == tab.TabID);
                Tabs.Add(tab);
            }
        }

        public TabInfo GetTab(int tabId, int portalId, bool ignoreCache)
        {
            lock (Tabs)
                return Tabs.FirstOrDefault(t => t.TabID == tabId && (portalId < 0 || t.PortalID == portalId));
        }

        /// <summary>The portal's pages of the culture (and those of no culture when includeNeutral), in the order kept.</summary>
        public static List<TabInfo> GetTabsBySortOrder(int portalId, string cultureCode, bool includeNeutral)
        {
            lock (Tabs)
                return Tabs.Where(t => t.PortalID == portalId
                    && (string.Equals(t.CultureCode, cultureCode, StringComparison.OrdinalIgnoreCase) || (includeNeutral && string.IsNullOrEmpty(t.CultureCode)))).ToList();
        }

        /// <summary>The pages of the list that fit the filters; permissions and URL pages are not kept here, so those flags select nothing.</summary>
        public static List<TabInfo> GetPortalTabs(List<TabInfo> tabs, int excludeTabId, bool includeNoneSpecified, string noneSpecifiedText, bool includeHidden, bool includeDeleted, bool includeURL, bool checkViewPermisison, bool checkEditPermission)
        {
            var result = new List<TabInfo>();
            if (includeNoneSpecified)
                result.Add(new TabInfo { TabID = -1, TabName = noneSpecifiedText });
            result.AddRange(tabs.Where(t => t.TabID != excludeTabId && (includeHidden || t.IsVisible) && (includeDeleted || !t.IsDeleted)));
            return result;
        }
    }
}
