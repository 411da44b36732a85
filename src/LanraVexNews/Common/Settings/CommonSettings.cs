/*
 * Helpers for a settings page that fill ListItem lists and set up portal-sharing and
 * social-instance controls. GetCustomFieldsGroups and GetNewsModuleInstance load rows through
 * database helpers into a caller's list, add one placeholder with value -1 when nothing comes
 * back, and return whether real rows were found. InitPortalSharing works out the chosen portal
 * IDs, from stored settings on first load or from posted form values on postback.
 * InitPortalSharingSelection fills the sharing list box and SetPortalSharingSettings then marks
 * those IDs in it, so the box has to be filled before selection is applied.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Social.Notifications;
using EvriRen.Modules.LanraVexNews.Comments;
using EvriRen.Modules.LanraVexNews.CustomFields;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Search.Entities;

namespace EvriRen.Modules.LanraVexNews.Common.Settings
{
    /// <summary>
    /// Immutable description of a module placed on a tab; GetNewsModuleInstance combines its four
    /// values into the text and value of each list item.
    /// </summary>
    public sealed class WhereToOpenInfo
    {
        public int ModuleID { get; private set; }
        public string ModuleTitle { get; private set; }
        public int TabID { get; private set; }
        public string TabName { get; private set; }

        public WhereToOpenInfo(int moduleId, string moduleTitle, int tabId, string tabName)
        {
            this.ModuleID = moduleId;
            this.ModuleTitle = moduleTitle;
            this.TabID = tabId;
            this.TabName = tabName;
        }
    }

    public sealed class NewsCategoryLink
    {
        public int CategoryId { get; set; }
        public int NewsModuleId { get; set; }
        public int NewsModuleTabId { get; set; }
    }

    public static class CommonSettings
    {
        public static bool GetCustomFieldsGroups(List<ListItem> whereToOpenList, int portalId, List<int> portalSharingIdList, CFTemplateType cFTemplateType)
        {
            // Clearing first means repeated calls on the same list replace its items instead of
            // appending to them.
            whereToOpenList.Clear();

            List<CfTemplateItem> cfTemplateItems = CustomFieldsDB.GetCustomFieldTemplates(portalId, portalSharingIdList, cFTemplateType);

            if (cfTemplateItems.Count > 0)
            {
                foreach (CfTemplateItem cfTemplateItem in cfTemplateItems)
                {
                    whereToOpenList.Add(new ListItem(cfTemplateItem.Name, cfTemplateItem.Id.ToString()));
                }

                return true;
            }
            else
            {
                // The -1 value marks the placeholder so callers can tell it apart from a real
                // template ID; the method then returns false.
                whereToOpenList.Add(new ListItem("[Not Configured]", "-1"));

                return false;
            }
        }

        public static bool GetNewsModuleInstance(List<ListItem> whereToOpenList, int portalId, List<int> portalSharingIdList)
        {
            // Uses the same "[Not Configured]" and -1 placeholder as GetCustomFieldsGroups.
            return GetNewsModuleInstance(whereToOpenList, portalId, portalSharingIdList, new ListItem("[Not Configured]", "-1"));
        }

        /// <summary>
        /// Unlike GetCustomFieldsGroups this does not clear the list, so found instances or liEmpty
        /// are appended after any items the caller already added.
        /// </summary>
        public static bool GetNewsModuleInstance(List<ListItem> whereToOpenList, int portalId, List<int> portalSharingIdList, ListItem liEmpty)
        {
            List<WhereToOpenInfo> newsInstances = SettingsDB.GetNewsInstances(portalId, portalSharingIdList);

            if (newsInstances.Count > 0)
            {
                foreach (WhereToOpenInfo newsInstance in newsInstances)
                {
                    // The value packs tab and module as "TabID,ModuleID"; for example tab 56,
                    // module 412 titled News on tab Home gives text "Home >> News [ID: 412]" and
                    // value "56,412".
                    whereToOpenList.Add(new ListItem(newsInstance.TabName + " >> " + newsInstance.ModuleTitle + " [ID: " + newsInstance.ModuleID + "]", newsInstance.TabID + "," + newsInstance.ModuleID));
                }

                return true;
            }
            else
            {
                // The caller's own item is added as given, so its text and value decide what an
                // empty selection looks like.
                whereToOpenList.Add(liEmpty);

                return false;
            }
        }

        public static List<int> InitPortalSharing(int portalId, int moduleId, bool isPostBack, Page page, HttpRequest request, Button btnSharingPortal, ListBox lbSharingPortalID, HiddenField hfSelectedSharingPortalID, List<int> globalPortalSharingList)
        {
            List<int> portalSharingList = new List<int>();

            // With no global sharing configured, the result is always an empty list, whatever the
            // postback state.
            if (globalPortalSharingList.Count == 0)
            {
                return portalSharingList;
            }

            if (isPostBack)
            {
                // When the sharing button caused the postback, the posted list box selections are
                // read as a comma-separated string of portal IDs.
                if (ControlMethods.IsPostBackControl(page, btnSharingPortal.ID))
                {
                    if (request.Form[lbSharingPortalID.UniqueID] != null)
                    {
                        portalSharingList = StringHelpers.ToList(request.Form[lbSharingPortalID.UniqueID], ',');

                        // A selection holding only the current portal counts as no sharing; with
                        // portalId 0, posted "0" gives an empty list while "0,3" keeps both IDs.
                        if (portalSharingList.Count == 1 && portalSharingList[0] == portalId)
                        {
                            portalSharingList.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    // Any other postback restores the selection from the hidden field, with the
                    // same rule for the current portal alone.
                    if (request[hfSelectedSharingPortalID.UniqueID] != null)
                    {
                        portalSharingList = StringHelpers.ToList(request.Form[hfSelectedSharingPortalID.UniqueID].ToString(), ',');

                        if (portalSharingList.Count == 1 && portalSharingList[0] == portalId)
                        {
                            portalSharingList.RemoveAt(0);
                        }
                    }
                }
            }
            else
            {
                // On first load the stored sharing IDs for this module are used.
                portalSharingList = SettingsDB.GetPortalSharingIdList(portalId, moduleId);

                if (portalSharingList.Count > 0 && portalSharingList.Count == 1 && portalSharingList[0] == portalId)
                {
                    portalSharingList.RemoveAt(0);
                }
            }

            return portalSharingList;
        }

        public static void InitPortalSharingSelection(int portalId, string localResourceFile, List<int> globalPortalSharingList, Panel pnlPortalSharing, ListBox lbSharingPortalID)
        {
            if (globalPortalSharingList.Count > 0)
            {
                // The current portal is always the first entry, labelled with the localized
                // "CurrentPortal.Text" or "[Current Portal]" when that resource is empty.
                pnlPortalSharing.Visible = true;

                lbSharingPortalID.Items.Clear();

                string portalName = Localization.GetString("CurrentPortal.Text", localResourceFile);

                if (string.IsNullOrEmpty(portalName))
                    portalName = "[Current Portal]";

                lbSharingPortalID.Items.Add(new ListItem(string.Format("{0} [ID: {1}]", portalName, portalId), portalId.ToString()));


                //create list of other portal(s)  
                foreach (int globalPortalId in globalPortalSharingList.Where(p => p != portalId))
                {
                    // Each other portal is looked up by ID only to show its name next to the ID.
                    PortalInfo pi = new PortalController().GetPortal(globalPortalId);

                    lbSharingPortalID.Items.Add(new ListItem(string.Format("{0} [ID: {1}]", pi.PortalName, pi.PortalID), globalPortalId.ToString()));
                }


            }
            else
            {
                pnlPortalSharing.Visible = false;
            }
        }

        public static void SetPortalSharingSettings(List<int> selectedPortalSharingIdList, ListBox lbSharingPortalID, RadioButtonList rblCategoryPermissionSource)
        {
            // An empty selection leaves both controls untouched.
            if (selectedPortalSharingIdList.Count > 0)
            {
                foreach (int portalId in selectedPortalSharingIdList)
                {
                    // IDs that have no matching list box item are skipped instead of raising an
                    // error.
                    if (lbSharingPortalID.Items.FindByValue(portalId.ToString()) != null)
                    {
                        lbSharingPortalID.Items.FindByValue(portalId.ToString()).Selected = true;
                    }
                }

                // While sharing is active, permission source "0" is disabled; if it was selected
                // it is switched to "1", provided that option exists.
                if (rblCategoryPermissionSource != null && rblCategoryPermissionSource.Items.FindByValue("0") != null)
                {
                    if (rblCategoryPermissionSource.SelectedValue == "0" && rblCategoryPermissionSource.Items.FindByValue("1") != null)
                    {
                        rblCategoryPermissionSource.SelectedValue = "1";
                    }

                    rblCategoryPermissionSource.Items.FindByValue("0").Enabled = false;
                }
            }
        }

        /// <summary>
        /// Returns whether the social panel is shown; socialParams and isValidSocial are written
        /// back through ref.
        /// </summary>
        public static bool CheckIfSocialParametersAndInitialize(HttpRequest request, ref string socialParams, ref bool isValidSocial, CheckBox cbIsSocialInstance, Panel pnlSocialInstance)
        {
            int intDummy;

            // newsid takes priority and artid is read only when newsid is missing or not an
            // integer; the parsed number is rewritten, so "?newsid=15" gives "&newsid=15".
            if (request.QueryString["newsid"] != null &&
                int.TryParse(request.QueryString["newsid"], out intDummy))
            {
                socialParams = "&newsid=" + intDummy.ToString();
            }
            else if (request.QueryString["artid"] != null &&
                     int.TryParse(request.QueryString["artid"], out intDummy))
            {
                socialParams = "&artid=" + intDummy.ToString();
            }

            // If neither ID is present, socialParams keeps its incoming value, so a non-empty
            // value passed in also shows the panel.
            if (cbIsSocialInstance.Checked || !string.IsNullOrEmpty(socialParams))
            {
                pnlSocialInstance.Style.Add("display", "");

                return true;
            }
            else
            {
                // isValidSocial is only ever set to false here; in the shown branch it keeps
                // whatever the caller passed.
                isValidSocial = false;

                pnlSocialInstance.Style.Add("display", "none");

                return false;
            }
        }
    }
}
