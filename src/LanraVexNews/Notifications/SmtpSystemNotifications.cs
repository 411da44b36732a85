/*
 * Builds HTML notification emails about a news article, event or comment and sends them through
 * the DotNetNuke mail service using the host SMTP settings. The constructor stores the portal, the
 * news portal and module settings, the article, the notification type and optional subject, reject
 * text and workflow state, then works out which tab and module the article links should point to.
 * SendMail picks one sender by notification type. That sender checks the article, loads the
 * recipient list once into a cache, expands the subject and body templates through token
 * replacement, wraps the body in an HTML page and mails each recipient separately. Errors while
 * building the domain link or sending are logged, not thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Services.Mail;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;
using SettingsController = EvriRen.Modules.LanraVexNews.SettingsController;

namespace EvriRen.Modules.LanraVexNews.Notifications
{
    /// <summary>
    /// One instance serves one notification type for one article: recipients, detail link ids and
    /// overrides are fixed in the constructor or on first use.
    /// </summary>
    public sealed class SmtpSystemNotifications
    {
        /// <summary>
        /// Resource file names, joined together when the comment senders look up the resx path for
        /// comment token text.
        /// </summary>
        private string ourResx;
        private string commonResx;
        /// <summary>
        /// The DotNetNuke portal settings (lowercase name). They supply the portal id, the alias,
        /// the default email and the logger context; don't confuse them with the news
        /// PortalSettings field below.
        /// </summary>
        private readonly PortalSettings portalSettings;
        private readonly Article article;
        /// <summary>
        /// News module settings for the whole portal, named PortalSettings. They hold the
        /// notification subjects, templates, sender defaults, reply-to address and the detail page
        /// location.
        /// </summary>
        private readonly SettingsController.NewsPortalSettings PortalSettings;
        private readonly SettingsController.NewsModuleSettings ModuleSettings;
        /// <summary>
        /// Decides which sender SendMail runs and which query the recipient lookup uses.
        /// </summary>
        private readonly NotificationType notificationType;

        /// <summary>
        /// Tab and module that article links in the emails point to. LoadDetailsUrlSettings fills
        /// them from settings or falls back to the package ids.
        /// </summary>
        private int detailModuleId;
        private int detailTabId;
        /// <summary>
        /// Module and tab passed to the constructor; they are used as the link target when no other
        /// valid one is set.
        /// </summary>
        private int packageModuleId;
        private int packageTabId;

        /// <summary>
        /// Stays null until the first read of eMailDestinationsCache. It can also stay null after a
        /// lookup that finds no one.
        /// </summary>
        private List<string> _eMailDestinationsCache;
        /// <summary>
        /// Loads the recipient addresses on first read and then reuses them. Rejections go to the
        /// article's author. Approval requests in a restricted Approve or UserDefind workflow state
        /// go to the state's approvers. Every other case uses the general notification query. A
        /// null result is not cached, so the next read runs the lookup again.
        /// </summary>
        private List<string> eMailDestinationsCache
        {
            get
            {
                if (_eMailDestinationsCache != null)
                    return _eMailDestinationsCache;

                // The author id goes to the queries only for new comments, when the portal setting
                // that asks to confirm comment approval with the author is on, and when the
                // article has an author. Otherwise it stays null.
                int? articleAuthorUserId = null;
                if (PortalSettings.ArticleAuthorCommentApproveConfirm &&
                    notificationType == NotificationType.NewComment &&
                    article.UserID != null)
                    articleAuthorUserId = article.UserID != null ? article.UserID.Value : -1;

                // The author is looked up by article.UserID.Value, so this branch expects the
                // article to have an author id. A deleted or unknown user leaves the cache null,
                // and CheckHasDestination then returns false.
                if (notificationType == NotificationType.RejectArticle)
                {
                    // Note: this reads article.UserID.Value without a null check, so it throws if
                    // the article has no author id.
                    var articleAuthorInfo = new UserController().GetUser(portalSettings.PortalId, article.UserID.Value);
                    if (articleAuthorInfo != null && articleAuthorInfo.UserID > 0 && !articleAuthorInfo.IsDeleted)
                    {
                        _eMailDestinationsCache = new List<string>();
                        _eMailDestinationsCache.Add(articleAuthorInfo.Email);
                    }
                }
                else if (notificationType == NotificationType.RequestForApproveArticle && workflowStateViewMeta != null &&
                    !workflowStateViewMeta.AllUserEdit && (workflowStateViewMeta.WorkflowStateType == Workflows.WorkflowStateType.Approve ||
                    workflowStateViewMeta.WorkflowStateType == Workflows.WorkflowStateType.UserDefind))
                {
                    // Approval request branch: used when a workflow state is given, it does not
                    // let all users edit, and its type is Approve or UserDefind. The state id and
                    // the administrator role id select who must approve.
                    _eMailDestinationsCache = NotificationDB.GetWorkflowStateApproveNotificationDestinationEmails(
                        portalSettings.PortalId,
                        notificationType,
                        article.ArticleID,
                        articleAuthorUserId,
                        workflowStateViewMeta.StateId,
                        portalSettings.AdministratorRoleId);
                }
                else
                {
                    // Fallback query for every other notification type, and also for approval
                    // requests that have no workflow state or an open one.
                    _eMailDestinationsCache = NotificationDB.GetNotificationDestinationEmails(
                        portalSettings.PortalId,
                        notificationType,
                        article.ArticleID,
                        articleAuthorUserId);
                }

                // Can return null (rejection with no valid author, or a query that returned null).
                // Callers go through CheckHasDestination first.
                return _eMailDestinationsCache;
            }
        }
        /// <summary>
        /// Optional subject and body that replace the defaults for rejections. The body override
        /// also fills the [FreeMailBodyMessage] token in every template.
        /// </summary>
        private string mailSubjectOverrride, mailBodyOveride;
        /// <summary>
        /// Workflow state of the article. It is only read when choosing recipients for approval
        /// requests.
        /// </summary>
        private EvriRen.Modules.LanraVexNews.Workflows.WorkflowStateViewMeta workflowStateViewMeta;
        /// <summary>
        /// When true, LoadDetailsUrlSettings ignores the configured detail page and links to the
        /// package module and tab.
        /// </summary>
        private bool ArticleApproval = false;

        /// <summary>
        /// Lazy cache for the UserInfo property.
        /// </summary>
        private UserInfo _userInfo;

        /// <summary>
        /// Stores all inputs, then resolves the link target. Empty or null subject and reject
        /// strings leave the overrides null, so the defaults apply.
        /// </summary>
        public SmtpSystemNotifications(PortalSettings portalSettings, SettingsController.NewsPortalSettings newsPortalSettings,
            SettingsController.NewsModuleSettings newsModuleSettings, Article article, NotificationType notificationType, int moduleId, int tabId,
            string mailSubject = null, string rejectMessage = null, bool isApproveRequired = false,
            EvriRen.Modules.LanraVexNews.Workflows.WorkflowStateViewMeta workflowStateViewMeta = null)
        {
            this.ourResx = "ned_news_notifications";
            this.commonResx = "ned_news_common";

            this.packageModuleId = moduleId;
            this.packageTabId = tabId;
            this.portalSettings = portalSettings;
            this.PortalSettings = newsPortalSettings;
            this.ModuleSettings = newsModuleSettings;
            this.article = article;
            this.workflowStateViewMeta = workflowStateViewMeta;
            this.notificationType = notificationType;
            // This must be set before LoadDetailsUrlSettings runs, because that method reads it to
            // decide whether to fall back to the package ids.
            ArticleApproval = isApproveRequired;

            if (!string.IsNullOrEmpty(mailSubject))
                this.mailSubjectOverrride = mailSubject;

            if (!string.IsNullOrEmpty(rejectMessage))
                this.mailBodyOveride = rejectMessage;

            // Runs last, after the news settings, ArticleApproval and the package ids are all
            // assigned.
            LoadDetailsUrlSettings();
        }

        /// <summary>
        /// Parses EventPostWhereToOpen as "tabId;moduleId". For example, "53;412" gives detailTabId
        /// 53 and detailModuleId 412. Any other number of parts, or a part that fails to parse,
        /// leaves the id at 0, which then triggers the fallback.
        /// </summary>
        private void LoadDetailsUrlSettings()
        {
            //load details module id and tab id
            if (!string.IsNullOrEmpty(PortalSettings.EventPostWhereToOpen))
            {
                // Splits on ';'. A value such as "53" alone yields one part and is ignored.
                string[] settings = PortalSettings.EventPostWhereToOpen.Split(Convert.ToChar(";"));
                //first comes tabId, second comes moduleId
                if (settings.Length == 2)
                {
                    // TryParse writes 0 on failure, which the zero check below catches.
                    int.TryParse(settings[0], out detailTabId);
                    int.TryParse(settings[1], out detailModuleId);
                }
            }
            //if it is not specified where to open, or the article is being approved
            if (ArticleApproval || detailModuleId == 0 || detailTabId == 0)
            {
                // Fallback for approval mails or an incomplete setting. For example, "abc;412"
                // leaves detailTabId at 0, so both ids become the package ones.
                detailModuleId = packageModuleId;
                detailTabId = packageTabId;
            }
        }
        /// <summary>
        /// Every sender returns without sending unless the article exists and has a positive id.
        /// </summary>
        private bool HasArticle
        {
            get
            {
                return article != null && article.ArticleID > 0;
            }
        }
        /// <summary>
        /// Always -1. It is passed to the article HTML generator and used by UserInfo.
        /// </summary>
        private int UserId
        {
            get
            {
                return -1;
            }
        }
        /// <summary>
        /// Fetches the user for UserId on first access and caches it. A null result is fetched
        /// again on each access.
        /// </summary>
        private UserInfo UserInfo
        {
            get
            {
                if (_userInfo != null) return _userInfo;
                _userInfo = UserController.GetUserById(portalSettings.PortalId, UserId);
                return _userInfo;
            }
        }
        /// <summary>
        /// Expands tokens in a subject or body template. The portal tokens are replaced first, then
        /// ArticleDetailsTokens.GenerateArticleHtml fills the article tokens and builds links to
        /// detailTabId and detailModuleId.
        /// </summary>
        private string GenerateArticleDetails(string body)
        {
            // Both token helpers take the text by ref and replace the string in place.
            Tokens.TokenReplace.ReplacePortalLogoToken(ref body, portalSettings);

            Tokens.TokenReplace.ReplacePortalNameToken(ref body, portalSettings);
            // A null portal email makes String.Replace remove the token.
            body = body.Replace("[Portal:DefaultEmail]", portalSettings.Email);
            // With no reject message the override is null, and the token is removed rather than
            // left in the mail.
            body = body.Replace("[FreeMailBodyMessage]", mailBodyOveride);

            try
            {
                if (body.Contains("[DomainUrl]"))
                    body = body.Replace("[DomainUrl]", new UriBuilder(System.Web.HttpContext.Current.Request.Url.Scheme, portalSettings.DefaultPortalAlias).Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                // If there is no current request, or the URL cannot be built, the error is logged,
                // the token stays, and expansion goes on.
                DataAccess.LogException(ex, "SmtpSystemNotifications.GenerateArticleDetails()", 1, portalSettings);
            }
            // The news portal settings object is passed in two argument positions.
            return ArticleDetailsTokens.GenerateArticleHtml(portalSettings, PortalSettings, PortalSettings, body, article, article.RecurringID,
                detailModuleId, detailTabId, null, UserId);
        }
        /// <summary>
        /// Builds the From header. If both name and address are set, it returns "Name
        /// &lt;address&gt;". If neither is set, it uses the portal name with the host email. If
        /// only one is set, it returns that value alone, so a name with no address gives a bare
        /// name.
        /// </summary>
        private string GetDefaultMailFrom()
        {
            if (!string.IsNullOrEmpty(PortalSettings.NotificationDefaultFromName) &&
                !string.IsNullOrEmpty(PortalSettings.NotificationDefaultFromMail))
            {
                return PortalSettings.NotificationDefaultFromName + " <" + PortalSettings.NotificationDefaultFromMail + ">";
            }
            else if (string.IsNullOrEmpty(PortalSettings.NotificationDefaultFromName) &&
                string.IsNullOrEmpty(PortalSettings.NotificationDefaultFromMail))
            {
                // Host email comes from the DotNetNuke host settings. It is used only when the
                // module has no sender configured.
                return portalSettings.PortalName + " <" + Host.HostEmail + ">";
            }
            else
            {
                // Exactly one of the two is set here, because both the all-set and the none-set
                // cases were handled above.
                if (string.IsNullOrEmpty(PortalSettings.NotificationDefaultFromName))
                {
                    return PortalSettings.NotificationDefaultFromMail;
                }
                else
                {
                    return PortalSettings.NotificationDefaultFromName;
                }
            }
        }
        /// <summary>
        /// Runs the sender for the constructor's notification type. The comment argument is only
        /// used by the two comment types. Types not listed here send nothing.
        /// </summary>
        public void SendMail(Comments.Comment comment)
        {
            switch (notificationType)
            {
                case NotificationType.NewArticle:
                    Send_NotificationType_NewArticle();
                    break;
                case NotificationType.NewEvent:
                    Send_NotificationType_NewEvent();
                    break;
                case NotificationType.EditArticle:
                    Send_NotificationType_EditArticle();
                    break;
                case NotificationType.RequestForApproveArticle:
                    Send_NotificationType_RequestForApproveArticle();
                    break;
                case NotificationType.NewComment:
                    Send_NotificationType_NewComment(comment);
                    break;
                case NotificationType.RequestForApproveComment:
                    Send_NotificationType_RequestForApproveComment(comment);
                    break;
                case NotificationType.RejectArticle:
                    Send_NotificationType_RejectArticle();
                    break;
            }
        }

        /// <summary>
        /// Same as SendMail(null). For comment types the senders then use an empty Comment.
        /// </summary>
        public void SendMail()
        {
            SendMail(null);
        }

        /// <summary>
        /// Reading eMailDestinationsCache here runs the recipient lookup if it has not run yet.
        /// Null and empty lists both mean there is no one to mail.
        /// </summary>
        public bool CheckHasDestination()
        {
            //any valid notification destinations found?
            if (this.eMailDestinationsCache == null || this.eMailDestinationsCache.Count <= 0)
            {
                return false;
            }

            return true;
        }

        #region "Send this type of notification"

        /// <summary>
        /// Each sender follows the same steps: guard, subject, body, sender address, HTML wrapper,
        /// then one SendMail call per recipient.
        /// </summary>
        private void Send_NotificationType_NewArticle()
        {
            if (!HasArticle)
                return;

            // The recipient check comes after the article check, so no database lookup happens for
            // a missing article.
            if (!CheckHasDestination())
            {
                return;
            }

            string mailSubject;
            // An empty template falls back to plain text with the raw title. A configured template
            // goes through token expansion.
            if (string.IsNullOrEmpty(PortalSettings.NotificationSubjectNewArticle))
                mailSubject = "New article has been posted: " + article.Title;
            else
                mailSubject = GenerateArticleDetails(PortalSettings.NotificationSubjectNewArticle);


            string mailBody;
            // Templates are stored HTML-encoded. They are decoded before the tokens are replaced,
            // so the mail contains real markup.
            var mailBody1 = HttpUtility.HtmlDecode(PortalSettings.NotificationTemplateNewArticle);
            if (string.IsNullOrEmpty(mailBody1))
                mailBody = "New article has been posted: " + article.Title;
            else
                mailBody = GenerateArticleDetails(mailBody1);

            string mailFrom = GetDefaultMailFrom();

            // Only '<' in the title is escaped for the <title> element. The body is inserted
            // unchanged.
            string messageBody = "<html>" +
                "<head>" + "<title>" + article.Title.Replace("<", "&lt;") + "</title>" + "</head>" +
                "<body>" + mailBody +
                "</body>" + "</html>";
            // The try wraps the whole loop, so an exception from one recipient stops the mails to
            // the rest. It is logged, not rethrown.
            try
            {
                // Each recipient gets a separate message: no CC or BCC, no attachments, UTF-8
                // HTML, reply-to from the news settings and SMTP values from the host settings.
                foreach (var item in eMailDestinationsCache)
                    DotNetNuke.Services.Mail.Mail.SendMail(mailFrom, item, "", "", PortalSettings.DefaultReplyTo, MailPriority.Normal, mailSubject, MailFormat.Html, Encoding.UTF8, messageBody, new string[0],
                        Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SmtpSystemNotifications.Send_NotificationType_NewArticle()", 1, portalSettings);
            }
        }

        /// <summary>
        /// Same steps as the new-article sender, but with the event subject and template and an
        /// event default text.
        /// </summary>
        private void Send_NotificationType_NewEvent()
        {
            if (!HasArticle)
                return;

            if (!CheckHasDestination())
            {
                return;
            }

            string mailSubject;
            if (string.IsNullOrEmpty(PortalSettings.NotificationSubjectNewEvent))
                mailSubject = "New Event has been posted: " + article.Title;
            else
                mailSubject = GenerateArticleDetails(PortalSettings.NotificationSubjectNewEvent);


            string mailBody;
            var mailBody1 = HttpUtility.HtmlDecode(PortalSettings.NotificationTemplateNewEvent);

            if (string.IsNullOrEmpty(mailBody1))
                mailBody = "New Event has been posted: " + article.Title;
            else
                mailBody = GenerateArticleDetails(mailBody1);

            string mailFrom = GetDefaultMailFrom();

            string messageBody = "<html>" +
                "<head>" + "<title>" + article.Title.Replace("<", "&lt;") + "</title>" + "</head>" +
                "<body>" + mailBody +
                "</body>" + "</html>";
            try
            {
                foreach (var item in eMailDestinationsCache)
                    DotNetNuke.Services.Mail.Mail.SendMail(mailFrom, item, "", "", PortalSettings.DefaultReplyTo, MailPriority.Normal, mailSubject, MailFormat.Html, Encoding.UTF8, messageBody, new string[0],
                        Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SmtpSystemNotifications.Send_NotificationType_NewEvent()", 1, portalSettings);
            }
        }

        /// <summary>
        /// Same steps, with the edit subject and template. Errors are logged under the NewEvent
        /// source name.
        /// </summary>
        private void Send_NotificationType_EditArticle()
        {
            if (!HasArticle)
                return;

            if (!CheckHasDestination())
            {
                return;
            }

            string mailSubject;
            if (string.IsNullOrEmpty(PortalSettings.NotificationSubjectEditArticle))
                mailSubject = "Article has been edited: " + article.Title;
            else
                mailSubject = GenerateArticleDetails(PortalSettings.NotificationSubjectEditArticle);

            string mailBody;
            var mailBody1 = HttpUtility.HtmlDecode(PortalSettings.NotificationTemplateEditArticle);
            if (string.IsNullOrEmpty(mailBody1))
                mailBody = "Article has been edited: " + article.Title;
            else
                mailBody = GenerateArticleDetails(mailBody1);

            string mailFrom = GetDefaultMailFrom();

            string messageBody = "<html>" +
                "<head>" + "<title>" + article.Title.Replace("<", "&lt;") + "</title>" + "</head>" +
                "<body>" + mailBody +
                "</body>" + "</html>";

            try
            {
                foreach (var item in eMailDestinationsCache)
                    DotNetNuke.Services.Mail.Mail.SendMail(mailFrom, item, "", "", PortalSettings.DefaultReplyTo, MailPriority.Normal, mailSubject, MailFormat.Html, Encoding.UTF8, messageBody, new string[0],
                        Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SmtpSystemNotifications.Send_NotificationType_NewEvent()", 1, portalSettings);
            }
        }

        /// <summary>
        /// Recipients come from the workflow approval query when the state qualifies, as decided in
        /// eMailDestinationsCache.
        /// </summary>
        private void Send_NotificationType_RequestForApproveArticle()
        {
            if (!HasArticle)
                return;

            if (!CheckHasDestination())
            {
                return;
            }

            string mailSubject;
            if (string.IsNullOrEmpty(PortalSettings.NotificationSubjectRequestForApproveArticle))
                mailSubject = "Please approve article: " + article.Title;
            else
                mailSubject = GenerateArticleDetails(PortalSettings.NotificationSubjectRequestForApproveArticle);


            string mailBody;
            var mailBody1 =
                HttpUtility.HtmlDecode(PortalSettings.NotificationTemplateRequestForApproveArticle);


            if (string.IsNullOrEmpty(mailBody1))
                mailBody = "Please approve article: " + article.Title;
            else
                mailBody = GenerateArticleDetails(mailBody1);
            string mailFrom = GetDefaultMailFrom();

            string messageBody = "<html>" +
                "<head>" + "<title>" + article.Title.Replace("<", "&lt;") + "</title>" + "</head>" +
                "<body>" + mailBody +
                "</body>" + "</html>";

            try
            {
                foreach (var item in eMailDestinationsCache)
                    DotNetNuke.Services.Mail.Mail.SendMail(mailFrom, item, "", "", PortalSettings.DefaultReplyTo, MailPriority.Normal, mailSubject, MailFormat.Html, Encoding.UTF8, messageBody, new string[0],
                        Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SmtpSystemNotifications.Send_NotificationType_RequestForApproveArticle()", 1, portalSettings);
            }
        }
        /// <summary>
        /// For comments, the comment tokens are replaced first, then the text goes through
        /// GenerateArticleDetails for the portal and article tokens.
        /// </summary>
        private void Send_NotificationType_NewComment(Comments.Comment comment)
        {
            if (!HasArticle)
                return;

            if (!CheckHasDestination())
            {
                return;
            }
            // A missing comment is replaced by an empty Comment, so the comment tokens still have
            // an object to read from.
            if (comment == null)
                comment = new Comments.Comment();

            // The resx path is resolved from the joined resource names and the module's custom
            // resx folder. The comment token replacement uses it for localized text.
            string resxFileSystemPath = FrameworkHelpers.LocalizationHelper.GetResxFile(ourResx + commonResx, ModuleSettings.CustomResxFolder);

            string mailSubject;
            if (string.IsNullOrEmpty(PortalSettings.NotificationSubjectNewComment))
                mailSubject = "New comment posted on news: " + article.Title;
            else
            {
                // The comment pass must run before the article pass. Swapping them would hand the
                // article generator text that still contains comment tokens.
                mailSubject = Tokens.TokenReplace.Comment(portalSettings, ModuleSettings, comment, PortalSettings.NotificationSubjectNewComment, resxFileSystemPath);
                mailSubject = GenerateArticleDetails(mailSubject);
            }


            string mailBody;
            var mailBody1 = HttpUtility.HtmlDecode(PortalSettings.NotificationTemplateNewComment);
            if (string.IsNullOrEmpty(mailBody1))
                mailBody = "New comment posted on news: " + article.Title;
            else
            {
                // The body is decoded first, then goes through the same two passes as the subject.
                mailBody = Tokens.TokenReplace.Comment(portalSettings, ModuleSettings, comment, mailBody1, resxFileSystemPath);
                mailBody = GenerateArticleDetails(mailBody);
            }


            string mailFrom = GetDefaultMailFrom();

            string messageBody = "<html>" +
                "<head>" + "<title>" + article.Title.Replace("<", "&lt;") + "</title>" + "</head>" +
                "<body>" + mailBody +
                "</body>" + "</html>";

            try
            {
                foreach (var item in eMailDestinationsCache)
                    DotNetNuke.Services.Mail.Mail.SendMail(mailFrom, item, "", "", PortalSettings.DefaultReplyTo, MailPriority.Normal, mailSubject, MailFormat.Html, Encoding.UTF8, messageBody, new string[0],
                        Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SmtpSystemNotifications.Send_NotificationType_NewComment()", 1, portalSettings);
            }
        }

        /// <summary>
        /// Same two-pass expansion as new comments, with the comment-approval subject and template.
        /// </summary>
        private void Send_NotificationType_RequestForApproveComment(Comments.Comment comment)
        {
            if (!HasArticle)
                return;

            if (!CheckHasDestination())
            {
                return;
            }

            if (comment == null)
                comment = new Comments.Comment();

            string resxFileSystemPath = FrameworkHelpers.LocalizationHelper.GetResxFile(ourResx + commonResx, ModuleSettings.CustomResxFolder);

            string mailSubject;
            if (string.IsNullOrEmpty(PortalSettings.NotificationSubjectRequestForApproveComment))
                mailSubject = "Please approve comment of news: " + article.Title;
            else
            {
                mailSubject = Tokens.TokenReplace.Comment(portalSettings, ModuleSettings, comment, PortalSettings.NotificationSubjectRequestForApproveComment, resxFileSystemPath);
                mailSubject = GenerateArticleDetails(mailSubject);
            }


            string mailBody;
            var mailBody1 = HttpUtility.HtmlDecode(PortalSettings.NotificationTemplateRequestForApproveComment);
            if (string.IsNullOrEmpty(mailBody1))
                mailBody = "Please approve comment of news: " + article.Title;
            else
            {
                mailBody = Tokens.TokenReplace.Comment(portalSettings, ModuleSettings, comment, mailBody1, resxFileSystemPath);
                mailBody = GenerateArticleDetails(mailBody);
            }


            string mailFrom = GetDefaultMailFrom();

            string messageBody = "<html>" +
                "<head>" + "<title>" + article.Title.Replace("<", "&lt;") + "</title>" + "</head>" +
                "<body>" + mailBody +
                "</body>" + "</html>";

            try
            {
                foreach (var item in eMailDestinationsCache)
                    DotNetNuke.Services.Mail.Mail.SendMail(mailFrom, item, "", "", PortalSettings.DefaultReplyTo, MailPriority.Normal, mailSubject, MailFormat.Html, Encoding.UTF8, messageBody, new string[0],
                        Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SmtpSystemNotifications.Send_NotificationType_RequestForApproveComment()", 1, portalSettings);
            }
        }

        /// <summary>
        /// The subject and body are not read from templates. The defaults can be replaced by the
        /// constructor's subject and reject-message overrides.
        /// </summary>
        private void Send_NotificationType_RejectArticle()
        {
            if (!HasArticle)
                return;

            if (!CheckHasDestination())
            {
                return;
            }

            // The override replaces the whole subject, and no tokens in it are expanded.
            string mailSubject = "Article has been rejected: " + article.Title;
            if (!string.IsNullOrEmpty(mailSubjectOverrride))
                mailSubject = mailSubjectOverrride;

            // The title goes into the default body unescaped.
            string mailBody = "<p>Article \"" + article.Title + "\" has been rejected.</p>";

            if (!string.IsNullOrEmpty(mailBodyOveride))
                mailBody = mailBodyOveride;
            // This expansion runs whether or not the body was overridden, so a reject message can
            // itself contain portal and article tokens.
            mailBody = GenerateArticleDetails(mailBody);

            string mailFrom = GetDefaultMailFrom();

            string messageBody = "<html>" +
                "<head>" + "<title>" + article.Title.Replace("<", "&lt;") + "</title>" + "</head>" +
                "<body>" + mailBody +
                "</body>" + "</html>";

            try
            {
                foreach (var item in eMailDestinationsCache)
                    DotNetNuke.Services.Mail.Mail.SendMail(mailFrom, item, "", "", PortalSettings.DefaultReplyTo, MailPriority.Normal, mailSubject, MailFormat.Html, Encoding.UTF8, messageBody, new string[0],
                        Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SmtpSystemNotifications.Send_NotificationType_NewEvent()", 1, portalSettings);
            }
        }
        /// <summary>
        /// Uses its parameters for the new-comment templates, the default title text and the
        /// reply-to address. The guards, the recipients, the token expansion and the sender address
        /// still come from the instance fields set in the constructor. Errors are logged under the
        /// NewComment source name.
        /// </summary>
        public void SendCommentHasBeenApprovedToArticleAuthor(PortalSettings portalSettings, SettingsController.NewsPortalSettings newsPortalSettings, Article article)
        {
            // This checks the instance's article, not the article parameter.
            if (!HasArticle)
                return;

            if (!CheckHasDestination())
            {
                return;
            }

            string mailSubject;
            // Templates are expanded without any comment token pass, so comment tokens reach
            // GenerateArticleDetails unreplaced.
            if (string.IsNullOrEmpty(newsPortalSettings.NotificationSubjectNewComment))
                mailSubject = "New comment posted on news: " + article.Title;
            else
                mailSubject = GenerateArticleDetails(newsPortalSettings.NotificationSubjectNewComment);


            string mailBody;
            var mailBody1 = HttpUtility.HtmlDecode(newsPortalSettings.NotificationTemplateNewComment);
            if (string.IsNullOrEmpty(mailBody1))
                mailBody = "New comment posted on news: " + article.Title;
            else
                mailBody = GenerateArticleDetails(mailBody1);


            string mailFrom = GetDefaultMailFrom();

            string messageBody = "<html>" +
                "<head>" + "<title>" + article.Title.Replace("<", "&lt;") + "</title>" + "</head>" +
                "<body>" + mailBody +
                "</body>" + "</html>";

            try
            {
                // The reply-to address comes from the newsPortalSettings parameter, not from the
                // instance's news settings.
                foreach (var item in eMailDestinationsCache)
                    DotNetNuke.Services.Mail.Mail.SendMail(mailFrom, item, "", "", newsPortalSettings.DefaultReplyTo, MailPriority.Normal, mailSubject, MailFormat.Html, Encoding.UTF8, messageBody, new string[0],
                        Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SmtpSystemNotifications.Send_NotificationType_NewComment()", 1, portalSettings);
            }
        }
        #endregion
    }
}
