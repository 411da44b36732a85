/*
 * Distinguishes registration notifications (0) from cancel-registration notifications (1).
 */
namespace EvriRen.Modules.LanraVexNews.Events
{
    public enum NotificationContentType
    {
        Registration = 0,
        CancelRegistration = 1
    };
}
