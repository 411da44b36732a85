// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Keeps the users in memory; the host example adds its users with AddUser.
using System.Collections.Generic;
using System.Linq;

namespace DotNetNuke.Entities.Users
{
    public class UserController
    {
        private static readonly List<UserInfo> Users = new List<UserInfo>();

        /// <summary>Keeps the user, replacing one of the same portal and id.</summary>
        public static void AddUser(UserInfo user)
        {
            lock (Users)
            {
                Users.RemoveAll(u => u.UserID == user.UserID && u.PortalID == user.PortalID);
                Users.Add(user);
            }
        }

        /// <summary>The kept user (superusers belong to every portal), or null.</summary>
        public static UserInfo GetUserById(int portalId, int userId)
        {
            lock (Users)
                return Users.FirstOrDefault(u => u.UserID == userId && (u.PortalID == portalId || u.IsSuperUser));
        }

        public UserInfo GetUser(int portalId, int userId)
        {
            return GetUserById(portalId, userId);
        }

    }
}
