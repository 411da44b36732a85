// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// A module's user control; DNN sets ModuleConfiguration when it loads the control on a page.
using System.IO;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Entities.Modules
{
    public class PortalModuleBase : System.Web.UI.UserControl
    {
        private string _localResourceFile;

        public ModuleInfo ModuleConfiguration { get; set; }

        public PortalSettings PortalSettings
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }

        public int PortalId
        {
            get { return PortalSettings.PortalId; }
        }

        public int ModuleId
        {
            get { return ModuleConfiguration == null ? Null.NullInteger : ModuleConfiguration.ModuleID; }
        }

        public int TabId
        {
            get { return ModuleConfiguration == null ? Null.NullInteger : ModuleConfiguration.TabID; }
        }

        /// <summary>The control's folder, ending with "/".</summary>
        public string ControlPath
        {
            get { return TemplateSourceDirectory + "/"; }
        }

        /// <summary>The control's resource file: App_LocalResources/&lt;control file&gt; in its folder.</summary>
        public string LocalResourceFile
        {
            get { return _localResourceFile ?? ControlPath + "App_LocalResources/" + Path.GetFileName(AppRelativeVirtualPath); }
            set { _localResourceFile = value; }
        }
    }
}
