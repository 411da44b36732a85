/*
 * Serves a gallery media file as a download to a signed-in user. The handler takes the portal and
 * user from the context items, parses four query values, and loads the article through the
 * settings, permission and news data controllers. It checks download rights, then confirms the
 * requested media belongs to one of the article's galleries. External URLs are answered with a
 * redirect, files under a portals path are streamed from disk, and each served download is
 * recorded first. Failures end with a short text reply or a log entry, and exceptions are logged
 * rather than rethrown.
 */
namespace EvriRen.Modules.LanraVexNews
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Users;

    public class MediaDownload : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            PortalSettings currentPortalSettings = null;
            // Without portal settings the handler writes nothing and logs nothing, since both log
            // calls need these settings.
            currentPortalSettings = (PortalSettings)context.Items["PortalSettings"];

            if (currentPortalSettings != null)
            {
                try
                {
                    UserInfo currentUserInfo = (UserInfo)context.Items["UserInfo"];

                    if (currentUserInfo != null)
                    {
                        int fromPortalID;
                        int articleID;
                        int articleModuleID;

                        // All four values must parse as integers: spId is the portal whose news
                        // settings are loaded, articleID and itemId pick the article and its
                        // module, and MID picks the media item. If any of them fails, the attempt
                        // is only logged and the reply stays empty.
                        if (int.TryParse(context.Request["spId"], out fromPortalID) &&
                            int.TryParse(context.Request["articleID"], out articleID) &&
                            int.TryParse(context.Request["itemId"], out articleModuleID) &&
                            int.TryParse(context.Request["MID"], out int MediaID))
                        {
                            var settingsController = new SettingsController();
                            var newsPortalSettings = settingsController.GetPortalSettings(fromPortalID);
                            var settings = settingsController.GetModuleSettings(newsPortalSettings, articleModuleID);
                            var permissions = new PermissionsController().GetPermissions(currentPortalSettings, currentUserInfo, settings);
                            var newsData = new NewsDataController(currentPortalSettings, currentUserInfo, newsPortalSettings.DaylightSavingTime);
                            var article = newsData.GetArticle(fromPortalID, settings, permissions, articleID);

                            if (article != null)
                            {
                                // Articles with their own permissions are checked per user, with a
                                // flag that is true for superusers and members of the portal's
                                // administrator role. Other articles fall back to the module-level
                                // DocumentDownload permission.
                                if (article.HasPermissions)
                                {
                                    if (!PermissionsDB.HasDocumentDownloadPermissionsByArtilcePermissions(fromPortalID, articleID, currentUserInfo.UserID, currentUserInfo.IsSuperUser || currentUserInfo.IsInRole(currentPortalSettings.AdministratorRoleName)))
                                    {
                                        context.Response.Write("No Permissions!");
                                        return;
                                    }
                                }
                                else if (!permissions.DocumentDownload)
                                {
                                    context.Response.Write("No Permissions!");
                                    return;
                                }

                                // Gallery settings are looked up for the current portal, while the
                                // gallery content below uses the article's portal; when no
                                // settings are found the reply is left empty.
                                var galSettings = GravityGalleryDB.LoadSettingsByControl(currentPortalSettings.PortalId, articleModuleID, article.ArticleID);

                                if (galSettings != null)
                                {
                                    var gal = GravityGalleryDB.GetArticleGalleriesContent(fromPortalID, galSettings, currentUserInfo.UserID, article.ArticleID, "");

                                    // Only media IDs listed in this article's galleries are
                                    // served, so a MID belonging to another article is refused
                                    // even if the user may download from this one.
                                    if (gal.Any(x => x.PictureID == MediaID))
                                    {
                                        var filePath = string.Empty;
                                        var po = GalleryDataAccess.LoadSingleMediaWithInfo(MediaID, "");

                                        // The high-resolution version is preferred, with the
                                        // stored file name as the fallback when it is empty.
                                        if (string.IsNullOrEmpty(po.HiResVersion))
                                        {
                                            filePath = po.FileName;
                                        }
                                        else
                                        {
                                            filePath = po.HiResVersion;
                                        }

                                        if (filePath.Contains(".webp"))
                                        {
                                            // Cuts everything from the first ".webp" onward, e.g.
                                            // "/Portals/0/a.jpg.webp" becomes "/Portals/0/a.jpg".
                                            filePath = filePath.Substring(0, filePath.IndexOf(".webp"));
                                        }

                                        // An absolute http or https address is not read from disk,
                                        // so the client is redirected to it; the filename header
                                        // uses the text after the last slash.
                                        if (filePath.ToLower().Contains("//") && (filePath.ToLower().Contains("https:") || filePath.ToLower().Contains("http:")))
                                        {
                                            // The download is recorded with the user and client
                                            // address before the response is sent.
                                            GalleryDataAccess.InsertMediaDownloadInfo(MediaID, currentUserInfo.UserID, context.Request.UserHostAddress.ToString());

                                            context.Response.Clear();
                                            context.Response.AddHeader("Content-Disposition", "attachment; filename=" + filePath.Substring(filePath.LastIndexOf('/') + 1));
                                            context.Response.ContentType = "application/octet-stream";
                                            context.Response.Redirect(filePath);
                                            context.ApplicationInstance.CompleteRequest();
                                        }
                                        else if (filePath.ToLower().Contains("/portals/"))
                                        {
                                            // Only paths containing "/portals/" in any letter case
                                            // are mapped to disk; any other local path gets no
                                            // reply at all.
                                            var path = System.Web.Hosting.HostingEnvironment.MapPath(filePath);

                                            System.IO.FileInfo file = new System.IO.FileInfo(path);
                                            if (file.Exists)
                                            {
                                                GalleryDataAccess.InsertMediaDownloadInfo(MediaID, currentUserInfo.UserID, context.Request.UserHostAddress.ToString());

                                                context.Response.Clear();
                                                // Content-Length is taken from the file on disk, so
                                                // the client knows the full size of the attachment.
                                                context.Response.AddHeader("Content-Length", file.Length.ToString());
                                                
                                                if (file.Name.ToLower().EndsWith(".png") || file.Name.ToLower().EndsWith(".jpg"))
                                                {
                                                    context.Response.ContentType = "image/jpeg";
                                                }
                                                else
                                                {
                                                    context.Response.ContentType = "application/octet-stream";
                                                }

                                                context.Response.Charset = Encoding.UTF8.EncodingName.ToString();
                                                context.Response.ContentEncoding = Encoding.GetEncoding("UTF-8");
                                                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + file.Name + "\"");
                                                // WriteFile sends the file by its full path, and
                                                // CompleteRequest then skips the remaining pipeline
                                                // events.
                                                context.Response.WriteFile(file.FullName);
                                                context.ApplicationInstance.CompleteRequest();
                                            }
                                            else
                                            {
                                                context.Response.Write("Error Accessing File!");
                                            }
                                        }

                                    }
                                    else
                                    {
                                        context.Response.Write("Error Accessing File!");
                                    }
                                }
                            }
                            else
                            {
                                context.Response.Write("No Article!");
                            }
                        }
                        else
                        {
                            // Unparseable request values are only logged, and the client receives
                            // an empty response.
                            DataAccess.LogMessage("MediaDownload - Request Values", "No Permissions!", 1, 1, currentPortalSettings);
                        }
                    }
                    else
                    {
                        DataAccess.LogMessage("MediaDownload - No user", "No Permissions!", 1, 1, currentPortalSettings);
                    }
                }
                catch (Exception ex)
                {
                    if (currentPortalSettings != null)
                    {
                        DataAccess.LogException(ex, "MediaDownload", 1, currentPortalSettings);
                    }
                }
            }
            
        }

        public bool IsReusable
        {
            get
            {
                // Returning false means each request gets a new handler instance.
                return false;
            }
        }
    }
}
