/*
 * Maps a notification type to its settings column name for SQL: the two approval requests get
 * fixed names, every other type uses its enum member name.
 */
namespace EvriRen.Modules.LanraVexNews.Notifications
{
    public static class NotificationTypeExtensions
    {
        public static string ToColumnName(this NotificationType notificationType)
        {
            switch(notificationType)
            {
                case NotificationType.RequestForApproveArticle: return "ApproveArticle";
                case NotificationType.RequestForApproveComment: return "ApproveComment";
                default: return notificationType.ToString();
            }
        }
    }
}
