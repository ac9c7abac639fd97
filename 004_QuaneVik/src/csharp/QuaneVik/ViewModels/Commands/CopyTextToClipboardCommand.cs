/*
 * Copies the command parameter, cast with as to a string, to the clipboard through
 * ClipboardService inside DelegateThread.PerformAsUIThread. On success it raises CopySuccess and
 * shows a success notification whose wording depends on whether the string looks like a link. On
 * failure it shows the CopyFailed resource text. Each message is also logged.
 */
using CSharpUtils.ClipboardUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;

namespace QuaneVik.ViewModels.Commands
{
    public class CopyTextToClipboardCommand : CommandBase
    {
        public event Action CopySuccess;
        /// <summary>
        /// Returns true even when the catch runs, so the result only lets it be wrapped in a Func.
        /// </summary>
        bool ShowNotification(NotificationSeverity NotificationSeverity, string Message)
        {
            try
            {
                NotificationService.ShowNewNotification(NotificationSeverity, Message, String.Empty);
                Logger.Instance?.Info(Message ?? string.Empty);
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
            return true;
        }
        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                TrackFeatureEvent();
                Logger.Instance?.Info("Copy text to clipboard clicked");
                var ShowNotificationFunction = new Func<NotificationSeverity, string, bool>(ShowNotification);
                if (DelegateThread.PerformAsUIThread(
                    () => ClipboardService.CopyTextToClipboard(parameter as string)))
                {
                    CopySuccess?.Invoke();
                    if ((parameter as string).StartsWith("https"))
                    {
                        ShowNotificationFunction(NotificationSeverity.Success, "Copied Link To Clipboard");
                    }
                    else
                    {
                        ShowNotificationFunction(NotificationSeverity.Success, "Copied Text To Clipboard");
                    }
                }
                else
                {
                    ShowNotificationFunction(NotificationSeverity.Failure,
                        Application.Current.Resources["CopyFailed"].ToString());
                }

            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
    }
}
