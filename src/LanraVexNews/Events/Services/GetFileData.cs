/*
 * Serves an authorized user the text of an HTML template file, wrapped in a serialized response
 * object. CustomValidate loads portal settings, module settings and permissions into fields before
 * processing. Process_Request then stores the context and dispatches the "GetFileContent" action.
 * GetFileContent decides access from roles, editable categories or workflow approval. It resolves
 * the requested path under the module folder and reads the file only when the file lies inside an
 * allowed folder and ends in .html or .htm.
 */
using EvriRen.Modules.LanraVexnews;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;
using EvriRen.Modules.LanraVexnews.Library;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Hosting;

namespace EvriRen.Modules.LanraVexNews.Events.Services
{
    public class GetFileData : HttpHandlerBase, IHttpHandler
    {
        /// <summary>
        /// The DataContract and DataMember names set the element names the serializer writes, so
        /// clients read "response", "success" and "message" rather than the property names.
        /// </summary>
        [DataContract(Name = "response")]
        public class ResponseInfo
        {
            public ResponseInfo(bool success, string message)
            {
                Success = success;
                Message = message;
            }

            [DataMember(Name = "success")]
            public bool Success { get; set; }
            [DataMember(Name = "message")]
            public string Message { get; set; }
        }

        /// <summary>
        /// These three are filled by CustomValidate and read by GetFileContent; permissions is
        /// assigned only when every earlier check in CustomValidate passes.
        /// </summary>
        private SettingsController.NewsPortalSettings newsPortalSettings;
        private SettingsController.NewsModuleSettings settings;
        private PermissionsController.Permissions permissions;

        // override so we can do some extra validation
        protected override bool CustomValidate(HttpContext context)
        {
            // Returns true as soon as portal settings, module settings or the action parameter are
            // missing, and returns false only after permissions have been loaded for the current
            // user.
            SettingsController sc = new SettingsController();

            newsPortalSettings = sc.GetPortalSettings(portalId);
            if (newsPortalSettings == null)
            {
                return true;
            }

            settings = sc.GetModuleSettings(newsPortalSettings, moduleId);
            if (settings == null)
            {
                return true;
            }

            if (string.IsNullOrEmpty(context.Request["action"]))
            {
                return true;
            }

            permissions = new PermissionsController().GetPermissions(portalSettings, userInfo, settings);

            return false;
        }

        /// <summary>
        /// Set by Process_Request before GetFileContent or InvalidValidationResponse runs, since
        /// both read the request and write the response through it.
        /// </summary>
        private HttpContext _ctx;

        // The module's own folder, from which the template files are read.
        private string physicalAppPath => HostingEnvironment.MapPath("~/DesktopModules/LanraVexNews/");

        private void GetFileContent()
        {
            bool _allow = false;

            // Super users, administrators and holders of AddArticleToAll are allowed; anyone else
            // needs at least one editable category after the levels are adjusted.
            if (userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName) || permissions.AddArticleToAll)
            {
                _allow = true;
            }
            else
            {
                var cats = PermissionsDB.GetEditCategoriesForLevelFix(portalSettings.PortalId, moduleId, userInfo.UserID,
                    (userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName)), DateTime.UtcNow, "");
                Categories.CategoryController.FixCategoryLevels(cats);

                if (cats.Count() > 0)
                {
                    _allow = true;
                }
            }


            int ArtIDforPermission = 0;

