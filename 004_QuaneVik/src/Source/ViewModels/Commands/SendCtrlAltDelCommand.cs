/*
 * Sends Ctrl+Alt+Del to the remote machine. Execute needs the CtrlAltDelSupport license and remote
 * control to be available. It also needs the assist side to be running as a service; otherwise
 * NotifyElevateToAdminMode shows a failure notice with an elevation link and nothing is sent. No
 * user consent is checked. Exceptions are handed to the crash handler.
 */
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Services.Notifications;
using CrashHandlerUtil = CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels.Commands
{
    public class SendCtrlAltDelCommand : CommandBase
    {
        private RemoteControlDetails RemoteControlDetails
        {
            get;
        }

        private LicenseManager LicenseManager
        {
            get;
        }

        private ElevateToAdminModeDetails ElevateToAdminModeDetails
        {
            get;
        }

        public SendCtrlAltDelCommand(
            RemoteControlDetails RemoteControlDetails,
            LicenseManager LicenseManager,
            ElevateToAdminModeDetails ElevateToAdminModeDetails
        )
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.LicenseManager = LicenseManager;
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
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.CtrlAltDelSupport) && RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    if (!ElevateToAdminModeDetails.IsAssistRunningAsService)
                    {
                        NotifyElevateToAdminMode();
                        return;
                    }
                    // This is reached only after the service check, so the notice path never
                    // records the event.
                    TrackFeatureEvent("");
                    CSharpUtils.Logger.Logger.Instance?.Info("Send CtrlAltDel clicked");
                    // FWD_CAD is sent on its own with no arguments. The task is discarded, so a
                    // delivery failure does not reach the catch.
                    _ = ProtocolHandler.SendProtocolToGateway(QuaneVik.Resources.ProtocolDefinitions.FWD_CAD);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// This method has its own try/catch, so a failure while building or posting the notice is
        /// reported here and does not go through Execute's handler.
        /// </summary>
        private void NotifyElevateToAdminMode()
        {
            try
            {
                // The template's {0} is the feature name and {1} is the edition name. A
                // DataContext that is not a MainViewModel makes the next call throw into the
                // catch.
                string NotifyMessage = string.Format(Application.Current.Resources["Notify.ElevateToAdminModeRequired"].ToString(),
                    LicenseManager.GetFeatureName(FeaturesList.CtrlAltDelSupport), LicenseManager.GetEditionName());

                (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Failure, NotifyMessage, HyperlinkID.ElevateToAdminMode);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
