// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Entities.Modules
{
    public class DesktopModuleInfo
    {
        public string ModuleName { get; set; }
        public string Version { get; set; }
    }
}
