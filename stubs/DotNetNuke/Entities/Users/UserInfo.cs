// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// A user; the host example fills one (with its roles) and hands it to UserController.AddUser.
// DNN puts the signed-in one in HttpContext.Current.Items["UserInfo"].
using System;
using System.Linq;

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public int UserID { get; set; } = -1;
        public int PortalID { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public bool IsSuperUser { get; set; }
        public bool IsDeleted { get; set; }
        public string[] Roles { get; set; } = new string[0];
        public UserProfile Profile { get; set; } = new UserProfile();

        /// <summary>A superuser is in every role; everyone in "All Users"; an anonymous user in "Unauthenticated Users".</summary>
        public bool IsInRole(string role)
        {
            if (IsSuperUser || role == "All Users")
                return true;
            if (UserID == -1 && role == "Unauthenticated Users")
                return true;
            return Roles.Any(r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase));
        }
    }
}
