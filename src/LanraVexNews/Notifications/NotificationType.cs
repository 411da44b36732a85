/*
 * Notification kinds, numbered 0 to 6, covering new, edited, approval-request and rejected
 * articles, new events and comments.
 */
namespace EvriRen.Modules.LanraVexNews.Notifications
{
    public enum NotificationType
    {
        NewArticle                 = 0,
        NewEvent                   = 1,
        EditArticle                = 2,
        RequestForApproveArticle   = 3,
        NewComment                 = 4,
        RequestForApproveComment   = 5,
        RejectArticle              = 6
    }
}
