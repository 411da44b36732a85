/*
 * Contract for a portal's event email settings: default sender address, name and reply-to, where a
 * post opens, whether a post log file is created, and registration options such as captcha, double
 * opt-in and agreement checkboxes.
 */
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public interface IEventPostEmailSettings
    {          
        int PortalID { get; set; }
        string EventPostWhereToOpen { get; set; }
        bool CreatePostLogFile { get; set; }

        string DefaultPostFromMail { get; set; }
        string DefaultReplyTo { get; set; }
        string DefaultPostFromName { get; set; }
       
        /// <summary>
        /// There are eight subjects, and each matches one of the eight templates below by suffix,
        /// so adding a mail kind means adding both a subject and a template.
        /// </summary>
        string SubjectApprovalNeeded { get; set; }
        string SubjectEventRegistration { get; set; }
        string SubjectAwaitingApproval { get; set; }
        string SubjectConfirm { get; set; }
        string SubjectReject { get; set; }
        string SubjectVerify { get; set; }
        string SubjectPaymentRequest { get; set; }
        string SubjectUnregisterNotification { get; set; }

        string TemplateApprovalNeeded { get; set; }
        string TemplateEventRegistration { get; set; }
        string TemplateAwaitingApproval { get; set; }
        string TemplateConfirm { get; set; }
        string TemplateReject { get; set; }
        string TemplateVerify { get; set; }
        string TemplatePaymentRequest { get; set; }
        string TemplateUnregisterNotification { get; set; }

        bool EventRegistrationEnableCaptcha { get; set; }
        bool DoubleOptInUserVerification { get; set; }
        bool EventRegistrationTermsAndConditionsAgreement { get; set; }
        bool EventRegistrationEmailUseAgreement { get; set; }          
    }
}
