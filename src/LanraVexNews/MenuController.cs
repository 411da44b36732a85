namespace EvriRen.Modules.LanraVexNews
{
    #region Using Statements

    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Xml.Serialization;

    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Host;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Security;
    using DotNetNuke.Security.Roles;
    using DotNetNuke.Security.Permissions;
    using DotNetNuke.Common;
    using System.Security.Cryptography;

    #endregion

    /// <summary>
    /// The easy DNN News Menu Controller
    /// </summary>
    public sealed class MenuController
    {
        /// <summary>
        /// Inserts or Updates a Menu Setting Record
        /// </summary>
        /// <param name="menuSettings">The menu settings.</param>
        public void InsertUpdateSettings(
                                       MenuController.MenuSettings menuSettings)
        {
            MenuDB.InsertUpdateSettings(menuSettings);
        }

        /// <summary>
        /// Gets the menu settings.
        /// </summary>
        /// <param name="portalId">The portal id.</param>
        /// <param name="moduleId">The module id.</param>
        /// <returns></returns>
        public MenuController.MenuSettings GetMenuSettings(int portalId, int moduleId)
        {
            return MenuDB.GetMenuSettings(portalId, moduleId);
        }

        /// <summary>
        /// Gets the menu settings.
        /// </summary>
        /// <param name="ModuleID">The module ID.</param>
        /// <returns></returns>
        public MenuController.MenuSettings GetMenuSettings(int ModuleID)
        {
            return MenuDB.GetMenuSettings(ModuleID);
        }

        /// <summary>
        /// Gets the menu settings.
        /// </summary>
        /// <param name="portalId">The portal id.</param>
        /// <param name="moduleId">The module id.</param>
        /// <param name="cached">if set to <c>true</c> [cached].</param>
        /// <returns></returns>
        public MenuController.MenuSettings GetMenuSettings(int portalId, int moduleId, bool cached)
        {
            // When cached is false the store is read every time and the cache is neither read nor
            // written.
            if (!cached)
            {
                return new MenuController().GetMenuSettings(portalId, moduleId);
            }

            // The key is made from the portal and module, so each module instance has its own
            // cache entry.
            string cachekey = "EasyDNNSubmenuSettings-" + portalId + "-" + moduleId;

            object eventSettings = DataCache.GetCache(cachekey);
            if (eventSettings == null)
            {
                MenuController.MenuSettings settings = new MenuController().GetMenuSettings(portalId, moduleId);
                // A null result is never cached, so a missing record is looked up again on every
                // call.
                if (settings != null)
                {
                    edsCacheManager.SetCache(cachekey, settings);
                }
                return settings;
            }
            // A cached object of another type comes back as null because of the as cast.
            return eventSettings as MenuController.MenuSettings;
        }

        /// <summary>
        /// Settings Class
        /// </summary>
        [Serializable()]
        public sealed class MenuSettings
        {
            public bool CountArticles;

            public bool CountEvents;

            /// <summary>
            /// These defaults apply to new instances; values loaded from the store may replace
            /// them.
            /// </summary>
            public MenuSettings()
            {
                CountArticles = true;
                CountEvents = true;
                nodeExpandLevel = 1;
                DisplayHeader = true;
                DisplayAllAuthors = true;
                CategoryMenuType = "vertical";
                DisplayStyle = string.Empty;
                HTMLTemplate = "<span>[edsCategoryLink]</span>";
                WhereToOpen = "_top";
                DetailsModule = "EasyDNNGallery";
                ModuleTheme = "Standard";
                ShowAllCategories = true;
                EventsFilterType = EventsFilterType.LimitToNumberOfDaysInPast;
                Visibility = Visibility.Always;
                ShowEmptyCategories = true;
                // Starts as an empty list so IsPortalSharing can read Count without a null check.
                PortalSharingIdList = new List<int>();
            }

            /// <summary>
            /// Gets or sets the module ID.
            /// </summary>
            /// <value>The module ID.</value>
            public int ModuleID { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether SubMenu pass [user id].
            /// </summary>
            /// <value><c>true</c> if [Submenu pass author user id]; otherwise, <c>false</c>.</value>
            public bool PassAuthorUserID { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [node expand to level].
            /// </summary>
            /// <value><c>true</c> if [node expand to level]; otherwise, <c>false</c>.</value>
            public bool nodeExpandToLevel { get; set; }

            /// <summary>
            /// Gets or sets the node expand level.
            /// </summary>
            /// <value>The node expand level.</value>
            public int nodeExpandLevel { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the module displays the header.
            /// </summary>
            /// <value><c>true</c> if [display header]; otherwise, <c>false</c>.</value>
            public bool DisplayHeader { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the dropdown list displays all authors, 
            /// Will it be displayed even when only 1 page with articles per author is displayed.
            /// </summary>
            /// <value><c>true</c> if [display all authors]; otherwise, <c>false</c>.</value>
            public bool DisplayAllAuthors { get; set; }

            /// <summary>
            /// Gets or sets the category menu type.
            /// </summary>
            /// <value>The category menu type.</value>
            public string CategoryMenuType { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether we automatically add the child categories to the submenu.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if [auto add child categories to menu]; otherwise, <c>false</c>.
            /// </value>
            public bool AutoAddChildCategories { get; set; }

            /// <summary>
            /// Gets or sets the display style of the category menu.
            /// </summary>
            /// <value>The display style.</value>
            public string DisplayStyle { get; set; }

            /// <summary>
            /// Gets or sets the HTML template to use for category menu items while using the HTML menuType
            /// </summary>
            /// <value>The HTML template.</value>
            public string HTMLTemplate { get; set; }

            /// <summary>
            /// Gets or sets the target window of the menu links.
            /// </summary>
            /// <value>The target window.</value>
            public string WhereToOpen
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the details module, the module to link to for showing details of an article/event
            /// </summary>
            /// <value>The details module.</value>
            public string DetailsModule { get; set; }

            /// <summary>
            /// Gets or sets the module theme.
            /// </summary>
            /// <value>The module theme.</value>
            public string ModuleTheme { get; set; }


            /// <summary>
            /// Gets or sets a value indicating whether [show all categories].
            /// </summary>
            /// <value><c>true</c> if [show all categories]; otherwise, <c>false</c>.</value>
            public bool ShowAllCategories { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [expand all].
            /// </summary>
            /// <value><c>true</c> if [expand all]; otherwise, <c>false</c>.</value>
            public bool ExpandAll { get; set; }            
            
            public int PermissionSource { get; set; }

            public int PermissionSourceID { get; set; }

            public bool IsSocialInstance { get; set; }

            public bool HideUnlocalizedItems { get; set; }

            public bool Imported { get; set; }


            /// <summary>
            /// Gets or sets the name of the template group.
            /// </summary>
            /// <value>The name of the template.</value>
            public string TemplateGroup { get; set; }

            public int? CountEventsLimitByDays { get; set; }

            public EventsFilterType EventsFilterType { get; set; }

            public Visibility Visibility { get; set; }

            /// <summary>
            /// Display categories with no Articles/Counts
            /// </summary>
            public bool ShowEmptyCategories { get; set; }
             
            public List<int> PortalSharingIdList { get; set; }            
            /// <summary>
            /// True only when at least one shared portal id is listed; setting the list to null
            /// makes this throw.
            /// </summary>
            public bool IsPortalSharing
            {
                get
                {
                    return (PortalSharingIdList.Count > 0);
                }
            }            
        }
    }
}
