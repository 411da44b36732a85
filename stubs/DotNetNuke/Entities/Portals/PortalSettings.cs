// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Built for a kept portal by PortalController.AddPortal; DNN puts the request's one in
// HttpContext.Current.Items["PortalSettings"], which Current reads.
using System;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;

namespace DotNetNuke.Entities.Portals
{
    public class PortalSettings
    {
        public PortalSettings()
        {
        }

        /// <summary>The settings of a kept portal (only the id when none is kept).</summary>
        public PortalSettings(int portalId)
        {
            PortalId = portalId;
            var portal = new PortalController().GetPortal(portalId);
            if (portal != null)
                Load(portal);
        }

        public PortalSettings(PortalInfo portal)
        {
            Load(portal);
        }

        /// <summary>The settings of the alias's portal, with the given tab as the active one.</summary>
        public PortalSettings(int tabId, PortalAliasInfo portalAlias)
            : this(portalAlias.PortalID)
        {
            DefaultPortalAlias = portalAlias.HTTPAlias;
            ActiveTab = new TabController().GetTab(tabId, portalAlias.PortalID, false);
        }

        private void Load(PortalInfo portal)
        {
            PortalId = portal.PortalID;
            PortalName = portal.PortalName;
            GUID = portal.GUID;
            HomeDirectory = Globals.ApplicationPath + "/" + portal.HomeDirectory.Trim('/') + "/";
            HomeDirectoryMapPath = portal.HomeDirectoryMapPath;
            DefaultLanguage = portal.DefaultLanguage;
            CultureCode = portal.DefaultLanguage;
            Email = portal.Email;
            LogoFile = portal.LogoFile;
            AdministratorRoleName = portal.AdministratorRoleName;
            AdministratorRoleId = portal.AdministratorRoleId;
            DefaultPortalAlias = PortalAliasController.GetPrimaryAlias(portal.PortalID);
        }

        public static PortalSettings Current
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }

        public int PortalId { get; set; }
        public string PortalName { get; set; }
        public Guid GUID { get; set; }
        /// <summary>Site-relative URL of the home directory, ending with "/".</summary>
        public string HomeDirectory { get; set; }
        public string HomeDirectoryMapPath { get; set; }
        public TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Local;
        public string DefaultLanguage { get; set; }
        public string CultureCode { get; set; }
        public string Email { get; set; }
        public string LogoFile { get; set; }
        public string AdministratorRoleName { get; set; }
        public int AdministratorRoleId { get; set; }
        public string DefaultPortalAlias { get; set; }
        public TabInfo ActiveTab { get; set; }
    }
}
