/*
 * Turns blackout of the remote monitor on or off. Execute goes ahead only when the BlackenScreen
 * license feature and remote control are both available. If the assist side is not running as a
 * service, it posts an elevation notice and stops. If blackout is already active, it sends the
 * forwarding protocol with 0 at once. Otherwise it sends 1 only once the BLACKEN_MONITOR consent
 * allows it, and asks for that consent when it does not. Errors from the constructor and from
 * Execute go to the crash handler instead of propagating.
 */
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Services.Notifications;
using HyperlinkID = QuaneVik.Services.Notifications.HyperlinkID;
using CrashHandlerUtil = CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels.Commands
{
    public class BlackenScreenCommand : CommandBase
    {
        private BlackenScreenDetails BlackenScreenDetails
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

        public BlackenScreenCommand(
            RemoteControlDetails RemoteControlDetails,
            LicenseManager LicenseManager,
            BlackenScreenDetails BlackenScreenDetails,
            UserPermissionHandler UserPermissionHandler,
            ElevateToAdminModeDetails ElevateToAdminModeDetails)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.LicenseManager = LicenseManager;
                this.BlackenScreenDetails = BlackenScreenDetails;
                // The consent is looked up by key in the shared handler. The assignments run in
                // order, so if this lookup throws, the next line is skipped and
                // ElevateToAdminModeDetails stays unset.
                UserConsent = UserPermissionHandler.UserConsents["BLACKEN_MONITOR"];
                this.ElevateToAdminModeDetails = ElevateToAdminModeDetails;

            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Nothing awaits this async void method, so the try/catch below is the only place its
        /// errors are handled.
        /// </summary>
        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0).ConfigureAwait(true);
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.BlackenScreen) && RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    if (!ElevateToAdminModeDetails.IsAssistRunningAsService)
                    {
                        // The resource template receives the feature name as {0} and the edition
                        // name as {1}.
                        string NotifyMessage = string.Format(Application.Current.Resources["Notify.ElevateToAdminModeRequired"].ToString(),
                            LicenseManager.GetFeatureName(FeaturesList.BlackenScreen), LicenseManager.GetEditionName());

                        (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Failure, NotifyMessage, HyperlinkID.ElevateToAdminMode);
                        return;
                    }
                    // Only switching blackout on needs consent; switching it off does not. The
                    // current state is read from BlackenScreenDetails rather than tracked in this
                    // class.
                    if (BlackenScreenDetails.IsBlackenScreenActive)
                    {
                        TrackFeatureEvent("UnblankScreen");
                        CSharpUtils.Logger.Logger.Instance?.Info("Unblank screen clicked");
                        // The returned task is discarded, so Execute does not wait for the send,
                        // and failures reported through that task never reach the catch below.
                        _ = ProtocolHandler.SendProtocolToGateway(QuaneVik.Resources.ProtocolDefinitions.FWD_BLACKEN_MONITOR + " " + 0);
                    }
                    else
                    {
                        if (UserConsent.CanExecuteAction())
                        {
                            TrackFeatureEvent("BlackenScreen");
                            CSharpUtils.Logger.Logger.Instance?.Info("Blacken screen clicked");
                            _ = ProtocolHandler.SendProtocolToGateway(QuaneVik.Resources.ProtocolDefinitions.FWD_BLACKEN_MONITOR + " " + 1);
                        }
                        else
                        {
                            // This branch sends nothing.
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
