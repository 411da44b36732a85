/*
 * Serves a module document as an HTTP file download after checking that the current user may fetch
 * it. ProcessRequest reads the portal and user from the request items and parses four integer IDs
 * from the query string. It then picks a culture and resource file for messages, loads the news
 * settings and permissions, and checks the document against its article and a chain of permission
 * sources. On success it records the download and streams the file as an attachment; on refusal or
 * a missing file it writes a localized message instead. The resource-path fields are set in the
 * constructor and rewritten during the request, and IsReusable returns false, so ASP.NET gives
 * each request a fresh instance.
 */
namespace EvriRen.Modules.LanraVexNews.Documents
{
    using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Localization;

    public class DocumentDownload : System.Web.IHttpHandler
    {
        /// <summary>
        /// Default resource file, already app-relative with "~/", so it is not prefixed with
        /// ResXFolder unless a culture-specific name replaces it.
        /// </summary>
        string LocalResourceFile = "~/DesktopModules/GarleRio/Documents/DocumentDownload.ashx.resx";

        /// <summary>
        /// Folder prefix for resource files, set in the constructor and then prefixed with the
        /// application path inside ProcessRequest.
        /// </summary>
        private string ResXFolder = "";

        /// <summary>
        /// Subfolder, relative to the physical application root, where culture-specific resource
        /// files are looked up.
        /// </summary>
        private string CulturalFolder = "";

        /// <summary>
        /// Passes the current raw request URL, URL-encoded, as the return target of the login link.
        /// </summary>
        private string LoginURL(HttpContext context)
        {
            return DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(context.Request.RawUrl), false);
        }

        /// <summary>
        /// Same return target as LoginURL, used for the registration link.
        /// </summary>
        private string RegisterURL(HttpContext context)
        {
            return DotNetNuke.Common.Globals.RegisterURL(HttpUtility.UrlEncode(context.Request.RawUrl), Null.NullString);
        }

