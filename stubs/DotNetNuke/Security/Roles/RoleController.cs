// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Keeps the roles in memory; the host example adds its roles with AddRole. A user's roles are the
// role names on the UserInfo.
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security.Roles
{
    public class RoleController
    {
        private static readonly List<RoleInfo> Roles = new List<RoleInfo>();

        /// <summary>Keeps the role, replacing one of the same id.</summary>
        public static void AddRole(RoleInfo role)
        {
            lock (Roles)
            {
                Roles.RemoveAll(r => r.RoleID == role.RoleID);
                Roles.Add(role);
            }
        }

        public RoleInfo GetRole(int roleId, int portalId)
        {
            lock (Roles)
                return Roles.FirstOrDefault(r => r.RoleID == roleId && r.PortalID == portalId);
        }

        public static void AddUserRole(UserInfo user, RoleInfo role, PortalSettings portalSettings,
            DateTime effectiveDate, DateTime expiryDate, int createdByUserId, bool notifyUser)
        {
            if (!user.IsInRole(role.RoleName))
            {
                user.Roles = user.Roles.Concat(new[] { role.RoleName }).ToArray();
            }
        }

        /// <summary>Every role but the portal's administrators role can be left.</summary>
        public static bool CanRemoveUserFromRole(PortalSettings portalSettings, int userId, int roleId)
        {
            return roleId != portalSettings.AdministratorRoleId;
        }

        public static bool DeleteUserRole(UserInfo user, RoleInfo role, PortalSettings portalSettings, bool notifyUser)
        {
            if (!CanRemoveUserFromRole(portalSettings, user.UserID, role.RoleID))
            {
                return false;
            }
            user.Roles = user.Roles.Where(r => !string.Equals(r, role.RoleName, StringComparison.OrdinalIgnoreCase)).ToArray();
            return true;
        }
    }
}
