using System.IO;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;

namespace Host
{
    /// <summary>
    /// What DNN holds for the site: a portal (id 0), a page, the module instance on it and a
    /// signed-in administrator, kept in the DNN stand-in's memory.
    /// </summary>
    public static class SiteSetup
    {
        public const int PortalId = 0;
        public const int TabId = 1;
        public const int ModuleId = 1;
        public const int UserId = 1;
        public const string ModuleVersion = "01.00.00";

        public static PortalSettings Portal { get; private set; }
        public static ModuleInfo Module { get; private set; }
        public static UserInfo User { get; private set; }

        private static readonly object Lock = new object();

        public static void EnsureSetUp()
        {
            lock (Lock)
            {
                if (Portal != null)
                    return;
                var portal = new PortalInfo { PortalID = PortalId, PortalName = "Example", Email = "admin@example.invalid" };
                Portal = PortalController.AddPortal(portal, "localhost");
                Directory.CreateDirectory(portal.HomeDirectoryMapPath);
                var tab = new TabInfo { TabID = TabId, PortalID = PortalId, TabName = "Home" };
                TabController.AddTab(tab);
                Portal.ActiveTab = tab;
                Module = new ModuleInfo
                {
                    ModuleID = ModuleId, TabModuleID = ModuleId, TabID = TabId, PortalID = PortalId, ModuleTitle = "News",
                    DesktopModule = new DesktopModuleInfo { ModuleName = EvriRen.Modules.LanraVexNews.Library.Core.NewsBase._NewsModuleName, Version = ModuleVersion }
                };
                ModuleController.AddModule(Module);
                RoleController.AddRole(new RoleInfo { RoleID = 0, PortalID = PortalId, RoleName = portal.AdministratorRoleName });
                User = new UserInfo
                {
                    UserID = UserId, PortalID = PortalId, Username = "admin", DisplayName = "Administrator",
                    Email = "admin@example.invalid", Roles = new[] { portal.AdministratorRoleName, "Registered Users" }
                };
                UserController.AddUser(User);
            }
        }
    }
}
