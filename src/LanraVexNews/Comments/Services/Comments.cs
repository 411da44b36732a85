/*
 * Serves AJAX comment requests for news articles and always ends by writing one response string to
 * the client. CustomValidate first reads a numeric ArticleID and a non-empty Command.
 * Process_Request then loads portal and module settings, sets the thread culture and resource
 * file, reads the list/details flag, and dispatches the command through ParseCommand to one of the
 * five action methods. The action methods return nothing; each reports back only by setting the
 * shared outputString field, which Process_Request writes as application/json. Session state
 * stores per-comment vote markers, so a visitor's repeated votes toggle instead of stacking.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;

using DotNetNuke.Services.Localization;

using Newtonsoft.Json;

using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.ApiIntegration;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using DotNetNuke.Common;

namespace EvriRen.Modules.LanraVexNews.Comments.Services
{
    /// <summary>
    /// IRequiresSessionState gives the handler a writable _context.Session, which CommentVote uses
    /// to remember votes per visitor.
    /// </summary>
    public class Comments : HttpHandlerBase, IRequiresSessionState
    {
        #region Private Properties

        /// <summary>
        /// Filled in Process_Request before any command runs; the action methods still check both
        /// for null and reply "Problem loading settings!".
        /// </summary>
        private SettingsController.NewsModuleSettings settings;
        private SettingsController.NewsPortalSettings pSettings;
        /// <summary>
        /// Set at the start of Process_Request; every action method reads the request and session
        /// through this field, so none of them may run before it is assigned.
        /// </summary>
        private HttpContext _context;

        /// <summary>
        /// Written by CustomValidate through int.TryParse, so it is 0 when ArticleID is missing or
        /// not a number.
        /// </summary>
        private int articleId = 0;
        /// <summary>
        /// Boolean.TryParse in Process_Request overwrites this, and it yields false when
        /// OpenArticleDetailsInModal is absent or not a boolean, so the true default lasts only
        /// until then.
        /// </summary>
        private bool isDetailsPageComments = true;

        /// <summary>
        /// The single result channel: every action method sets it and Process_Request writes it; it
        /// stays empty if no branch assigns it.
        /// </summary>
        private string outputString = string.Empty;
        private string command = string.Empty;

        /// <summary>
        /// Resource file path chosen in Process_Request; DeleteComment passes it to
        /// Localization.GetString and the render paths hand it to CommentsController.
        /// </summary>
        private string resFile = string.Empty;

        #endregion
        
        /// <summary>
        /// Returns true as soon as ArticleID is not an integer or Command is empty, and false only
        /// when both are present; the parsed values are kept in the articleId and command fields.
        /// </summary>
        protected override bool CustomValidate(HttpContext context)
        {
            if (!int.TryParse(context.Request["ArticleID"], out articleId))
            {
                return true;
            }

            // Request.Params looks in the query string, form, cookies and server variables, so
            // Command may come from any of them.
            command = context.Request.Params["Command"];
            if (string.IsNullOrEmpty(command))
            {
                return true;
            }

            return false;
        }

        private void ParseCommand(string command)
        {
            // Matching is exact and case-sensitive, so "AddComment" falls to the default branch.
            switch (command)
            {
                case "addComment": AddComment();
                    break;
                case "commentVote": CommentVote();
                    break;
                case "deleteComment": DeleteComment();
                    break;
                case "editComment": EditComment();
                    break;
                case "loadComments": LoadComments();
                    break;
                default:
                    // Plain text rather than the JSON object the other branches produce.
                    outputString = "Unknown Command!";
                    break;
            }


        }

        /// <summary>
        /// Votes toggle per session. Example: first "good" vote calls VoteOnComment(id, 1, 0) and
        /// stores "G"; a second "good" vote finds "G", calls VoteOnComment(id, -1, 0) and clears
        /// the marker; a "bad" vote while "G" is stored calls VoteOnComment(id, -1, 1) and stores
        /// "B".
        /// </summary>
        public void CommentVote()
        {
            try
            {
                int commentID = 0;
                if (!int.TryParse(_context.Request["CommentID"], out commentID))
                {
                    outputString = "Unknown CommentID!";
                    return;
                }

                Comment curComm = CommentsDb.GetCommentById(commentID);

                if (curComm == null)
                {
                    outputString = "Comment not found!";
                    return;
                }

                // Only approved comments can be voted on; the comment is loaded first so a missing
                // id gets its own message.
                if (!curComm.Approved)
                {
                    outputString = "Voting on not approved comments is not allowed!";
                    return;
                }

                // Good or Bad
                string voteType = "Good";
                // Only the exact lowercase value "bad" counts as a bad vote; any other value, or
                // none, is a good vote.
                if (_context.Request.Params["votetype"] == "bad")
                {
                    voteType = "bad";
                }

                int good = 1;
                int bad = 0;

                if (voteType == "bad")
                {
                    good = 0;
                    bad = 1;
                }

                // A stored marker means this session already voted on this comment, and the
                // matching counter becomes -1 so that earlier vote is taken back in the same
                // database call.
                if (_context.Session["CommentVoted_" + commentID.ToString()] != null)
                {
                    if (_context.Session["CommentVoted_" + commentID.ToString()].ToString() == "G")
                    {
                        // already voted for good
                        good = -1;
                    }
                    else if (_context.Session["CommentVoted_" + commentID.ToString()].ToString() == "B")
                    {
                        // already voted for bad
                        bad = -1;
                    }
                }

                // Called before the session is updated, so if it throws, the catch block answers
                // with an error and the marker stays as it was.
                CommentsDb.VoteOnComment(commentID, good, bad);
                // The marker is set when a new vote of this type was added and cleared when the
                // same type was withdrawn; switching sides leaves the new side's letter.
                if (voteType == "Good")
                {
                    if (good == 1)
                    {
                        _context.Session["CommentVoted_" + commentID.ToString()] = "G";
                    }
                    else if (good == -1)
                    {
                        _context.Session["CommentVoted_" + commentID.ToString()] = null;
                    }
                }
                else
                {

                    if (bad == 1)
                    {
                        _context.Session["CommentVoted_" + commentID.ToString()] = "B";
                    }
                    else if (bad == -1)
                    {
                        _context.Session["CommentVoted_" + commentID.ToString()] = null;
                    }
                }

                outputString = "/* JSON */ {\"success\": true }";

            }
            catch (Exception exc)
            {
                // The exception message goes through JsonConvert so quotes and backslashes in it
                // cannot break the JSON text.
                outputString = "/* JSON */ {\"success\": false,\"message\": " + JsonConvert.SerializeObject(exc.Message) + " }";
            }
        }


        /// <summary>
        /// Checks run in a fixed order: text, RespondTo, settings, comment switches, CAPTCHA,
        /// article, permission, anonymous details. The first failure sets an error message and
        /// returns, so nothing is stored.
        /// </summary>
        public void AddComment()
        {
            string comment = _context.Request.Params["Comment"];
            if (string.IsNullOrEmpty(comment))
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Cannot add empty comment!\" }";
                return;
            }

            // -1 means a top-level comment; RespondTo is optional, but a value that is present and
            // not an integer is rejected.
            int respondTo = -1;
            if (_context.Request["RespondTo"] != null && !int.TryParse(_context.Request["RespondTo"], out respondTo))
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Unknown RespondTo!\" }";
                return;
            }

            if (pSettings == null || settings == null)
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Problem loading settings!\" }";
                return;
            }

            PermissionsController objModuleSettings = new PermissionsController();
            PermissionsController.Permissions objPerms = objModuleSettings.GetPermissions(this.portalSettings, this.userInfo, settings);

            // Comments must be enabled and handled internally; with any other CommentsSource this
            // handler does not store comments.
            if (!settings.AllowComments || settings.CommentsSource != "internal")
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Comments not allowed!\" }";
                return;
            }

            // CAPTCHA is checked only when enabled and OpenArticleLinkInListMode is false.
            if (settings.EnableCAPTCHA && settings.OpenArticleLinkInListMode == false)
            {
                string captchaCode = _context.Request.Params["CAPTCHACode"];
                if (string.IsNullOrEmpty(captchaCode))
                {
                    outputString = "/* JSON */ {\"success\": false,\"message\":" + JsonConvert.SerializeObject("Please enter the captcha code!") + " }";
                    return;
                }
                else
                {
                    // Sends the secret, decoded by DataAccess.DecodeData, and the visitor's code
                    // to Google's reCAPTCHA siteverify endpoint; the JSON reply's Success flag
                    // decides acceptance.
                    string reCaptchaResponse = new System.Net.WebClient().DownloadString("https://www.google.com/recaptcha/api/siteverify?secret=" + DataAccess.DecodeData(pSettings.GoogleRecaptchaSecretKey, ",540,20;31,40;20,150;30,160", ";40,1;21,150;81,75;134,165;46,59;06,80;126,160", "NuEW", 2, "00,30;32,100;110,135;11,59;84,8;134,135;21,140;39,45;98,100;134,175;38,60;78,70;136,130;01,74;02,110", 128) + "&response=" + captchaCode);
                    ReCaptchtaResponse responseJson = JsonConvert.DeserializeObject<ReCaptchtaResponse>(reCaptchaResponse);
                    if (!responseJson.Success) 
                    {
                    outputString = "/* JSON */ {\"success\": false,\"message\":" + JsonConvert.SerializeObject("Wrong captcha code!") + " }";
                    return;                    
                    }
                }
            }

            NewsDataController newsDataController = new NewsDataController(this.portalSettings, this.userInfo, pSettings.DaylightSavingTime);

            // Loads the article with the caller's permissions; a null result ends the request with
            // an error.
            Article objArticle = newsDataController.GetArticle(portalSettings.PortalId, settings, objPerms, articleId);
            if (objArticle == null)
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Unable to load article ID.\" }";
                return;
            }

            // Refused when the user lacks AllowToComment, or when per-article switches are enabled
            // in settings and this article has comments turned off.
            if (objPerms.AllowToComment == false || (objPerms.AllowToComment == true && settings.AllowArticleComments == true && objArticle.AllowComments == false))
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"You are not allowed to comment articles.\" }";
                return;
            }

            // Published at once when moderation is off or the user holds ApproveComments
            // permission; otherwise it is stored unapproved.
            bool approveComment = settings.ApproveComments == false || objPerms.ApproveComments == true;
            string commentersName = string.Empty;
            string commentersEmail = string.Empty;

            // UserID -1 is an anonymous visitor, who must supply a name and an email; signed-in
            // users' name and email come from their profile.
            if (this.userInfo.UserID == -1)
            {
                commentersName = _context.Request.Params["CommentersName"];
                if (string.IsNullOrEmpty(commentersName))
                {
                    outputString = "/* JSON */ {\"success\": false,\"message\": \"Commenter name cannot be empty.\" }";
                    return;
                }

                commentersEmail = _context.Request.Params["CommentersEmail"];
                if (string.IsNullOrEmpty(commentersEmail))
                {
                    outputString = "/* JSON */ {\"success\": false,\"message\": \"Commenter email cannot be empty.\" }";
                    return;
                }
            }

            // The text is HTML-encoded before storage, and the requester's IP address is stored
            // with the comment.
            Comment objComment = new Comment
            {
                PortalID = portalId,
                ArticleID = objArticle.ArticleID,
                UserID = this.userInfo.UserID,
                AnonymName = this.userInfo.UserID == -1 ? commentersName : this.userInfo.DisplayName,
                CommentText = HttpUtility.HtmlEncode(comment),
                DateAdded = DateTime.UtcNow,
                GoodVotes = 0,
                BadVotes = 0,
                Approved = approveComment,
                CommentersEmail = this.userInfo.UserID == -1 ? commentersEmail : this.userInfo.Email,
                ReplayCommentID = respondTo,
                CommenterIP = _context.Request.UserHostAddress
            };

            int commentsId = CommentsDb.AddNewComment(objComment);
            // An id of 0 from AddNewComment is treated as a failed insert.
            if (commentsId == 0)
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Unable to add comment.\" }";
                return;
            }
            else
            {
                // An unapproved comment still reports success, but with no html, since it must not
                // be shown yet.
                if (approveComment == false)
                {
                    outputString = "/* JSON */ {\"success\": true,\"message\": \"Comment needs approval from admins\" }";
                }
                else
                {
                    // ApplicationPath is "/" at the site root, so a slash is appended only for a
                    // virtual directory, e.g. "/site" becomes "/site/".
                    string filePath = HttpContext.Current.Request.ApplicationPath;

                    if (filePath.Length > 1)
                        filePath += "/";

                    // Details-page template by default; the branch below switches to the list
                    // template when the request is not for the details page.
                    string parseTmplatePath = HttpContext.Current.Server.MapPath(filePath + "DesktopModules/LanraVexNews/templates/" + settings.TemplatesFolderDetails + "/" + settings.ArticleCommentsTemplate);

                    if (!isDetailsPageComments)
                    {
                        if (settings.ListCommentsTemplate.StartsWith("appTheme"))
                        {
                            parseTmplatePath = HttpContext.Current.Server.MapPath(filePath + "DesktopModules/LanraVexNews/templates/" + settings.TemplatesFolder + "/" + settings.ListCommentsTemplate);
                        }
                        else
                            parseTmplatePath = HttpContext.Current.Server.MapPath(filePath + "DesktopModules/LanraVexNews/templates" + "/" + settings.TemplatesFolder + "/" + settings.ListCommentsTemplate);
                    }

                    CommentsController commentsController = new CommentsController(this._context, portalSettings, settings, pSettings, objPerms, objArticle, moduleId: this.moduleId, userId: this.userInfo.UserID, resx: resFile, templatePath: parseTmplatePath);
                    // Renders only the new comment so the client can insert it without reloading
                    // the list.
                    outputString = "/* JSON */ {\"success\": true,\"html\": " + JsonConvert.SerializeObject(commentsController.GeterateSingleCommentHtml(commentsId)) + " }";
                    // Cached article and rotator output for the portal is cleared after rendering
                    // so later page loads show the new comment.
                    edsCacheManager.ClearNewsArticleAndRotatorCacheByPortal(portalSettings.PortalId, objArticle.ArticleID);
                }
            }

            return;
        }

        /// <summary>
        /// Needs ApproveComments permission, internal comments, and a comment that
        /// IsCommentOfThisModule accepts, checked in that order.
        /// </summary>
        public void DeleteComment()
        {
            int commentId = 0;
            if (!int.TryParse(_context.Request["CommentID"], out commentId))
            {
                outputString = "Unknown CommentID!";
                return;
            }

            if (pSettings == null || settings == null)
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Problem loading settings!\" }";
                return;
            }

            PermissionsController objModuleSettings = new PermissionsController();
            PermissionsController.Permissions objPerms = objModuleSettings.GetPermissions(this.portalSettings, this.userInfo, settings);

            if (!objPerms.ApproveComments || settings.CommentsSource != "internal")
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"You are not allowed to approve or delete comments!\" }";
                return;
            }

            if (!IsCommentOfThisModule(commentId, objPerms))
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Comment not found!\" }";
                return;
            }

            // 0 is a failure, 1 a deletion, and 2 means replies exist, reported with the localized
            // ReplyCommentExist text.
            int commentResult = CommentsDb.DeleteComment(commentId);
            if (commentResult == 0)
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Unable to delete this comment!\" }";
            }
            else if (commentResult == 1)
            {
                outputString = "/* JSON */ {\"success\": true}";
            }
            else if (commentResult == 2)
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"" + Localization.GetString("ReplyCommentExist.Text", resFile) + "\"}";
            }

            // Runs whatever the delete result was, using the ArticleID parsed in CustomValidate.
            edsCacheManager.ClearNewsArticleAndRotatorCacheByPortal(portalSettings.PortalId, this.articleId);

            return;
        }
        /// <summary>
        /// Uses the same permission gate and ownership check as DeleteComment, so only moderators
        /// can change comment text.
        /// </summary>
        public void EditComment()
        {
            int commentId = 0;
            if (!int.TryParse(_context.Request["CommentID"], out commentId))
            {
                outputString = "Unknown CommentID!";
                return;
            }

            string comment = _context.Request.Params["Comment"];
            if (string.IsNullOrEmpty(comment))
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Comment has to be not empty!\" }";
                return;
            }

            if (pSettings == null || settings == null)
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Problem loading settings!\" }";
                return;
            }

            PermissionsController objModuleSettings = new PermissionsController();
            PermissionsController.Permissions objPerms = objModuleSettings.GetPermissions(this.portalSettings, this.userInfo, settings);

            if (!objPerms.ApproveComments || settings.CommentsSource != "internal")
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"You are not allowed to approve or delete comments!\" }";
                return;
            }

            if (!IsCommentOfThisModule(commentId, objPerms))
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Comment not found!\" }";
                return;
            }

            // Trimmed before encoding; the response echoes the trimmed text without HTML encoding
            // while the stored copy is encoded.
            comment = comment.Trim();

            CommentsDb.UpdateCommentText(commentId, HttpUtility.HtmlEncode(comment));
            edsCacheManager.ClearNewsArticleAndRotatorCacheByPortal(portalSettings.PortalId, this.articleId);
            outputString = "/* JSON */ {\"success\": true,\"message\": " + JsonConvert.SerializeObject(comment) + " }";


            return;
        }

        /// <summary>
        /// True only when the comment exists, belongs to the current portal, and its article loads
        /// with the caller's permissions; the module id is not compared.
        /// </summary>
        private bool IsCommentOfThisModule(int commentId, PermissionsController.Permissions objPerms)
        {
            Comment curComm = CommentsDb.GetCommentById(commentId);
            if (curComm == null || curComm.PortalID != portalSettings.PortalId)
            {
                return false;
            }

            NewsDataController newsDataController = new NewsDataController(this.portalSettings, this.userInfo, pSettings.DaylightSavingTime);
            return newsDataController.GetArticle(portalSettings.PortalId, settings, objPerms, curComm.ArticleID) != null;
        }

        public void LoadComments()
        {
            // This local shadows the field, and values below 1 are rejected; both are parsed from
            // the same ArticleID request value.
            int articleId = 0;
            if (!int.TryParse(_context.Request["ArticleID"], out articleId) || articleId < 1)
            {
                outputString = "Unknown ArticleID";
                return;
            }

            if (pSettings == null || settings == null)
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Problem loading settings!\" }";
                return;
            }            

            PermissionsController objModuleSettings = new PermissionsController();
            PermissionsController.Permissions objPerms = objModuleSettings.GetPermissions(this.portalSettings, this.userInfo, settings);

            if (!settings.AllowComments || settings.CommentsSource != "internal")
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Comments not allowed by portal administrator or comments are not handled internally!\" }";
                return;
            }

            NewsDataController newsDataController = new NewsDataController(this.portalSettings, this.userInfo, pSettings.DaylightSavingTime);

            // The article is fetched with the field parsed in CustomValidate, while the HTML below
            // is generated for the local value.
            Article objArticle = newsDataController.GetArticle(portalSettings.PortalId, settings, objPerms, this.articleId);
            if (objArticle == null)
            {
                outputString = "/* JSON */ {\"success\": false,\"message\": \"Unable to load article ID.\" }";
                return;
            }

            if (settings.AllowComments && settings.CommentsSource == "internal")
            {
                // Same template path rules as in AddComment: details template unless the request
                // is for the list view.
                string filePath = HttpContext.Current.Request.ApplicationPath;
                
                if (filePath.Length > 1)
                    filePath += "/";

                string parseTmplatePath = HttpContext.Current.Server.MapPath(filePath + "DesktopModules/LanraVexNews/templates/" + settings.TemplatesFolderDetails + "/" + settings.ArticleCommentsTemplate);
                if (!isDetailsPageComments)
                {
                    parseTmplatePath = HttpContext.Current.Server.MapPath(filePath + "DesktopModules/LanraVexNews/templates/" + settings.TemplatesFolder + "/" + settings.ListCommentsTemplate);
                }

                CommentsController commentsController = new CommentsController(this._context, portalSettings, settings, pSettings, objPerms, objArticle, moduleId: this.moduleId, userId: this.userInfo.UserID, resx: resFile, templatePath: parseTmplatePath);
                // Renders the comments list only, not the whole article, for the client to insert.
                outputString = "/* JSON */ {\"success\": true,\"html\": " + JsonConvert.SerializeObject(commentsController.GenerateCommentsOnlyHtml(articleId)) + " }";
                return;
            }

            outputString = "/* JSON */ {\"success\": false,\"message\": \"You are not allowed to comment articles.\" }";
        }

        protected override void Process_Request(HttpContext context)
        {
            // Must be assigned first, because every method that ParseCommand can reach reads
            // _context.
            _context = context;

            if (this.validBaseParameters)
            {
                SettingsController moduleSettings = new SettingsController();

                // Portal settings are loaded first because GetModuleSettings takes them as input.
                this.pSettings = moduleSettings.GetPortalSettings(portalSettings.PortalId);
                this.settings = moduleSettings.GetModuleSettings(this.pSettings, this.moduleId);

                string appPath = _context.Request.ApplicationPath + (_context.Request.ApplicationPath.Length == 1 ? string.Empty : "/");
                string culture = string.Empty;                
                string langPath = appPath + "DesktopModules/LanraVexNews/df/lang/portal-";
                bool cultureFound = false;

                if (_context.Request["culture"] != null)
                {
                    // Accepted only when it equals the name of a specific culture, e.g. "de-DE"; a
                    // neutral name such as "de" matches nothing and falls through to the portal
                    // default.
                    if (System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures).Any(cultureInfo => cultureInfo.Name == _context.Request["culture"].ToString()))
                    {
                        culture = _context.Request["culture"].ToString();
                        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
                        // The resource file falls back to the portal's default language;
                        // cultureFound is set even if neither file exists, leaving resFile empty
                        // for GetResxFile.
                        if (System.IO.File.Exists(Globals.ApplicationMapPath + "\\DesktopModules\\LanraVexNews\\df\\lang\\portal-." + culture + ".resx"))
                        {
                            resFile = langPath + "." + culture + ".resx";
                        }
                        else if (System.IO.File.Exists(Globals.ApplicationMapPath + "\\DesktopModules\\LanraVexNews\\df\\lang\\portal-." + this.portalSettings.DefaultLanguage + ".resx"))
                        {
                            resFile = langPath + "." + this.portalSettings.DefaultLanguage + ".resx";
                        }
                        cultureFound = true;
                    }
                }

                if (!cultureFound)
                {
                    // Without a usable culture parameter the thread culture follows the portal
                    // default language.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(this.portalSettings.DefaultLanguage);
                    if (System.IO.File.Exists(Globals.ApplicationMapPath + "\\DesktopModules\\LanraVexNews\\df\\lang\\portal-." + this.portalSettings.DefaultLanguage + ".resx"))
                    {
                        resFile = langPath + "." + this.portalSettings.DefaultLanguage + ".resx";
                    }
                }

                // GetResxFile receives both the chosen file and the module's custom resource
                // folder and returns the path used from here on.
                resFile = LocalizationHelper.GetResxFile(resFile, this.settings.CustomResxFolder);

                Boolean.TryParse(context.Request["OpenArticleDetailsInModal"], out isDetailsPageComments);

                // Runs only after settings, culture and the list/details flag are set, since the
                // action methods read all of them.
                this.ParseCommand(command);
            }
            else
            {
                this.outputString = "/* JSON */ {\"success\": false,\"message\": \"LanraVexNews say: Invalid parameters!\" }";
            }
            
            // Always sent as UTF-8 application/json, including the plain-text error messages.
            _context.Response.ContentType = "application/json";
            _context.Response.ContentEncoding = Encoding.UTF8;
            _context.Response.Write(outputString);
        }

    }
}
