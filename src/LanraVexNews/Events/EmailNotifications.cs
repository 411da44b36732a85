/*
 * Builds and sends plain-text event-registration emails for a DNN portal, both to the registered
 * visitor and to the event's administrators. The instance constructors load the registration, the
 * visitor, the article and its event data, then work out which page and module should open the
 * article in links. Each instance Send method checks that this data loaded, takes the configured
 * subject and template or falls back to a translated resource string, fills payment tokens and
 * then general tokens, and sends through DNN's Mail.SendMail using the Host SMTP settings. The
 * static Send overloads do no token processing; they send a given subject and template to one
 * address, with defaults built from the portal name. Admin recipients and the stored payment are
 * loaded on first use and cached on the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.IO;

using EvriRen.Modules.LanraVexNews.Tokens;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using System.Globalization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Mail;

namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>
    /// Each instance serves one event registration, identified by the eventUserItemId given to a
    /// constructor; the static overloads need no instance.
    /// </summary>
    public sealed class EmailNotifications
    {
        private readonly PortalSettings _portalSettings;
        private readonly Article article;
        /// <summary>
        /// Set only when an article was found (or passed in); every instance send stops when it is
        /// null.
        /// </summary>
        private ArticleEventShortData ArticleEventViewData;
        private readonly SettingsController.NewsPortalSettings settingsEvents;
        private readonly EventUserItem eventUserData;
        private readonly EventUser userData;
        /// <summary>
        /// DetailModuleID and DetailTabID are set by InitDetailLocation and passed to
        /// GenerateArticleHtml as the place the article opens from.
        /// </summary>
        private int DetailModuleID;
        private int DetailTabID;
        /// <summary>
        /// ModuleId and tabId come from the constructor. They are 0 with the short constructor.
        /// They are the last fallback for the detail location and the target of the instance
        /// SendVerify link.
        /// </summary>
        private int ModuleId;
        private int tabId;
        /// <summary>
        /// Null until InitAdministratorsEMails first runs; after that it holds the loaded list,
        /// even if the list is empty.
        /// </summary>
        private List<string> AdministratorsEMails;
        /// <summary>
        /// Decides which of the two [PaymentFormStart]/[PaymentFormEnd] marker pairs
        /// ProcessEmailPartTokens keeps or removes.
        /// </summary>
        private readonly NotificationContentType UserAction;

        /// <summary>
        /// Gives false when the event data did not load, not only when the event itself has
        /// approval turned off.
        /// </summary>
        public bool EventRegistrationApprovalNeeded
        {
            get
            {
                return ArticleEventViewData != null && ArticleEventViewData.RegistrationApproval;
            }
        }

        /// <summary>
        /// Passes module 0 and tab 0. If neither the category mapping nor the portal setting yields
        /// a location, DetailModuleID and DetailTabID stay 0, and the instance SendVerify builds
        /// its link with tab 0 and module 0.
        /// </summary>
        public EmailNotifications(PortalSettings portalSettings, int eventUserItemId, NotificationContentType notificationContentType)
            : this(portalSettings, eventUserItemId, 0, 0, notificationContentType)
        {
        }

        /// <summary>
        /// The loads run in order: settings, registration, visitor, then the article, then the
        /// event data. The article load needs the registration, and the event data load needs the
        /// article.
        /// </summary>
        public EmailNotifications(PortalSettings portalSettings, int eventUserItemId, int moduleId, int tabId, NotificationContentType notificationContentType)
        {
            ModuleId = moduleId;
            this.tabId = tabId;
            _portalSettings = portalSettings;
            UserAction = notificationContentType;
            settingsEvents = new SettingsController().GetPortalSettings(portalSettings.PortalId);
            eventUserData = EventsDataDB.GetRegistratedEventUserInfo(eventUserItemId);
            userData = EventsDataDB.GetEventUserInfo(eventUserItemId);
            // A registration for a recurring occurrence may have ArticleID 0. In that case
            // RecurringArticleID is used; for example ArticleID 0 and RecurringArticleID 42 loads
            // article 42.
            if (eventUserData != null)
                article = NewsDataDB.GetArticle(eventUserData.ArticleID != 0 ? eventUserData.ArticleID : eventUserData.RecurringArticleID, portalSettings.PortalId, portalSettings, false);
            // eventUserData is non-null here, because the article is only loaded when it is. Its
            // RecurringID selects the occurrence whose event data is read.
            if (article != null)
                ArticleEventViewData = EventsDataDB.GetArticleEventViewData(article.ArticleID, eventUserData.RecurringID, string.Empty);
            InitDetailLocation();
        }

        /// <summary>
        /// Suits callers that already hold the settings, article and event data. Only the
        /// registration and the visitor are read from the database. The given article and event
        /// data are stored without checks, so IsDataOK still rejects nulls at send time.
        /// </summary>
        public EmailNotifications(PortalSettings portalSettings, SettingsController.NewsPortalSettings newsPortalSettings, int eventUserItemId, int moduleId, int tabId, Article article, ArticleEventShortData articleEventShortData, NotificationContentType notificationContentType)
        {
            ModuleId = moduleId;
            this.tabId = tabId;
            _portalSettings = portalSettings;
            UserAction = notificationContentType;
            this.article = article;
            ArticleEventViewData = articleEventShortData;
            settingsEvents = newsPortalSettings;
            eventUserData = EventsDataDB.GetRegistratedEventUserInfo(eventUserItemId);
            userData = EventsDataDB.GetEventUserInfo(eventUserItemId);
            InitDetailLocation();
        }

        /// <summary>
        /// Sets the detail location in this order of precedence: the mapping for the article's
        /// first category, then the portal-wide "tab_module" setting, then the constructor's
        /// moduleId and tabId. Nothing is done when the article or the registration is missing.
        /// </summary>
        private void InitDetailLocation()
        {
            if (article == null || eventUserData == null)
                return;

            // The article as loaded may have no categories filled in. In that case the article is
            // read again with its categories so the category mapping can still apply.
            if (article.Categories != null && article.Categories.Count > 0)
            {
                Dictionary<int, int[]> whereToOpen = EventsDataDB.GetPortalPostCategoriesWhereToOpen(_portalSettings.PortalId);
                int[] location;
                // Mapping values are stored as [tabId, moduleId]; any other length is ignored. For
                // example an entry 5 → [60, 410] for category 5 gives DetailTabID 60 and
                // DetailModuleID 410.
                if (whereToOpen.TryGetValue(article.Categories[0].Id, out location) && location.Length == 2)
                {
                    DetailModuleID = location[1];
                    DetailTabID = location[0];
                }
            }
            else
            {
                // Uses the same ArticleID-or-RecurringArticleID choice as the constructor.
                Article articleWithCategories = NewsDataDB.GetArticleWithCategories(eventUserData.ArticleID != 0 ? eventUserData.ArticleID : eventUserData.RecurringArticleID, _portalSettings.PortalId, _portalSettings, false);
                if (articleWithCategories.Categories != null && articleWithCategories.Categories.Count > 0)
                {
                    Dictionary<int, int[]> whereToOpen = EventsDataDB.GetPortalPostCategoriesWhereToOpen(_portalSettings.PortalId);
                    int[] location;
                    if (whereToOpen.TryGetValue(articleWithCategories.Categories[0].Id, out location) && location.Length == 2)
                    {
                        DetailModuleID = location[1];
                        DetailTabID = location[0];
                    }
                }
            }

            // If either value is still 0, the setting is tried, even if the other value was
            // already set.
            if (DetailModuleID == 0 || DetailTabID == 0)
            {
                if (!String.IsNullOrEmpty(settingsEvents.EventPostWhereToOpen))
                {
                    // Expected form is "tab_module"; for example "61_412" gives tab 61 and module
                    // 412. A part that fails to parse is written as 0, which sends control on to
                    // the next fallback.
                    string[] parts = settingsEvents.EventPostWhereToOpen.Split("_".ToCharArray());
                    if (parts.Length == 2)
                    {
                        int.TryParse(parts[0], out DetailTabID);
                        int.TryParse(parts[1], out DetailModuleID);
                    }
                }
            }

            // Last resort; with the short constructor this leaves both values at 0.
            if (DetailModuleID == 0 || DetailTabID == 0)
            {
                DetailModuleID = ModuleId;
                DetailTabID = tabId;
            }
        }

        /// <summary>
        /// Gives -1 when there is no visitor record or the visitor has no DNN account; otherwise
        /// the DNN user id. It is passed to GenerateArticleHtml.
        /// </summary>
        private int UserId
        {
            get
            {
                if (userData == null)
                    return -1;
                if (userData.DNNUserID.HasValue)
                    return userData.DNNUserID.Value;
                return -1;
            }
        }

        /// <summary>
        /// Every instance send checks this first. It needs the article with a positive id, the
        /// event data, the registration and the visitor, so later code dereferences them freely.
        /// </summary>
        private bool IsDataOK()
        {
            return article != null && article.ArticleID > 0 && ArticleEventViewData != null && eventUserData != null && userData != null;
        }

        /// <summary>
        /// Loads the recipient list once per instance. The article author's id is passed only when
        /// SendEventRegistrationInfoToArticleAuthor is set; otherwise null is passed. It needs a
        /// non-null article, so callers run IsDataOK first. False means there is no one to notify,
        /// and the caller skips its admin mails.
        /// </summary>
        private bool InitAdministratorsEMails()
        {
            if (AdministratorsEMails == null)
            {
                AdministratorsEMails = EventsDataDB.GetEventRegistrationAdminEmails(_portalSettings.PortalId, article.ArticleID, settingsEvents.SendEventRegistrationInfoToArticleAuthor ? article.UserID : default(int?));
            }
            return AdministratorsEMails.Count > 0;
        }

        #region Parts of email Templates

        /// <summary>
        /// The plain text is "|" + EventUserItemID + "|" + ActivationCode; for example id 17 with
        /// code "abc" gives "|17|abc". After Encrypt it is prefixed with "?key=" and passed to
        /// NavigateURL as the verify parameter, next to the mid parameter for the given module, on
        /// the given tab.
        /// </summary>
        private static string GetCustomPostURLToken(EventEmailUserVerify value, int ModuleID, int TabID)
        {
            string CustomPostURLToken = "?key=" + Encrypt("|" + value.EventUserItemID + "|" + value.ActivationCode, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_SALT_PLACEHOLDER");

            return Globals.NavigateURL(TabID, "",
                  "mid=" + ModuleID,
                  "verify=" + CustomPostURLToken);
        }

        #region E-Mail definitions
        /// <summary>
        /// Without billing data the price blocks are removed and %%PaymentTotal%% becomes the
        /// ticket count.
        /// </summary>
        public void SendApprovalNeeded()
        {
            SendApprovalNeeded(null);
        }

        /// <summary>
        /// Notifies every admin address that a registration waits for approval. Returns with no
        /// mail when the event does not require approval or no admin address was found.
        /// </summary>
        public void SendApprovalNeeded(XDocument xmlBillData)
        {
            if (!IsDataOK())
                return;

            if (ArticleEventViewData.RegistrationApproval == false)
                return;

            if (!InitAdministratorsEMails())
                return;

            // A configured subject goes through token processing. The translated default is only
            // joined to the article title.
            string localSubject = settingsEvents.SubjectApprovalNeeded;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_EMAIL_APPROVAL_NEED") + article.Title;
            else
            {
                ProcessPaymentStatusToken(ref localSubject, xmlBillData);
                localSubject = ProcessEmailPartTokens(localSubject);
            }
            // Templates are kept HTML-encoded in the settings and are decoded before any token is
            // replaced.
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplateApprovalNeeded);
            if (String.IsNullOrEmpty(localBody))
                localBody = Translate.Key("ET_EMAIL_CONFIRM");
            else
            {
                // Payment tokens are filled before the general tokens, the same order every
                // templated method uses.
                ProcessPaymentStatusToken(ref localBody, xmlBillData);
                localBody = ProcessEmailPartTokens(localBody);
            }
            string localFrom = GetFrom();

            // Despite its name this is the mail body: the translated heading, the article title
            // with "<br />" turned into spaces, a blank line, the processed body, then two more
            // line breaks.
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                // One try surrounds the whole loop. An exception for one address ends the loop, so
                // the remaining admins get no mail. The exception is logged and not rethrown.
                foreach (string adminEmail in AdministratorsEMails)
                {
                    // Sends plain text in UTF-8 with empty CC and BCC, no attachments, and the
                    // configured reply-to, using the Host SMTP server and credentials. The
                    // returned message string is not inspected.
                    string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, adminEmail, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendApprovalNeeded)", 1, _portalSettings);
            }
        }

        /// <summary>
        /// Sends the caller's subject and template as given, with no token replacement. Empty
        /// values get defaults: the sender becomes "PortalName &lt;host email&gt;", and the subject
        /// and template fall back to a fixed text and a translated resource. No reply-to is set.
        /// </summary>
        public static void SendApprovalNeeded(PortalSettings portalSettings, string subject, string template, string Email, string From)
        {
            if (string.IsNullOrEmpty(From))
                From = portalSettings.PortalName + " <" + Host.HostEmail + ">";

            if (string.IsNullOrEmpty(subject))
                subject = "Event correspondence: " + portalSettings.PortalName;

            if (string.IsNullOrEmpty(template))
                template = Translate.Key("ET_EMAIL_CONFIRM");

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(From, Email, "", "", "", MailPriority.Normal, subject, MailFormat.Text, Encoding.UTF8, template, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(_MyConfirmEmail)", 1, portalSettings);
            }
        }

        /// <summary>
        /// Same pattern as the static SendApprovalNeeded, with its own default subject and template
        /// key.
        /// </summary>
        public static void SendEventRegistration(PortalSettings portalSettings, string subject, string template, string Email, string From)
        {
            if (string.IsNullOrEmpty(From))
                From = portalSettings.PortalName + " <" + Host.HostEmail + ">";

            if (string.IsNullOrEmpty(subject))
                subject = "Event registration: " + portalSettings.PortalName;

            if (string.IsNullOrEmpty(template))
                template = Translate.Key("ET_EMAIL_REJECT");

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(From, Email, "", "", "", MailPriority.Normal, subject, MailFormat.Text, Encoding.UTF8, template, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendEventRegistration)", 1, portalSettings);
            }
        }

        /// <summary>
        /// Same pattern as the static SendApprovalNeeded, with the awaiting-approval template key
        /// as the default body.
        /// </summary>
        public static void SendAwaitingApproval(PortalSettings portalSettings, string subject, string template, string Email, string From)
        {
            if (string.IsNullOrEmpty(From))
                From = portalSettings.PortalName + " <" + Host.HostEmail + ">";

            if (string.IsNullOrEmpty(subject))
                subject = "Event correspondence: " + portalSettings.PortalName;

            if (string.IsNullOrEmpty(template))
                template = Translate.Key("ET_TEMPLATE_AWAITING_APPROVAL");

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(From, Email, "", "", "", MailPriority.Normal, subject, MailFormat.Text, Encoding.UTF8, template, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendAwaitingApproval)", 1, portalSettings);
            }
        }

        /// <summary>
        /// Same pattern as the other static sends; the default subject is the translated confirm
        /// text followed by the portal name.
        /// </summary>
        public static void SendConfirm(PortalSettings portalSettings, string subject, string template, string Email, string From)
        {
            if (string.IsNullOrEmpty(From))
                From = portalSettings.PortalName + " <" + Host.HostEmail + ">";

            if (string.IsNullOrEmpty(subject))
                subject = Translate.Key("ET_EMAIL_CONFIRM") + portalSettings.PortalName;

            if (string.IsNullOrEmpty(template))
                template = Translate.Key("ET_EMAIL_CONFIRM");

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(From, Email, "", "", "", MailPriority.Normal, subject, MailFormat.Text, Encoding.UTF8, template, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendReject)", 1, portalSettings);
            }
        }

        /// <summary>
        /// Same pattern as the other static sends; the default body is only the translated reason
        /// label.
        /// </summary>
        public static void SendReject(PortalSettings portalSettings, string subject, string template, string Email, string From)
        {
            if (string.IsNullOrEmpty(From))
                From = portalSettings.PortalName + " <" + Host.HostEmail + ">";

            if (string.IsNullOrEmpty(subject))
                subject = Translate.Key("ET_EMAIL_REJECT") + portalSettings.PortalName;

            if (string.IsNullOrEmpty(template))
                template = Translate.Key("ET_REASON");

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(From, Email, "", "", "", MailPriority.Normal, subject, MailFormat.Text, Encoding.UTF8, template, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendReject)", 1, portalSettings);
            }
        }

        /// <summary>
        /// Admin notice for a new registration with no billing data, so price blocks are stripped
        /// and %%PaymentTotal%% shows the ticket count.
        /// </summary>
        public void SendEventRegistration()
        {
            if (!IsDataOK())
                return;

            if (!InitAdministratorsEMails())
                return;

            string localSubject = settingsEvents.SubjectEventRegistration;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_EMAIL_EVENT_REG") + article.Title;
            else
            {
                ProcessPaymentStatusToken(ref localSubject, null);
                localSubject = ProcessEmailPartTokens(localSubject);
            }
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplateEventRegistration);
            if (String.IsNullOrEmpty(localBody))
                localBody = Translate.Key("ET_EMAIL_REJECT");
            else
            {
                ProcessPaymentStatusToken(ref localBody, null);
                localBody = ProcessEmailPartTokens(localBody);
            }

            string localFrom = GetFrom();
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                foreach (string adminEmail in AdministratorsEMails)
                {
                    string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, adminEmail, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendEventRegistration)", 1, _portalSettings);
            }
        }

        /// <summary>
        /// send admin event registration email
        /// </summary>
        /// <param name="eventPayment"></param>
        public void SendEventRegistration(EventPayment eventPayment, payment_status payment_Status)
        {
            // This admin notice fills the price tokens from the payment's bill XML. The given
            // status drives %%PaymentState%% in place of the stored one. It returns when
            // eventPayment is null, which is checked only after the admin list has been loaded and
            // cached.
            if (!IsDataOK())
                return;

            if (!InitAdministratorsEMails())
                return;

            if (eventPayment == null)
                return;

            string localSubject = settingsEvents.SubjectEventRegistration;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_EMAIL_EVENT_REG") + article.Title;
            else
            {
                ProcessPaymentStatusToken(ref localSubject, eventPayment.PaymentXML, payment_Status);
                localSubject = ProcessEmailPartTokens(localSubject);
            }
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplateEventRegistration);
            if (String.IsNullOrEmpty(localBody))
                localBody = Translate.Key("ET_EMAIL_REJECT");
            else
            {
                ProcessPaymentStatusToken(ref localBody, eventPayment.PaymentXML, payment_Status);
                localBody = ProcessEmailPartTokens(localBody);
            }

            string localFrom = GetFrom();
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                foreach (string adminEmail in AdministratorsEMails)
                {
                    string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, adminEmail, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendEventRegistration)", 1, _portalSettings);
            }
        }

        /// <summary>
        /// Builds the sender from the portal's event settings. With name and address set it gives
        /// "Name &lt;address&gt;". With neither set it gives "PortalName &lt;host email&gt;". With
        /// only one set it gives that value alone, so a name with no address is sent as the whole
        /// From value.
        /// </summary>
        private string GetFrom()
        {
            if (!String.IsNullOrEmpty(settingsEvents.DefaultPostFromName) && !String.IsNullOrEmpty(settingsEvents.DefaultPostFromMail))
                return settingsEvents.DefaultPostFromName + " <" + settingsEvents.DefaultPostFromMail + ">";
            else if (String.IsNullOrEmpty(settingsEvents.DefaultPostFromName) && String.IsNullOrEmpty(settingsEvents.DefaultPostFromMail))
                return _portalSettings.PortalName + " <" + Host.HostEmail + ">";
            else if (String.IsNullOrEmpty(settingsEvents.DefaultPostFromName))
                return settingsEvents.DefaultPostFromMail;
            else
                return settingsEvents.DefaultPostFromName;
        }

        /// <summary>
        /// Sent to the visitor after registering for an event that needs approval. This method
        /// fills only the general tokens; payment tokens are not processed here.
        /// </summary>
        public void SendAwaitingApproval()
        {
            if (!IsDataOK())
                return;

            // Returns without mail when the visitor address fails validation; nothing is logged.
            if (!StringHelpers.IsValidEmail(userData.Email))
                return;

            string localSubject = settingsEvents.SubjectAwaitingApproval;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_EMAIL_AWAY_APPROVAL") + article.Title;
            else
                localSubject = ProcessEmailPartTokens(localSubject);
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplateAwaitingApproval);
            if (String.IsNullOrEmpty(localBody))
                localBody = Translate.Key("ET_TEMPLATE_AWAITING_APPROVAL");
            else
                localBody = ProcessEmailPartTokens(localBody);

            string localFrom = GetFrom();
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, userData.Email, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendAwaitingApproval)", 1, _portalSettings);
            }
        }

        /// <summary>
        /// Confirmation to the visitor without billing data. Price blocks are removed,
        /// %%PaymentTotal%% becomes the ticket count, and %%PaymentState%% is taken from the stored
        /// payment if one exists.
        /// </summary>
        public void SendConfirm()
        {
            if (!IsDataOK())
                return;

            if (!StringHelpers.IsValidEmail(userData.Email))
                return;

            string localSubject = settingsEvents.SubjectConfirm;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_EMAIL_CONFIRM") + article.Title;
            else
            {
                ProcessPaymentStatusToken(ref localSubject, null);
                localSubject = ProcessEmailPartTokens(localSubject);
            }
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplateConfirm);
            if (String.IsNullOrEmpty(localBody))
                localBody = Translate.Key("ET_EMAIL_CONFIRM");
            else
            {
                ProcessPaymentStatusToken(ref localBody, null);
                localBody = ProcessEmailPartTokens(localBody);
            }

            string localFrom = GetFrom();
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, userData.Email, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendConfirm)", 1, _portalSettings);
            }
        }

        /// <summary>
        /// send confirmation email with billing data
        /// </summary>
        /// <param name="eventPayment"></param>
        public void SendConfirm(EventPayment eventPayment)
        {
            // Confirmation with billing data. The price tokens come from the payment's bill XML,
            // and %%PaymentState%% comes from the payment's own status.
            if (!IsDataOK())
                return;

            if (!StringHelpers.IsValidEmail(userData.Email))
                return;

            if (eventPayment == null)
                return;

            string localSubject = settingsEvents.SubjectConfirm;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_EMAIL_CONFIRM") + article.Title;
            else
            {
                ProcessPaymentStatusToken(ref localSubject, eventPayment.PaymentXML, eventPayment.PaymentStatus);
                localSubject = ProcessEmailPartTokens(localSubject);
            }
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplateConfirm);
            if (String.IsNullOrEmpty(localBody))
                localBody = Translate.Key("ET_EMAIL_CONFIRM");
            else
            {
                ProcessPaymentStatusToken(ref localBody, eventPayment.PaymentXML, eventPayment.PaymentStatus);
                localBody = ProcessEmailPartTokens(localBody);
            }

            string localFrom = GetFrom();
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, userData.Email, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendConfirm)", 1, _portalSettings);
            }
        }

        /// <summary>
        /// The caller's message fills %%Message%% before the general tokens run. With no template,
        /// the body is the translated reason label followed directly by the message.
        /// </summary>
        public void SendReject(string message)
        {
            if (!IsDataOK())
                return;

            if (!StringHelpers.IsValidEmail(userData.Email))
                return;

            string localSubject = settingsEvents.SubjectReject;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_EMAIL_REJECT") + article.Title;
            else
                localSubject = ProcessEmailPartTokens(localSubject);
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplateReject);
            if (String.IsNullOrEmpty(localBody))
                localBody = Translate.Key("ET_REASON") + message;
            else
            {
                localBody = localBody.Replace("%%Message%%", message);
                localBody = ProcessEmailPartTokens(localBody);
            }

            string localFrom = GetFrom();
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, userData.Email, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendReject)", 1, _portalSettings);
            }
        }

        /// <summary>
        /// The verification link replaces %%Message%%. A configured template without that token is
        /// ignored in favour of the default text plus the link, so the link is always present. The
        /// link uses the constructor's ModuleId and tabId, not the detail location.
        /// </summary>
        public void SendVerify(EventEmailUserVerify eventEmailUserVerify)
        {
            if (!IsDataOK())
                return;

            if (!StringHelpers.IsValidEmail(userData.Email))
                return;

            string localSubject = settingsEvents.SubjectVerify;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_EMAIL_VERIFY") + article.Title;
            else
                localSubject = ProcessEmailPartTokens(localSubject);
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplateVerify);
            if (String.IsNullOrEmpty(localBody) || !localBody.Contains("%%Message%%"))
                localBody = Translate.Key("ET_EMAIL_COMPLETE") + Environment.NewLine + GetCustomPostURLToken(eventEmailUserVerify, ModuleId, tabId);
            else
            {
                localBody = localBody.Replace("%%Message%%", GetCustomPostURLToken(eventEmailUserVerify, ModuleId, tabId));
                localBody = ProcessEmailPartTokens(localBody);
            }

            string localFrom = GetFrom();
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, userData.Email, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendVerify)", 1, _portalSettings);
            }
        }

        /// <summary>
        /// Works out the link target from EventPostWhereToOpen ("tab_module", for example
        /// "61_412"). It falls back to the given ModuleID and TabID when either part is missing or
        /// 0. Only %%Message%% is replaced; other tokens in the template stay as written.
        /// </summary>
        public static void SendVerify(PortalSettings portalSettings, int ModuleID, int TabID, string EventPostWhereToOpen, string subject, string template, string Email, string From, EventEmailUserVerify eventEmailUserVerify)
        {
            if (string.IsNullOrEmpty(From))
                From = portalSettings.PortalName + " <" + Host.HostEmail + ">";

            if (string.IsNullOrEmpty(subject))
                subject = "Event correspondence: " + portalSettings.PortalName;

            int localTabID = 0;
            int localModuleID = 0;
            if (!String.IsNullOrEmpty(EventPostWhereToOpen))
            {
                string[] ddd = EventPostWhereToOpen.Split(Convert.ToChar("_"));
                if (ddd.Length == 2)
                {
                    int.TryParse(ddd[0], out localTabID);
                    int.TryParse(ddd[1], out localModuleID);
                }

            }
            if (localModuleID == 0 || localTabID == 0)
            {
                localModuleID = ModuleID;
                localTabID = TabID;
            }

            if (string.IsNullOrEmpty(template) || !template.Contains("%%Message%%"))
                template = Translate.Key("ET_EMAIL_COMPLETE") + Environment.NewLine + GetCustomPostURLToken(eventEmailUserVerify, localModuleID, localTabID);
            else
                template = template.Replace("%%Message%%", GetCustomPostURLToken(eventEmailUserVerify, localModuleID, localTabID));

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(From, Email, "", "", "", MailPriority.Normal, subject, MailFormat.Text, Encoding.UTF8, template, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendVerify)", 1, portalSettings);
            }
        }

        /// <summary>
        /// Sends the unregistration notice to the visitor, then the same body to each admin with
        /// "ADMIN COPY" put directly before the subject, with no space. The two sends have separate
        /// try blocks, so a failure to the visitor does not stop the admin copies. An invalid
        /// visitor address returns before the admins are reached.
        /// </summary>
        public void SendUnregisterUser()
        {
            if (!IsDataOK())
                return;

            if (!StringHelpers.IsValidEmail(userData.Email))
                return;

            string localSubject = settingsEvents.SubjectUnregisterNotification;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_TEMPLATE_UNREGISTER_NOTIFICATION") + article.Title;
            else
                localSubject = ProcessEmailPartTokens(localSubject);
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplateUnregisterNotification);
            if (String.IsNullOrEmpty(localBody))
                localBody = Translate.Key("ET_UNREGISTER_SUCCESS");
            else
                localBody = ProcessEmailPartTokens(localBody);

            string localFrom = GetFrom();
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, userData.Email, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendUnregisterUser)", 1, _portalSettings);
            }

            #region send to admin about unregistration
            if (!InitAdministratorsEMails())
                return;

            try
            {
                foreach (string adminEmail in AdministratorsEMails)
                {
                    string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, adminEmail, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, "ADMIN COPY" + localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendUnregisterUser)", 1, _portalSettings);
            }
            #endregion
        }

        /// <summary>
        /// Looks up the stored payment for this registration and sends nothing when there is none.
        /// This overload reads eventUserData before any IsDataOK check.
        /// </summary>
        public void SendPaymentRequest()
        {
            EventPayment eventPayment = EventsDataDB.GetEventPayment(eventUserData.Id);
            if (eventPayment != null)
            {
                SendPaymentRequest(eventPayment);
            }
        }


        /// <summary>
        /// m_eventPayment and IsPayPressed back PayThisEvent. The lookup runs at most once per
        /// instance. A null result is cached too, because the flag is set whether or not a payment
        /// was found.
        /// </summary>
        private EventPayment m_eventPayment;
        private bool IsPayPressed = false;
        private EventPayment PayThisEvent
        {
            get
            {
                if (IsPayPressed)
                    return m_eventPayment;

                if (eventUserData != null)
                {
                    m_eventPayment = EventsDataDB.GetEventPayment(eventUserData.Id);
                }
                IsPayPressed = true;
                return m_eventPayment;
            }
        }

        /// <summary>
        /// send payment request email with billing data
        /// </summary>
        /// <param name="eventPayment"></param>
        public void SendPaymentRequest(EventPayment eventPayment)
        {
            // A null argument triggers a database lookup; the method returns only when that also
            // finds nothing. The visitor mail is sent first, then admin copies prefixed "ADMIN
            // COPY" when any admin address exists.
            if (!IsDataOK())
                return;

            if (!StringHelpers.IsValidEmail(userData.Email))
                return;

            if (eventPayment == null)
                eventPayment = EventsDataDB.GetEventPayment(eventUserData.Id);

            if (eventPayment == null)
                return;

            string localSubject = settingsEvents.SubjectPaymentRequest;
            if (String.IsNullOrEmpty(localSubject))
                localSubject = Translate.Key("ET_EMAIL_PAYM_REQ") + article.Title;
            else
            {
                ProcessPaymentStatusToken(ref localSubject, eventPayment.PaymentXML, eventPayment.PaymentStatus);
                localSubject = ProcessEmailPartTokens(localSubject);
            }
            string localBody = HttpUtility.HtmlDecode(settingsEvents.TemplatePaymentRequest);
            if (String.IsNullOrEmpty(localBody))
                localBody = Translate.Key("ET_TEMPLATE_PAYMENT_REQUEST");
            else
            {
                ProcessPaymentStatusToken(ref localBody, eventPayment.PaymentXML, eventPayment.PaymentStatus);
                localBody = ProcessEmailPartTokens(localBody);
            }

            string localFrom = GetFrom();
            string localTitle = Translate.Key("ET_NEW_POST_ADMIN_EMAIL_TITLE") + article.Title.Replace("<br />", " ") + Environment.NewLine + Environment.NewLine + localBody + Environment.NewLine + Environment.NewLine;

            try
            {
                string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, userData.Email, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendPaymentRequest)", 1, _portalSettings);
            }

            if (!InitAdministratorsEMails())
                return;

            try
            {
                foreach (string adminEmail in AdministratorsEMails)
                {
                    string resultMessages = DotNetNuke.Services.Mail.Mail.SendMail(localFrom, adminEmail, "", "", settingsEvents.DefaultReplyTo, MailPriority.Normal, "ADMIN COPY" + localSubject, MailFormat.Text, Encoding.UTF8, localTitle, new string[] { }, Host.SMTPServer, Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(SendPaymentRequest)", 1, _portalSettings);
            }
        }

        #endregion
        
        #endregion

        #region Parts of Email Templates processing

        /// <summary>
        /// Replaces the general tokens in one subject or body. The order is: registration id,
        /// portal logo and name, portal email, portal URL, visitor fields, payment-form blocks, and
        /// last the article tokens through GenerateArticleHtml, which also receives the detail
        /// location and user id. It needs eventUserData and userData non-null, which IsDataOK
        /// guarantees.
        /// </summary>
        private string ProcessEmailPartTokens(string part)
        {
            part = part.Replace("%%EventUserId%%", eventUserData.Id.ToString());
            EvriRen.Modules.LanraVexNews.Tokens.TokenReplace.ReplacePortalLogoToken(ref part, _portalSettings);
            EvriRen.Modules.LanraVexNews.Tokens.TokenReplace.ReplacePortalNameToken(ref part, _portalSettings);
            part = part.Replace("%%PortalEmail%%", _portalSettings.Email);
            try
            {
                if (part.Contains("%%PortalURL%%"))
                    part = part.Replace("%%PortalURL%%", new UriBuilder(HttpContext.Current.Request.Url.Scheme, _portalSettings.DefaultPortalAlias).Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Error in sending Email in EmailNotifications(ProcessPortalURLToken)", 1, _portalSettings);
            }
            part = part.Replace("%%UserFirstName%%", userData.FirstName);
            part = part.Replace("%%UserLastName%%", userData.LastName);
            part = part.Replace("%%UserEmail%%", userData.Email);
            part = part.Replace("%%UserMessage%%", userData.Message);

            // Acts only when both markers are present. Registration applies RemoveOnlyTokens to
            // this pair and RemovePartTokens to the second pair, and CancelRegistration does the
            // reverse. Any other action value leaves both pairs as they are.
            if (part.Contains("[PaymentFormStart]") && part.Contains("[PaymentFormEnd]"))
            {
                if (UserAction == NotificationContentType.Registration)
                    StringHelpers.RemoveOnlyTokens("[PaymentFormStart]", "[PaymentFormEnd]", ref part);
                else if (UserAction == NotificationContentType.CancelRegistration)
                    StringHelpers.RemovePartTokens("[PaymentFormStart]", "[PaymentFormEnd]", ref part);
            }

            if (part.Contains("[PaymentFormStart2]") && part.Contains("[PaymentFormEnd2]"))
            {
                if (UserAction == NotificationContentType.Registration)
                    StringHelpers.RemovePartTokens("[PaymentFormStart2]", "[PaymentFormEnd2]", ref part);
                else if (UserAction == NotificationContentType.CancelRegistration)
                    StringHelpers.RemoveOnlyTokens("[PaymentFormStart2]", "[PaymentFormEnd2]", ref part);
            }


            // settingsEvents is passed in both settings positions; the returned string replaces
            // the input.
            return ArticleDetailsTokens.GenerateArticleHtml(_portalSettings, settingsEvents, settingsEvents, part, article, eventUserData.RecurringID, DetailModuleID, DetailTabID, eventUserData.Id, UserId);
        }

        /// <summary>
        /// Passes no status, so %%PaymentState%% falls back to the stored payment looked up through
        /// PayThisEvent.
        /// </summary>
        private void ProcessPaymentStatusToken(ref string part, XDocument xmlBillData)
        {
            ProcessPaymentStatusToken(ref part, xmlBillData, null);
        }
        /// <summary>
        /// Without bill XML, all three PRICEFORM pairs go through both removal calls,
        /// %%PaymentTotal%% becomes the ticket count (3 tickets gives "3"), and the other price
        /// tokens become empty. With bill XML, Root must contain Currency and UserInput; a missing
        /// one throws out of this method before any mail is sent.
        /// </summary>
        private void ProcessPaymentStatusToken(ref string part, XDocument xmlBillData, payment_status? payment_Status)
        {
            if (xmlBillData == null)
            {
                StringHelpers.RemovePartTokens("[PRICEFORM_START]", "[PRICEFORM_END]", ref part);
                StringHelpers.RemovePartTokens("[PRICEFORM_START2]", "[PRICEFORM_END2]", ref part);
                StringHelpers.RemovePartTokens("[PRICEFORM_START3]", "[PRICEFORM_END3]", ref part);

                StringHelpers.RemoveOnlyTokens("[PRICEFORM_START]", "[PRICEFORM_END]", ref part);
                StringHelpers.RemoveOnlyTokens("[PRICEFORM_START2]", "[PRICEFORM_END2]", ref part);
                StringHelpers.RemoveOnlyTokens("[PRICEFORM_START3]", "[PRICEFORM_END3]", ref part);

                if (part.Contains("%%PaymentTotal%%"))
                    part = part.Replace("%%PaymentTotal%%", eventUserData.NumberOfTickets.ToString());
                if (part.Contains("%%PaymentDiscountPricewTax%%"))
                    part = part.Replace("%%PaymentDiscountPricewTax%%", string.Empty);
                if (part.Contains("%%PaymentDiscountTaxPercent%%"))
                    part = part.Replace("%%PaymentDiscountTaxPercent%%", string.Empty);
                if (part.Contains("[PaidServices]"))
                    part = part.Replace("[PaidServices]", string.Empty);
                if (part.Contains("[VisitorDetails]"))
                    part = part.Replace("[VisitorDetails]", string.Empty);
                if (part.Contains("[AdditionalPriceDetails]"))
                    part = part.Replace("[AdditionalPriceDetails]", string.Empty);
                if (part.Contains("[PaymentCurrency]"))
                    part = part.Replace("[PaymentCurrency]", string.Empty);
            }
            else
            {
                // The Currency value selects the culture that every currency-formatted amount
                // below is written in.
                CultureInfo culture = StringHelpers.GetCultureInfo(xmlBillData.Root.Element("Currency").Value);

                // With bill data the first PRICEFORM pair is always removed.
                StringHelpers.RemovePartTokens("[PRICEFORM_START]", "[PRICEFORM_END]", ref part);
                StringHelpers.RemoveOnlyTokens("[PRICEFORM_START]", "[PRICEFORM_END]", ref part);

                // For "Event" and "Tariffs" input, pairs 2 and 3 are removed as well; any other
                // UserInput value leaves them. Only "Event" fills %%PaymentDiscountPricewTax%%,
                // from OnSitePayment when that element exists.
                if (xmlBillData.Root.Element("UserInput").Value == "Event")
                {
                    StringHelpers.RemovePartTokens("[PRICEFORM_START3]", "[PRICEFORM_END3]", ref part);
                    StringHelpers.RemoveOnlyTokens("[PRICEFORM_START3]", "[PRICEFORM_END3]", ref part);
                    StringHelpers.RemovePartTokens("[PRICEFORM_START2]", "[PRICEFORM_END2]", ref part);
                    StringHelpers.RemoveOnlyTokens("[PRICEFORM_START2]", "[PRICEFORM_END2]", ref part);
                    if (part.Contains("%%PaymentDiscountPricewTax%%"))
                    {
                        if (xmlBillData.Root.Element("OnSitePayment") != null)
                            part = part.Replace("%%PaymentDiscountPricewTax%%", xmlBillData.Root.Element("OnSitePayment").Value);
                        else
                            part = part.Replace("%%PaymentDiscountPricewTax%%", string.Empty);
                    }
                }
                else if (xmlBillData.Root.Element("UserInput").Value == "Tariffs")
                {
                    StringHelpers.RemovePartTokens("[PRICEFORM_START2]", "[PRICEFORM_END2]", ref part);
                    StringHelpers.RemoveOnlyTokens("[PRICEFORM_START2]", "[PRICEFORM_END2]", ref part);
                    StringHelpers.RemovePartTokens("[PRICEFORM_START3]", "[PRICEFORM_END3]", ref part);
                    StringHelpers.RemoveOnlyTokens("[PRICEFORM_START3]", "[PRICEFORM_END3]", ref part);
                    if (part.Contains("%%PaymentDiscountPricewTax%%"))
                        part = part.Replace("%%PaymentDiscountPricewTax%%", string.Empty);
                }

                // Amounts are parsed with the invariant culture and printed as currency in the
                // bill culture. For example TariffWithoutTax "12.50" is read as 12.50 whatever the
                // server culture, then written with that culture's currency symbol and separators.
                if (part.Contains("%%PaymentDiscountTaxPercent%%"))
                    part = part.Replace("%%PaymentDiscountTaxPercent%%", string.Format(culture, "{0:C}", Convert.ToDecimal(xmlBillData.Root.Element("Content").Element("TaxRate").Value, System.Globalization.CultureInfo.InvariantCulture)));
                if (part.Contains("[PaidServices]"))
                    part = part.Replace("[PaidServices]", string.Format(culture, "{0:C}", Convert.ToDecimal(xmlBillData.Root.Element("Content").Element("TariffWithoutTax").Value, System.Globalization.CultureInfo.InvariantCulture)));
                if (part.Contains("[VisitorDetails]"))
                    part = part.Replace("[VisitorDetails]", string.Format(culture, "{0:C}", Convert.ToDecimal(xmlBillData.Root.Element("Content").Element("Vat").Value, System.Globalization.CultureInfo.InvariantCulture)));
                // Tax is scaled to a percentage without currency formatting. "0.19" becomes 19.00
                // and is printed in the current thread culture, not the bill culture.
                if (part.Contains("[AdditionalPriceDetails]"))
                    part = part.Replace("[AdditionalPriceDetails]", (Convert.ToDecimal(xmlBillData.Root.Element("Tax").Value, System.Globalization.CultureInfo.InvariantCulture) * 100).ToString());
                if (part.Contains("[PaymentCurrency]"))
                    part = part.Replace("[PaymentCurrency]", string.Format(culture, "{0:C}", Convert.ToDecimal(xmlBillData.Root.Element("Content").Element("Tariff").Value, System.Globalization.CultureInfo.InvariantCulture)));

                if (part.Contains("%%PaymentTotal%%"))
                {
                    // "Single" and "Fixed" show PriceSingle unchanged. Any other PriceType value
                    // leaves %%PaymentTotal%% in the text.
                    switch (xmlBillData.Root.Element("PriceType").Value)
                    {
                        case "Single":
                        case "Fixed":
                            part = part.Replace("%%PaymentTotal%%", xmlBillData.Root.Element("PriceSingle").Value);
                            break;
                        case "Tickets":
                            StringBuilder total = new StringBuilder();
                            total.Append(xmlBillData.Root.Element("PriceSingle").Value);
                            // Tickets/Items lists the ticket types. Content/Items lists the chosen
                            // tickets, each with an id attribute and a count attribute.
                            XElement ticketTypes = xmlBillData.Root.Element("Tickets").Element("Items");
                            XElement selectedTickets = xmlBillData.Root.Element("Content").Element("Items");
                            if (ticketTypes != null && selectedTickets != null)
                            {
                                int ticketTypeCount = ticketTypes.Elements("Item").Count();
                                int definedTicketCount = ticketTypes.Elements("Item").Count();
                                if (ticketTypeCount > 0 && ticketTypeCount >= definedTicketCount)
                                {
                                    // Each chosen ticket's id is a zero-based index into the
                                    // ticket types. For example PriceSingle "50" with id 1 (titled
                                    // "Adult") and count 2 builds "50: Adult x 2, ", and the last
                                    // two characters are then cut.
                                    total.Append(": ");
                                    foreach (XElement selectedTicket in selectedTickets.Elements())
                                    {
                                        total.Append(ticketTypes.Elements("Item").ElementAt(Convert.ToInt16(selectedTicket.Attribute("id").Value)).Element("Title").Value + " x " + selectedTicket.Attribute("count").Value + ", ");
                                    }
                                    // Drops the trailing ", ". If no tickets were chosen, it drops
                                    // the ": " just added, leaving only PriceSingle.
                                    total.Remove(total.Length - 2, 2);
                                }
                            }
                            part = part.Replace("%%PaymentTotal%%", total.ToString());
                            break;
                    }
                }
            }
            // The status is taken from the argument, or else from the stored payment. With
            // neither, the token is emptied.
            if (part.Contains("%%PaymentState%%"))
            {
                if (payment_Status == null && PayThisEvent != null)
                    payment_Status = PayThisEvent.PaymentStatus;
                if (payment_Status != null)
                {
                    // Each status maps to a translated resource key. Expired shares the Canceled
                    // key, and values not listed use the Completed key.
                    switch (payment_Status)
                    {
                        case payment_status.Completed:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusCompleted"));
                            break;
                        case payment_status.Canceled:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusCanceled"));
                            break;
                        case payment_status.Pending:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusPending"));
                            break;
                        case payment_status.Canceled_Reversal:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusCanceledReversal"));
                            break;
                        case payment_status.Created:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusCreated"));
                            break;
                        case payment_status.Denied:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusDenied"));
                            break;
                        case payment_status.Expired:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusCanceled"));
                            break;
                        case payment_status.Failed:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusFailed"));
                            break;
                        case payment_status.Processed:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusProcessed"));
                            break;
                        case payment_status.Refunded:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusRefunded"));
                            break;
                        case payment_status.Reversed:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusReversed"));
                            break;
                        case payment_status.Voided:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusVoided"));
                            break;
                        default:
                            part = part.Replace("%%PaymentState%%", Translate.Key("PaymentStatusCompleted"));
                            break;
                    }
                }
                else
                    part = part.Replace("%%PaymentState%%", string.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Puts the separator before every uppercase character; for example "aBcD" with '-' gives
        /// "a-Bc-D". '-' is not part of the standard Base64 alphabet, so in the Encrypt output
        /// every '-' is an added separator.
        /// </summary>
        private static string SeparateCaps(string pascalString, char separator)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var c in pascalString)
            {
                if (char.IsUpper(c))
                    sb.Append(separator);
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns plain text into a URL-ready token. The UTF-8 bytes are encrypted with
        /// RijndaelManaged at its defaults (128-bit block, CBC, PKCS7 padding), then
        /// Base64-encoded, dash-separated by SeparateCaps and URL-encoded.
        /// </summary>
        private static string Encrypt(string toEncrypt, string key, string salt)
        {
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

            using (RijndaelManaged rDel = new RijndaelManaged())
            {
                // Key and IV are both derived from the key and salt strings. Any decryption must
                // derive them the same way.
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(System.Text.Encoding.ASCII.GetBytes(key), System.Text.Encoding.ASCII.GetBytes(salt));
                // The first 32 derived bytes become the 256-bit key and the next 16 the IV.
                // Swapping the two GetBytes calls would change both values.
                using (ICryptoTransform cTransform = rDel.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16)))
                {
                    using (MemoryStream mStream = new MemoryStream())
                    {
                        using (CryptoStream cStream = new CryptoStream(mStream, cTransform, CryptoStreamMode.Write))
                        {
                            cStream.Write(toEncryptArray, 0, toEncryptArray.Length);
                            // Writes the final padded block so the stream holds the full
                            // ciphertext before it is read.
                            cStream.FlushFinalBlock();

                            string result = Convert.ToBase64String(mStream.ToArray());
                            // UrlEncode escapes the Base64 characters '+', '/' and '=', so the
                            // token survives as a query-string value.
                            return HttpUtility.UrlEncode(SeparateCaps(result, '-'));
                        }
                    }
                }
            }
        }
    }
}
