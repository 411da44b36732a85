/*
 * Plain data holders for event post settings, email settings, verification codes and mail
 * recipients; the classes hold no logic and only carry values between callers.
 * EventPostSettingsInfo and EventPostSettings share their first eight properties. The first adds a
 * nullable recurring ID plus article and category IDs, and the second adds a send type, an
 * optional interval value and an active flag. Only EventPostEmailSettings has a constructor that
 * assigns values; the other classes leave strings null and numbers zero until set.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public sealed class EventPostSettingsInfo
    {
        public int Id { get; set; }
        public int PortalID { get; set; }
        public byte PostType { get; set; }
        public string Name { get; set; }
        public bool SentToSubscriptionUsers { get; set; }

        public bool SendToEventAtendees { get; set; }
        public string EmailSubject { get; set; }
        public string Template { get; set; }

        /// <summary>
        /// Nullable, so a setting can carry no recurring value, unlike ArticleID and CategoryID
        /// below, which default to zero when unset.
        /// </summary>
        public Int32? RecurringID { get; set; }

        public int ArticleID { get; set; }

        public int CategoryID { get; set; }
    }

    /// <summary>
    /// Shares its first eight properties with EventPostSettingsInfo, but has sending fields in
    /// place of the article, category and recurring IDs.
    /// </summary>
    public sealed class EventPostSettings
    {
        public int Id { get; set; }
        public int PortalID { get; set; }
        public byte PostType { get; set; }
        public string Name { get; set; }
        public bool SentToSubscriptionUsers { get; set; }

        public bool SendToEventAtendees { get; set; }
        public string EmailSubject { get; set; }
        public string Template { get; set; }

        public byte SendType { get; set; }
        /// <summary>
        /// Nullable, so a missing interval stays distinct from an interval of zero.
        /// </summary>
        public int? SendIntervalValue { get; set; }
        public bool Active { get; set; }        
    }

    public sealed class EventPostEmailSettings : IEventPostEmailSettings
    {
        /// <summary>
        /// Sets every string property to empty so readers never get null; PortalID,
        /// CreatePostLogFile and the other flags keep their defaults of zero and false.
        /// </summary>
        public EventPostEmailSettings()
        {
            EventPostWhereToOpen = string.Empty;
            DefaultPostFromMail = string.Empty;
            DefaultReplyTo = string.Empty;
            DefaultPostFromName = string.Empty;
            SubjectApprovalNeeded = string.Empty;
            SubjectEventRegistration = string.Empty;
            SubjectAwaitingApproval = string.Empty;
            SubjectConfirm = string.Empty;
            SubjectReject = string.Empty;
            SubjectVerify = string.Empty;
            SubjectPaymentRequest = string.Empty;
            SubjectUnregisterNotification = string.Empty;
            TemplateApprovalNeeded = string.Empty;
            TemplateEventRegistration = string.Empty;
            TemplateAwaitingApproval = string.Empty;
            TemplateConfirm = string.Empty;
            TemplateReject = string.Empty;
            TemplateVerify = string.Empty;
            TemplatePaymentRequest = string.Empty;
            TemplateUnregisterNotification = string.Empty;

            // The only flag that starts true, so double opt-in verification is on unless a caller
            // turns it off.
            DoubleOptInUserVerification = true;
        }


        public int PortalID { get; set; }

        public string EventPostWhereToOpen { get; set; }
        public bool CreatePostLogFile { get; set; }
        public string DefaultPostFromMail { get; set; }
        public string DefaultReplyTo { get; set; }
        public string DefaultPostFromName { get; set; }
        public string SubjectApprovalNeeded { get; set; }

        public string SubjectEventRegistration { get; set; }
        public string SubjectAwaitingApproval { get; set; }
        public string SubjectConfirm { get; set; }
        public string SubjectReject { get; set; }
        public string SubjectVerify { get; set; }

        public string SubjectPaymentRequest { get; set; }

        public string SubjectUnregisterNotification { get; set; }

        public string TemplateApprovalNeeded { get; set; }

        public string TemplateEventRegistration { get; set; }
        public string TemplateAwaitingApproval { get; set; }
        public string TemplateConfirm { get; set; }
        public string TemplateReject { get; set; }
        public string TemplateVerify { get; set; }
        public string TemplatePaymentRequest { get; set; }
        public string TemplateUnregisterNotification { get; set; }

        public bool EventRegistrationEnableCaptcha { get; set; }
        public bool DoubleOptInUserVerification { get; set; }
        public bool EventRegistrationTermsAndConditionsAgreement { get; set; }
        public bool EventRegistrationEmailUseAgreement { get; set; }
    }

    /// <summary>
    /// Pairs an event user item ID with a Guid activation code; ActivationCode is Guid.Empty until
    /// it is assigned.
    /// </summary>
    public sealed class EventEmailUserVerify
    {
        public EventEmailUserVerify()
        {
        }

        public Int32 EventUserItemID { get; set; }
        public System.Guid ActivationCode { get; set; }
    }

    public sealed class SendToUserInfo
    {
        public int UserId { get; set; }
        public String Email { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        /// <summary>
        /// Nullable, so a recipient need not have a registration ID.
        /// </summary>
        public int? RegistrationID { get; set; }
    }
}
