/*
 * Builds a category tree for a settings screen inside an ASP.NET PlaceHolder, then reads and
 * writes the per-category choices made in it. Create loads the categories into NewsCategoriesList
 * and emits nested list markup with a checkbox or label per category, plus an optional dropdown
 * whose items depend on the selected TreeViewDDLSelect mode. SelectCategories, SelectedCFGroupLink
 * and the Save methods find those controls again by ID, as Prefix-moduleId-categoryId for
 * checkboxes and Prefix-ddl-moduleId-categoryId for dropdowns. Create must therefore run first,
 * with the same placeholder and module id. It also sets the mode that the select and save paths
 * branch on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.Common;
using EvriRen.Modules.LanraVexNews.Common.Settings;
using EvriRen.Modules.LanraVexNews.SimpleForumIntegration;
using System.Data.SqlClient;
using System.Data;

namespace EvriRen.Modules.LanraVexNews.Common.Settings
{
    /// <summary>
    /// Holds the portal and module ids used in every control ID and storage call, and the
    /// placeholder that all generated controls are added to.
    /// </summary>
    public sealed class CategoryTreeView {
        private readonly int _moduleId;
        private readonly int _portalId;

		/// <summary>
		/// The prefix (for check box, label, dropdownlist control id)
		/// </summary>
        public readonly string Prefix;
        public readonly PlaceHolder phTreeView;
        /// <summary>
        /// Set only by Create; SelectCategories and SaveCategoryItem read it, so before Create it
        /// holds the enum's default value.
        /// </summary>
        private TreeViewDDLSelect _treeViewDDLSelect;
		/// <summary>
		/// List of NewsCategoryShorts in portal/Module
		/// </summary>
		public List<CategoryShort> NewsCategoriesList = new List<CategoryShort>();

        public CategoryTreeView(int portalId, int moduleId, PlaceHolder placeHolder) {
            Prefix = placeHolder.ID;
            phTreeView = placeHolder;
            _moduleId = moduleId;
            _portalId = portalId;
        }

        /// <summary>
        /// Appends one item per news instance, valued "TabID-ModuleID"; for example, tab 12 with
        /// module 345 gives "12-345", the form SaveCategoryItem splits on "-". The leading
        /// empty-valued item stands for no choice. With no instances, a single empty-valued entry
        /// is added, and it never passes the "-" check when saving.
        /// </summary>
        void LoadNewsChildeInstances(List<ListItem> newsTabsDataSource, int portalId) {
            #region get news modules
            List<WhereToOpenInfo> newsTables = SettingsDB.GetNewsInstances(portalId);
            if (newsTables.Count > 0) {
                newsTabsDataSource.Add(new ListItem("NotSelected", ""));
                foreach (WhereToOpenInfo whereToOpen in newsTables) {
                    newsTabsDataSource.Add(new ListItem(whereToOpen.TabName + " >> " + whereToOpen.ModuleTitle + " (" + whereToOpen.ModuleID + ")",
                        whereToOpen.TabID.ToString() + "-" + whereToOpen.ModuleID.ToString()));
                }
            }
            else {
                newsTabsDataSource.Add(new ListItem("FrendNewsModlule.Error.Text", ""));
            }
            #endregion
        }
        /// <summary>
        /// Replaces the caller's list through ref with the forum categories for the portal. The
        /// empty-valued first entry goes in at index 0 only when categories came back; otherwise
        /// one empty-valued entry is added.
        /// </summary>
        void LoadForumCategory(ref List<ListItem> forumCategoriesDataSource, PortalSettings portalSettings) {
            #region load simpleforun categories
            UserInfo oUser = new UserInfo();
            forumCategoriesDataSource = SimpleForumController.GetForumCategoriesIntoList(portalSettings, oUser);
            if (forumCategoriesDataSource.Count > 0) {
                forumCategoriesDataSource.Insert(0, new ListItem("NotSelected", ""));
            }
            else {
                forumCategoriesDataSource.Add(new ListItem("FrendSimpleforum.Error.Text", ""));
            }
            #endregion
        }

        /// <summary>
        /// Clears the placeholder and reloads categories, either for this portal or for the
        /// comma-joined sharing list, and builds the dropdown data source once for all rows. It
        /// then writes a fieldset with one tree, or one tree per portal. portalSettings is used
        /// only in SimpleForumModule mode.
        /// </summary>
        public void Create(List<int> portalSharingIdList, TreeViewDDLSelect treeViewDDLSelect, bool showCheckBox, PortalSettings portalSettings = null) {
            _treeViewDDLSelect = treeViewDDLSelect;
            phTreeView.Controls.Clear();
            NewsCategoriesList.Clear();
            // An empty or null-joined sharing list means only this portal's categories are loaded.
            string strPortalSharingId = StringHelpers.ToString(portalSharingIdList, ',');
            if (string.IsNullOrEmpty(strPortalSharingId)) {
                NewsCategoriesList = CategoryDB.GetCategoriesByPortal(_portalId);
            }
            else {
                NewsCategoriesList = CategoryDB.GetCategoriesByPortals(strPortalSharingId);
            }
            // With no categories, nothing is rendered, not even the fieldset, and later saves find
            // an empty list.
            if (!NewsCategoriesList.Any()) {
                return;
            }
            // In None mode this stays empty, and AddDropDDown skips the dropdowns anyway.
            List<ListItem> dataSource = new List<ListItem>();
            // Get DropDownList datasourcemodel for custom selection
            if (_treeViewDDLSelect == TreeViewDDLSelect.NewsModule) {
                LoadNewsChildeInstances(dataSource, _portalId);
            } else if (_treeViewDDLSelect == TreeViewDDLSelect.SimpleForumModule) {
                LoadForumCategory(ref dataSource, portalSettings);
            } else if (_treeViewDDLSelect == TreeViewDDLSelect.CustomFieldGroup) {
                CommonSettings.GetCustomFieldsGroups(dataSource, _portalId, portalSharingIdList, CFTemplateType.OnlySearchable);
            }
            #region create tree view
            phTreeView.Controls.Add(new LiteralControl("<fieldset id=\"" + Prefix + "\">"));

            // More than one distinct portal means shared categories, so each portal gets its own
            // root node labelled with its name and id.
            List<int> portalListCount = NewsCategoriesList.Select(_ => _.PortalID).Distinct().ToList();
            if (portalListCount.Count > 1) {
                foreach (CategoryShort categotyShort in NewsCategoriesList) {
                    // Shifts every level down by one to make room for the website root; a top
                    // category at Level 0 then renders with class "level1". This changes the
                    // objects held in NewsCategoriesList.
                    categotyShort.Level += 1;
                }

                foreach (int portalID in portalListCount) {
                    phTreeView.Controls.Add(new LiteralControl("<ul>"));
                    phTreeView.Controls.Add(new LiteralControl("<li class=\"root expandable lastExpandable\">"));
                    phTreeView.Controls.Add(new LiteralControl("<div class=\"hitarea expandable-hitarea lastExpandable-hitarea\"/>"));

                    // The portal name is looked up per portal and HTML-encoded before going into
                    // the literal markup.
                    phTreeView.Controls.Add(new LiteralControl("<span class=\"foldericon\">Website: " + HttpUtility.HtmlEncode(new PortalController().GetPortal(portalID).PortalName) + "(" + portalID + ")</span>"));

                    phTreeView.Controls.Add(new LiteralControl("</li>"));
                    phTreeView.Controls.Add(new LiteralControl("<ul style=\"display: block;\">"));
                    
                    // Top-level categories of this portal are those with ParentCategoryID 0; their
                    // descendants are found by GetChildeAndComplateLI.
                    var listCategoriesRootChild = NewsCategoriesList.Where(c => c.PortalID == portalID && c.ParentCategoryID == 0);
                    //level 0 categories
                    foreach (CategoryShort childeCategory in listCategoriesRootChild) {
                        GetChildeAndComplateLI(NewsCategoriesList, childeCategory, dataSource, _treeViewDDLSelect, showCheckBox);
                    }

                    // Closes the display:block list opened for the portal's children and the outer
                    // list opened for the portal root.
                    phTreeView.Controls.Add(new LiteralControl("</ul></ul>"));
                }
            }
            else {
                // With a single portal, no portal filter is needed and no website root is drawn.
                var listCategoriesRootChild = NewsCategoriesList.Where(c => c.ParentCategoryID == 0);
                //level 0 categories
                foreach (CategoryShort childeCategory in listCategoriesRootChild) {
                    GetChildeAndComplateLI(NewsCategoriesList, childeCategory, dataSource, _treeViewDDLSelect, showCheckBox);
                }
            }

            phTreeView.Controls.Add(new LiteralControl("</fieldset>"));
            #endregion
        }

        /// <summary>
        /// Saves to module-level storage by passing byPortalSettings as false.
        /// </summary>
        public void Save(bool AutoAddChildeCateogries, bool saveRedirect) {
            //save
            Save(AutoAddChildeCateogries, false, saveRedirect);

        }

        /// <summary>
        /// Hands each loaded category to SaveCategoryItem, which reads that category's checkbox and
        /// dropdown state.
        /// </summary>
        public void Save(bool AutoAddChildeCateogries, bool byPortalSettings, bool saveRedirect) {
            if (NewsCategoriesList.Count == 0) {
                return;
            }

            foreach (var newsCategoryItem in NewsCategoriesList) {
                SaveCategoryItem(newsCategoryItem, AutoAddChildeCateogries, byPortalSettings, saveRedirect);
            }
        }

        /// <summary>
        /// Ignores the mode and dropdowns: it inserts a module category for each checked box, with
        /// no child handling and no links.
        /// </summary>
        public void Save() {
            foreach (var newsCategoryItem in NewsCategoriesList) {
                CheckBox cb = phTreeView.FindControl(Prefix + "-" + _moduleId + "-" + newsCategoryItem.CategoryID) as CheckBox;
                if (cb != null && cb.Checked)
                    DataAccess.InsertModuleCategory(_moduleId, newsCategoryItem.CategoryID);
            }
        }



        /// <summary>
        /// Stores a custom field group per category when its dropdown value parses to a positive
        /// int; the empty "not selected" value fails TryParse and is skipped.
        /// </summary>
        public void SaveCategoryCustomFiledGroup() {
            foreach (var newsCategoryItem in NewsCategoriesList) {
                DropDownList ddl = phTreeView.FindControl(Prefix + "-ddl-" + _moduleId + "-" + newsCategoryItem.CategoryID) as DropDownList;
                int id;
                if (ddl != null && int.TryParse(ddl.SelectedValue, out id) && id > 0) {
                    SearchController.InsertCategoryFieldItem(_moduleId, newsCategoryItem.CategoryID, id);
                }
            }
        }

        public void SelectCategories(bool autoAddChildeCateogries, bool redirectToAnotherInstance) {
            // load
            SelectCategories(autoAddChildeCateogries, false, redirectToAnotherInstance);
        }

        /// <summary>
        /// Restores the UI from stored data, at portal or module level. It first ticks the
        /// checkboxes of stored category ids, then selects stored link targets in the dropdowns.
        /// Ids with no matching control, for example categories not loaded by Create, are skipped.
        /// </summary>
        public void SelectCategories(bool autoAddChildeCateogries, bool byPortalSettings, bool redirectToAnotherInstance) {
            if (_treeViewDDLSelect == TreeViewDDLSelect.NewsModule) {
                // Category ids come back as strings and are spliced straight into the checkbox ID.
                List<string> cats = byPortalSettings ? DataAccess.GetPortalFilterCategories(_portalId) : DataAccess.GetModuleCategories(_moduleId);
                foreach (var catId in cats) {
                    CheckBox chk = phTreeView.FindControl(Prefix + "-" + _moduleId + "-" + catId) as CheckBox;
                    if (chk != null) {
                        chk.Checked = true;
                    }
                }
            } else if (_treeViewDDLSelect == TreeViewDDLSelect.SimpleForumModule) {
                List<string> cats = byPortalSettings ? SimpleForumIntegratinDataDB.GetportalCategories(_portalId) : SimpleForumIntegratinDataDB.GetModuleCategories(_moduleId);
                foreach (var catId in cats) {
                    CheckBox chk = phTreeView.FindControl(Prefix + "-" + _moduleId + "-" + catId) as CheckBox;
                    if (chk != null) {
                        chk.Checked = true;
                    }
                }
            }
            // Normal links are applied before redirect links, so if one category has both, the
            // redirect target ends up selected, since both write to the same dropdown.
            if (_treeViewDDLSelect == TreeViewDDLSelect.NewsModule) {
                List<NewsCategoryLink> newsCategoryLinksList = byPortalSettings ? SettingsDB.GetPortalNewsCategoryLinks(_portalId) : SettingsDB.GetNewsCategoryLinks(_moduleId);
                foreach (var newsCategoryLink in newsCategoryLinksList) {
                    DropDownList ddl = phTreeView.FindControl(Prefix + "-ddl-" + _moduleId + "-" + newsCategoryLink.CategoryId) as DropDownList;
                    if (ddl != null) {
                        // A stored link is applied only if its "tab-module" value is still among
                        // the dropdown items, because assigning a missing SelectedValue would
                        // fail.
                        if (ddl.Items.FindByValue(newsCategoryLink.NewsModuleTabId.ToString() + "-" + newsCategoryLink.NewsModuleId.ToString()) != null) {
                            ddl.SelectedValue = newsCategoryLink.NewsModuleTabId.ToString() + "-" + newsCategoryLink.NewsModuleId.ToString();
                        }
                    }
                }

                List<NewsCategoryLink> newsCategoryLinksRedirectList = byPortalSettings ? SettingsDB.GetPortalNewsCategoryRedirectLinks(_portalId) : SettingsDB.GetNewsCategoryRedirectLinks(_moduleId);
                foreach (var newsCategoryLink in newsCategoryLinksRedirectList) {
                    DropDownList ddl = phTreeView.FindControl(Prefix + "-ddl-" + _moduleId + "-" + newsCategoryLink.CategoryId) as DropDownList;
                    if (ddl != null) {
                        if (ddl.Items.FindByValue(newsCategoryLink.NewsModuleTabId.ToString() + "-" + newsCategoryLink.NewsModuleId.ToString()) != null) {
                            ddl.SelectedValue = newsCategoryLink.NewsModuleTabId.ToString() + "-" + newsCategoryLink.NewsModuleId.ToString();
                        }
                    }
                }
            }
            else if (_treeViewDDLSelect == TreeViewDDLSelect.SimpleForumModule) {
                // Forum links are matched by the stored id alone, since forum dropdown values have
                // no "tab-" part.
                List<NewsCategoryLink> newsCategoryLinksList = byPortalSettings ? SimpleForumIntegratinDataDB.GetPortalNewsCategorySimpleForumLinks(_portalId) : SimpleForumIntegratinDataDB.GetModuleNewsCategorySimpleForumLinks(_moduleId);
                foreach (var newsCategoryLink in newsCategoryLinksList) {
                    DropDownList ddl = phTreeView.FindControl(Prefix + "-ddl-" + _moduleId + "-" + newsCategoryLink.CategoryId) as DropDownList;
                    if (ddl != null) {
                        if (ddl.Items.FindByValue(newsCategoryLink.NewsModuleId.ToString()) != null) {
                            ddl.SelectedValue = newsCategoryLink.NewsModuleId.ToString();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reads the first table, with the category id in column 0 and the group id in column 1,
        /// and selects the group in that category's dropdown when the group is still listed.
        /// </summary>
        public void SelectedCFGroupLink() {

            DataSet ds = SearchController.GetCategoryFieldItems(_moduleId);
            foreach (DataRow row in ds.Tables[0].Rows) {
                DropDownList ddl = phTreeView.FindControl(Prefix + "-ddl-" + _moduleId + "-" + row[0].ToString()) as DropDownList;
                if (ddl != null && ddl.Items.FindByValue(row[1].ToString()) != null) {
                    ddl.SelectedValue = row[1].ToString();
                }
            }
        }

        #region private
        /// <summary>
        /// Saves one category's state. In forum mode only the dropdown counts, and the checkbox is
        /// ignored. In news-module mode, a checked box stores the category, optionally its
        /// descendants' links, and its own link. An unchecked box with saveRedirect stores a
        /// redirect link instead. A checked box in other modes stores nothing here.
        /// </summary>
        private void SaveCategoryItem(CategoryShort newsCategoryItem, bool AutoAddChildeCateogries, bool byPortalSettings, bool saveRedirect) {
            if (_treeViewDDLSelect == TreeViewDDLSelect.SimpleForumModule) {

                var moduleForumDropDown = phTreeView.FindControl(Prefix + "-ddl-" + _moduleId + "-" + newsCategoryItem.CategoryID) as DropDownList;
                int forumModuleId;
                // The empty-valued first item fails these checks, so rows left on "not selected"
                // store no forum link.
                if (moduleForumDropDown != null && !string.IsNullOrEmpty(moduleForumDropDown.SelectedValue) && moduleForumDropDown.SelectedValue != "" &&
                    int.TryParse(moduleForumDropDown.SelectedValue, out forumModuleId)) {
                    if (byPortalSettings) {
                        SimpleForumIntegratinDataDB.SavePortalCategoryNewsForumLink(_portalId, newsCategoryItem.CategoryID, forumModuleId);
                    } else {
                        SimpleForumIntegratinDataDB.SaveModuleCategoryForumLink(_moduleId, newsCategoryItem.CategoryID, forumModuleId);
                    }
                }
                // Returns so the checkbox logic below never runs in forum mode.
                return;
            }

            var chk = phTreeView.FindControl(Prefix + "-" + _moduleId + "-" + newsCategoryItem.CategoryID) as CheckBox;
            if (chk != null && chk.Checked) {
                if (_treeViewDDLSelect == TreeViewDDLSelect.NewsModule) {
                    if (byPortalSettings) {
                        DataAccess.InsertPortalFilterCategory(_portalId, newsCategoryItem.CategoryID);
                    } else {
                        DataAccess.InsertModuleCategory(_moduleId, newsCategoryItem.CategoryID);
                    }

                    // Runs after the parent is stored, and only for checked categories in
                    // news-module mode.
                    if (AutoAddChildeCateogries) {
                        AutoAddChilde(newsCategoryItem.CategoryID, byPortalSettings);
                    }

                    DropDownList ddl = phTreeView.FindControl(Prefix + "-ddl-" + _moduleId + "-" + newsCategoryItem.CategoryID) as DropDownList;
                    if (ddl != null && ddl.SelectedValue.Contains("-")) {
                        // "12-345" splits into ["12","345"], giving tabId 12 and moduleId 345;
                        // both must parse and be positive, or nothing is saved.
                        string[] arrayModules = ddl.SelectedValue.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        int moduleId;
                        int tabId;
                        if (arrayModules.Length > 1 && int.TryParse(arrayModules[0], out tabId) && tabId > 0 && int.TryParse(arrayModules[1], out moduleId) && moduleId > 0) {
                            if (byPortalSettings) {
                                DataAccess.SavePortalCategoryNewsLink(_portalId, newsCategoryItem.CategoryID, moduleId, tabId);
                            } else {
                                DataAccess.SaveCategoryNewsLink(_moduleId, newsCategoryItem.CategoryID, moduleId, tabId);
                            }
                        }
                    }
                }
            }
            else if (saveRedirect && chk != null && !chk.Checked) {
                DropDownList ddl = phTreeView.FindControl(Prefix + "-ddl-" + _moduleId + "-" + newsCategoryItem.CategoryID) as DropDownList;
                if (ddl != null && ddl.SelectedValue.Contains("-")) {
                    string[] arrayModules = ddl.SelectedValue.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    int moduleId;
                    int tabId;
                    if (arrayModules.Length > 1 && int.TryParse(arrayModules[0], out tabId) && tabId > 0 && int.TryParse(arrayModules[1], out moduleId) && moduleId > 0) {
                        if (byPortalSettings) {
                            DataAccess.SavePortalCategoryRedirectNewsLink(_portalId, newsCategoryItem.CategoryID, moduleId, tabId);
                        } else {
                            DataAccess.SaveCategoryRedirectNewsLink(_moduleId, newsCategoryItem.CategoryID, moduleId, tabId);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Walks every descendant depth-first and saves each one's own dropdown link, at portal or
        /// module level, when it holds a valid "tab-module" value. The recursion ends only if
        /// parent ids form a tree with no cycles.
        /// </summary>
        private void AutoAddChilde(int categoryId, bool byPortalSettings) {
            foreach (CategoryShort childeCategory in NewsCategoriesList.Where(_ => _.ParentCategoryID == categoryId)) {
                var ddl = phTreeView.FindControl(Prefix + "-ddl-" + _moduleId + "-" + childeCategory.CategoryID) as DropDownList;
                if (ddl != null && ddl.SelectedValue.Contains("-")) {
                    string[] arrayModules = ddl.SelectedValue.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    int moduleId;
                    int tabId;
                    if (arrayModules.Length > 1 && int.TryParse(arrayModules[0], out tabId) && tabId > 0 && int.TryParse(arrayModules[1], out moduleId) && moduleId > 0) {
                        if (byPortalSettings) {
                            DataAccess.SavePortalCategoryNewsLink(_portalId, childeCategory.CategoryID, moduleId, tabId);
                        } else {
                            DataAccess.SaveCategoryNewsLink(_moduleId, childeCategory.CategoryID, moduleId, tabId);
                        }
                    }
                }
                // Recurses even when this child has no valid link, so deeper descendants are still
                // visited.
                AutoAddChilde(childeCategory.CategoryID, byPortalSettings);
            }
        }
        /// <summary>
        /// The checkbox ID follows the Prefix-moduleId-categoryId pattern that SelectCategories and
        /// the save methods search for. The label uses ClientID, read only after the box is added
        /// to the placeholder, so it reflects the naming container.
        /// </summary>
        private void AddCheckbox(CategoryShort category) {
            CheckBox chkCheckBox = new CheckBox();
            chkCheckBox.Checked = false;
            chkCheckBox.ID = Prefix + "-" + _moduleId + "-" + category.CategoryID;
            phTreeView.Controls.Add(chkCheckBox);
            phTreeView.Controls.Add(new LiteralControl("<span class=\"leaficon\"><label for=\"" + HttpUtility.HtmlAttributeEncode(chkCheckBox.ClientID) + "\">" + HttpUtility.HtmlEncode(category.CategoryName) + "</label></span>"));
        }
        /// <summary>
        /// Used when checkboxes are hidden; its "-lblcn-" ID is never searched for, so categories
        /// shown this way store no selection.
        /// </summary>
        private void AddLabel(CategoryShort category) {
            Label lblCategoryName = new Label();
            lblCategoryName.ID = Prefix + "-lblcn-" + _moduleId + "-" + category.CategoryID;
            lblCategoryName.Text = HttpUtility.HtmlEncode(category.CategoryName);
            phTreeView.Controls.Add(lblCategoryName);
        }
        /// <summary>
        /// The parameter shadows the field of the same name, so Create's value passes through
        /// explicitly. In None mode no dropdown is added. Every dropdown is bound to the same item
        /// list, and its ID is assigned after binding.
        /// </summary>
        private void AddDropDDown(CategoryShort category, TreeViewDDLSelect _treeViewDDLSelect, List<ListItem> dataSource) {
            if (_treeViewDDLSelect == TreeViewDDLSelect.None) {
                return;
            }
            DropDownList ddlChildeTabs = new DropDownList();
            ddlChildeTabs.DataSource = dataSource;
            ddlChildeTabs.DataTextField = "Text";
            ddlChildeTabs.DataValueField = "Value";
            ddlChildeTabs.DataBind();
            ddlChildeTabs.ID = Prefix + "-ddl-" + _moduleId + "-" + category.CategoryID;
            // The two modes get different left margins in front of the dropdown; the literal text
            // is written as-is, with no lookup.
            if (_treeViewDDLSelect == TreeViewDDLSelect.NewsModule || _treeViewDDLSelect == TreeViewDDLSelect.SimpleForumModule) {
                phTreeView.Controls.Add(new LiteralControl("<span style=\"margin-left: 23px\">ListOpenFrendNews.Text"));
            } else if(_treeViewDDLSelect == TreeViewDDLSelect.CustomFieldGroup) {
                phTreeView.Controls.Add(new LiteralControl("<span style=\"margin-left: 35px\">ListOpenCFGeoup.Text"));
            }
            phTreeView.Controls.Add(ddlChildeTabs);
            phTreeView.Controls.Add(new LiteralControl("</span>"));
        }

        /// <summary>
        /// Emits markup for one category and its subtree. A category with children becomes an
        /// expandable folder whose children are listed inside. Children that have children of their
        /// own recurse, while leaf children are written inline. A category without children becomes
        /// a single leaf. Every path opens a level-classed list that the final line closes.
        /// </summary>
        private void GetChildeAndComplateLI(List<CategoryShort> newsCategoriesList, CategoryShort category, List<ListItem> dataSource, TreeViewDDLSelect _treeViewDDLSelect, bool showCheckBox) {
            // The "has children" test scans the whole list and decides between folder markup and
            // leaf markup.
            if (newsCategoriesList.Any(_ => _.ParentCategoryID == category.CategoryID)) {
                phTreeView.Controls.Add(new LiteralControl("<ul class=\"level" + category.Level + "\">"));
                phTreeView.Controls.Add(new LiteralControl("<li class=\"expandable lastExpandable\">"));
                phTreeView.Controls.Add(new LiteralControl("<div class=\"hitarea expandable-hitarea lastExpandable-hitarea\"/><span class=\"foldericon\">"));

                if (showCheckBox) {
                    AddCheckbox(category);
                } else {
                    AddLabel(category);
                }

                phTreeView.Controls.Add(new LiteralControl("</span>"));
                AddDropDDown(category, _treeViewDDLSelect, dataSource);
                phTreeView.Controls.Add(new LiteralControl("</li>"));
                phTreeView.Controls.Add(new LiteralControl("<ul style=\"display: block;\">"));

                foreach (CategoryShort childeCategory in newsCategoriesList.Where(_ => _.ParentCategoryID == category.CategoryID)) {
                    if (newsCategoriesList.Any(_ => _.ParentCategoryID == childeCategory.CategoryID)) {
                        GetChildeAndComplateLI(newsCategoriesList, childeCategory, dataSource, _treeViewDDLSelect, showCheckBox);
                        continue;
                    }

                    phTreeView.Controls.Add(new LiteralControl("<ul class=\"level" + childeCategory.Level + "\">"));
                    phTreeView.Controls.Add(new LiteralControl("<li><span class=\"leaficon\">"));

                    if (showCheckBox) {
                        AddCheckbox(childeCategory);
                    }
                    else {
                        AddLabel(childeCategory);
                    }

                    phTreeView.Controls.Add(new LiteralControl("</span>"));
                    AddDropDDown(childeCategory, _treeViewDDLSelect, dataSource);
                    phTreeView.Controls.Add(new LiteralControl("</li>"));
                    phTreeView.Controls.Add(new LiteralControl("</ul>"));
                }

                // Closes the display:block list holding the children; the level-classed list
                // opened at the top is closed after the branch.
                phTreeView.Controls.Add(new LiteralControl("</ul>"));
            } else {
                phTreeView.Controls.Add(new LiteralControl("<ul class=\"level" + category.Level + "\">"));
                phTreeView.Controls.Add(new LiteralControl("<li><span class=\"leaficon\">"));

                if (showCheckBox) {
                    AddCheckbox(category);
                } else {
                    AddLabel(category);
                }
                phTreeView.Controls.Add(new LiteralControl("</span>"));
                AddDropDDown(category, _treeViewDDLSelect, dataSource);
                phTreeView.Controls.Add(new LiteralControl("</li>"));
            }
            // Shared closing tag that pairs with the level-classed opening list in both branches.
            phTreeView.Controls.Add(new LiteralControl("</ul>"));
        }
        #endregion
    }
}
