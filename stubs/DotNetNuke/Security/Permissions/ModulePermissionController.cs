// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Module permissions are not kept: the current user may edit a module's content when they are a
// superuser or in the portal's administrators role.
using System.Web;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security.Permissions
{
    public class ModulePermissionController
    {
        public static bool CanEditModuleContent(ModuleInfo module)
        {
            UserInfo user = HttpContext.Current == null ? null : HttpContext.Current.Items["UserInfo"] as UserInfo;
            if (module == null || user == null)
            {
                return false;
            }
            PortalSettings portalSettings = PortalController.GetCurrentPortalSettings();
            return user.IsSuperUser || (portalSettings != null && user.IsInRole(portalSettings.AdministratorRoleName));
        }
    }
}
