/*
 * HTTP handler that records the signed-in user's yes, no or maybe answer for an event article and
 * replies with a small JSON object. It takes portal and user from request items and requires
 * numeric newsModId, itemId, portalId and articleId, with portalId equal to the current portal. It
 * then passes an EventSignUpParameters built from these values to EventsDataDB. A yes answer with
 * return code 0 or -1 triggers registration and confirmation emails, and a registration role named
 * in the result is granted when the user lacks it. Failures are logged and answered with output
 * "avoid".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.Script.Serialization;
using System.Text;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security.Roles;

namespace EvriRen.Modules.LanraVexNews.Events.Services {
    public class EventUserStatus : IHttpHandler {

        public void ProcessRequest(HttpContext context) {

            StringBuilder sb = new StringBuilder();

            PortalSettings _ps = null;

            try {

                context.Response.ContentType = "application/json";

                // Portal and user come from the request items that DNN sets, not from the query
                // string.
                _ps = context.Items["PortalSettings"] as PortalSettings;

                if (_ps == null) {
                    return;
                }

                UserInfo _ui = context.Items["UserInfo"] as UserInfo;

                // Anonymous users (-1) get an empty response, because returning here skips the
                // final Write.
                if (_ui == null || _ui.UserID == -1) {
                    return;
                }

                int _newsId, _itemId, _portalId, _articleId;

                int? _recurringId = null;

                // All four ids must parse; if any fails, the request ends with no body.
                if (!int.TryParse(context.Request["newsModId"], out _newsId) || !int.TryParse(context.Request["itemId"], out _itemId) || !int.TryParse(context.Request["portalId"], out _portalId) || !int.TryParse(context.Request["articleId"], out _articleId)) {
                    return;
                }

                int _recurrValue;

                // recurrId is optional; a missing or non-numeric value leaves RecurringID null.
                if (context.Request["recurrId"] != null && int.TryParse(context.Request["recurrId"], out _recurrValue)) {
                    _recurringId = _recurrValue;
                }

                // A portalId naming another portal ends the request, so the caller can only act in
                // the portal serving the request.
                if (_ps.PortalId != _portalId) {
                    return;
                }

                EventSignUpParameters _parameters = new EventSignUpParameters();
                _parameters.News_ModuleID = _newsId;
                _parameters.PortalID = _ps.PortalId;
                _parameters.UserID = _ui.UserID;
                _parameters.ArticleID = _articleId;
                _parameters.RecurringID = _recurringId;

                _parameters.IsAdminOrSuperUser = (_ui.IsSuperUser || _ui.IsInRole(_ps.AdministratorRoleName));

                bool _statusValid = false;

                // Maps "yes" to 1, "no" to 0 and "maybe" to 2. A missing or other status leaves
                // _statusValid false, which skips the database call while still replying "ok".
                if (context.Request["status"] != null) {

                    _statusValid = true;
                    switch (context.Request["status"]) {

                        case "yes":
                            _parameters.UserStatus = 1;

                            break;
                        case "no":
                            _parameters.UserStatus = 0;

                            break;
                        case "maybe":
                            _parameters.UserStatus = 2;

                            break;
                        default:
                            _statusValid = false;
                            break;
                    }
                }

                if (_statusValid) {

                    EventSignUpSPReturnData _results = EventsDataDB.AddSocialRegistratedUserToEvent(_parameters);

                    if (_parameters.UserStatus == 1) {
                        if (_results.ReturnCode == 0 || _results.ReturnCode == -1) {//send mails in case of first registration or having status update
                            EmailNotifications _notifications = new EmailNotifications(_ps, _results.EventUserItemID, _newsId, _itemId, NotificationContentType.Registration);
                            _notifications.SendEventRegistration();
                            _notifications.SendConfirm();
                        }

                    }

                    if (_results != null) {

                        // The role is looked up by id in the requested portal, which equals the
                        // current one after the earlier check. It is added only if the user is not
                        // already in it, with Null.NullDate for both dates.
                        if (_results.EventRegistrationRole != null) {
                            RoleController _rc = new RoleController();
                            RoleInfo _ri = _rc.GetRole(_results.EventRegistrationRole.Value, _portalId);
                            if (_ri != null) {
                                if (!_ui.IsInRole(_ri.RoleName)) {
                                    RoleController.AddUserRole(_ui, _ri, _ps, Null.NullDate, Null.NullDate, _ui.UserID, false);
                                }
                            }
                        }
                    }
                }

                sb.Append(new JavaScriptSerializer().Serialize(new { output = "ok" }));

            }
            catch (Exception exc) {
                // Any exception replaces the reply with output "avoid" and is logged against the
                // current portal settings, which may still be null.
                sb.Append(new JavaScriptSerializer().Serialize(new { output = "avoid", errcode = "info" }));
                DataAccess.LogException(exc, "Event user status update", DataAccess.ErrorLogType.SQLException, _ps);

            }

            context.Response.Write(sb.ToString());

        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable {
            get {
                return false;
            }
        }
    }
}
