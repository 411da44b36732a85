/*
 * Builds a tree of checkboxes for groups and their authors inside an ASP.NET placeholder, then
 * saves or restores which of them are checked. Create fetches the list from NewsDataDB, removes
 * repeated ungrouped authors when portal ids are supplied, and writes nested list markup. Each
 * checkbox ID is built from the prefix, the group or user id and the module id. Save,
 * InitByModuleSettings and InitByPortalSettings find those checkboxes again by rebuilding the same
 * IDs, so they only find checkboxes after Create has filled the placeholder from the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews.Common.Settings {
    /// <summary>
    /// A treeview representing all the 'js-treeview' elements
    /// </summary>
    public sealed class GroupsAndAuthorsTreeView {

        /// <summary>
        /// Appended to every checkbox ID, and used as the key for the module-level settings reads
        /// and writes.
        /// </summary>
        private readonly int _moduleId;
        /// <summary>
        /// Used for the portal-level settings, and as the only portal in Create's query when the
        /// sharing list joins to an empty string.
        /// </summary>
        private readonly int _portalId;
        /// <summary>
        /// The prefix of the treeview
        /// </summary>
        public readonly string Prefix;
        /// <summary>
        /// The actual placeholder html element containing the treeview
        /// </summary>
        public readonly PlaceHolder phTreeView;
        /// <summary>
        /// The java-script needed for this treeview in order to work correctly
        /// </summary>
        public string PageJS;
        /// <summary>
        /// A list holding all groups and authors being represented in the treeview
        /// </summary>
        private List<GroupsAndAuthors> _GroupsAndAuthors = new List<GroupsAndAuthors>();
        /// <summary>
        /// Creates a new GroupsAndAuthorsTreeView instance using the supplied parameters
        /// </summary>
        /// <param name="portalId">The portalID</param>
        /// <param name="moduleId">The moduleID</param>
        /// <param name="placeHolder">The placeholder containing the html treeview elements</param>
        public GroupsAndAuthorsTreeView(int portalId, int moduleId, PlaceHolder placeHolder) {
            // The placeholder's ID becomes the wrapper div id and the start of every generated
            // checkbox ID, so two treeviews on one page get distinct IDs only if their
            // placeholders have distinct IDs.
            this.Prefix = placeHolder.ID;
            this.phTreeView = placeHolder;
            this._moduleId = moduleId;
            this._portalId = portalId;
        }
        /// <summary>
        /// Retrieves the groups and authors from the given portal using the module subscription settings and creates the corresponding js-treeview extensions
        /// </summary>
        /// <param name="portalSharingIdList">A list of portals as returned by PortalSettingsBase.GetPortalsSharingContent</param>
        /// <param name="showCheckBox">Not used; the js-treeview extensions always come with a checkbox</param>
        public void Create(List<int> portalSharingIdList, bool showCheckBox) {

            // Clearing first makes a second call to Create replace the tree rather than append
            // another one.
            this.phTreeView.Controls.Clear();
            // When the joined list is empty, the query is given a list holding only this portal
            // instead.
            var source = StringHelpers.ToString(portalSharingIdList, ',');
            if (string.IsNullOrEmpty(source)) {
                this._GroupsAndAuthors = NewsDataDB.GetGroupsAndAuthors(this._portalId, this._moduleId, false, true, -1, new List<int> {
                        this._portalId
                    });
            }
            else {
                this._GroupsAndAuthors = NewsDataDB.GetGroupsAndAuthors(this._portalId, this._moduleId, false, true, -1, portalSharingIdList);
                // Removes repeated users from the leading run of entries that have no group. The
                // outer loop stops at the first grouped entry, and for each ungrouped user the
                // inner loop deletes later ungrouped entries with the same UserId. Example: users
                // 5, 7, 5 then group 3 becomes 5, 7, group 3. Entries after the first group are
                // never compared.
                var count = this._GroupsAndAuthors.Count;
                for (var i = 0; i < count; i++) {
                    if (this._GroupsAndAuthors[i].GroupId.HasValue) {
                        break;
                    }
                    for (var j = i + 1; j < count; j++) {
                        if (this._GroupsAndAuthors[j].GroupId.HasValue) {
                            break;
                        }
                        if (this._GroupsAndAuthors[i].UserId.Value != this._GroupsAndAuthors[j].UserId.Value) {
                            continue;
                        }
                        // After RemoveAt(j) the next item slides into index j, so count and j both
                        // drop by one to stay in range and avoid skipping it.
                        this._GroupsAndAuthors.RemoveAt(j);
                        count--;
                        j--;
                    }
                }
            }
            // With no entries, the placeholder stays empty and no wrapper div is written.
            if (!this._GroupsAndAuthors.Any()) {
                return;
            }
            this.phTreeView.Controls.Add(new LiteralControl("<div class=\"js-treeview\" id=\"" + Prefix + "\"><ul>"));
            // The showCheckBox argument of Create is not passed on; items are always built with
            // checkboxes.
            this.BuildTreeViewItems(true);
            this.phTreeView.Controls.Add(new LiteralControl("</ul></div>"));
        }

        /// <summary>
        /// Saves the state of this treeView into the module subscription settings table
        /// </summary>
        public void Save() {
            Save(false);
        }

        /// <summary>
        /// Saves the state of this treeView into the module subscription or portal settings table
        /// </summary>
        /// <param name="byPortalSettings">True if the portal settings table is to be used instead of the module settings table</param>
        public void Save(bool byPortalSettings) {
            // Only checked boxes lead to an insert; unchecked items cause no write in this method.
            foreach (var cItem in this._GroupsAndAuthors) {
                // An entry with a UserId is stored as an author row keyed by UserId alone; its
                // GroupId is used only to rebuild the checkbox ID.
                if (cItem.UserId.HasValue) {
                    var control = phTreeView.FindControl(GetClientIdOfTreeViewItem(cItem.UserId.Value, cItem.GroupId)) as CheckBox;
                    if ((control == null) || !control.Checked) {
                        continue;
                    }
                    if (byPortalSettings) {
                        DataAccess.InsertPortalAuthorUserItem(_portalId, cItem.UserId.Value);
                        continue;
                    }
                    DataAccess.InsertModuleAuthorUserItem(this._moduleId, cItem.UserId.Value);
                    continue;
                }
                // An entry without a UserId is handled as a group, so its GroupId.Value is read
                // here.
                var control2 = this.phTreeView.FindControl(this.GetClientIdOfTreeViewItem(cItem.GroupId.Value)) as CheckBox;
                if ((control2 == null) || !control2.Checked) {
                    continue;
                }
                if (byPortalSettings) {
                    DataAccess.InsertPortalGroupItem(this._portalId, cItem.GroupId.Value);
                    continue;
                }
                DataAccess.InsertModuleGroupItem(this._moduleId, cItem.GroupId.Value);
            }
        }

        /// <summary>
        /// Initializes this treeview by the checked items of the module subscription settings
        /// </summary>
        public void InitByModuleSettings() {
            // Rebuilds each saved author's checkbox ID from its user and group ids; a saved row
            // whose checkbox is not in the current tree is skipped without error.
            foreach (var authorInGroup in DataAccess.GetModuleAuthorGroupItems(_moduleId)){
                var checkBox = phTreeView.FindControl(GetClientIdOfTreeViewItem(authorInGroup.UserId, authorInGroup.GroupId)) as CheckBox;
                if (checkBox != null) {
                    checkBox.Checked = true;
                }
            }
            foreach (var groupId in DataAccess.GetModuleGroupItems(_moduleId)) {
                // Each stored group id is converted with Convert.ToInt32 before the group-only ID
                // is built.
                var checkBox = phTreeView.FindControl(GetClientIdOfTreeViewItem(Convert.ToInt32(groupId))) as CheckBox;
                if (checkBox != null) {
                    checkBox.Checked = true;
                }
            }
        }
        /// <summary>
        /// Initializes this treeview by the checked items of the portal settings
        /// </summary>
        public void InitByPortalSettings() {
            // Mirrors InitByModuleSettings but reads the portal tables. The IDs still include the
            // module id, so the same module id must be used as in Create.
            foreach (var authorInGroup in DataAccess.GetPortalAuthorItems(_portalId)){
                var checkBox = phTreeView.FindControl(GetClientIdOfTreeViewItem(authorInGroup.UserId, authorInGroup.GroupId)) as CheckBox;
                if (checkBox != null) {
                    checkBox.Checked = true;
                }
            }
            foreach (var groupId in DataAccess.GetPortalGroupItems(_portalId)){
                var checkBox = phTreeView.FindControl(GetClientIdOfTreeViewItem(Convert.ToInt32(groupId))) as CheckBox;
                if (checkBox != null) {
                    checkBox.Checked = true;
                }
            }
        }
        /// <summary>
        /// Group checkbox ID. Example: prefix tv, group 3 and module 42 give tv_Group_3_42_.
        /// </summary>
        private string GetClientIdOfTreeViewItem(int groupId) {
            return Prefix + "_Group_" + groupId + "_" + _moduleId + "_";
        }

        /// <summary>
        /// Author checkbox ID, with the group part left out when there is no group. Example: user 5
        /// in group 3 with module 42 gives tv_Group_3_User_5_42_, and without a group
        /// tv_User_5_42_. Because the group id is included, one user listed under two groups gets
        /// two distinct checkboxes.
        /// </summary>
        private string GetClientIdOfTreeViewItem(int userId, int? groupId) {
            return Prefix + (!groupId.HasValue ? "" : "_Group_" + groupId.Value) + "_User_" + userId + "_" + _moduleId + "_";
        }

        /// <summary>
        /// Adds an unchecked checkbox, then a label whose for attribute uses the checkbox's
        /// ClientID. The ClientID is read after the checkbox is in the placeholder, so it includes
        /// the naming-container prefix.
        /// </summary>
        private void CreateUserTreeViewItem(GroupsAndAuthors groupOrAuthor) {
            var checkBox = new CheckBox {
                Checked = false
            };

            if (groupOrAuthor.UserId.HasValue) {
                checkBox.ID = GetClientIdOfTreeViewItem(groupOrAuthor.UserId.Value, groupOrAuthor.GroupId);
            }
            else {
                checkBox.ID = this.GetClientIdOfTreeViewItem(groupOrAuthor.GroupId.Value);
            }
            
            this.phTreeView.Controls.Add(checkBox);

            if (groupOrAuthor.UserId.HasValue) {
                // The display name or group name is HTML-encoded before it is placed in the
                // markup.
                this.phTreeView.Controls.Add(new LiteralControl("<label for=\"" + checkBox.ClientID + "\">" + HttpUtility.HtmlEncode(groupOrAuthor.DisplayName) + "</label></li>"));
            }
            else {
                this.phTreeView.Controls.Add(new LiteralControl("<label for=\"" + checkBox.ClientID + "\">" + HttpUtility.HtmlEncode(groupOrAuthor.GroupName) + "</label></li>"));
            }
        }

        /// <summary>
        /// Renders an entry as a plain label instead of a checkbox. Its ID puts the module id
        /// before the user or group id, so it does not match the checkbox ID formats above.
        /// </summary>
        private void CreateTextTreeViewItem(GroupsAndAuthors groupOrAuthor) {
            var label = new Label();
            if (groupOrAuthor.UserId.HasValue) {
                label.ID = this.Prefix + "_User_" + this._moduleId + "_" + groupOrAuthor.UserId.Value;
                label.Text = HttpUtility.HtmlEncode(groupOrAuthor.DisplayName);
            }
            else {
                label.ID = this.Prefix + "_Group_" + this._moduleId + "_" + groupOrAuthor.GroupId.Value;
                label.Text = HttpUtility.HtmlEncode(groupOrAuthor.GroupName);
            }
            this.phTreeView.Controls.Add(label);
        }

        /// <summary>
        /// Walks the flat list, in which the authors belonging to a group follow that group. An
        /// entry with a UserId, or with neither id, becomes a plain list item. A group becomes a
        /// collapsible item, and the consecutive user entries right after it are nested in a
        /// js-child list.
        /// </summary>
        private void BuildTreeViewItems(bool showCheckBox) {
            for (var i = 0; i < this._GroupsAndAuthors.Count; i++) {
                if (this._GroupsAndAuthors[i].UserId.HasValue || !this._GroupsAndAuthors[i].GroupId.HasValue) {
                    this.phTreeView.Controls.Add(new LiteralControl("<li>"));
                    if (showCheckBox) {
                        this.CreateUserTreeViewItem(this._GroupsAndAuthors[i]);
                    }
                    else {
                        this.CreateTextTreeViewItem(this._GroupsAndAuthors[i]);
                    }
                    this.phTreeView.Controls.Add(new LiteralControl("</li>"));
                    continue;
                }
                // flag is true only when a user entry directly follows the group. Example: group
                // 3, user 5, user 7, group 4 nests users 5 and 7 under group 3 and marks it _open,
                // while group 4 gets no child list.
                var flag = (i + 1 < this._GroupsAndAuthors.Count) && this._GroupsAndAuthors[i + 1].UserId.HasValue;
                this.phTreeView.Controls.Add(new LiteralControl("<li data-toggle=\"collapse\" class=\"js-exp" + (flag ? " _open" : "") + "\">"));
                if (showCheckBox) {
                    this.CreateUserTreeViewItem(this._GroupsAndAuthors[i]);
                }
                else {
                    this.CreateTextTreeViewItem(this._GroupsAndAuthors[i]);
                }
                this.phTreeView.Controls.Add(new LiteralControl("</li>"));
                if (flag) {
                    this.phTreeView.Controls.Add(new LiteralControl("<ul class=\"js-child\">"));
                    for (var j = i + 1; j < this._GroupsAndAuthors.Count; j++) {
                        // The nested run ends at the first entry without a UserId, which is the
                        // next group.
                        if (!this._GroupsAndAuthors[j].UserId.HasValue) {
                            break;
                        }
                        this.phTreeView.Controls.Add(new LiteralControl("<li>"));
                        if (showCheckBox) {
                            this.CreateUserTreeViewItem(this._GroupsAndAuthors[j]);
                        }
                        else {
                            this.CreateTextTreeViewItem(this._GroupsAndAuthors[j]);
                        }
                        this.phTreeView.Controls.Add(new LiteralControl("</li>"));
                        // Advancing i past each nested user stops the outer loop from rendering
                        // those users again at the top level.
                        i++;
                    }
                    this.phTreeView.Controls.Add(new LiteralControl("</ul>"));
                }
                this.phTreeView.Controls.Add(new LiteralControl("</li>"));
            }
        }
    }
}
