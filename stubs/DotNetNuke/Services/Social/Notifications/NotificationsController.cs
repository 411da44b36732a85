// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Notifications live in DNN's database, which is not here: a sent one is written to the trace
// and kept nowhere.
using System.Collections.Generic;
using System.Diagnostics;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;

namespace DotNetNuke.Services.Social.Notifications
{
    public class NotificationsController : ServiceLocator<INotificationsController, NotificationsController>, INotificationsController
    {
        public void SendNotification(Notification notification, int portalId, IList<RoleInfo> roles, IList<UserInfo> users)
        {
            Trace.TraceInformation("Notification to portal " + portalId + ": " + notification.Subject);
        }
    }
}
