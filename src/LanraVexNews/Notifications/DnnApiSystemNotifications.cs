/*
 * Builds the recipient list for one portal notification about an article and sends it through the
 * DNN notifications service. The constructor loads the role and user ids set up for the
 * notification type and resolves each one to a RoleInfo or UserInfo in the portal. For approval
 * requests on an approve or user-defined workflow state, it then keeps only recipients who hold
 * permission on that state. It records once whether anyone is left, and SendNotification relies on
 * that flag, logging any exception instead of throwing it.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Social.Notifications;
using DotNetNuke.Services.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriRen.Modules.LanraVexNews.Workflows;
using DotNetNuke.Framework;

namespace EvriRen.Modules.LanraVexNews.Notifications
{
    public sealed class DnnApiSystemNotifications
    {
        /// <summary>
        /// Portal id used for every role and user lookup and for the send itself.
        /// </summary>
        private readonly int _portalId;
        private readonly int _articleId;
        private readonly List<RoleInfo> _rolesRoecived;
        private readonly List<UserInfo> _usersRoecived;

        /// <summary>
        /// Set only at the end of the constructor, after all filtering, so it reflects the final
        /// lists.
        /// </summary>
        private readonly bool _hasDestination;
        public DnnApiSystemNotifications(PortalSettings portalSettings, NotificationType notificationType, int articleId, WorkflowStateViewMeta workflowStateViewMeta = null)
        {
            _rolesRoecived = new List<RoleInfo>();
            _usersRoecived = new List<UserInfo>();

            _portalId = portalSettings.PortalId;
            _articleId = articleId;

            var roles = NotificationDB.GetRolesNotificationSettingsByNotificationType(_portalId, notificationType, _articleId);
            var users = NotificationDB.GetUserNotificationSettingsByNotificationType(_portalId, notificationType, _articleId);

            if (roles.Count > 0)
            {
                var roleController = new RoleController();
                foreach (var roleId in roles)
                {
                    // Ids with no matching role in this portal are skipped, and the same applies
                    // to users below.
                    var role = roleController.GetRole(roleId, _portalId);
                    if (role != null)
                    {
                        _rolesRoecived.Add(role);
                    }
                }
            }

            if (users.Count > 0)
            {
                var userController = new UserController();
                foreach (var userId in users)
                {
                    UserInfo user = userController.GetUser(_portalId, userId);
                    if (user != null)
                    {
                        _usersRoecived.Add(user);
                    }
                }
            }

            //new check for Require aprove
            if (notificationType == NotificationType.RequestForApproveArticle && workflowStateViewMeta != null && !workflowStateViewMeta.AllUserEdit)
            {
                // The list is narrowed only for approve and user-defined states when AllUserEdit
                // is false; in every other case the full configured list is kept.
                if (workflowStateViewMeta.WorkflowStateType == WorkflowStateType.Approve || workflowStateViewMeta.WorkflowStateType == WorkflowStateType.UserDefind)
                {


                    // A null or empty permission list leaves the roles unfiltered, so every
                    // configured role is still notified.
                    var approveRoles = WorkflowsController.GetWorkflowStateRolePermissions(workflowStateViewMeta.StateId);
                    if (approveRoles != null && approveRoles.Count > 0)
                    {
                        // The loop walks over a copy because removing items from the list being
                        // enumerated would throw InvalidOperationException.
                        List<RoleInfo> roecivedRoles = _rolesRoecived.GetRange(0, _rolesRoecived.Count);
                        foreach (var roleinfo in roecivedRoles)
                        {
                            // The portal administrator role is kept even without state permission.
                            // For example, with configured roles Administrators, Editors and
                            // Readers, and a state that grants only Editors, Administrators and
                            // Editors remain.
                            if (portalSettings.AdministratorRoleId != roleinfo.RoleID
                                && !approveRoles.Any(x => x.RoleId == roleinfo.RoleID))
                            {
                                _rolesRoecived.Remove(roleinfo);
                            }
                        }
                    }


                    // Users are filtered the same way, but no user is exempt from the state
                    // permission check.
                    var approveUsers = WorkflowsController.GetWorkflowStateUserPermissions(workflowStateViewMeta.StateId);
                    if (approveUsers != null && approveUsers.Count > 0)
                    {
                        List<UserInfo> roecivedUsers = _usersRoecived.GetRange(0, _usersRoecived.Count);
                        foreach(var userInfo in roecivedUsers)
                        {
                            if (!approveUsers.Any(x=> x.UserID == userInfo.UserID))
                            {
                                _usersRoecived.Remove(userInfo);
                            }
                        }
                    }
                }
            }

             _hasDestination = (_rolesRoecived.Count > 0 || _usersRoecived.Count > 0);

            
        }

        public bool CheckHasDestination()
        {
            return _hasDestination;
        }

        public void SendNotification(Notification notification)
        {
            try
            {
                if (CheckHasDestination())
                {
					// An empty list is passed as null, so the service gets only the kinds of
					// recipient that actually exist.
					ServiceLocator<INotificationsController, NotificationsController>.Instance.SendNotification(notification, _portalId, 
					_rolesRoecived.Count == 0 ? null : _rolesRoecived, 
					_usersRoecived.Count == 0 ? null : _usersRoecived);
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and swallowed, so a failed send never reaches the
                // caller.
                DataAccess.LogException(exc, "DnnApiSystemNotifications.SendNotification", 1, new PortalSettings());
            }
        }
    }
}
