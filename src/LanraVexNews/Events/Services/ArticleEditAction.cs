/*
 * HTTP handler that takes and releases a per-article edit lock kept in the ASP.NET cache, for
 * callers allowed to edit. CustomValidate loads portal settings, module settings and permissions
 * into fields that the action methods read. Process_Request runs the action named by the "action"
 * parameter, "get" or "cancel". Both actions run the same permission test. They then read or
 * change the cache entry "isEditState" plus the raw articleId string, whose value is the user id
 * of the lock holder. Denied callers get a 400 JSON response, and any exception yields 204.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.Web.SessionState;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using System.Web.Script.Serialization;
using System.Runtime.Serialization;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;
using EvriRen.Modules.LanraVexNews.Categories;

namespace EvriRen.Modules.LanraVexNews.Events.Services {
    public class ArticleEditAction : EvriRen.Modules.LanraVexnews.Library.HttpHandlerBase {
        #region Globals
        private EvriRen.Modules.LanraVexNews.SettingsController.NewsPortalSettings newsPortalSettings = null;
        private EvriRen.Modules.LanraVexNews.SettingsController.NewsModuleSettings forumModuleSettings = null;
        private EvriRen.Modules.LanraVexNews.PermissionsController.Permissions forumPermissions = null;
        /// <summary>
        /// Set by Process_Request so the private action methods and RejectRequest can write to the
        /// same response.
        /// </summary>
        private HttpContext context = null;
        #endregion

        [DataContract(Name = "response")]
        public class ResponseInfo {
            public ResponseInfo(bool success, string message) {
                this.Success = success;
                this.Message = message;
            }

            [DataMember(Name = "success")]
            public bool Success { get; set; }

            [DataMember(Name = "message")]
            public string Message { get; set; }
        }

        /// <summary>
        /// Returns true early when portal settings, module settings or the action parameter are
        /// missing. It returns false only after forumPermissions has been set, and the action
        /// methods dereference that field.
        /// </summary>
        protected override bool CustomValidate(HttpContext context) {
            EvriRen.Modules.LanraVexNews.SettingsController controller = new EvriRen.Modules.LanraVexNews.SettingsController();
            this.newsPortalSettings = controller.GetPortalSettings(portalId);
            if (this.newsPortalSettings == null) { return true; }

            this.forumModuleSettings = controller.GetModuleSettings(this.newsPortalSettings, moduleId);
            if (this.forumModuleSettings == null) { return true; }

        if (string.IsNullOrEmpty(context.Request["action"])) { return true; }


            this.forumPermissions = new EvriRen.Modules.LanraVexNews.PermissionsController().GetPermissions(portalSettings, userInfo, this.forumModuleSettings);


            return false;
        }

        /// <summary>
        /// Edit is granted to super users, administrators, holders of AddArticleToAll, or users
        /// with at least one editable category. For an existing article with a workflow, an
        /// approver allowed to edit also qualifies; a granted caller then takes or refreshes the
        /// lock.
        /// </summary>
        private void GetEditArticleAction() {

            bool _edit = false;

            if (userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName) || this.forumPermissions.AddArticleToAll) {
                _edit = true;
            }
            else {
                var _cat = EvriRen.Modules.LanraVexNews.PermissionsDB.GetEditCategoriesForLevelFix(this.portalSettings.PortalId, base.moduleId, base.userInfo.UserID, base.userInfo.IsSuperUser || base.userInfo.IsInRole(portalSettings.AdministratorRoleName), DateTime.UtcNow, "");
                CategoryController.FixCategoryLevels(_cat);
                if (_cat.Count() > 0) {
                    _edit = true;
                }
            }

            int _id = 0;

            // A missing or non-numeric articleId skips the workflow check, so only the general
            // rights decide.
            if (int.TryParse(context.Request["articleId"], out _id) && _id > 0) {

                Article _article = NewsDataController.GetArticle(_id, portalSettings.PortalId,portalSettings,false);

                if (_article.WorkflowId != null && !base.userInfo.IsSuperUser && !base.userInfo.IsInRole(this.portalSettings.AdministratorRoleName) && !_edit) {

                    if (EvriRen.Modules.LanraVexNews.Workflows.WorkflowsController.CanApproverEdit(portalSettings, forumPermissions, _id, _article.WorkflowId.Value, userInfo)) {

                        _edit = true;
                    }
                }

            }


            // -1 is the anonymous user id, rejected even when a permission check passed.
            if (!_edit || base.userInfo.UserID == -1) {
                this.RejectRequest();
                return;
            }

            string _vKey = context.Request["articleId"];


            // Convert.ToInt32 turns a missing entry (null) into 0, so the lock is taken when free
            // or refreshed when this user already holds it. Example: user 12 holds "isEditState7";
            // a get from user 30 changes nothing, while a get from user 12 restarts the five
            // minutes.
            if (Convert.ToInt32(context.Cache["isEditState" + _vKey]) == userInfo.UserID || Convert.ToInt32(context.Cache["isEditState" + _vKey]) == 0) {
                // Absolute five-minute expiry with no sliding window, so the lock lapses unless
                // get is called again.
                this.context.Cache.Insert("isEditState" + _vKey, base.userInfo.UserID, null, DateTime.UtcNow.AddMinutes(5d), TimeSpan.Zero);
            }

        }

        

        #region "Cancel Method"

        /// <summary>
        /// Repeats the permission test of GetEditArticleAction, then drops the lock instead of
        /// taking it.
        /// </summary>
        private void CancelEditArticleAction() {


            bool _edit = false;

            if (userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName) || this.forumPermissions.AddArticleToAll) {
                _edit = true;
            }
            else {
                var _cat = EvriRen.Modules.LanraVexNews.PermissionsDB.GetEditCategoriesForLevelFix(this.portalSettings.PortalId, base.moduleId, base.userInfo.UserID, base.userInfo.IsSuperUser || base.userInfo.IsInRole(portalSettings.AdministratorRoleName), DateTime.UtcNow, "");
                CategoryController.FixCategoryLevels(_cat);
                if (_cat.Count() > 0) {
                    _edit = true;
                }
            }

            int _id = 0;

            if (int.TryParse(context.Request["articleId"], out _id) && _id > 0) {

                Article _article = NewsDataController.GetArticle(_id, portalSettings.PortalId, portalSettings, false);

                if (_article.WorkflowId != null && !base.userInfo.IsSuperUser && !base.userInfo.IsInRole(this.portalSettings.AdministratorRoleName) && !_edit) {

                    if (EvriRen.Modules.LanraVexNews.Workflows.WorkflowsController.CanApproverEdit(portalSettings, forumPermissions, _id, _article.WorkflowId.Value, userInfo)) {

                        _edit = true;
                    }
                }

            }


            if (!_edit || base.userInfo.UserID == -1) {
                this.RejectRequest();
                return;
            }

            string _vKey = context.Request["articleId"];


            // Only the holder, or anyone when no lock exists, removes the entry; another user's
            // lock survives a cancel.
            if (Convert.ToInt32(context.Cache["isEditState" + _vKey]) == userInfo.UserID || Convert.ToInt32(context.Cache["isEditState" + _vKey]) == 0) {
                this.context.Cache.Remove("isEditState" + _vKey);
            }
        }
        #endregion

        #region "Reject Request"
        /// <summary>
        /// Sets status 400 and writes a serialized ResponseInfo with success false before
        /// completing the context.
        /// </summary>
        private void RejectRequest() {
            this.context.Response.StatusCode = 400;
            this.context.Response.Write(DataContractHelper.Serialize(new ResponseInfo(false, "You do not have the needed permission.")));
            this.CompleteContext(this.context);
        }
        #endregion

        #region "Process Request"
        protected override void Process_Request(HttpContext context) {

            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;
            this.context = context;

            try {

                // Checked before any action runs; a failure is answered the same way as a
                // permission denial.
                if (!validBaseParameters) {
                    this.RejectRequest();
                    return;
                }

                context.Response.Expires = -1;
                context.Response.StatusCode = 200;


                // Any other action value runs nothing and leaves status 200 with no body written
                // here.
                switch (context.Request["action"]) {
                    case "get":
                        this.GetEditArticleAction();
                        break;
                    case "cancel":
                        this.CancelEditArticleAction();
                        break;
                }

            }
            catch {
                // Every exception, including one from the article or category lookups, is
                // swallowed and reported only as status 204.
                context.Response.StatusCode = 204;
            }

            this.CompleteContext(context);
        }
        #endregion
    }
}
