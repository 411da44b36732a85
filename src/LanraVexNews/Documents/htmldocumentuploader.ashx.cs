/*
 * Handles an HTTP upload that attaches a file to a news article, to one recurrence of a recurring
 * event article, or, when the article id is 0, to a profile subfolder for an article not yet
 * saved. ProcessRequest checks, in order, the portal settings, the current user, the numeric ids,
 * the upload permission (with an approver override), the recurrence id, the target folder and the
 * document limit. It then saves the file under a unique name and records it. Every outcome is
 * gathered in one dictionary that is written as JSON at the end, and IsWithinFolder keeps the
 * target folder inside the article's attachment folder.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.ArticleRevisions;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexNews.Workflows;
using Newtonsoft.Json;

#endregion

namespace EvriRen.Modules.LanraVexNews.Documents
{
    public class htmldocumentuploader : IHttpHandler
    {
        /// <summary>
        /// Appended after the extension, so an upload named a.pdf is stored as a.pdf followed by
        /// this suffix and the stored file never ends in the uploaded extension.
        /// </summary>
        private const string StoredFileSuffix = "STORED_FILE_SUFFIX";

        /// <summary>
        /// Each failing check adds success=false and a text under the key "messsage" instead of
        /// returning early, so the single JSON write at the end covers every path.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            var portalSettings = context.Items["PortalSettings"] as PortalSettings;
            var response = new Dictionary<string, object>();
            if (portalSettings != null)
            {
                var userInfo = context.Items["UserInfo"] as UserInfo;
                if (userInfo != null)
                {
                    int portalId;
                    int moduleId;
                    int articleId;
                    var profilepath = string.Empty; 
                    // PortalId, ArticleId and ModuleId must all parse as integers; if any is
                    // missing or non-numeric the upload is refused with the invalid-article-id
                    // message.
                    if (int.TryParse(context.Request["PortalId"], out portalId) && int.TryParse(context.Request["ArticleId"], out articleId) && int.TryParse(context.Request["ModuleId"], out moduleId))
                    {
                        var settingsController = new SettingsController();
                        var portal_settings = settingsController.GetPortalSettings(portalId);
                        var settings = settingsController.GetModuleSettings(portal_settings, moduleId);
                        // Permissions are built from the request's PortalId and ModuleId settings,
                        // while the user, role and article lookups use the portal settings taken
                        // from the HTTP context.
                        var permissions = new PermissionsController().GetPermissions(portalSettings, userInfo, settings);
                        var allowDocumentUpload = permissions.DocumentUpload;
                        //ensure users from approver roles are allowed to upload document

                        var article = NewsDataController.GetArticle(articleId, portalSettings.PortalId, portalSettings, false);
                        // The module's workflow is the default, and an article that has its own
                        // WorkflowId overrides it.
                        var workflowId = settings.WorkflowId;
                        if (article != null)
                            if (article.WorkflowId != null)
                                workflowId = (int)article.WorkflowId;


                        // Only users who are neither superusers nor portal administrators and lack
                        // DocumentUpload go through the approver check, which can grant the upload
                        // for this article and workflow.
                        if (!userInfo.IsSuperUser && !userInfo.IsInRole(portalSettings.AdministratorRoleName) &&
                            allowDocumentUpload == false)
                            if (
                                WorkflowsController.CanApproverEdit(portalSettings, permissions, articleId, workflowId,
                                    userInfo))
                                allowDocumentUpload = true;

                        if (allowDocumentUpload)
                        {
                            var allowUpload = true;
                            int? recurringId = null;
                            var revisionId = 0;
                            // A missing or non-numeric RevisionId leaves revisionId at 0, which
                            // later means the document is visible and is not tied to a revision.
                            int.TryParse(context.Request["RevisionId"], out revisionId);
                            // With no RecurranceId the upload targets the article itself; a
                            // non-numeric value, or a number not linked to this article, refuses
                            // the upload.
                            if (context.Request["RecurranceId"] != null)
                            {
                                int recurranceId;
                                if (int.TryParse(context.Request["RecurranceId"], out recurranceId))
                                {
                                    if (EventsDataDB.IsRecurringArticleAndRecurranceIdExists(articleId, recurranceId))
                                        recurringId = recurranceId;
                                    else
                                    {
                                        allowUpload = false;
                                        response.Add("success", false);
                                        response.Add("messsage",
                                            "Attachment Failed <br/> Recurring Event Information Missing");
                                    }
                                }
                                else
                                {
                                    allowUpload = false;
                                    response.Add("success", false);
                                    response.Add("messsage", "Attachment Failed <br/> Recurring Event ID Invalid");
                                }
                            }

                            if (allowUpload)
                            {
                                // An Expires value of -1 marks the response as already expired.
                                context.Response.Expires = -1;
                                context.Response.StatusCode = (int)HttpStatusCode.OK;
                                if (articleId == 0)
                                    profilepath = context.Request["ProfilePath"];
                                // Files go under the portal home directory in
                                // DNNnewsAttachments/articleid-N/, for example articleid-42/ for
                                // article 42.
                                var relPath = portalSettings.HomeDirectory + "DNNnewsAttachments/articleid-" +
                                              articleId + "/";
                                var basePath = HttpContext.Current.Server.MapPath(relPath);
                                // For an unsaved article (id 0) every upload lands under
                                // articleid-0/ plus the caller's ProfilePath, so uploads are kept
                                // apart per ProfilePath.
                                if (articleId == 0) relPath = relPath + profilepath + "/";
                                var path = HttpContext.Current.Server.MapPath(relPath);
                                // The base path is mapped before ProfilePath is appended, so a
                                // ProfilePath such as ../other resolves outside articleid-0/ and
                                // the request is refused.
                                var pathInsideBase = IsWithinFolder(path, basePath);
                                // The folder is created before the limit checks because the id-0
                                // branch lists its files with Directory.GetFiles, which needs the
                                // folder to exist.
                                if (pathInsideBase && !Directory.Exists(path))
                                    Directory.CreateDirectory(path);
                                // The limit checks below form one chain; a null DocumentLimit
                                // makes each comparison false, so there is no cap, and with limit
                                // 5 a count of 5 already refuses.
                                if (!pathInsideBase)
                                {
                                    DataAccess.LogMessage(Constants.Logging.AttachmentError,
                                        Constants.Logging.ModuleName, 1, 1, portalSettings);
                                    response.Add("success", false);
                                    response.Add("messsage", Constants.Logging.AttachmentError);
                                }
                                else if ((articleId != 0 && recurringId != null &&
                                     permissions.DocumentLimit != null) && DocumentDataDB.GetRecurringEventDocumentsCount(articleId, (int) recurringId) >= permissions.DocumentLimit && permissions.DocumentLimit != null)
                                {
                                    // A recurrence whose own count is under the limit still falls
                                    // through to the article-wide count check next.
                                    response.Add("success", false);
                                    response.Add("messsage", "Attachment Failed <br/>Limit Reached");
                                }

                                else if (articleId != 0 && DocumentDataDB.GetArticleDocumentsCount(articleId) >= permissions.DocumentLimit && permissions.DocumentLimit != null)
                                {
                                    // Counts the documents already linked to the saved article in
                                    // the database.
                                    response.Add("success", false);
                                    response.Add("messsage", "Attachment Failed <br/>Limit Reached");
                                }

                                else if (articleId == 0 && Directory.GetFiles(path, "*.*").Count() >=
                                         permissions.DocumentLimit && permissions.DocumentLimit != null)
                                {
                                    // An unsaved article has no database rows, so files already
                                    // present in its profile folder are counted instead.
                                    response.Add("success", false);
                                    response.Add("messsage", "Attachment Failed <br/>Limit Reached");
                                }
                                else
                                {
                                    try
                                    {
                                        // Any exception from here on, including a request without
                                        // an "Attachment" file, is logged and reported as a
                                        // generic attachment error.
                                        var file = context.Request.Files["Attachment"];
                                        // Spaces become underscores and anything up to the last
                                        // backslash is dropped, so C:\docs\a b.pdf becomes
                                        // a_b.pdf.
                                        var fileName = file.FileName.Replace(" ", "_");
                                        if (fileName.Contains("\\"))
                                            fileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);

                                        // The extension is lowercased so that .EXE and .Bat are
                                        // refused by the same checks as .exe and .bat.
                                        var fileExtension = Path.GetExtension(fileName).ToLower();
                                        if (fileExtension != ".exe" && fileExtension != ".htaccess" &&
                                            fileExtension != ".bat")
                                        {
                                            var name = Path.GetFileNameWithoutExtension(fileName);
                                            var ctr = 0;
                                            // Tries the plain name first, then inserts a counter
                                            // before the extension: a.pdf, then a0.pdf, a1.pdf and
                                            // so on, each followed by the suffix, until no file
                                            // with that name exists.
                                            var suffix = name + fileExtension + StoredFileSuffix;
                                            while (File.Exists(path + suffix))
                                            {
                                                suffix = name + ctr + fileExtension + StoredFileSuffix;
                                                ctr++;
                                            }


                                            file.SaveAs(path + suffix);
                                            var fileSavedInfo = new FileInfo(path + suffix);
                                            // If the saved file cannot be found, nothing is added
                                            // to the response and the JSON written is an empty
                                            // object.
                                            if (fileSavedInfo.Exists)
                                            {
                                                var d = new ArticleDocument();
                                                d.PortalID = portalId;
                                                d.UserID = userInfo.UserID;
                                                // FilePath keeps the relative web path rather than
                                                // the mapped disk path, and FileName keeps the name
                                                // without any counter.
                                                d.FilePath = relPath + suffix;
                                                d.FileName = name;
                                                d.FileExtension = fileExtension;
                                                d.Title = HttpUtility.HtmlEncode(name);
                                                d.Description = string.Empty;
                                                d.FileSize = fileSavedInfo.Length;
                                                d.AllLanguages = true;

                                                // A document uploaded for a revision (revisionId
                                                // above 0) starts hidden.
                                                if (revisionId > 0)
                                                    d.Visible = false;
                                                //if this revision does not go through do not reveal
                                                else
                                                    d.Visible = true;

                                                if (articleId == 0)
                                                {
                                                    //For new articles we can't insert the revisionId or the number of documents/articleId
                                                    //so the document is returned to the caller instead of being inserted
                                                    response.Add("success", true);
                                                    // The returned document already carries the relative
                                                    // path of the saved file and its size.
                                                    response.Add("newupload", d);
                                                }
                                                else
                                                {
                                                    // A result of 0 is treated as a failed insert; any
                                                    // other value is used as the new document's id for
                                                    // the links below.
                                                    var result = DocumentController.InsertDocument(d);
                                                    if (result != 0)
                                                    {
                                                        // The document is linked either to the recurrence or
                                                        // to the article, not to both.
                                                        if (recurringId != null)
                                                            DocumentDataDB.InsertRecurringEventDocumentItem(articleId,
                                                                (int) recurringId, result);
                                                        else
                                                            DocumentController.InsertArticleDocumentItem(articleId,
                                                                result);
                                                        // A revision upload is also added to that revision's
                                                        // document list, with the final argument passed as
                                                        // false.
                                                        if (revisionId > 0)
                                                            //if  this document is a new revision document add it
                                                            ArticleRevisionsController.AddDocumentToRevisionList(
                                                                revisionId, result, articleId, false);
                                                        response.Add("success", true);
                                                        response.Add("messsage", "Attachment Added");
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // The saved file is removed so that a failed insert
                                                            // leaves no orphan file on disk.
                                                            fileSavedInfo.Delete();
                                                        }
                                                        catch
                                                        {
                                                            /*valid problem when file is concurrently deleted*/
                                                        }

                                                        DataAccess.LogMessage(Constants.Logging.AttachmentError,
                                                            Constants.Logging.ModuleName, 1, 1, portalSettings);
                                                        response.Add("success", false);
                                                        response.Add("messsage", Constants.Logging.AttachmentError);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
