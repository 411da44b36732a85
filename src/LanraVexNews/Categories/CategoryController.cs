/*
 * Builds category data for a news module: the GetCategories overloads pass straight to a shared
 * static repository, while the name, child, count and delete methods and the menu builders call
 * CategoryDB directly. The menu builders turn module or widget settings into one
 * StoredProcedure_Parameters object, and its CountItems flag picks the counting or non-counting
 * query. The list renderers turn category lists into HTML, and the nested renderer keeps the full
 * list in an instance field while it recurses. FixCategoryLevels moves each shown category whose
 * parent is hidden under a shown ancestor and then drops the hidden ones; it relies on parents
 * appearing before their children.
 */
namespace EvriRen.Modules.LanraVexNews.Categories
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web;

    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Localization;


    public sealed class CategoryController
    {
        #region Private class variables

        /// <summary>
        /// Locale passed to GetCategoryNameByCategoryID. It stays empty unless the PortalSettings
        /// constructor finds a non-default page locale on a portal with more than one locale.
        /// </summary>
        private string localeCodeToUse;

        /// <summary>
        /// The full category list being rendered by CreateUnorderedListHtml.
        /// </summary>
        private IList<Category> unorderedListSource;

        /// <summary>
        /// Static, so every controller instance shares one CategoriesDB object; only the
        /// GetCategories overloads go through it.
        /// </summary>
        private static ICategoriesRepository repository = new CategoriesDB();
        
        #endregion

        #region Constructors

        public CategoryController()
        {
            this.localeCodeToUse = string.Empty;
        }

        #endregion
        /* Get categories */
        #region GetCategories

        ///<summary>
        /// Gets all the categories of the portal for the given locale.
        ///</summary>
        public IList<Category> GetCategories(int portalId, string localeCode)
        {
            return CategoryController.repository.GetCategories(portalId, localeCode);
        }

        /// <summary>
        /// Returns categories selected in Filter Menu.
        /// </summary>
        public IList<Category> GetCategories(int portalId, string localeCode, int filterModuleId, bool categoriesCascade)
        {
            return CategoryController.repository.GetCategories(portalId, localeCode, filterModuleId, categoriesCascade);
        }

        /// <summary>
        /// Returns all categories with given portal IDs and locale code.
        /// </summary>
        public IList<Category> GetCategories(List<int> portalIds, string localeCode)
        {
            return CategoryController.repository.GetCategories(portalIds, localeCode);
        }

        /// <summary>
        /// Returns categories with given portal IDs and locale code selected in Filter Menu.
        /// </summary>
        public IList<Category> GetCategories(List<int> portalIds, string localeCode, int filterModuleId, bool categoriesCascade)
        {
            return CategoryController.repository.GetCategories(portalIds, localeCode, filterModuleId, categoriesCascade); 
        }
        #endregion

        #region CreateLister

        ///<summary>
        /// Formats category colors and names into inline HTML list.
        /// Format: <ul ...><li><a ...> category name </a></li> ... </ul>
        ///</summary>
        public string CreateInlineListHtml(IList<Category> categoriesList, bool showAllCategories)
        {
            // With null allCategoriesText no "all" item is ever written, and a null or empty list
            // then gives an empty string.
            return CreateInlineListHtml(categoriesList, null, showAllCategories);
        }

        ///<summary>
        /// Formats category colors and names into inline HTML list.
        /// Format: <ul ...><li><a ...> category name </a></li> ... </ul>
        ///</summary>
        public string CreateInlineListHtml(IList<Category> categoriesList, string allCategoriesText, bool showAllCategories)
        {
            return CreateInlineListHtml(categoriesList, allCategoriesText, null, showAllCategories);
        }

        ///<summary>
        /// Formats category colors and names into inline HTML list.
        /// Format: <ul ...><li><a ...> category name </a></li> ... </ul>
        ///</summary>
        public string CreateInlineListHtml(IList<Category> categoriesList, string allCategoriesText, string additionalClasses, bool showAllCategories)
        {
            // An empty string comes back only when there are no categories and no "all" text. If
            // the text is set but showAllCategories is false, an empty <ul> is still produced.
            if ((categoriesList == null || categoriesList.Count == 0)
                && allCategoriesText == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            // Stays true until the first item is written. The first category link gets a
            // CatBackground_ class and every later one gets CatForeground_. If the "all" item is
            // written first, no category gets CatBackground_. Example: News then Sports with no
            // "all" item gives CatBackground_ for News and CatForeground_ for Sports, each
            // followed by the name after CleanCssClassName.
            bool sbListStarted = true;

            sb.Append("<ul class=\"garleRio filterList");
            if (additionalClasses != null)
            {
                sb.Append(" " + additionalClasses);
            }
            // The class attribute is closed only after the optional extra classes, so
            // additionalClasses always lands between filterList and filtrable.
            sb.AppendLine(" filtrable\">");

            if (showAllCategories && allCategoriesText != null)
            {
                sbListStarted = false;
                sb.AppendLine("  <li><a href=\"javascript:void(0)\">"
                            + HttpUtility.HtmlEncode(allCategoriesText)
                            + "</a></li>");
            }

            string linkStyle;

            // A null list is treated as empty, which lets the "all" item render on its own.
            foreach (Category category in categoriesList ?? new List<Category>())
            {
                linkStyle = "";

                if (sbListStarted)
                {
                    // Category.Color goes into the style attribute attribute-encoded, while the
                    // name is passed through CleanCssClassName for the class and HtmlEncode for
                    // the text.
                    linkStyle = "class=\"easyNewsFilter CatBackground_" + StringHelpers.CleanCssClassName(category.CategoryName) + "\" style=\"color:" + HttpUtility.HtmlAttributeEncode(category.Color) + ";\"";
                    sbListStarted = false;
                }
                else
                {
                    linkStyle = "class=\"easyNewsFilter CatForeground_" + StringHelpers.CleanCssClassName(category.CategoryName) + "\" style=\"color:" + HttpUtility.HtmlAttributeEncode(category.Color) + ";\"";
                }

                // The numeric ID goes into data-category-id; the href does nothing, so the link
                // never navigates.
                sb.AppendLine("  <li><a href=\"javascript:void(0)\" " + linkStyle + " data-category-id=\"" + category.CategoryID + "\">"
                            + HttpUtility.HtmlEncode(category.CategoryName)
                            + "</a></li>"
                );
            }

            sb.AppendLine("</ul>");

            return sb.ToString();
        }

        /// <summary>
        /// Formats category names into multi-tiered <ul><li> element structure.
        /// </summary>
        public string CreateUnorderedListHtml(IList<Category> categoriesList)
        {
            // Null or empty input gives an empty string, not an empty <ul>.
            if (categoriesList == null || categoriesList.Count == 0) { return string.Empty; }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<ul class=\"garleRio filterList filtrable\">");
            // Stored so that AppendCategoriesUL can search the whole list for grandchildren
            // instead of only the siblings. It stays set after the call returns and is replaced by
            // the next call on the same instance.
            this.unorderedListSource = categoriesList;

            // Roots are the categories whose ParentCategoryID is 0. A category whose parent ID is
            // non-zero but not in the list is reached from no root and is never rendered.
            foreach (Category category in categoriesList.Where(a => a.ParentCategoryID == 0))
            {
                sb.AppendLine("  <li>" + HttpUtility.HtmlEncode(category.CategoryName));

                // The root's direct children are taken from the full list and written inside the
                // <li> that is still open.
                AppendCategoriesUL(sb, categoriesList.Where(c => c.ParentCategoryID == category.CategoryID).ToList());

                sb.AppendLine("  </li>");
            }

            sb.AppendLine("</ul>");

            return sb.ToString();
        }

        /// <summary>
        /// Writes one nested &lt;ul&gt; for childCategories and, for each child, recurses with that
        /// child's own children, so the depth has no fixed limit. An empty child list writes
        /// nothing, so leaf items get no empty &lt;ul&gt;.
        /// </summary>
        void AppendCategoriesUL(StringBuilder sb, List<Category> childCategories)
        {
            if (childCategories.Count == 0) { return; }

            sb.AppendLine("<ul class=\"garleRio filterList filtrable\">");

            foreach (Category category in childCategories)
            {
                sb.AppendLine("  <li>" + HttpUtility.HtmlEncode(category.CategoryName));

                // The grandchildren are searched within the full category list being rendered.
                AppendCategoriesUL(sb, (this.unorderedListSource ?? childCategories).Where(c => c.ParentCategoryID == category.CategoryID).ToList()); 
                
                sb.AppendLine("  </li>");
            }

            sb.AppendLine("</ul>");
        }


        #endregion

        /// <summary>
        /// Chooses the locale for name lookups. With a single portal locale, or when the page
        /// locale equals the portal default, localeCodeToUse stays empty. Example: a portal with
        /// en-US as default plus de-DE gives "de-DE" on a de-DE page and an empty string on an
        /// en-US page.
        /// </summary>
        public CategoryController(PortalSettings portalSettings)
        {
            this.localeCodeToUse = string.Empty;

            Dictionary<string, Locale> portalLocales = new LocaleController().GetLocales(portalSettings.PortalId);

            if (portalLocales.Count > 1)
            {
                string pageLocaleCode = Localization.GetPageLocale(portalSettings).Name;

                if (pageLocaleCode != portalSettings.DefaultLanguage)
                {
                    this.localeCodeToUse = pageLocaleCode;
                }
            }
        }

        #region Get Category Name By CategoryID

        public string GetCategoryNameByCategoryID(int PortalID, int CategoryID)
        {
            // Uses the locale picked by the PortalSettings constructor; after the parameterless
            // constructor it is always empty.
            return CategoryDB.GetCategoryName(PortalID, CategoryID, this.localeCodeToUse);
        }

        #endregion

        #region GetChildeCategories

        /// <summary>
        /// Returns a DataSet of childe Categories by a given rootID  
        /// </summary>
        public DataSet GetChildeCategories(int PortalID, int CategoryID)
        {
            return CategoryDB.GetChildeCategories(PortalID, CategoryID);
        }

        #endregion

        #region CountArticlesByParentAndChildeCategories
        /// <summary>
        ///  Count how many Articles exists when we delete a Category and his childe Categories
        /// </summary>
        public int CountArticlesByParentAndChildeCategories(int PortalID, int RootCategoryID)
        {
            return CategoryDB.CountArticlesByParentAndChildeCategories(PortalID, RootCategoryID);
        }
        #endregion

        #region DeleteParentAndChildeCategories
        /// <summary>
        /// This function deletes the Category and his childe Categories
        /// </summary>
        public bool DeleteParentAndChildeCategories(int PortalID, int RootCategoryID)
        {
            return CategoryDB.DeleteParentAndChildeCategories(PortalID, RootCategoryID);
        }
        #endregion

        #region Top Cateogires

        ///<summary>
        /// Returns the categories for the category menu, optionally with item counts.
        ///</summary>
        public static List<Category> ItemsForCategoryMenuWithFilterAndCount(PortalSettings portalSettings, UserInfo userInfo, MenuController.MenuSettings menuSettings, string localeCode, int tabIdToOpenResult, int moduleIdToOpenResult, bool countItems, int dnnUserId, int dnnGroupId)
        {
            // Every setting below is copied into this one parameter object. At the end its
            // CountItems flag chooses between the counting and the non-counting CategoryDB query.
            StoredProcedure_Parameters procedureParams = new StoredProcedure_Parameters(portalSettings, userInfo);
            procedureParams.MenuModuleID = menuSettings.ModuleID;
            procedureParams.DefaultTabID = tabIdToOpenResult;
            procedureParams.DefaultModuleID = moduleIdToOpenResult;
            // When ShowEmptyCategories is false, counting is forced on whatever countItems says;
            // countItems only takes effect when empty categories are shown.
            procedureParams.CountItems = menuSettings.ShowEmptyCategories ? countItems : true;
            if (procedureParams.CountItems)
            {
                // If neither articles nor events are marked for counting, articles are switched
                // on, so a counting query always has at least one item type.
                if(!(menuSettings.CountArticles || menuSettings.CountEvents))
                {
                    menuSettings.CountArticles = true;
                }
                procedureParams.CountArticles = menuSettings.CountArticles;
                procedureParams.CountEvents = menuSettings.CountEvents;
                if (menuSettings.CountEvents)
                {
                    // Only these two filter types set a date range. Any other EventsFilterType
                    // leaves EventsDateRangeType and CountEventsLimitByDays unchanged.
                    if(menuSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
                    {
                        procedureParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                        procedureParams.CountEventsLimitByDays = menuSettings.CountEventsLimitByDays;
                    }
                    else if(menuSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
                    {
                        procedureParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;                    
                    }                    
                }
            }
            procedureParams.IsSocialInstance = menuSettings.IsSocialInstance;
            procedureParams.FilterByDNNUserID = dnnUserId;
            procedureParams.FilterByDNNGroupID = dnnGroupId;

            // An empty or null localeCode leaves the parameter's locale untouched and also turns
            // HideUnlocalizedItems off further down.
            if (!string.IsNullOrEmpty(localeCode))
            {
                procedureParams.LocaleCode = localeCode;
            }

            // Values outside the three listed cases leave PermissionSettingsSource as it was after
            // construction.
            switch (menuSettings.PermissionSource)
            {
                case (int)PermissionSources.DNNPermissions:
                    procedureParams.PermissionSettingsSource = PermissionSetting.None;
                    break;
                case (int)PermissionSources.GarleRioModule:
                    procedureParams.PermissionSettingsSource = PermissionSetting.DNNRoles;
                    break;
                case (int)PermissionSources.GarleRioInstance:
                    procedureParams.PermissionSettingsSource = PermissionSetting.GarleRioModuleInstance;
                    // An instance source with PermissionSourceID 0 names no module, so it falls
                    // back to DNNRoles and PermissionsModuleID is not set.
                    if (menuSettings.PermissionSourceID != 0)
                    {
                        procedureParams.PermissionsModuleID = menuSettings.PermissionSourceID;
                    }
                    else
                    {
                        procedureParams.PermissionSettingsSource = PermissionSetting.DNNRoles;
                    }
                    break;
            }
            procedureParams.ShowAllAuthors = menuSettings.DisplayAllAuthors;
            // ShowAllCategories takes precedence; AutoAddChildCategories only decides between
            // cascading and plain selection when a selection is used.
            if (menuSettings.ShowAllCategories)
            {
                procedureParams.CategoryFilterType = CategoryFilterTypes.All;
            }
            else if (menuSettings.AutoAddChildCategories)
            {
                procedureParams.CategoryFilterType = CategoryFilterTypes.Selected_Cascading;
            }
            else
            {
                procedureParams.CategoryFilterType = CategoryFilterTypes.Selected;
            }
            procedureParams.HideUnlocalizedItems = (!string.IsNullOrEmpty(localeCode) && menuSettings.HideUnlocalizedItems);
            procedureParams.IsPortalSharing = menuSettings.IsPortalSharing;
            if (procedureParams.CountItems)
            {
                return CategoryDB.CategoryMenuWithFilterAndCount(procedureParams);
            }
            else
            {
                return CategoryDB.CategoryMenuWithFilter_NoCount(procedureParams);
            }
        }

        /// <summary>
        /// Returns categories for binding a control, never counted and always with all authors.
        /// Permissions come from DNN roles when PermissionsPMSource is set; otherwise they come
        /// from this news module's own instance through NewsSettings.ModuleID. The category filter
        /// type and the count flags are not set here.
        /// </summary>
        public static List<Category> CategoriesForControlBindByPermissions(UserInfo _userInfo, PortalSettings _portalSettings, SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions, string LocaleCode)
        {
            StoredProcedure_Parameters procedureParams = new StoredProcedure_Parameters(_portalSettings, _userInfo);
            procedureParams.DefaultTabID = 100;
            procedureParams.DefaultModuleID = 100;

            if (!string.IsNullOrEmpty(LocaleCode)) //this value can be empty, so make sure its set and not empty.
            {
                procedureParams.LocaleCode = LocaleCode;
            }
            
            if (NewsSettings.PermissionsPMSource)
            {
                procedureParams.PermissionSettingsSource = PermissionSetting.DNNRoles;
            }
            else
            {
                procedureParams.PermissionSettingsSource = PermissionSetting.GarleRioModuleInstance;
                procedureParams.PermissionsModuleID = NewsSettings.ModuleID;
            }
            procedureParams.ShowAllAuthors = true;
            return CategoryDB.CategoryMenuWithFilter_NoCount(procedureParams);

        }

        /// <summary>
        /// Built the same way as the category menu but driven by filter-menu settings. Here
        /// countItems is used exactly as passed, and the permission source is always a module
        /// instance.
        /// </summary>
        public static List<Category> ItemsForCategoryNewsFilteringWidget(PortalSettings portalSettings, UserInfo userInfo, EvriRen.Modules.LanraVexNews.Widgets.FilterMenu.FilterMenuController.FilterMenuSettings filterMenuSettings, int tabIdToOpenResult, int moduleIdToOpenResult, bool countItems, int dnnUserId, int dnnGroupId, string localeCode)
        {
            StoredProcedure_Parameters procedureParams = new StoredProcedure_Parameters(portalSettings, userInfo);
            procedureParams.MenuModuleID = filterMenuSettings.ModuleID;
            procedureParams.DefaultTabID = tabIdToOpenResult;
            procedureParams.DefaultModuleID = moduleIdToOpenResult;
            procedureParams.CountItems = countItems;
            procedureParams.FilterByDNNUserID = dnnUserId;
            procedureParams.FilterByDNNGroupID = dnnGroupId;
            if (!string.IsNullOrEmpty(localeCode))
            {
                procedureParams.LocaleCode = localeCode;
            }
            
            procedureParams.PermissionSettingsSource = PermissionSetting.GarleRioModuleInstance;
            // Without OpenInModuleID, PermissionsModuleID keeps its initial value even though the
            // source is a module instance.
            if(filterMenuSettings.OpenInModuleID.HasValue)
            {
                procedureParams.PermissionsModuleID = filterMenuSettings.OpenInModuleID.Value;
            }
            procedureParams.ShowAllAuthors = true;
            // When ShowAllCategories is true, CategoryFilterType is not assigned here at all,
            // unlike the category menu, which sets All explicitly.
            if (!filterMenuSettings.ShowAllCategories)
            {
                if (filterMenuSettings.AutoAddChildCategories)
                {
                    procedureParams.CategoryFilterType = CategoryFilterTypes.Selected_Cascading;
                }
                else
                {
                    procedureParams.CategoryFilterType = CategoryFilterTypes.Selected;
                }
            }

            if (procedureParams.CountItems)
            {
                // Same fallback as the category menu: with neither articles nor events chosen,
                // FilterByArticles is set to true so that articles are counted.
                if (!(filterMenuSettings.FilterByArticles || filterMenuSettings.FilterByEvents))
                {
                    filterMenuSettings.FilterByArticles = true;
                }
                procedureParams.CountArticles = filterMenuSettings.FilterByArticles;
                procedureParams.CountEvents = filterMenuSettings.FilterByEvents;
                if (filterMenuSettings.FilterByEvents)
                {
                    if (filterMenuSettings.EventsFilterType == EventsFilterType.LimitToNumberOfDaysInPast)
                    {
                        procedureParams.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                        procedureParams.CountEventsLimitByDays = filterMenuSettings.FilterByEventsLimitByDays;
                    }
                    else if(filterMenuSettings.EventsFilterType == EventsFilterType.ShowOnlyPastEvents)
                    {
                        procedureParams.EventsDateRangeType = EventsDateRangeType.OnlyPastEvents;
                    }
                }
            }
            procedureParams.IsPortalSharing = filterMenuSettings.IsPortalSharing;
            if (procedureParams.CountItems)
            {
                return CategoryDB.CategoryMenuWithFilterAndCount(procedureParams);
            }
            else
            {
                return CategoryDB.CategoryMenuWithFilter_NoCount(procedureParams);
            }
        }
        #endregion

        #region CheckGarleRioSubCategoriesForZeroItemCount

        /// <summary>
        /// Used once the parent at parentIndex is known to be hidden. It searches earlier entries
        /// for that parent's own parent and attaches the category to the first shown ancestor at
        /// that ancestor's Level plus one, recursing upward past further hidden ancestors. If no
        /// ancestor is found earlier in the list, the category becomes top level.
        /// </summary>
        private static void ReassignParentCategory(int categoryIndex, int parentIndex, ref List<Category> categories)
        {
            for (int i = parentIndex - 1; i >= 0; i--)
            {
                if (categories[parentIndex].ParentCategoryID == categories[i].CategoryID)
                {
                    // Found a match, check if Parent is withheld for non relative items, then check its ParentID
                    if (categories[i].Show)
                    {
                        categories[categoryIndex].ParentCategoryID = categories[i].CategoryID;
                        categories[categoryIndex].Level = categories[i].Level + 1;
                        return;
                    }

                    // continue checking down tree for something before top-most parent category.
                    ReassignParentCategory(categoryIndex, i, ref categories);
                    return;
                }
            }

            // No new parent assigned, set this category at top level
            categories[categoryIndex].ParentCategoryID = 0;
            categories[categoryIndex].Level = 0;
        }

        /// <summary>
        /// Searches only the entries before categoryIndex, so each parent must come before its
        /// children in the list. A shown parent keeps the link and only Level is corrected, which
        /// matters when that parent was itself moved up earlier in the same pass. A hidden parent
        /// passes the work to ReassignParentCategory.
        /// </summary>
        private static void CheckCategoryParent(int categoryIndex, ref List<Category> categories)
        {
            for (int i = categoryIndex - 1; i >= 0; i--)
            {
                if (categories[categoryIndex].ParentCategoryID == categories[i].CategoryID)
                {
                    // Found a match, check if Parent is withheld for non relative items, then check its ParentID
                    if (categories[i].Show)
                    {
                        if (categories[i].Level + 1 != categories[categoryIndex].Level)
                        {
                            categories[categoryIndex].Level = categories[i].Level + 1;
                        }
                        return;
                    }

                    // continue checking down tree for something before top-most parent category.
                    ReassignParentCategory(categoryIndex, i, ref categories);
                    return;
                }
            }

            // No new parent assigned, set this category at top level
            categories[categoryIndex].ParentCategoryID = 0;
            categories[categoryIndex].Level = 0;
        }


        /// <summary>
        /// Edits categoryList in place. Example: A (ID 1, level 0, shown), B (ID 2, parent 1, level
        /// 1, hidden), C (ID 3, parent 2, level 2, shown). At r = 2, CheckCategoryParent finds that
        /// B is hidden, and ReassignParentCategory finds that A is shown, so C becomes parent 1,
        /// level 1. B is then removed, leaving A and C.
        /// </summary>
        public static void FixCategoryLevels(List<Category> categoryList)
        {
            int r, cateoryItemsCount = categoryList.Count;

            if (cateoryItemsCount == 0) { return; }

            // If one of the categories has a hidden parent, it is moved under the nearest shown ancestor
            // or marked as top level with level 0.

            if (cateoryItemsCount == categoryList.Where(a => a.Show).ToList().Count)
            {
                // Nothing is hidden, so parents and levels are kept exactly as given.
                return;
            }
        
            // Check the categories with a level greater than 0
            for (r = 0; r < cateoryItemsCount; r++)
            {
                // Level-0 entries are not checked. Hidden entries are skipped because they are
                // removed afterwards.
                if (categoryList[r].Show && categoryList[r].Level > 0)
                {
                    // Runs in index order, so a parent's corrected level is already in place
                    // before its children read it.
                    CheckCategoryParent(r, ref categoryList);
                }
            }

            // Remove the hidden categories.
            categoryList.RemoveAll(x => x.Show == false);
        }
        #endregion
    }
}
