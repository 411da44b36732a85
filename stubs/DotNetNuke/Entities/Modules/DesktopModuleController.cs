// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Linq;

namespace DotNetNuke.Entities.Modules
{
    public class DesktopModuleController
    {
        /// <summary>The desktop module of that name among the kept portal's modules, or null when none is installed.</summary>
        public static DesktopModuleInfo GetDesktopModuleByModuleName(string moduleName, int portalId)
        {
            return ModuleController.GetKeptModules()
                .Where(m => m.PortalID == portalId && m.DesktopModule != null && m.DesktopModule.ModuleName == moduleName)
                .Select(m => m.DesktopModule).FirstOrDefault();
        }
    }
}