        public void ProcessRequest(HttpContext context)
        {
            // Declared outside the try so the catch block can tell whether it may log the
            // exception.
            PortalSettings PortalSettings = null;
            try
            {
                PortalSettings = (PortalSettings)context.Items["PortalSettings"];
                if (PortalSettings != null)
                {
                    UserInfo UserInfo = (UserInfo)context.Items["UserInfo"];
                    if (UserInfo != null)
                    {
                        int Portal_Id;
                        int Tab_Id;
                        int ArticleId;
                        int DocEntryId;
                        // All four IDs must parse; if any is missing or not an integer, nothing is
                        // written and the response stays empty.
                        if (int.TryParse(context.Request["PortalId"], out Portal_Id) && int.TryParse(context.Request["TabId"], out Tab_Id) && int.TryParse(context.Request["ArticleId"], out ArticleId) && int.TryParse(context.Request["DocEntryID"], out DocEntryId))
                        {
                            string CurrentCulture = string.Empty;
                            // If a language was requested through the querystring lets see if the language file exists.
                            if (!string.IsNullOrEmpty(context.Request["Language"]) && CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(culture => culture.Name == context.Request["Language"].ToString()))
                            {
                                // Reached only when the value exactly equals a specific culture
                                // name such as "fr-FR"; a neutral name like "fr" fails the check
                                // and the portal default culture is used.
                                CurrentCulture = context.Request["Language"];
                                Thread.CurrentThread.CurrentCulture = new CultureInfo(CurrentCulture);
                                // Looks for the physical file under ApplicationMapPath plus
                                // "Documents/". If neither the requested culture's file nor the
                                // portal default's file exists, LocalResourceFile keeps its "~/"
                                // default.
                                if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + CulturalFolder + "DocumentDownload.ashx." + CurrentCulture + ".resx"))
                                {
                                    LocalResourceFile = "DocumentDownload.ashx." + CurrentCulture + ".resx";
                                }
                                else
                                {
                                    if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + CulturalFolder + "DocumentDownload.ashx." + PortalSettings.DefaultLanguage + ".resx"))
                                    {
                                        LocalResourceFile = ("DocumentDownload.ashx." + (PortalSettings.DefaultLanguage + ".resx"));
                                    }
                                }
                            }
                            else
                            {
                                Thread.CurrentThread.CurrentCulture = new CultureInfo(PortalSettings.DefaultLanguage);
                            }
                            string _appPath = context.Request.ApplicationPath;
                            // At the site root ApplicationPath is "/", of length 1, and gets no
                            // extra slash; "/site" becomes "/site/".
                            if (_appPath.Length > 1)
                            {
                                _appPath = (_appPath + "/");
                            }
                            ResXFolder = (_appPath + ResXFolder);
                            // Only the bare culture-specific file names set above lack "~/" and
                            // receive the folder prefix.
                            if (!LocalResourceFile.StartsWith("~/"))
                            {
                                LocalResourceFile = (ResXFolder + LocalResourceFile);
                            }

                            // now get the settings we need...
                            SettingsController sController = new SettingsController();
                            SettingsController.NewsPortalSettings portalSettings = sController.GetPortalSettings(Portal_Id);
                            SettingsController.NewsModuleSettings newsSettings = sController.GetModuleSettings(portalSettings, Tab_Id);
                            PermissionsController pController = new PermissionsController();
                            PermissionsController.Permissions permissions = pController.GetPermissions(PortalSettings, UserInfo, newsSettings);

                            // The module's custom resource folder setting may redirect the
                            // resource file, so this runs after the path is fully built.
                            LocalResourceFile = LocalizationHelper.GetResxFile(LocalResourceFile, newsSettings.CustomResxFolder);

                            NewsDataController controller = new NewsDataController(PortalSettings, UserInfo, portalSettings.DaylightSavingTime);
                            Article article = controller.GetArticle(Portal_Id, newsSettings, permissions, ArticleId);
                            // Only a document of the named article is judged by that article's permissions.
                            if (article != null && DocumentDataDB.GetDocument(ArticleId, DocEntryId) != null)
                            {
                                // Short data is loaded for this user's ID; its flags drive the
                                // first permission check.
                                ArticleDocumentShortData document = DocumentController.GetDocumentShortDataByDocumentID(DocEntryId, UserInfo.UserID);
                                bool hasDocPermissions = false;
                                // first check document download role permissions:
                                if (document.HasRolePermissions)
                                {
                                    // Superusers and members of the portal administrator role pass
                                    // here regardless of the document roles.
                                    if (document.CanDownload || UserInfo.IsSuperUser || (UserInfo.IsInRole(PortalSettings.AdministratorRoleName)))
                                    {
                                        hasDocPermissions = true;
                                    }
                                }
                                else if (article.HasPermissions)
                                {
                                    // now check article download permissions
                                    if (PermissionsDB.HasDocumentDownloadPermissionsByArtilcePermissions(Portal_Id, ArticleId, UserInfo.UserID,
                                    (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName))))
                                    {
                                        hasDocPermissions = true;
                                    }
                                }
                                else
                                {     //fall back to governing module:
                                    // The module-level permission applies only when neither the
                                    // document nor the article defines its own permissions.
                                    if (permissions.DocumentDownload)
                                    {
                                        hasDocPermissions = true;
                                    }
                                }
                                if (!hasDocPermissions)
                                {
                                    string strMessage = string.Empty;
                                    // An ID of -1 marks an anonymous visitor, who gets a message
                                    // that can link to login and registration.
                                    if (UserInfo.UserID == -1) // we try to give feedback to anonymous users!
                                    {
                                        strMessage = Localization.GetString("ContentLocked.ErrorMsg", LocalResourceFile);
                                        if (!string.IsNullOrEmpty(strMessage))
                                        {
                                            // The resource text may carry the placeholders
                                            // [URL_Login] and [URL_Register]; each is replaced
                                            // with a link that returns to this download.
                                            if (strMessage.Contains("[URL_Login]"))
                                            {
                                                strMessage = strMessage.Replace("[URL_Login]", LoginURL(context));
                                            }
                                            if (strMessage.Contains("[URL_Register]"))
                                            {
                                                strMessage = strMessage.Replace("[URL_Register]", RegisterURL(context));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Appending to the empty string is the same as assigning
                                        // the message.
                                        strMessage += Localization.GetString("YouDoNotHaveAccessPermissions.ErrorMsg", LocalResourceFile);
                                    }
                                    context.Response.Write(strMessage);
                                    return;
                                }

                                // The stored FilePath is mapped to a physical path, so it must be
                                // a virtual or app-relative path.
                                FileInfo fi = new FileInfo(HttpContext.Current.Server.MapPath(document.FilePath));
                                // The document must have a positive ID and a file present on disk;
                                // otherwise a not-found message is written.
                                if (document.DocumentID > 0 && fi.Exists)
                                {
                                    DocumentDownloadInfo info = new DocumentDownloadInfo();
                                    info.DocEntryID = DocEntryId;
                                    // Anonymous downloads leave UserID at its default value.
                                    if (UserInfo.UserID != -1)
                                    {
                                        info.UserID = UserInfo.UserID;
                                    }
                                    // The download is recorded before any headers are sent, so it
                                    // is logged even if transmitting the file later fails.
                                    info.DownloadIP = context.Request.UserHostAddress.ToString();
                                    DocumentController.InsertDocumentDownloadInfo(info);

                                    context.Response.Clear();
                                    // Content-Length comes from the file on disk, not from any
                                    // stored size.
                                    context.Response.AddHeader("Content-Length", fi.Length.ToString());
                                    // A substring test, so ".bmp" files are also sent as
                                    // image/JPEG; every other type is sent as a generic binary
                                    // stream.
                                    if (document.Extension.Contains(".jpg") || document.Extension.Contains(".bmp"))
                                    {
                                        context.Response.ContentType = "image/JPEG";
                                    }
                                    else
                                    {
                                        context.Response.ContentType = "application/octet-stream";
                                    }

                                    // Any exception while setting headers or transmitting is
                                    // swallowed by the empty catch, so it reaches neither the
                                    // outer handler nor the log.
                                    try
                                    {
                                        context.Response.Charset = System.Text.Encoding.UTF8.EncodingName.ToString();
                                        context.Response.ContentEncoding = Encoding.GetEncoding("UTF-8");

                                        string strbrowser = context.Request.Browser.Browser.ToLower();

                                        string strUseragent = context.Request.UserAgent;
                                        string strFileName1;
                                        // Internet Explorer is detected either from the browser
                                        // capabilities or from "MSIE" appearing in the user agent
                                        // string.
                                        if (strbrowser == "ie" || strbrowser == "internetexplorer" || context.Request.Browser.Id == "IE" || Regex.IsMatch(strUseragent, @"MSIE"))
                                        {
                                            // For IE the name is URL-encoded; for example, "my
                                            // report.pdf" becomes "my+report.pdf".
                                            strFileName1 = HttpUtility.UrlEncode(document.FileName + "." + document.Extension);

                                        }
                                        else
                                        {
                                            strFileName1 = document.FileName + "." + document.Extension;
                                        }


                                        context.Response.AddHeader("content-disposition", "attachment; filename=" + strFileName1 + ";");

                                        // Flush sends the headers before TransmitFile streams the
                                        // file, and CompleteRequest then skips the remaining
                                        // pipeline events.
                                        context.Response.Flush();
                                        context.Response.TransmitFile(fi.FullName);
                                        context.ApplicationInstance.CompleteRequest();
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {

                                    context.Response.Write(Localization.GetString("NotFound.ErrorMsg", LocalResourceFile));
                                }
                            }
                            else
                            {

                                // Reached when the article is not returned for this user or the
                                // document entry is not part of that article.
                                context.Response.Write(Localization.GetString("YouDoNotHaveAccessPermissions.ErrorMsg", LocalResourceFile));
                            }
                        }
                    }
                    else
                    {
                        // Logged when the request items carry portal settings but no user info.
                        DataAccess.LogMessage("articleDetail", "No access to portal settings!", 1, 1, PortalSettings);
                    }
                }

            }
            catch (Exception exc)
            {
                // A failure before the portal settings are read is swallowed without logging.
                if (PortalSettings != null)
                {
                    DataAccess.LogException(exc, "Events.DocumentDownload", 1, PortalSettings);
                }
            }
        }

        public bool IsReusable
        {
            get
            {
                // Returning false keeps the per-request changes to the resource-path fields from
                // leaking into other requests.
                return false;
            }
        }

        /// <summary>
        /// Sets the folder fields that ProcessRequest later combines into resource paths.
        /// </summary>
        public DocumentDownload()
            : base()
        {

            ResXFolder = "~/DesktopModules/GarleRio";
            CulturalFolder = "Documents/";
        }
    }
}
