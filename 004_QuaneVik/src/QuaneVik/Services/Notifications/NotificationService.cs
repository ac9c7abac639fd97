using System;
using System.Threading.Tasks;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.Dialogs;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Services.Notifications
{
    /// <summary>
    /// Shows the in-app notifications (a toast over the main window, with an optional link that runs a command).
    /// </summary>
    public static class NotificationService
    {
        public static void ShowNewNotification(NotificationSeverity NotificationSeverity, string NotificationMessage, string HyperlinkText = "", CommandBase HyperlinkCommand = null)
        {
            try
            {
                DelegateThread.PerformAsUIThread(() =>
                {
                    new Notification(NotificationSeverity, NotificationMessage, HyperlinkText, HyperlinkCommand).Show();
                });
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public static async Task ShowNewNotificationAsync(NotificationSeverity NotificationSeverity, string NotificationMessage, string HyperlinkText = "", CommandBase HyperlinkCommand = null)
        {
            await Task.Delay(0);
            ShowNewNotification(NotificationSeverity, NotificationMessage, HyperlinkText, HyperlinkCommand);
        }
    }
}
