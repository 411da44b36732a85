// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// DNN calls UpgradeModule on a module's business controller for each version it installs.
namespace DotNetNuke.Entities.Modules
{
    public interface IUpgradeable
    {
        string UpgradeModule(string version);
    }
}
