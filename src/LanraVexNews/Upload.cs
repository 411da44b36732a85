/*
 * Handles an HTTP file upload, posted as Filedata, into an article's gallery for the request's
 * portal and user. It reads the portal settings and the user from HttpContext.Items and validates
 * the numeric request values. Access comes from super-user or administrator status, the
 * AddArticleToAll permission, any editable category, or approver edit rights on an existing
 * workflow article. When access holds and the picture limit is not reached, the file goes to
 * NewsGalleryData.SaveAndAddImageToGallery. Results come back as plain text with status 200, so
 * clients must read the body, such as Success or ERROR.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Log.EventLog;
using EvriRen.Modules.LanraVexNews.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace EvriRen.Modules.LanraVexNews
{
    public class Upload : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // Expires -1 marks the reply as already expired, so a cached status is not reused.
            context.Response.ContentType = "text/html";
            context.Response.Expires = -1;
            context.Response.StatusCode = 200;
            try
            {
                DotNetNuke.Entities.Portals.PortalSettings portalsettings = (DotNetNuke.Entities.Portals.PortalSettings)context.Items["PortalSettings"];

                if (portalsettings != null)
                {
                    DotNetNuke.Entities.Users.UserInfo userinfo = (DotNetNuke.Entities.Users.UserInfo)context.Items["UserInfo"];
                    if (userinfo != null)
                    {
                        bool IsValid = true;

                        int moduleid = 0;
                        // Validation does not stop at the first failure, and each bad value writes
                        // its own ERROR: two bad values give ERRORERROR. md and message must be
                        // positive, while controlfieldgroupid and itemorder only have to parse, so
                        // 0 or negative values pass.
                        if (!Int32.TryParse(context.Request["md"], out moduleid) || moduleid <= 0)
                        {
                            context.Response.Write("ERROR");
                            IsValid = false;
                        }

                        int messageid = 0;
                        if (!Int32.TryParse(context.Request["message"], out messageid) || messageid <= 0)
                        {
                            context.Response.Write("ERROR");
                            IsValid = false;
                        }

                        int controlfieldgroupid = 0;
                        if (!Int32.TryParse(context.Request["controlfieldgroupid"], out controlfieldgroupid))
                        {
                            context.Response.Write("ERROR");
                            IsValid = false;
                        }

                        int itemorder = 0;
                        if (!Int32.TryParse(context.Request["itemorder"], out itemorder))
                        {
                            context.Response.Write("ERROR");
                            IsValid = false;
                        }

                        if (IsValid)
                        {
                            bool hasCatAddAccess = false;
                            SettingsController settingsController = new SettingsController();
                            SettingsController.NewsPortalSettings newsportalsettings = settingsController.GetPortalSettings(portalsettings.PortalId);
                            SettingsController.NewsModuleSettings newsmodulesettings = settingsController.GetModuleSettings(newsportalsettings, moduleid);

                            PermissionsController pc = new PermissionsController();
                            PermissionsController.Permissions permissions = pc.GetPermissions(portalsettings, userinfo, newsmodulesettings);
                            int MaxModulesPerTab = 0;
                            // A missing or non-numeric max leaves MaxModulesPerTab at 0, because
                            // TryParse sets its out value to 0 on failure.
                            int.TryParse(context.Request["max"], out MaxModulesPerTab);

                            List<Categories.Category> cats;
                            if (userinfo.IsSuperUser || userinfo.IsInRole(portalsettings.AdministratorRoleName) || permissions.AddArticleToAll)
                            {
                                hasCatAddAccess = true;
                            }
                            else
                            {
                                // This branch runs only when the user is neither super user nor
                                // administrator, so the admin flag passed here is always false.
                                // Any category returned after the level fix is enough to grant
                                // access.
                                cats = PermissionsDB.GetEditCategoriesForLevelFix(portalsettings.PortalId, moduleid, userinfo.UserID, userinfo.IsSuperUser || userinfo.IsInRole(portalsettings.AdministratorRoleName), DateTime.UtcNow, "");
                                Categories.CategoryController.FixCategoryLevels(cats);
                                if (cats.Count() > 0)
                                {
                                    hasCatAddAccess = true;
                                }
                            }

                            int aid = 0;
                            // A positive aid names an existing article. If that article is under a
                            // workflow and the user still lacks access, approver edit rights on it
                            // can grant access.
                            if (Int32.TryParse(context.Request["aid"], out aid) && aid > 0)
                            {
                                Article art = NewsDataController.GetArticle(aid, portalsettings.PortalId, portalsettings, false);
                                if (art.WorkflowId.HasValue && !userinfo.IsSuperUser && !userinfo.IsInRole(portalsettings.AdministratorRoleName) && !hasCatAddAccess)
                                {
                                    if (Workflows.WorkflowsController.CanApproverEdit(portalsettings, permissions, aid, art.WorkflowId.Value, userinfo))
                                    {
                                        hasCatAddAccess = true;
                                    }
                                }
                            }

                            if (hasCatAddAccess)
                            {
                                if (permissions.ImageLimit.HasValue)
                                {
                                    // Counts only the picture-type gallery items for this message
                                    // id. With a limit of 5, five stored pictures refuse the
                                    // upload, while four let it through.
                                    int tmpcount = GalleryDataAccess.GetNumberOfMediaInGalleryByType(messageid, "AddArticle.Gallery.Picture");
                                    if (tmpcount >= permissions.ImageLimit)
                                    {
                                        context.Response.Write("Maximum number of images excedded.");
                                        // Returning here skips the trailing blank lines and the
                                        // CompleteRequest call at the end of the method.
                                        return;
                                    }
                                }

                                HttpPostedFile file = context.Request.Files["Filedata"];

                                bool forceResize = false;
                                // A missing or unparsable forceResize counts as false.
                                bool.TryParse(context.Request["forceResize"], out forceResize);

                                // Attempt to upload the file:
                                try
                                {
                                    NewsGalleryData.SaveAndAddImageToGallery(portalsettings, userinfo.UserID, file, moduleid, messageid, controlfieldgroupid, itemorder, forceResize, MaxModulesPerTab);
                                    context.Response.Write("Success");
                                }
                                catch (Exception ex)
                                {
                                    // Save failures are logged with a new PortalSettings instance
                                    // rather than the request's settings. The client gets a fixed
                                    // message instead of the exception text.
                                    DataAccess.LogException(ex, "LanraVexNews_Upload_Handler.ProcessRequest", 1, new PortalSettings());
                                    context.Response.Write("Error uploading file.");
                                }

                                // The blank-line terminator follows both the Success message and
                                // the upload error message.
                                context.Response.Write("\r\n\r\n");
                            }
                            else
                            {
                                context.Response.Write("ERROR - NO CATEGORY ADD ACCESS");
                            }
                        }
                    }
                    else
                    {
                        DataAccess.LogMessage("Upload.ProcessRequest", "UserInfo is null", 1, 1, new PortalSettings());
                        context.Response.Write("ERROR");
                    }
                }
                else
                {
                    DataAccess.LogMessage("Upload.ProcessRequest", "portalsettings is null", 1, 1, new PortalSettings());
                    context.Response.Write("ERROR");
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the save step ends here as a plain ERROR, including one
                // thrown by the settings, permission or article lookups.
                DataAccess.LogException(ex, "Upload.ProcessRequest", 1, new PortalSettings());
                context.Response.Write("ERROR");
            }

            try
            {
                // The empty catch swallows errors from CompleteRequest, so they cannot alter the
                // response already written.
                context.ApplicationInstance.CompleteRequest();
            }
            catch { }
        }
        /// <summary>
        /// False tells ASP.NET not to reuse a handler instance across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
