// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// A module instance on a page; the host example fills one and hands it to ModuleController.AddModule.
using System.Collections;

namespace DotNetNuke.Entities.Modules
{
    public class ModuleInfo
    {
        public int ModuleID { get; set; }
        public int TabModuleID { get; set; }
        public int TabID { get; set; }
        public int PortalID { get; set; }
        public string ModuleTitle { get; set; }
        public bool IsDeleted { get; set; }
        public DesktopModuleInfo DesktopModule { get; set; }
        public Hashtable ModuleSettings { get; set; } = new Hashtable();
    }
}
