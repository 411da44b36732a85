// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Collections.Generic;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;

namespace DotNetNuke.Services.Social.Notifications
{
    public interface INotificationsController
    {
        void SendNotification(Notification notification, int portalId, IList<RoleInfo> roles, IList<UserInfo> users);
    }
}
