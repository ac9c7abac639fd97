/*
 * Types the local clipboard text into the remote session as keystrokes. Execute checks the
 * ClipboardSupport license and remote control availability. It then requires a clipboard setting
 * that lets the viewer paste to the agent. The clipboard text is read through
 * DelegateThread.PerformAsUIThread and must be non-empty and at most 250 characters. Each
 * character then becomes a key-down and a key-up keyboard protocol message. Refusals are logged,
 * and only the length limit is shown to the user.
 */
using System;
using System.Threading.Tasks;
using CSharpUtils.ClipboardUtils;
using System.Windows;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.ServerProperties;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using CrashHandlerUtil = CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels.Commands
{
    public class SendClipboardKeystrokesCommand : CommandBase
    {
        private RemoteControlDetails RemoteControlDetails
        {
            get;
        }

        private LicenseManager LicenseManager
        {
            get;
        }

        private ServerProperties ServerProperties
        {
            get;
        }

        public SendClipboardKeystrokesCommand(
            RemoteControlDetails RemoteControlDetails,
            LicenseManager LicenseManager,
            ServerProperties ServerProperties
        )
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.LicenseManager = LicenseManager;
                this.ServerProperties = ServerProperties;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }


        /// <summary>
        /// Builds one keyboard message: the command, the scan code in hex with a 0x prefix, the
        /// Unicode value in decimal, D or U, the modifier mask, and the extended-key flag, which is
        /// fixed at '0'. For example, 'A' with scan code 0 gives "&lt;CMD_KEYBOARD&gt; 0x0 65 D 0
        /// 0".
        /// </summary>
        private void SendHTMLViewerKeyboardProtocol(
            int ScanCode,
            int Unicode,
            bool IsKeyUp,
            int ModifierKeys)
        {
            char isExtendedKey = '0';

            // The send is fire-and-forget, so this method returns before the message is delivered.
            _ = CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler.SendProtocolToGateway(string.Format("{0} 0x{1:X} {2} {3} {4} {5}",
                                                QuaneVik.Resources.ProtocolDefinitions.CMD_KEYBOARD,
                                                ScanCode,
                                                Unicode,
                                                IsKeyUp ? 'U' : 'D',
                                                ModifierKeys,
                                                isExtendedKey));
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0).ConfigureAwait(true);
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.ClipboardSupport) && RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    TrackFeatureEvent("");
                    CSharpUtils.Logger.Logger.Instance?.Info("Send clipboard keystrokes clicked");
                    // Only the two-way and viewer-to-agent settings allow pasting. Any other
                    // setting is only logged, with no user notice.
                    if (ServerProperties.ClipboardSetting != ClipboardSettings.AllowTwoWayClipboard
                        && ServerProperties.ClipboardSetting != ClipboardSettings.AllowViewerToAgentClipboard)
                    {
                        CSharpUtils.Logger.Logger.Instance?.Info("Clipboard permission to paste is not available.");
                        return;
                    }
                    string ClipboardText = DelegateThread.PerformAsUIThread(() => ClipboardService.GetTextFromClipboard());
                    // Null and empty clipboard text both end up here; the length test adds no
                    // further case.
                    if (string.IsNullOrEmpty(ClipboardText) || ClipboardText.Length <= 0)
                    {
                        CSharpUtils.Logger.Logger.Instance?.Info("Send clipboard keystrokes is empty.");
                        return;
                    }
                    // 250 characters pass and 251 are refused, so one run sends at most 500
                    // messages.
                    if (ClipboardText.Length > 250)
                    {

                        NotificationService.ShowNewNotification(NotificationSeverity.Success, Application.Current.Resources["Notify.ClipboardKeystrokesLimitExceeded"].ToString());
                        CSharpUtils.Logger.Logger.Instance?.Info("Send clipboard keystrokes limit exceeded.");
                        return;
                    }

                    // Each char is a UTF-16 code unit, so a character outside the Basic
                    // Multilingual Plane is sent as two separate surrogate values. Down and up
                    // sends are started in order but never awaited.
                    foreach (var key in ClipboardText)
                    {
                        // Scan code 0 and modifiers 0 mean the key is identified by its Unicode
                        // value alone.
                        SendHTMLViewerKeyboardProtocol(0, key, false, 0);
                        SendHTMLViewerKeyboardProtocol(0, key, true, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
