/*
 * Copies a Bitmap passed as the command parameter to the clipboard through ClipboardService, run
 * inside DelegateThread.PerformAsUIThread. On success it raises CopySuccess and shows a success
 * notification; otherwise it shows a failure notification built from the CopyFailed resource. Each
 * notification message is also logged.
 */
using CSharpUtils.ClipboardUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;

namespace QuaneVik.ViewModels.Commands
{
    public class CopyImageToClipboardCommand : CommandBase
    {
        public event Action CopySuccess;
        /// <summary>
        /// Shows a notification with an empty second text and logs the message, using an empty
        /// string for null. It returns true even when the catch runs, so its result carries no
        /// information.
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
                Logger.Instance?.Info("Copy image to clipboard clicked");
                var ShowNotificationFunction = new Func<NotificationSeverity, string, bool>(ShowNotification);
                // A parameter that is not a Bitmap reaches the clipboard call as null through the
                // as cast. The branch follows the bool that PerformAsUIThread returns.
                if (DelegateThread.PerformAsUIThread(() => ClipboardService.CopyImageToClipboard(parameter as Bitmap)))
                {
                    CopySuccess?.Invoke();
                    ShowNotificationFunction(NotificationSeverity.Success, "Copied Image To Clipboard");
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
