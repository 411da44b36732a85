/*
 * Turns article and comment events into DNN social notifications, SMTP mails and social-network
 * posts. PostNotifications and SendNotificationAfterArticleIsPublished pick a notification type
 * from the article's Active and Approved flags and the editing context. They then deliver it
 * through the DNN API, through SMTP, or both, as the portal's NotificationProvider setting says.
 * The private builders fill a localized resource template by replacing bracketed tokens such as
 * [articletitle] and [articlelink], with links from GetUrl and image URLs resolved against the
 * current request. Approval and comment notices go to one user looked up by ID, while the
 * type-based senders leave the choice of recipients to DnnApiSystemNotifications.
 * AutoPostOnSocialNetworks works through the pending social posts stored for an article and clears
 * them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web;
using System.Data;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Social.Notifications;
using EvriRen.Modules.LanraVexNews;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Common.Utilities;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexNews.ApiIntegration;
using System.Net.Mail;
using Facebook;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using TweetSharp;
using static EvriRen.Modules.LanraVexNews.SettingsController;
using static EvriRen.Modules.LanraVexNews.PermissionsController;
using EvriRen.Modules.LanraVexNews.Workflows;

namespace EvriRen.Modules.LanraVexNews.Notifications
{
    /// <summary>
    /// All members are static and the class declares no fields, so each call works only on its
    /// arguments and on the DNN and data services it calls; nothing carries over from one call to
    /// the next.
    /// </summary>
    public sealed class EdsNotifications
    {
        /// <summary>
        /// Picks one notification kind from three inputs: Active, isArticleEditMode and Approved,
        /// plus articlePublished and previouslyPublished when editing an approved article.
        /// Unapproved articles always produce a request for approval. Approved articles produce an
        /// edit notice only when both publish flags are true, and otherwise a new-article or
        /// new-event notice. In edit mode with an approved article, a workflow other than
        /// DirectPublish or ContentStaging also triggers the approval confirm or reject notice to
        /// the author. The provider checks are separate ifs, so Both sends through the DNN API
        /// first and then by mail.
        /// </summary>
        public static void PostNotifications(Page page, PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo, NewsPortalSettings newsPortalSettings, NewsModuleSettings newsModuleSettings, Article article, string sharedResxFile, bool isArticleEditMode, bool useFriendlyUrls, int whereToOpenTabId, int whereToOpenModuleId, string socialParams, WorkflowStateViewMeta workflowStateViewMeta, Permissions permissions, bool articlePublished = false, string rejectMessage = null, Workflow workflow = null, bool previouslyPublished = false)
        {
            // An inactive article produces nothing at all here, whatever its approval state, the
            // edit flag or the workflow.
            if (article.Active) //send DNN notification for active articles only
            {
                // Edit mode is the only route that can send the EditArticle notice or call
                // SendNotificationAfterArticleApproveToggle; outside edit mode only the approval
                // request or the new-article notice can be sent.
                if (isArticleEditMode)
                {
                    // Only an explicit false enters this branch; every other value of Approved
                    // falls through to the else branch below and is treated as approved.
                    if (article.Approved == false) //article editing but not approving - request the approval if needed
                    {
                        // A NotificationProvider that is neither DnnApi, Smtp nor Both matches
                        // none of the provider checks in this method, so no notification of any
                        // kind is sent.
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.DnnApi || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            // Within this method the workflow state meta is passed only to the
                            // request-for-approval notifiers; the edit and new-article notifiers
                            // are built without it.
                            var systemNotificationsDnnApi = new DnnApiSystemNotifications(portalSettings, NotificationType.RequestForApproveArticle, article.ArticleID,
                                workflowStateViewMeta);
                            // CheckHasDestination gates the whole build: with no recipients, the
                            // template, the article link and the image URL are never computed,
                            // which also skips the event-data lookup that GetUrl performs.
                            if (systemNotificationsDnnApi.CheckHasDestination())
                            {
                                // The builder reads only the article already in memory, so unsaved
                                // changes to title, summary or text show up in the notice exactly
                                // as they are.
                                systemNotificationsDnnApi.SendNotification(GetRequestForApproveNotification(page, portalSettings, userInfo, article, whereToOpenTabId,
                                                                            whereToOpenModuleId,
                                                                            sharedResxFile, socialParams, useFriendlyUrls)); 
                            }
                        }
                        // The SMTP check runs independently of the DNN API check above, so with
                        // Both an exception thrown by the DNN API send would stop the mail from
                        // being sent.
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.Smtp || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            // SMTP Notification is Here
                            var systemNotificationsSmtp = new SmtpSystemNotifications(portalSettings, newsPortalSettings, newsModuleSettings, article,
                                NotificationType.RequestForApproveArticle, whereToOpenModuleId, whereToOpenTabId,
                                null, rejectMessage: rejectMessage, isApproveRequired: true, workflowStateViewMeta: workflowStateViewMeta);
                            // Within PostNotifications, rejectMessage is forwarded to the mailer
                            // only on this path; the edit path passes null explicitly and the
                            // new-article paths leave it at its default.
                            systemNotificationsSmtp.SendMail();
                        }

                    }
                    else
                    {
                        // Both flags must be true for the edit notice. An approved article that
                        // has just been published for the first time, or that is not flagged as
                        // published, is announced as new in the else branch instead.
                        if (articlePublished && previouslyPublished) //if the article has been approved and we have permissions to publish it
                        {
                            if (newsPortalSettings.NotificationProvider == NotificationProvider.DnnApi || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                            {
                                // The edit notice is built inline below rather than through a
                                // helper; it follows the same token scheme as
                                // GetRequestForApproveNotification but uses the Edit resource
                                // keys.
                                var systemNotificationsDnnApi = new DnnApiSystemNotifications(portalSettings, NotificationType.EditArticle, article.ArticleID);
                                if (systemNotificationsDnnApi.CheckHasDestination())
                                {
                                    var articleNotification = new DotNetNuke.Services.Social.Notifications.Notification();
                                    // Every notification built in this class uses this same type
                                    // ID, so the notice kind is carried by the subject, the body
                                    // and the Context string rather than by the type.
                                    articleNotification.NotificationTypeID = 5;
                                    articleNotification.IncludeDismissAction = true;
                                    // The subject takes the title unencoded while the body
                                    // HTML-encodes it, so markup in a title shows as literal text
                                    // in the body. EventArticle picks the event or the news
                                    // variant of each resource key.
                                    articleNotification.Subject = Localization.GetString(article.EventArticle ? "ArticleEditEventSubject" : "ArticleEditNewsSubject",
                                                                           sharedResxFile).Replace("[articletitle]",
                                                                                                     article.Title);
                                    // Tokens missing from the template are left alone by Replace,
                                    // so a template may use any subset of them. Summary and text
                                    // are HTML-decoded first so the script filter sees real tags.
                                    // A null replacement value, such as a null DisplayName,
                                    // removes its token.
                                    articleNotification.Body = Localization.GetString(article.EventArticle ? "ArticleEditEventMessage" : "ArticleEditNewsMessage",
                                                                           sharedResxFile)
                                                                           .Replace(
                                                                               "[articletitle]", HttpUtility.HtmlEncode(article.Title))
                                                                           .Replace("[articlelink]", GetUrl(portalSettings.PortalId,
                                                                                                        article,
                                                                                                        useFriendlyUrls,
                                                                                                        whereToOpenTabId,
                                                                                                        whereToOpenModuleId,
                                                                                                        socialParams))
                                                                           .Replace("[summary]",
                                                                                    FilterScripts(HttpUtility.HtmlDecode(
                                                                                        article.Summary)))
                                                                           .Replace("[requestingusername]",
                                                                                    userInfo.DisplayName)
                                                                           .Replace("[articleimageurl]",
                                                                                    GetAbsoluteUrlForArticleImage(page,
                                                                                                                  portalSettings,
                                                                                                                  article))
                                                                           .Replace("[articletext]",
                                                                                    FilterScripts(HttpUtility.HtmlDecode(
                                                                                        article.ArticleText)));
                                    // Sender ID and From both come from the user performing the
                                    // edit, not from the article's author.
                                    articleNotification.SenderUserID = userInfo.UserID;
                                    // For example, article 42 gives the context "WrittenBy42"; the
                                    // new-article and request-for-approval builders use the same
                                    // prefix, so these three notices share one context per
                                    // article.
                                    articleNotification.Context = "WrittenBy" +
                                                                  article.ArticleID.ToString();
                                    articleNotification.From = userInfo.DisplayName;
                                    systemNotificationsDnnApi.SendNotification(articleNotification);
                                }
                            }
                            // The edit mail is always flagged as requiring approval and carries no
                            // reject message, matching the explicit arguments.
                            if (newsPortalSettings.NotificationProvider == NotificationProvider.Smtp || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                            {
                                var systemNotificationsSmtp = new SmtpSystemNotifications(portalSettings, newsPortalSettings, newsModuleSettings, article,
                                    NotificationType.EditArticle, whereToOpenModuleId, whereToOpenTabId, rejectMessage: null, isApproveRequired: true);
                                systemNotificationsSmtp.SendMail();
                            }
                            // A null workflow skips the approval-toggle notice entirely;
                            // DirectPublish and ContentStaging workflows also skip it, while every
                            // other workflow type triggers it after the edit notice.
                            if (workflow != null && workflow.WorkflowType != Workflows.Workflowtype.DirectPublish && workflow.WorkflowType != Workflows.Workflowtype.ContentStaging)
                            {
                                // The toggle method reloads the article by ID, so it acts on the
                                // stored Approved state rather than on this in-memory article. The
                                // open-in tab and module IDs are passed as its tabId and moduleId
                                // and are used to build the author's link.
                                SendNotificationAfterArticleApproveToggle(page, portalSettings, userInfo, newsPortalSettings, newsModuleSettings, permissions, portalSettings.PortalId, whereToOpenTabId, whereToOpenModuleId, article.ArticleID, sharedResxFile, socialParams, useFriendlyUrls);
                            }

                        }
                        else
                        {
                            // Reached when the article is approved but the two publish flags are
                            // not both true, so the save is announced as a new article or event
                            // rather than an edit.
                            if (newsPortalSettings.NotificationProvider == NotificationProvider.DnnApi || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                            {
                                // EventArticle chooses between the NewEvent and NewArticle types,
                                // and the builder below makes the matching choice between the
                                // event and news resource keys.
                                var systemNotificationsDnnApi = new DnnApiSystemNotifications(portalSettings, article.EventArticle ? NotificationType.NewEvent : NotificationType.NewArticle,
                                    article.ArticleID);
                                if (systemNotificationsDnnApi.CheckHasDestination())
                                {
                                    systemNotificationsDnnApi.SendNotification(GetNewArticleSocialNotification(page, portalSettings, userInfo, article, whereToOpenTabId, whereToOpenModuleId, sharedResxFile, socialParams, useFriendlyUrls));
                                }
                            }
                            // As in the DNN branch, the mail type follows EventArticle, and
                            // approval is flagged as required.
                            if (newsPortalSettings.NotificationProvider == NotificationProvider.Smtp || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                            {
                                // SMTP Notification is Here
                                var systemNotificationsSmtp = new SmtpSystemNotifications(portalSettings, newsPortalSettings, newsModuleSettings, article,
                                    article.EventArticle ? NotificationType.NewEvent : NotificationType.NewArticle, whereToOpenModuleId, whereToOpenTabId, null,
                                    isApproveRequired: true);
                                systemNotificationsSmtp.SendMail();
                            }
                            // The same workflow rule as the edit branch applies: a non-null
                            // workflow other than DirectPublish or ContentStaging also sends the
                            // author the approval confirmation or rejection.
                            if (workflow != null && workflow.WorkflowType != Workflows.Workflowtype.DirectPublish && workflow.WorkflowType != Workflows.Workflowtype.ContentStaging)
                            {
                                SendNotificationAfterArticleApproveToggle(page, portalSettings, userInfo, newsPortalSettings, newsModuleSettings, permissions, portalSettings.PortalId, whereToOpenTabId, whereToOpenModuleId, article.ArticleID, sharedResxFile, socialParams, useFriendlyUrls);
                            }
                        }
                    }
                }
                else //if the article is active, but it's not being edited, check for its approval state and notify the admin to approve if not
                {
                    // Outside edit mode, the publish flags and the workflow are ignored; only
                    // Approved decides between a request for approval and a new-article notice.
                    if (article.Approved == false)
                    {
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.DnnApi || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            // This request carries the workflow state meta, as in the edit-mode
                            // request above.
                            var systemNotificationsDnnApi = new DnnApiSystemNotifications(portalSettings, NotificationType.RequestForApproveArticle, article.ArticleID, workflowStateViewMeta);
                            if (systemNotificationsDnnApi.CheckHasDestination())
                            {
                                systemNotificationsDnnApi.SendNotification(GetRequestForApproveNotification(page, portalSettings, userInfo, article, whereToOpenTabId,
                                                                            whereToOpenModuleId,
                                                                            sharedResxFile, socialParams, useFriendlyUrls));
                            }
                        }
                        // This mail is marked as requiring approval and takes the workflow meta,
                        // but unlike the edit-mode request it is not given the reject message.
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.Smtp || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            // SMTP Notification Sent Here
                            var systemNotificationsSmtp = new SmtpSystemNotifications(portalSettings, newsPortalSettings, newsModuleSettings, article, NotificationType.RequestForApproveArticle, whereToOpenModuleId, whereToOpenTabId, null, isApproveRequired: true, workflowStateViewMeta: workflowStateViewMeta);
                            systemNotificationsSmtp.SendMail();
                        }
                    }
                    else
                    {
                        // An approved article that is not being edited is announced as new; no
                        // toggle notice is sent from this branch.
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.DnnApi || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            var systemNotificationsDnnApi = new DnnApiSystemNotifications(portalSettings, article.EventArticle ? NotificationType.NewEvent : NotificationType.NewArticle, article.ArticleID);
                            if (systemNotificationsDnnApi.CheckHasDestination())
                            {
                                systemNotificationsDnnApi.SendNotification(GetNewArticleSocialNotification(page, portalSettings, userInfo, article, whereToOpenTabId, whereToOpenModuleId, sharedResxFile, socialParams, useFriendlyUrls));
                            }
                        }
                        // The new-article mail is marked as requiring approval here, while
                        // SendNotificationAfterArticleIsPublished sends the same type with the
                        // approval flag off.
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.Smtp || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            // SMTP Notification is here
                            var systemNotificationsSmtp = new SmtpSystemNotifications(portalSettings, newsPortalSettings, newsModuleSettings, article, article.EventArticle ? NotificationType.NewEvent : NotificationType.NewArticle, whereToOpenModuleId, whereToOpenTabId, null, isApproveRequired: true);
                            systemNotificationsSmtp.SendMail();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the new-article or new-event notice from the shared resource file. It differs
        /// from GetRequestForApproveNotification in the resource keys chosen by EventArticle and in
        /// using the [writerusername] token for the acting user's display name.
        /// </summary>
        private static Notification GetNewArticleSocialNotification(Page page, PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo, Article article,
           int whereToOpenTabId, int whereToOpenModuleId, string sharedResxFile, string socialParams, bool useFriendlyUrls)
        {
            var articleNotification = new DotNetNuke.Services.Social.Notifications.Notification();
            articleNotification.NotificationTypeID = 5;
            articleNotification.IncludeDismissAction = true;
            articleNotification.Subject = Localization.GetString(article.EventArticle ? "ArticleNewEventSubject" : "ArticleNewNewsSubject",
                                                                   sharedResxFile).Replace("[articletitle]",
                                                                                             article.Title);
            // Replacements run in order on the result of the previous one, so a value inserted
            // earlier that happens to contain a later token such as [summary] would itself be
            // replaced.
            articleNotification.Body = Localization.GetString(article.EventArticle ? "ArticleNewEventMessage" : "ArticleNewNewsMessage",
                                                                   sharedResxFile)
                                                                   .Replace("[articletitle]",
                                                                            HttpUtility.HtmlEncode(article.Title))
                                                                   .Replace("[articlelink]",
                                                                            GetUrl(portalSettings.PortalId,
                                                                                   article, useFriendlyUrls, whereToOpenTabId,
                                                                            whereToOpenModuleId, socialParams))
                                                                   .Replace("[summary]",
                                                                            FilterScripts(HttpUtility.HtmlDecode(article.Summary)))
                                                                   .Replace("[writerusername]", userInfo.DisplayName)
                                                                   .Replace("[articleimageurl]",
                                                                            GetAbsoluteUrlForArticleImage(page, portalSettings, article))
                                                                   .Replace("[articletext]",
                                                                            FilterScripts(HttpUtility.HtmlDecode(article.ArticleText)));
            // The acting user, not necessarily the article's author, is named as the sender and in
            // the [writerusername] token.
            articleNotification.SenderUserID = userInfo.UserID;
            articleNotification.Context = "WrittenBy" + article.ArticleID.ToString();
            articleNotification.From = userInfo.DisplayName;

            return articleNotification;
        }


        /// <summary>
        /// Builds the approval request from fixed resource keys, with no event or news variant. The
        /// acting user's display name fills [requestingusername] so approvers see who asked.
        /// Context is "WrittenBy" plus the article ID, shared with the new-article notice.
        /// </summary>
        private static Notification GetRequestForApproveNotification(Page page, PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo, Article article,
            int whereToOpenTabId, int whereToOpenModuleId, string sharedResxFile, string socialParams, bool useFriendlyUrls)
        {
            var articleNotification = new DotNetNuke.Services.Social.Notifications.Notification();
            articleNotification.NotificationTypeID = 5;
            articleNotification.IncludeDismissAction = true;
            articleNotification.Subject = Localization.GetString("ArticleRequestApproveSubject",
                                                                   sharedResxFile).Replace("[articletitle]",
                                                                                             article.Title);
            // Article and user values fill the body the same way as in the edit and new-article
            // notices, so templates for all three can use the same token set.
            articleNotification.Body = Localization.GetString("ArticleRequestApproveMessage",
                                                                   sharedResxFile)
                                                                   .Replace("[articletitle]",
                                                                            HttpUtility.HtmlEncode(article.Title))
                                                                   .Replace("[articlelink]", GetUrl(portalSettings.PortalId,
                                                                                                    article,
                                                                                                    useFriendlyUrls,
                                                                                                    whereToOpenTabId,
                                                                                                    whereToOpenModuleId,
                                                                                                    socialParams))
                                                                   .Replace("[summary]",
                                                                            FilterScripts(HttpUtility.HtmlDecode(article.Summary)))
                                                                   .Replace("[requestingusername]",
                                                                            userInfo.DisplayName)
                                                                   .Replace("[articleimageurl]",
                                                                            GetAbsoluteUrlForArticleImage(page,
                                                                                                          portalSettings,
                                                                                                          article))
                                                                   .Replace("[articletext]",
                                                                            FilterScripts(HttpUtility.HtmlDecode(article.ArticleText)));
            articleNotification.SenderUserID = userInfo.UserID;
            articleNotification.Context = "WrittenBy" + article.ArticleID.ToString();
            articleNotification.From = userInfo.DisplayName;

            return articleNotification;
        }

        private static string GetAbsoluteUrlForArticleImage(Page page,
                                                PortalSettings portalSettings,
                                                Article article)
        {
            // With no image the empty string is returned, so an [articleimageurl] token in a
            // template becomes empty rather than pointing at the folder.
            if (!String.IsNullOrEmpty(article.ArticleImage))
            {
                var currentRequestUrl = page.Request.Url;
                // A HomeDirectory with a leading slash is resolved from the site root; one without
                // it would be resolved relative to the folder of the current request path.
                return new Uri(currentRequestUrl,
                               portalSettings.HomeDirectory + "GarleRioImages/" +
                               article.ArticleID.ToString() + "/" + article.ArticleImage).AbsoluteUri;
            }
            return String.Empty;
        }

        /// <summary>
        /// Runs the DNN input filter with the NoScripting flag on non-empty HTML; null and empty
        /// input are returned unchanged, so a null summary removes its token in the callers'
        /// Replace chains.
        /// </summary>
        private static string FilterScripts(string html)
        {
            return String.IsNullOrEmpty(html) ? html : new PortalSecurity().InputFilter(html, PortalSecurity.FilterFlag.NoScripting);
        }

        /// <summary>
        /// Builds the article link through GarleRioLinkManager. When the article has a recurring
        /// event ID, the argument after the article ID is 0; otherwise it is null. The title, title
        /// link and detail settings are passed on as they are.
        /// </summary>
        private static string GetUrl(int portalId, Article article, bool friendlyUrl, int whereToOpenTabId, int whereToOpenModuleId, string socialParams)
        {
            // Each call queries event data by article ID, which is why the callers only build a
            // notice once CheckHasDestination has found recipients.
            EventsDataDB.EventDataCheck eventDataCheck = EventsDataDB.GetEventDataCheck(article.ArticleID, null);
            return GarleRioLinkManager.CreateArticleLink(friendlyUrl,
                                                        portalId,
                                                        article.ArticleID.ToString(),
                                                        eventDataCheck.RecurringID.HasValue
                                                        ? (int?)
                                                          0
                                                        : null,
                                                        article.Title,
                                                        article.TitleLink,
                                                        article.DetailType,
                                                        article.DetailTypeData,
                                                        whereToOpenModuleId,
                                                        whereToOpenTabId, socialParams, string.Empty);
        }

        /// <summary>
        /// Reloads the article by ID and does nothing if it is missing or inactive. Approved
        /// articles are auto-posted to social networks when their publish date has passed, then
        /// announced as new. Unapproved ones trigger a request for approval. Both mails here are
        /// sent with the approval-required flag off.
        /// </summary>
        public static void SendNotificationAfterArticleIsPublished(Page page, PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo, NewsPortalSettings newsPortalSettings, NewsModuleSettings newsModuleSettings,
         Permissions permissions, int portalId, int tabId, int moduleId, int articleId, string sharedResxFile, string socialParams, bool useFriendlyUrls)
        {
            // Loading from storage means the notices reflect the saved state, including the
            // Approved value set during the save, rather than any object held by the caller.
            Article article = new NewsDataController(portalSettings, userInfo, newsPortalSettings.DaylightSavingTime).GetArticle(articleId, portalId);
            if (article != null)
            {
                if (article.Active) //send DNN notification for active articles only
                {
                    int whereToOpenTabId = tabId;
                    int whereToOpenModuleId = moduleId;
                    // OpenInTab in the form "tab-module" redirects the article link. For example,
                    // "56-412" gives tab 56 and module 412. Without a hyphen, the caller's tabId
                    // and moduleId are used. OpenInTab must not be null here.
                    if (newsModuleSettings.OpenInTab.Contains("-"))
                    {
                        //then we have "tab - module" so we'd parse TabId and ModuleId out of it when needed
                        int i1;
                        int i2;
                        // Only the first hyphen splits the value. "56-412-9" fails the second
                        // parse, and both IDs keep the defaults. Surrounding spaces are accepted
                        // by TryParse, so "56 - 412" still parses. If either part fails, neither
                        // ID is replaced.
                        if (int.TryParse(newsModuleSettings.OpenInTab.Substring(0, newsModuleSettings.OpenInTab.IndexOf("-")),
                                         out i1) &&
                            int.TryParse(newsModuleSettings.OpenInTab.Substring(newsModuleSettings.OpenInTab.IndexOf("-") + 1),
                                         out i2))
                        {
                            whereToOpenTabId = i1;
                            whereToOpenModuleId = i2;
                        }
                    }
                    // Only an explicit true counts as approved here; any other value leads to the
                    // approval request in the else branch.
                    if (article.Approved == true) //if the article is already inured, so let's send notification about a new article being saved
                    {
                        // The publish date is compared with local server time, so an article
                        // scheduled for the future is announced but not auto-posted here.
                        if (article.PublishDate < DateTime.Now)
                        {
                            // Auto-posting receives the caller's tabId and moduleId, not the IDs
                            // parsed from OpenInTab, and the acting user's ID is used only for
                            // error logging.
                            AutoPostOnSocialNetworks(newsPortalSettings, newsModuleSettings, article, portalSettings, permissions, page.Request, portalId, tabId, moduleId, userInfo.UserID);
                        }
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.DnnApi || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            // The notice type follows EventArticle, as in PostNotifications, while
                            // the link inside uses the possibly redirected tab and module.
                            var systemNotificationsDnnApi = new DnnApiSystemNotifications(portalSettings, article.EventArticle ? NotificationType.NewEvent : NotificationType.NewArticle, articleId);
                            if (systemNotificationsDnnApi.CheckHasDestination())
                            {
                                systemNotificationsDnnApi.SendNotification(GetNewArticleSocialNotification(page, portalSettings, userInfo, article, whereToOpenTabId, whereToOpenModuleId, sharedResxFile, socialParams, useFriendlyUrls));
                            }
                        }
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.Smtp || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            // Unlike the new-article mails in PostNotifications, this one sets
                            // isApproveRequired to false.
                            var systemNotificationsSmtp = new SmtpSystemNotifications(portalSettings, newsPortalSettings, newsModuleSettings, article, article.EventArticle ? NotificationType.NewEvent : NotificationType.NewArticle, whereToOpenModuleId, whereToOpenTabId, null, isApproveRequired: false);
                            systemNotificationsSmtp.SendMail();
                        }
                    }
                    else //but if not approved, let's send the notification asking the admin to approve the article for news
                    {
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.DnnApi || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            // This request is created without workflow state meta, unlike the
                            // requests sent from PostNotifications.
                            var systemNotificationsDnnApi = new DnnApiSystemNotifications(portalSettings, NotificationType.RequestForApproveArticle, articleId);
                            if (systemNotificationsDnnApi.CheckHasDestination())
                            {
                                systemNotificationsDnnApi.SendNotification(GetRequestForApproveNotification(page, portalSettings, userInfo, article, whereToOpenTabId, whereToOpenModuleId, sharedResxFile, socialParams, useFriendlyUrls));
                            }
                        }
                        if (newsPortalSettings.NotificationProvider == NotificationProvider.Smtp || newsPortalSettings.NotificationProvider == NotificationProvider.Both)
                        {
                            var systemNotificationsSmtp = new SmtpSystemNotifications(portalSettings, newsPortalSettings, newsModuleSettings, article, NotificationType.RequestForApproveArticle, whereToOpenModuleId, whereToOpenTabId, null, isApproveRequired: false);
                            systemNotificationsSmtp.SendMail();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the article and, when the portal's ArticleApproveConfirm setting is on and the
        /// article has an author ID, tells that author whether it was approved. An explicit true
        /// sends the confirmation with a link and image; any other Approved value sends the
        /// rejection. A missing article, the setting being off, or no author sends nothing.
        /// </summary>
        public static void SendNotificationAfterArticleApproveToggle(Page page, PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo, NewsPortalSettings newsPortalSettings, NewsModuleSettings newsModuleSettings,
        Permissions permissions, int portalId, int tabId, int moduleId, int articleId, string sharedResxFile, string socialParams, bool useFriendlyUrls)
        {
            Article article = new NewsDataController(portalSettings, userInfo, newsPortalSettings.DaylightSavingTime).GetArticle(articleId, portalId);
            if (article != null)
            {
                if (article.Approved == true)
                {
                    if (newsPortalSettings.ArticleApproveConfirm)
                    {
                        // Articles without an author ID get no confirmation, since there is no
                        // recipient to look up.
                        if (article.UserID.HasValue)
                        {
                            string articleLink = "";
                            // This form starts with "&" and leaves "&&" when socialParams is
                            // empty; the split below drops the empty pieces, so both cases give
                            // clean parameters.
                            string articleLinkDNN = "&ctl=Details&mid=" + moduleId + "&" + socialParams + "&articleid=" + article.ArticleID;
                            // The friendly form adds socialParams only when it is non-empty. The
                            // tab ID is prefixed below to build the "~/Default.aspx?TabId=<tab>" path.
                            string articleLinkFriendly = "ctl=Details&mid=" + moduleId + (String.IsNullOrEmpty(socialParams) ? "" : "&" + socialParams) + "&articleid=" + article.ArticleID;
                            // The friendly URL provider receives the tab, the internal
                            // Default.aspx path and TitleLink plus ".aspx" as the page name. For
                            // tab 56, module 412, no social parameters and article 42, the path is
                            // ~/Default.aspx?TabId=56&ctl=Details&mid=412&articleid=42.
                            if (useFriendlyUrls) //get friendly url if needed
                            {
                                articleLink = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, portalId, false),
                                                                                                     "~/Default.aspx?TabId=" +
                                                                                                     tabId.ToString() + "&" +
                                                                                                     articleLinkFriendly,
                                                                                                     article.TitleLink + ".aspx");
                            }
                            else //otherwise the "standard" one is being used
                            {
                                // For module 412, empty socialParams and article 42, the string
                                // "&ctl=Details&mid=412&&articleid=42" splits into "ctl=Details",
                                // "mid=412" and "articleid=42".
                                string[] parameters = articleLinkDNN.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                                // NavigateURL receives the tab, an empty control key and the
                                // key=value pieces, so ctl=Details travels as an ordinary
                                // parameter.
                                articleLink = DotNetNuke.Common.Globals.NavigateURL(tabId, "", parameters);
                            }
                            // The image URL is built inline with the same rule as
                            // GetAbsoluteUrlForArticleImage, giving an empty string when the
                            // article has no image.
                            SendConfirmApprovedNotification(portalId, userInfo, article.ArticleID, article.UserID.Value, article.Title, articleLink,
                                                            String.IsNullOrEmpty(article.ArticleImage)
                                                                ? string.Empty
                                                                : new Uri(page.Request.Url,
                                                                          portalSettings.HomeDirectory +
                                                                          "GarleRioImages/" + articleId + "/" +
                                                                          article.ArticleImage).AbsoluteUri, sharedResxFile);
                        }
                    }
                }
                else
                {
                    // Any stored Approved value other than true is reported to the author as a
                    // rejection, provided the confirm setting is on.
                    if (newsPortalSettings.ArticleApproveConfirm)
                    {
                        if (article.UserID.HasValue)
                        {
                            // No link or image is passed, so the rejection notice carries only the
                            // article title.
                            SendRejectAproveNotification(portalId, userInfo, article.ArticleID, article.UserID.Value, article.Title, sharedResxFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the rejection notice to a single author. If no user matches the ID, nothing is
        /// sent. Any exception from the lookup, the localization or the send is swallowed, so a
        /// failure here never reaches the caller and is not reported.
        /// </summary>
        private static void SendRejectAproveNotification(int portalId, DotNetNuke.Entities.Users.UserInfo fromUser, int articleId,
                                         int toUserId, string articleTitle, string sharedResxFile)
        {
            try
            {
                var toUser = new UserController().GetUser(portalId, toUserId);
                if (toUser != null)
                {
                    // The notifications controller is taken from DNN's service locator each time
                    // rather than stored.
                    INotificationsController notificationsController = DotNetNuke.Framework.ServiceLocator<INotificationsController, NotificationsController>.Instance;

                    var articleNotification = new DotNetNuke.Services.Social.Notifications.Notification();
                    articleNotification.NotificationTypeID = 5;
                    articleNotification.IncludeDismissAction = true;
                    articleNotification.Subject = Localization.GetString("ArticleRejectedApproveNotificationSubject",
                                                                           sharedResxFile).Replace("[articletitle]",
                                                                                                     articleTitle);
                    // The body uses the HTML-encoded title, while the subject uses the raw title,
                    // the same split used by the other builders.
                    articleNotification.Body = Localization.GetString("ArticleRejectedApproveNotificationSubject",
                                                                           sharedResxFile).Replace("[articletitle]",
                                                                                                     HttpUtility.HtmlEncode(articleTitle));
                    articleNotification.SenderUserID = fromUser.UserID;
                    // For example, article 42 gives "ArticleWriterMessage42"; the confirmation
                    // notice uses the same context for that article.
                    articleNotification.Context = "ArticleWriterMessage" + articleId.ToString();
                    articleNotification.From = fromUser.DisplayName;

                    // The notice goes to an explicit one-user list with no roles, so only the
                    // author receives it.
                    notificationsController.SendNotification(articleNotification, portalId, null,
                                                             new List<UserInfo>() {toUser});
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends the approval confirmation to a single author, with the title, the link and the
        /// image URL substituted. An unknown user ID sends nothing, and every exception is
        /// swallowed, as in the rejection notice.
        /// </summary>
        private static void SendConfirmApprovedNotification(int portalId, DotNetNuke.Entities.Users.UserInfo fromUser, int articleId,
                                         int toUserId, string articleTitle, string articleLink, string articleImage, string sharedResxFile)
        {
            try
            {
                var toUser = new UserController().GetUser(portalId, toUserId);
                if (toUser != null)
                {
                    INotificationsController notificationsController = DotNetNuke.Framework.ServiceLocator<INotificationsController, NotificationsController>.Instance;

                    var articleNotification = new DotNetNuke.Services.Social.Notifications.Notification();
                    articleNotification.NotificationTypeID = 5;
                    articleNotification.IncludeDismissAction = true;
                    // Unlike most subjects here, this one also accepts an [articlelink] token, so
                    // a subject template may carry the link.
                    articleNotification.Subject =
                        Localization.GetString("ArticleConfirmedApproveNotificationSubject",
                                                 sharedResxFile).Replace("[articletitle]", articleTitle)
                                                                .Replace("[articlelink]", articleLink);
                    // The link and the image URL are inserted as given; only the title is
                    // HTML-encoded.
                    articleNotification.Body = Localization.GetString("ArticleConfirmedApproveNotificationMessage",
                                                                           sharedResxFile)
                                                                           .Replace("[articletitle]", HttpUtility.HtmlEncode(articleTitle))
                                                                           .Replace("[articlelink]", articleLink)
                                                                           .Replace("[articleimageurl]", articleImage);
                    articleNotification.SenderUserID = fromUser.UserID;
                    articleNotification.Context = "ArticleWriterMessage" + articleId.ToString();
                    articleNotification.From = fromUser.DisplayName;

                    notificationsController.SendNotification(articleNotification, portalId, null,
                                                             new List<UserInfo>() { toUser });
                }
            }
            catch { }
        }

        /// <summary>
        /// Tells a comment's author that the comment was approved. An unknown author ID sends
        /// nothing. There is no try block, so errors from lookup, localization or sending reach the
        /// caller. The link is inserted into subject and body as given.
        /// </summary>
        public static void SendCommentApproveNotification(UserInfo senderUserInfo, int PortalId, int CommentID, int ArticleID, string articleTitle, int commentAuthor, string ArticleLink, string sharedResxFile)
        {
            UserInfo commentsAuthor = new UserController().GetUser(PortalId, commentAuthor);
            if (commentsAuthor != null)
            {
                var articleNotification = new DotNetNuke.Services.Social.Notifications.Notification();
                articleNotification.NotificationTypeID = 5;
                articleNotification.IncludeDismissAction = true;

                articleNotification.Subject = Localization.GetString("CommentApproved_NotificationSubject", sharedResxFile).Replace("[articletitle]",
                                                                                       articleTitle).Replace(
                                                                                           "[articlelink]",
                                                                                           ArticleLink);
                // Only the title is HTML-encoded in the body; ArticleLink is inserted unchanged.
                articleNotification.Body = Localization.GetString("CommentApproved_NotificationBody", sharedResxFile).Replace("[articletitle]",
                                                                                       HttpUtility.HtmlEncode(articleTitle)).Replace(
                                                                                           "[articlelink]",
                                                                                           ArticleLink);

                articleNotification.SenderUserID = senderUserInfo.UserID;
                // For article 42 and comment 7 the context is "CommentApproved42-7", so each
                // approval notice is tied to one comment.
                articleNotification.Context = "CommentApproved" + ArticleID.ToString() + "-" + CommentID.ToString();
                articleNotification.From = senderUserInfo.DisplayName;

                INotificationsController notificationsController = DotNetNuke.Framework.ServiceLocator<INotificationsController, NotificationsController>.Instance;
                notificationsController.SendNotification(articleNotification, PortalId, null,
                                                         new List<UserInfo>() { commentsAuthor });
            }
        }

        /// <summary>
        /// Tells a comment's author that the comment was rejected, with the reject message in the
        /// body. The message is inserted unencoded, and a null message removes its token. Errors
        /// propagate to the caller, as in the approval notice.
        /// </summary>
        public static void SendCommentRejectedNotification(UserInfo senderUserInfo, int PortalId, int CommentID, int ArticleID, string articleTitle, int commentAuthor, string ArticleLink, string sharedResxFile, string rejectMessage)
        {
            UserInfo commentsAuthor = new UserController().GetUser(PortalId, commentAuthor);
            if (commentsAuthor != null)
            {
                var articleNotification = new DotNetNuke.Services.Social.Notifications.Notification();
                articleNotification.NotificationTypeID = 5;
                articleNotification.IncludeDismissAction = true;

                articleNotification.Subject = Localization.GetString("CommentRejected_NotificationSubject", sharedResxFile).Replace("[articletitle]",
                                                                                       articleTitle).Replace(
                                                                                           "[articlelink]",
                                                                                           ArticleLink);
                // Title, link and reject message are replaced in that order, so a link containing
                // a later token would have it replaced too.
                articleNotification.Body = Localization.GetString("CommentRejected_NotificationBody", sharedResxFile).Replace("[articletitle]",
                                                                                       HttpUtility.HtmlEncode(articleTitle)).Replace(
                                                                                           "[articlelink]",
                                                                                           ArticleLink).Replace(
                                                                                           "[rejectmessage]",
                                                                                           rejectMessage);

                articleNotification.SenderUserID = senderUserInfo.UserID;
                // For article 42 and comment 7 the context is "CommentRejected42-7", matching the
                // approved form with a different prefix.
                articleNotification.Context = "CommentRejected" + ArticleID.ToString() + "-" + CommentID.ToString();
                articleNotification.From = senderUserInfo.DisplayName;

                INotificationsController notificationsController = DotNetNuke.Framework.ServiceLocator<INotificationsController, NotificationsController>.Instance;
                notificationsController.SendNotification(articleNotification, PortalId, null,
                                                         new List<UserInfo>() { commentsAuthor });
            }
        }

        /// <summary>
        /// Announces a new comment to the recipients DnnApiSystemNotifications finds for the
        /// NewComment type; nothing is sent when it finds none. This sender uses the DNN API only,
        /// whatever NotificationProvider says, and has no try block.
        /// </summary>
        public static void SendNewCommentNotification(PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo senderUserInfo, int ArticleID, string articleTitle, string CommentText, int CommentID, string articlelink, string articleImage, string sharedResxFile)
        {
            var systemNotificationsDnnApi = new DnnApiSystemNotifications(portalSettings, NotificationType.NewComment, ArticleID);
            if (systemNotificationsDnnApi.CheckHasDestination())
            {
                var articleNotification = new DotNetNuke.Services.Social.Notifications.Notification();
                articleNotification.NotificationTypeID = 5;
                articleNotification.IncludeDismissAction = true;
                articleNotification.Subject = Localization.GetString("ArticleNewCommentSubject",
                                                                       sharedResxFile).Replace("[articletitle]",
                                                                                                 articleTitle);
                articleNotification.Body = Localization.GetString("ArticleNewCommentMessage",
                                                                       sharedResxFile).Replace("[articletitle]",
                                                                                                 HttpUtility.HtmlEncode(articleTitle))
                                                                       .Replace("[articlelink]", articlelink)
                                                                       .Replace("[commenttext]", FilterScripts(CommentText))
                                                                       .Replace("[articleimageurl]", articleImage);

                articleNotification.SenderUserID = senderUserInfo.UserID;
                // The context adds the commenter's ID. Article 42, comment 7 and user 15 give
                // "CommentArticle42-7-15", while the author's copy omits the user part.
                articleNotification.Context = "CommentArticle" + ArticleID.ToString() + "-" + CommentID.ToString() + "-" + senderUserInfo.UserID.ToString(); ;
                articleNotification.From = senderUserInfo.DisplayName;
                systemNotificationsDnnApi.SendNotification(articleNotification);
            }
        }

        /// <summary>
        /// Sends the new-comment notice to the article's author as an explicit single recipient. If
        /// the author ID matches no user, nothing is sent. Unlike SendNewCommentNotification,
        /// recipients do not depend on CheckHasDestination.
        /// </summary>
        public static void SendNewCommentNotificationToArticleAuthor(int PortalID, UserInfo senderUserInfo, int articleAuthorUserID, int ArticleID, string articleTitle, string CommentText, int CommentID, string articlelink, string articleImage, string sharedResxFile)
        {
            var author = new UserController().GetUser(PortalID, articleAuthorUserID);
            if (author != null)
            {
                var notification = new DotNetNuke.Services.Social.Notifications.Notification();
                notification.NotificationTypeID = 5;
                notification.IncludeDismissAction = true;
                // The subject may carry the link as well as the title; only the body's title is
                // HTML-encoded.
                notification.Subject = Localization.GetString("ArticleNewCommentToWriterSubject",
                                                                       sharedResxFile).Replace("[articletitle]",
                                                                                                 articleTitle).Replace("[articlelink]", articlelink);
                notification.Body = Localization.GetString("ArticleNewCommentToWriterMessage",
                                                                       sharedResxFile).Replace("[articletitle]",
                                                                                                 HttpUtility.HtmlEncode(articleTitle))
                                                                       .Replace("[articlelink]", articlelink)
                                                                       .Replace("[commenttext]", FilterScripts(CommentText))
                                                                       .Replace("[articleimageurl]", articleImage);
                notification.SenderUserID = senderUserInfo.UserID;
                // For article 42 and comment 7 the context is "CommentArticle42-7", the same
                // prefix as the general new-comment notice but without the commenter's ID.
                notification.Context = "CommentArticle" + ArticleID.ToString() + "-" + CommentID.ToString();
                notification.From = senderUserInfo.DisplayName;

                INotificationsController notificationsController = DotNetNuke.Framework.ServiceLocator<INotificationsController, NotificationsController>.Instance;
                notificationsController.SendNotification(notification, PortalID, null,
                                                         new List<UserInfo>() { author });
            }
        }

        /// <summary>
        /// Asks the recipients found for the RequestForApproveComment type to approve a comment;
        /// nothing is sent when none are found. The DNN API is used regardless of the provider
        /// setting.
        /// </summary>
        public static void SendApproveCommentNotification(PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo senderUserInfo, int ArticleID, string articleTitle, string CommentText, int CommentID, string articlelink, string articleImage, string sharedResxFile)
        {
            var systemNotificationsDnnApi = new DnnApiSystemNotifications(portalSettings, NotificationType.RequestForApproveComment, ArticleID);
            if (systemNotificationsDnnApi.CheckHasDestination())
            {
                var articleNotification = new DotNetNuke.Services.Social.Notifications.Notification();
                articleNotification.NotificationTypeID = 5;
                articleNotification.IncludeDismissAction = true;
                articleNotification.Subject = Localization.GetString("ArticleApproveCommentSubject",
                                                                       sharedResxFile).Replace("[articletitle]",
                                                                                                 articleTitle);
                articleNotification.Body = Localization.GetString("ArticleApproveCommentMessage",
                                                                       sharedResxFile).Replace("[articletitle]", HttpUtility.HtmlEncode(articleTitle)).Replace("[articlelink]", articlelink)
                                                                       .Replace("[commenttext]", FilterScripts(CommentText))
                                                                       .Replace("[articleimageurl]", articleImage);
                articleNotification.SenderUserID = senderUserInfo.UserID;
                // For article 42 and comment 7 the context is "ApproveComment42-7".
                articleNotification.Context = "ApproveComment" + ArticleID.ToString() + "-" + CommentID.ToString();
                articleNotification.From = senderUserInfo.DisplayName;
                systemNotificationsDnnApi.SendNotification(articleNotification);
            }
        }

        /// <summary>
        /// Auto posts articles on social networks
        /// </summary>
        private static void AutoPostOnSocialNetworks(NewsPortalSettings newsPortalSettings, NewsModuleSettings newsModuleSettings, Article article, PortalSettings portalSettings, Permissions permissions, HttpRequest request, int PortalId, int TabId, int ModuleId, int UserID)
        {
            // Returns at once for a null article or an ID below 1, before the database is queried;
            // in those cases the pending post rows are not removed.
            if (article == null) return;
            if (article.ArticleID < 1) return;
            // The first table of the result holds one row per pending destination, each with
            // SocialDestination, SocialGroupId and ArticlePortalID columns read below.
            DataSet temp = DataAccess.GetSocialNetworkPostTemp(article.ArticleID);
            // With no pending rows, nothing is posted and neither cleanup call runs.
            if (temp.Tables[0].Rows.Count > 0)
            {
                int userId = Convert.ToInt32(temp.Tables[0].Rows[0]["UserID"]);
                DotNetNuke.Entities.Users.UserInfo _UserInfo;
                // Without an author ID nothing is posted; only the social-group entries and the
                // pending rows are removed.
                if (article.UserID != null)
                {
                    _UserInfo = DotNetNuke.Entities.Users.UserController.GetUserById(PortalId, Convert.ToInt32(article.UserID));

                    // Posting needs either a superuser author or the PostToSocialNetwork
                    // permission in the permissions passed by the caller; otherwise the group
                    // entries and pending rows are removed without posting.
                    if (_UserInfo.IsSuperUser || permissions.PostToSocialNetwork)
                    {
                        // Creating the client with the module's access token is done inside a try
                        // block. A FacebookOAuthException is logged with the caller's user and
                        // module IDs, and EnableFacebook is set to false, so every Facebook row
                        // below is skipped in this call.
                        if (newsModuleSettings.EnableFacebook)
                        {
                            try
                            {
                                FacebookClient f = new FacebookClient(newsModuleSettings.FacebookAccessToken);
                            }
                            catch (FacebookOAuthException e)
                            {
                                DataAccess.LogMessage("Error posting to facebook: " + e.Message + "\r\n" + e.InnerException, "GarleRio PostNewArticle", UserID, ModuleId, portalSettings);
                                newsModuleSettings.EnableFacebook = false;
                            }
                        }
                        // Any exception while creating or authenticating the Twitter service turns
                        // EnableTwitter off, so the Twitter rows below are skipped; nothing is
                        // logged on this path.
                        if (newsModuleSettings.EnableTwitter)
                        {
                            try
                            {
                                TwitterService twitter = new TwitterService(new TwitterClientInfo());
                                twitter.AuthenticateWith(newsPortalSettings.TwitterConsumerKey, newsPortalSettings.TwitterConsumerSecret, newsModuleSettings.TwitterAccessToken, newsModuleSettings.TwitterAccessSecret);
                            }
                            catch
                            {
                                newsModuleSettings.EnableTwitter = false;
                            }
                        }
                        // Stays empty when the article has no image, and the empty string is what
                        // the posting calls then receive.
                        string articleImageFullLink = "";
                        // The scheme follows the current request, and the path is made
                        // root-relative from HomeDirectory through the app-relative form.
                        if (!String.IsNullOrEmpty(article.ArticleImage))
                        {
                            // The scheme follows the current request. The host comes from the
                            // request, and the path is made root-relative from HomeDirectory.
                            if (request.IsSecureConnection)
                            {
                                articleImageFullLink = String.Format("https://{0}{1}", request.Url.Host, VirtualPathUtility.ToAbsolute(VirtualPathUtility.ToAppRelative(portalSettings.HomeDirectory + "/GarleRioImages/" + article.ArticleID.ToString() + "/" + article.ArticleImage)));
                            }
                            else
                            {
                                articleImageFullLink = String.Format("http://{0}{1}", request.Url.Host, VirtualPathUtility.ToAbsolute(VirtualPathUtility.ToAppRelative(portalSettings.HomeDirectory + "/GarleRioImages/" + article.ArticleID.ToString() + "/" + article.ArticleImage)));
                            }
                        }
                        // Each pending row is one destination; a row whose SocialDestination
                        // matches none of the cases is ignored.
                        foreach (DataRow row in temp.Tables[0].Rows)
                        {
                            // The stored integer is compared with the SocialNetworkType values
                            // cast to Int32.
                            switch (Convert.ToInt32(row["SocialDestination"]))
                            {
                                case ((Int32)SocialNetworkType.Facebook):
                                    if (newsModuleSettings.EnableFacebook)
                                    {
                                        string groupId = string.Empty;
                                        // The group ID rule: a non-zero SocialGroupId gives "PID"
                                        // plus the article's author ID (author 15 gives "PID15").
                                        // Otherwise a non-zero ArticlePortalID gives "PID" plus
                                        // that value (3 gives "PID3"). When both are zero, it
                                        // stays empty. The Twitter and LinkedIn cases repeat this
                                        // rule.
                                        if (Convert.ToInt32(row["SocialGroupId"]) != 0 || Convert.ToInt32(row["ArticlePortalID"]) != 0)
                                        {
                                            if (Convert.ToInt32(row["SocialGroupId"]) != 0)
                                            {
                                                groupId = "PID" + article.UserID;
                                            }
                                            else if (Convert.ToInt32(row["ArticlePortalID"]) != 0)
                                            {
                                                groupId = "PID" + row["ArticlePortalID"].ToString();
                                            }
                                        }
                                        // The link passes the row's ArticlePortalID, the Facebook
                                        // network type, the group ID and the module's open-in
                                        // settings; the image link is passed as computed above.
                                        ApiIntegration.FacebookApi.PostOnFacebook(newsModuleSettings, article, GarleRioLinkManager.CreateSocialArticleLink(portalSettings, article, Convert.ToInt32(row["ArticlePortalID"]), SocialNetworkType.Facebook, groupId, ModuleId, TabId, PortalId, newsModuleSettings.ModuleToOpenFacebookDetails, newsModuleSettings.ModuleToOpenTwitterDetails, newsModuleSettings.ModuleToOpenLinkedInDetails, newsModuleSettings.ModuleToOpenGroupActivity, newsModuleSettings.ModuleToOpenUserActivity, newsModuleSettings.OpenInTab), articleImageFullLink);
                                    }
                                    break;
                                case ((Int32)SocialNetworkType.Twitter):
                                    // The flag may have been switched off by the authentication
                                    // check above, in which case this row is skipped.
                                    if (newsModuleSettings.EnableTwitter)
                                    {
                                        string groupId = string.Empty;
                                        if (Convert.ToInt32(row["SocialGroupId"]) != 0 || Convert.ToInt32(row["ArticlePortalID"]) != 0)
                                        {
                                            if (Convert.ToInt32(row["SocialGroupId"]) != 0)
                                            {
                                                groupId = "PID" + article.UserID;
                                            }
                                            else if (Convert.ToInt32(row["ArticlePortalID"]) != 0)
                                            {
                                                groupId = "PID" + row["ArticlePortalID"].ToString();
                                            }
                                        }
                                        ApiIntegration.TwitterApi.PostOnTwitter(portalSettings, newsPortalSettings, newsModuleSettings, article, GarleRioLinkManager.CreateSocialArticleLink(portalSettings, article, Convert.ToInt32(row["ArticlePortalID"]), SocialNetworkType.Twitter, groupId, ModuleId, TabId, PortalId, newsModuleSettings.ModuleToOpenFacebookDetails, newsModuleSettings.ModuleToOpenTwitterDetails, newsModuleSettings.ModuleToOpenLinkedInDetails, newsModuleSettings.ModuleToOpenGroupActivity, newsModuleSettings.ModuleToOpenUserActivity, newsModuleSettings.OpenInTab), articleImageFullLink);
                                    }
                                    break;
                                // A Journal row posts as the author, with the current UTC time.
                                case ((Int32)SocialNetworkType.Journal):
                                    if (newsModuleSettings.EnableJournal)
                                    {
                                        // A non-zero ArticlePortalID posts a group-activity link
                                        // with that ID; zero posts a user-activity link with 0.
                                        // Neither form uses a group ID string.
                                        if (Convert.ToInt32(row["ArticlePortalID"]) != 0)
                                        {
                                            EDSJournalController.PostToJournal(portalSettings, newsModuleSettings, PortalId, TabId, DateTime.UtcNow, GarleRioLinkManager.CreateSocialArticleLink(portalSettings, article, Convert.ToInt32(row["ArticlePortalID"]), SocialNetworkType.GroupActivity, "", ModuleId, TabId, PortalId, newsModuleSettings.ModuleToOpenFacebookDetails, newsModuleSettings.ModuleToOpenTwitterDetails, newsModuleSettings.ModuleToOpenLinkedInDetails, newsModuleSettings.ModuleToOpenGroupActivity, newsModuleSettings.ModuleToOpenUserActivity, newsModuleSettings.OpenInTab), Convert.ToInt32(row["ArticlePortalID"]), article, _UserInfo);
                                        }
                                        else
                                        {
                                            EDSJournalController.PostToJournal(portalSettings, newsModuleSettings, PortalId, TabId, DateTime.UtcNow, GarleRioLinkManager.CreateSocialArticleLink(portalSettings, article, 0, SocialNetworkType.UserActivity, "", ModuleId, TabId, PortalId, newsModuleSettings.ModuleToOpenFacebookDetails, newsModuleSettings.ModuleToOpenTwitterDetails, newsModuleSettings.ModuleToOpenLinkedInDetails, newsModuleSettings.ModuleToOpenGroupActivity, newsModuleSettings.ModuleToOpenUserActivity, newsModuleSettings.OpenInTab), 0, article, _UserInfo);
                                        }
                                    }
                                    break;
                                case ((Int32)SocialNetworkType.LinkedIn):
                                    // LinkedIn builds its group ID with the same rule as the
                                    // Facebook and Twitter cases, under its own variable name.
                                    string LIgroupId = string.Empty;
                                    if (Convert.ToInt32(row["SocialGroupId"]) != 0 || Convert.ToInt32(row["ArticlePortalID"]) != 0)
                                    {
                                        if (Convert.ToInt32(row["SocialGroupId"]) != 0)
                                        {
                                            LIgroupId = "PID" + article.UserID;
                                        }
                                        else if (Convert.ToInt32(row["ArticlePortalID"]) != 0)
                                        {
                                            LIgroupId = "PID" + row["ArticlePortalID"].ToString();
                                        }
                                    }
                                    // The LinkedIn share receives both settings objects, the
                                    // article, the LinkedIn-typed link and the image link.
                                    ApiIntegration.LinkedIn.ShareOnLinkeIn(newsModuleSettings, newsPortalSettings, article, GarleRioLinkManager.CreateSocialArticleLink(portalSettings, article, Convert.ToInt32(row["ArticlePortalID"]), SocialNetworkType.LinkedIn, LIgroupId, ModuleId, TabId, PortalId, newsModuleSettings.ModuleToOpenFacebookDetails, newsModuleSettings.ModuleToOpenTwitterDetails, newsModuleSettings.ModuleToOpenLinkedInDetails, newsModuleSettings.ModuleToOpenGroupActivity, newsModuleSettings.ModuleToOpenUserActivity, newsModuleSettings.OpenInTab), articleImageFullLink);
                                    break;
                            }
                        }
                        // The social-group entries for the article are removed after posting;
                        // errors from the removal are ignored. The same cleanup runs in both
                        // branches below, so every path that reaches the author check clears them.
                        try
                        {
                            DataAccess.RemoveAllnewsSocialGroupsByArticleID(article.ArticleID);
                        }
                        catch { }
                    }
                    else
                    {
                        // When posting is not allowed, the group entries are dropped without
                        // anything being posted.
                        try
                        {
                            DataAccess.RemoveAllnewsSocialGroupsByArticleID(article.ArticleID);
                        }
                        catch { }
                    }

                }
                else
                {
                    // Reached when the article has no author ID; the cleanup matches the other
                    // branches.
                    try
                    {
                        DataAccess.RemoveAllnewsSocialGroupsByArticleID(article.ArticleID);
                    }
                    catch { }
                }
                // Removes the pending rows once they have been handled, so each is processed only
                // once. Nothing wraps this call, so its errors reach the caller. If a posting call
                // above throws, neither cleanup runs and the rows stay pending.
                DataAccess.RemoveSocialNetworkPostTemp(article.ArticleID);
            }
        }

    }
}
