/*
 * Takes one uploaded image, posted as file0, and adds it to a module's gallery album. The portal
 * settings and user come from the request's context items. The request must carry positive
 * moduleId, tabModuleId, categoryId and albumId values. Upload is allowed for superusers,
 * administrators and users with AddArticleToAll, for users who can edit at least one category, or
 * for approvers of a workflow article. The module's image limit is checked next, then
 * NewsGalleryData.SaveAndAddImageToGallery stores the file. Every outcome is reported as a
 * plain-text message, with "OK!" on success.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System.Web.Security;
using System.Web.SessionState;

namespace EvriRen.Modules.LanraVexNews
{
    public class htmluploader : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {

            context.Response.ContentType = "text/plain";

            // get the context items

            PortalSettings _portalSettings = (PortalSettings)context.Items["PortalSettings"];

            if (_portalSettings != null)
            {

                UserInfo currentUser = (UserInfo)context.Items["UserInfo"];

                if (currentUser != null)
                {


                    // Status 200 is set before any check, so denied or incomplete requests still
                    // return 200. Callers must read the message text to learn the outcome.
                    context.Response.Expires = -1;
                    context.Response.StatusCode = 200;


                    try
                    {
                        bool allowImageUpload = false;
                        int moduleId, tabModuleId, categoryId, albumId;
                        // articleId is optional. A missing or unparsable value leaves 0.
                        int articleId = 0;
                        // All four ids must parse and be above zero. For example, albumId=0 fails
                        // here and the reply is "Some item is missing!".
                        if (int.TryParse(context.Request["moduleId"], out moduleId) && moduleId > 0
                            // get the tabModuleId value
						   && int.TryParse(context.Request["tabModuleId"], out tabModuleId) && tabModuleId > 0
                            // get the categoryId value
						   && int.TryParse(context.Request["categoryId"], out categoryId) && categoryId > 0
                            // get the albumId value
						   && int.TryParse(context.Request["albumId"], out albumId) && albumId > 0
                            )
                        {

                            SettingsController sc = new SettingsController();

                            SettingsController.NewsPortalSettings _settings = sc.GetPortalSettings(_portalSettings.PortalId);

                            SettingsController.NewsModuleSettings _moduleSettings = sc.GetModuleSettings(_settings, moduleId);

                            PermissionsController.Permissions _permissions = (new PermissionsController()).GetPermissions(_portalSettings, currentUser, _moduleSettings);

                            int.TryParse(context.Request["articleId"], out articleId);

						    if (currentUser.IsSuperUser || currentUser.IsInRole(_portalSettings.AdministratorRoleName) || _permissions.AddArticleToAll) {//admin or superuser - keep all
								allowImageUpload = true;
							} else {

								// Here the user is neither superuser nor administrator, so the
								// admin argument evaluates to false. Upload is granted when at
								// least one editable category comes back.
								List<EvriRen.Modules.LanraVexNews.Categories.Category> categories = PermissionsDB.GetEditCategoriesForLevelFix(_portalSettings.PortalId, moduleId, currentUser.UserID, currentUser.IsSuperUser || currentUser.IsInRole(_portalSettings.AdministratorRoleName), DateTime.UtcNow, "");
								EvriRen.Modules.LanraVexNews.Categories.CategoryController.FixCategoryLevels(categories);

                                if (categories.Count() > 0)
                                {
                                    allowImageUpload = true;
                                }
							}

							//if belongs to workflow
							int workflowEditArticleId = 0;
							// The workflow check can only grant upload, never revoke it. It is
							// tried only for a positive workflowEditArticleId when the article has
							// a workflow and upload is still refused.
							if (int.TryParse(context.Request["workflowEditArticleId"], out workflowEditArticleId) && workflowEditArticleId > 0) {
								Article article = NewsDataController.GetArticle(workflowEditArticleId, _portalSettings.PortalId, _portalSettings, false);
								if (article.WorkflowId != null && !currentUser.IsSuperUser && !currentUser.IsInRole(_portalSettings.AdministratorRoleName) && !allowImageUpload) {
									if (EvriRen.Modules.LanraVexNews.Workflows.WorkflowsController.CanApproverEdit(_portalSettings, _permissions, workflowEditArticleId, (int)article.WorkflowId, currentUser)) {
										allowImageUpload = true;
									}
								}
							}
							if (allowImageUpload)
							{
								// is a limit set on how many images can be added to the module?
								if (_permissions.ImageLimit != null)
								{
									// the module has a set image limit, check to see if that limit
									// has been hit if so set the LimitReached flag and get out
									if (GalleryDataAccess.GetNumberOfMediaInGalleryByType(tabModuleId, "image") >= (int)_permissions.ImageLimit)
									{
										context.Response.Write("Image limit has been reached! This module can only have " + _permissions.ImageLimit.ToString()
										+ " images. Please delete some images to be able to upload more.");
										return;
									}
								}

								HttpPostedFile file = context.Request.Files["file0"];
								bool makeItPreviewUploadedImage = false;
								// bool.TryParse accepts "true" or "false" in any letter case. Any
								// other value leaves the flag false.
								bool.TryParse(context.Request["makeitpreviewimage"], out makeItPreviewUploadedImage);

								try
								{
									NewsGalleryData.SaveAndAddImageToGallery(
										_portalSettings,
										currentUser.UserID,
										file,
										moduleId,
										tabModuleId,
										categoryId,
										albumId,
										makeItPreviewUploadedImage,
										articleId
										);

									context.Response.Write("OK!");
								}
								catch (Exception ex)
								{
									// A failed save is logged with the uploader's user id, and the
									// user is told the file was rejected.
									DataAccess.LogException(ex, "htmluploader", currentUser.UserID, _portalSettings);
									context.Response.Write("Corrupt upload file. Please try again with a valid image format (only) file."
									+ " The choosen file is too long or in an unsupported format. Only GIF, PNG, JPEG and BMP are accepted.");
								}
							}
							else
							{
								context.Response.Write("You do not have permission to upload files.");
							}

                        }
                        else
                        {
                            context.Response.Write("Some item is missing!");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors outside the save, such as settings or permission lookups, are
                        // logged with user id 1 and a new PortalSettings.
                        DataAccess.LogException(ex, "htmluploader", 1, new PortalSettings());
                        context.Response.Write("The operation ended with error :");
                    }

                }
                else
                {
                    DataAccess.LogMessage("debug bugger zzz", "object expected a", 1, 1, new PortalSettings());
                    context.Response.Write("Cannot get user item from context");
                }
            }
            else
            {
                DataAccess.LogMessage("debug bugger zzz", "object expected b", 1, 1, new PortalSettings());
                context.Response.Write("Cannot get portal settings item from context");
            }

            // Errors from CompleteRequest are caught and ignored, so ending the request never
            // replaces the message already written.
            try
            {
                context.ApplicationInstance.CompleteRequest();
            }catch{}

        }


        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

    }

}
