/*
 * Blocks or restores input on the remote machine from a viewer command. Execute needs the
 * DisableInput license feature and remote control to be available. It also needs the assist side
 * to be running as a service; otherwise it shows a failure notice with an elevation link and
 * returns. When input is already blocked, FWD_BLOCK_INPUT is sent with 0 and no consent check.
 * Blocking sends 1, but only when the DISABLE_REMOTE_INPUT consent permits it; otherwise consent
 * is requested instead. Exceptions are passed to the crash handler.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Services.Notifications;
using CrashHandlerUtil = CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels.Commands
{
    public class RemoteInputCommand : CommandBase
    {
        private RemoteInputDetails RemoteInputDetails
        {
            get;
        }
        private RemoteControlDetails RemoteControlDetails
        {
            get;
        }

        private LicenseManager LicenseManager
        {
            get;
        }

        private UserConsent UserConsent
        {
            get;
        }
        private ElevateToAdminModeDetails ElevateToAdminModeDetails
        {
            get;
        }

        public RemoteInputCommand(
            RemoteControlDetails RemoteControlDetails,
            LicenseManager LicenseManager,
            RemoteInputDetails RemoteInputDetails,
            UserPermissionHandler UserPermissionHandler,
            ElevateToAdminModeDetails ElevateToAdminModeDetails)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.LicenseManager = LicenseManager;
                this.RemoteInputDetails = RemoteInputDetails;
                // A throw from this keyed lookup skips the assignment after it, leaving
                // ElevateToAdminModeDetails unset.
                UserConsent = UserPermissionHandler.UserConsents["DISABLE_REMOTE_INPUT"];
                this.ElevateToAdminModeDetails = ElevateToAdminModeDetails;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0).ConfigureAwait(true);
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.DisableInput)
                    && RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    if (!ElevateToAdminModeDetails.IsAssistRunningAsService)
                    {
                        // The format arguments fill the template's {0} with the feature name and
                        // {1} with the edition name. If the main window's DataContext is not a
                        // MainViewModel, the call below throws into the catch.
                        string NotifyMessage = string.Format(Application.Current.Resources["Notify.ElevateToAdminModeRequired"].ToString(),
                            LicenseManager.GetFeatureName(FeaturesList.DisableInput), LicenseManager.GetEditionName());

                        (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Failure, NotifyMessage, HyperlinkID.ElevateToAdminMode);
                        return;
                    }

                    // Re-enabling input skips the consent check; only the blocking direction is
                    // gated.
                    if (RemoteInputDetails.IsDisableRemoteInputActive)
                    {
                        TrackFeatureEvent("EnableRemoteInput");
                        CSharpUtils.Logger.Logger.Instance?.Info("Enable remote input clicked");
                        // The message is the protocol name, a space and 0. The task is not
                        // awaited, so Execute returns without knowing whether delivery succeeded.
                        _ = CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler.SendProtocolToGateway(
                            QuaneVik.Resources.ProtocolDefinitions.FWD_BLOCK_INPUT + " " + 0);
                    }
                    else
                    {
                        if (UserConsent.CanExecuteAction())
                        {
                            TrackFeatureEvent("DisableRemoteInput");
                            CSharpUtils.Logger.Logger.Instance?.Info("Disable remote input clicked");
                            _ = CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler.SendProtocolToGateway(
                                QuaneVik.Resources.ProtocolDefinitions.FWD_BLOCK_INPUT + " " + 1);
                        }
                        else
                        {
                            // No block request goes out on this path.
                            UserConsent.RequestConsent();
                        }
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
