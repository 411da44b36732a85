/*
 * Carries the settings that a client-side theme selection view needs, as a serializable data
 * contract. The constructor copies only the user and portal IDs from the framework objects, keeps
 * the tab and module IDs, and passes the theme infos, saved settings and path strings through
 * unchanged. The `DataMember` names fix the keys used by serializers that honour `DataContract`,
 * so a client reading the output must use those names and not the property names.
 */
using System.Runtime.Serialization;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews.ThemeSelection
{
    [DataContract]
    [System.Serializable]
    public class ClientAppSettings
    {
        [DataMember(Name = "UserId")]
        public int UserId { get; set; }

        [DataMember(Name = "PortalId")]
        public int PortalId { get; set; }

        [DataMember(Name = "TabId")]
        public int TabId { get; set; }

        [DataMember(Name = "ModuleId")]
        public int ModuleId { get; set; }

        [DataMember(Name = "CloseUrl")]
        public string CloseUrl { get; set; }

        /// <summary>
        /// From here on the serialized keys start in lower case ("listThemesInfo", "modulePath"),
        /// unlike the first five; renaming a key breaks any client that reads the serialized
        /// object.
        /// </summary>
        [DataMember(Name = "listThemesInfo")]
        public ThemesInfo ListThemesInfo { get; set; }

        [DataMember(Name = "detailsThemesInfo")]
        public ThemesInfo DetailsThemesInfo { get; set; }

        [DataMember(Name = "listSavedSettings")]
        public SaveData ListSavedSettings { get; set; }

        [DataMember(Name = "detailsSavedSettings")]
        public SaveData DetailsSavedSettings { get; set; }

        [DataMember(Name = "themeTemplateList")]
        public string ThemeTemplateList { get; set; }

        [DataMember(Name = "modulePath")]
        public string ModulePath { get; set; }

        [DataMember(Name = "imageHostPath")]
        public string ImageHostPath { get; set; }

        


        /// <summary>
        /// `userInfo` and `portalSettings` are dereferenced directly, so passing null for either
        /// throws `NullReferenceException`. Only their IDs are stored, so the object holds no link
        /// back to them.
        /// </summary>
        public ClientAppSettings(UserInfo userInfo, PortalSettings portalSettings, int tabId, int moduleId, ThemesInfo listThemesInfo, ThemesInfo detailsThemesInfo, SaveData listSavedSettings, SaveData detailsSavedSettings, string themeTemplateList, string modulePath, string imageHostPath)
        {
            this.UserId = userInfo.UserID;
            this.PortalId = portalSettings.PortalId;
            this.TabId = tabId;
            this.ModuleId = moduleId;
            // `CloseUrl` is computed once here from `tabId` through `Globals.NavigateURL`, giving
            // the URL of that tab's page; later changes to `TabId` do not update it.
            this.CloseUrl = Globals.NavigateURL(tabId);
            this.ListThemesInfo = listThemesInfo;
            this.DetailsThemesInfo = detailsThemesInfo;
            this.ListSavedSettings = listSavedSettings;
            this.DetailsSavedSettings = detailsSavedSettings;
            this.ThemeTemplateList = themeTemplateList;
            this.ModulePath = modulePath;
            this.ImageHostPath = imageHostPath;
        }
    }
}
