/*
 * Notification severities, with DefaultNotificationSeverity as the zero value.
 */
namespace QuaneVik.Services.Notifications
{
    public enum NotificationSeverity
    {
        DefaultNotificationSeverity,
        Info,
        Warning,
        Success,
        Failure
    }
}
