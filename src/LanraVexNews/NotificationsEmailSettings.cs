/*
 * Holds serializable string settings for notification emails: a subject and a template for each of
 * six article, event and comment cases, plus default sender mail, reply-to and sender name.
 * Whether these settings count as present depends only on the link setting, not on any subject or
 * template.
 */
using System;

namespace EvriRen.Modules.LanraVexNews
{
    [Serializable]
    public class NotificationsEmailSettings : INotificationsEmailSettings
    {
        public string NotificationsLinkWhereToOpen { get; set; }
 
        public string NotificationSubjectNewArticle { get; set; }
        public string NotificationSubjectNewEvent { get; set; }
        public string NotificationSubjectEditArticle { get; set; }
        public string NotificationSubjectRequestForApproveArticle { get; set; }
 
        public string NotificationSubjectNewComment { get; set; }
        public string NotificationSubjectRequestForApproveComment { get; set; }

 
        public string NotificationTemplateNewArticle { get; set; }
        public string NotificationTemplateNewEvent { get; set; }
        public string NotificationTemplateEditArticle { get; set; }
        public string NotificationTemplateRequestForApproveArticle { get; set; }
 
        public string NotificationTemplateNewComment { get; set; }
        public string NotificationTemplateRequestForApproveComment { get; set; }

 
        public string NotificationDefaultFromMail { get; set; }
        public string NotificationDefaultReplyTo { get; set; }
        public string NotificationDefaultFromName { get; set; }

        /// <summary>
        /// Only NotificationsLinkWhereToOpen is checked, so settings with every subject and
        /// template filled but a null or empty link return false.
        /// </summary>
        public bool NotificationSettingsExist()
        {
            if (!string.IsNullOrEmpty(NotificationsLinkWhereToOpen))
            {
                return true;
            }
            else
                return false;
        }
    }
}