//if user attempts to upload .exe file
                                            DataAccess.LogMessage(Constants.Logging.AttachmentErrorInvalidFiles,
                                                Constants.Logging.ModuleName, 1, 1, portalSettings);
                                            response.Add("success", false);
                                            response.Add("messsage", Constants.Logging.AttachmentErrorInvalidFiles);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Logs the exception itself, while the client gets only
                                        // the generic attachment error text.
                                        DataAccess.LogException(ex, Constants.Logging.AttachmentError, 1, portalSettings);
                                        response.Add("success", false);
                                        response.Add("messsage", Constants.Logging.AttachmentError);
                                    }
                                }
                            }
                        }
                        else
                        {
                            DataAccess.LogMessage(Constants.Logging.AttachmentErrorNoPermissions,
                                Constants.Logging.ModuleName, 1, 1, portalSettings);
                            response.Add("success", false);
                            response.Add("messsage", Constants.Logging.AttachmentErrorNoPermissions);
                        }
                    }
                    else
                    {
                        DataAccess.LogMessage(Constants.Logging.AttachmentErrorArticleIdMissingOrInvalid,
                            Constants.Logging.ModuleName, 1, 1, portalSettings);
                        response.Add("success", false);
                        response.Add("messsage", Constants.Logging.AttachmentErrorArticleIdMissingOrInvalid);
                    }
                }
                else
                {
                    DataAccess.LogMessage(Constants.Logging.AttachmentErrorUnkown, Constants.Logging.ModuleName, 1, 1,
                        portalSettings);
                    response.Add("success", false);
                    response.Add("messsage", Constants.Logging.AttachmentErrorUnkown);
                }
            }
            else
            {
                DataAccess.LogMessage(Constants.Logging.AttachmentErrorPortalSettingsNotAvailable,
                    Constants.Logging.ModuleName, 1, 1, portalSettings);
                response.Add("success", false);
                response.Add("messsage", Constants.Logging.AttachmentErrorPortalSettingsNotAvailable);
            }

            // Serialized as a flat JSON object holding "success" and either "messsage" or, for an
            // unsaved article, "newupload".
            context.Response.Write(JsonConvert.SerializeObject(response));
            try
            {
                // Any exception from ending the request is swallowed, so the JSON already written
                // stays the response.
                context.ApplicationInstance.CompleteRequest();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when path is folder itself or lies below it, after both are resolved to
        /// absolute form, so segments such as .. are settled first.
        /// </summary>
        private static bool IsWithinFolder(string path, string folder)
        {
            var separator = Path.DirectorySeparatorChar.ToString();
            var fullFolder = Path.GetFullPath(folder);
            // The trailing separator on both sides stops a prefix match between sibling folders:
            // articleid-1\ is not a prefix of articleid-10\, while a bare articleid-1 would be.
            if (!fullFolder.EndsWith(separator))
                fullFolder += separator;
            var fullPath = Path.GetFullPath(path);
            if (!fullPath.EndsWith(separator))
                fullPath += separator;
            // The comparison ignores case.
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsReusable
        {
            // Returning false means a new handler instance serves each request.
            get { return false; }
        }
    }
}