            // A positive ArtID whose article has a workflow lets a user not yet allowed through if
            // CanApproverEdit approves them; a missing or unparsable ArtID skips this.
            if (int.TryParse(_ctx.Request["ArtID"], out ArtIDforPermission))
            {
                if (ArtIDforPermission > 0)
                {
                    var _artRig = NewsDataController.GetArticle(ArtIDforPermission, portalSettings.PortalId, portalSettings, false);
                    if (_artRig.WorkflowId != null)
                    {
                        if (userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName) || _allow)
                        {
                        }
                        else
                        {
                            if (Workflows.WorkflowsController.CanApproverEdit(this.portalSettings, this.permissions, ArtIDforPermission, _artRig.WorkflowId.Value, userInfo))
                            {
                                _allow = true;
                            }
                        }
                    }
                }
            }

            if (!_allow)
            {
                InvalidValidationResponse();
                return;
            }

            // An absent operation, or one starting with "new", gets the same 400 reply as a denied
            // user.
            var operation = _ctx.Request["operation"];
            if (string.IsNullOrEmpty(operation) || operation.StartsWith("new"))
            {
                InvalidValidationResponse();
                return;
            }

            // At the site root ApplicationPath is "/" and stays so; "/site" becomes "/site/", so
            // operation "tpl/a.html" maps from "/site/DesktopModules/LanraVexNews/tpl/a.html".
            var appPath = _ctx.Request.ApplicationPath;

            if (appPath.Length > 1)
                appPath = _ctx.Request.ApplicationPath + "/";

            var fullPath = appPath + "DesktopModules/LanraVexNews/" +
                                        HttpUtility.UrlDecode(operation);
            var di = new FileInfo(HostingEnvironment.MapPath(fullPath));

            if (di.Exists)
            {
                // The file must sit below the portal's user content folder, the module folder or
                // the authenticated users' folder.
                if (IsInsideFolder(di.FullName, DataAccess.GetUsersContentPhysicalPath(portalSettings.PortalId))
                || IsInsideFolder(di.FullName, this.physicalAppPath)
                    || IsInsideFolder(di.FullName, DataAccess.GetAuthenticatedUsersFilesPhysicalPath(portalSettings.PortalId)))
                {
                    // The extension test ignores case, so "A.HTML" passes; a missing, outside or
                    // non-HTML file gets no body from this method.
                    if (di.FullName.ToLowerInvariant().EndsWith(".html")
|| di.FullName.ToLowerInvariant().EndsWith(".htm"))
                    {
                        var content = FileHelper.ReadFile(di.FullName);
                        if (!string.IsNullOrEmpty(content))
                        {
                            _ctx.Response.Write(DataContractHelper.Serialize<ResponseInfo>(new ResponseInfo(true, content)));
                            return;
                        }
                        // When ReadFile returns null or an empty string, the reply carries success
                        // false instead of the content.
                        _ctx.Response.Write(DataContractHelper.Serialize<ResponseInfo>(new ResponseInfo(false, "The file content was invalid.")));
                        return;
                    }
                }
            }
        }



        /// <summary>
        /// The folder gets exactly one trailing separator before a case-insensitive prefix test, so
        /// "C:\a\b" contains "C:\a\b\x.html" but not "C:\a\bc\x.html"; an empty folder returns
        /// false.
        /// </summary>
        private static bool IsInsideFolder(string filePath, string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return false;

            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void InvalidValidationResponse()
        {
            _ctx.Response.StatusCode = 400;
            _ctx.Response.Write(DataContractHelper.Serialize<ResponseInfo>(new ResponseInfo(false, "Seems that you are attempting an illegal request.")));
            CompleteContext(_ctx);
        }

        protected override void Process_Request(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.ContentEncoding = System.Text.UTF8Encoding.UTF8;
            _ctx = context;
            try
            {
                if (!validBaseParameters)
                {
                    InvalidValidationResponse();
                    return;
                }

                context.Response.Expires = -1;
                context.Response.StatusCode = 200; // if some exception is thrown while processing, it will be changed...

                var action = context.Request["action"];

                // Only "GetFileContent" is handled; any other action ends with status 200 and an
                // empty body.
                switch (action)
                {
                    case "GetFileContent":
                        GetFileContent();
                        break;
                }
            }
            catch
            {
                // Any exception during processing sets status 204 instead of propagating, and the
                // context is still completed below.
                context.Response.StatusCode = 204;
            }

            CompleteContext(context);
        }
    }
}
