// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Entities.Portals
{
    public interface IPortalController
    {
        PortalSettings GetCurrentPortalSettings();
    }
}
