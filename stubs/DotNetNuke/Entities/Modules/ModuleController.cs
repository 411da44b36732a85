// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Keeps the module instances in memory; the host example adds its module with AddModule.
using System.Collections.Generic;
using System.Linq;

namespace DotNetNuke.Entities.Modules
{
    public class ModuleController
    {
        private static readonly List<ModuleInfo> Modules = new List<ModuleInfo>();

        /// <summary>Keeps the module instance, replacing one of the same module and page.</summary>
        public static void AddModule(ModuleInfo module)
        {
            lock (Modules)
            {
                Modules.RemoveAll(m => m.ModuleID == module.ModuleID && m.TabID == module.TabID);
                Modules.Add(module);
            }
        }

        internal static List<ModuleInfo> GetKeptModules()
        {
            lock (Modules)
                return Modules.ToList();
        }

        public ModuleInfo GetModule(int moduleId)
        {
            return GetModule(moduleId, DotNetNuke.Common.Utilities.Null.NullInteger);
        }

        /// <summary>The module on that page; with a tabId below 0 (Null.NullInteger), on any page.</summary>
        public ModuleInfo GetModule(int moduleId, int tabId)
        {
            lock (Modules)
                return Modules.FirstOrDefault(m => m.ModuleID == moduleId && (tabId < 0 || m.TabID == tabId));
        }
    }
}
