using System;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using QuaneVik.Services;
using QuaneVik.Dialogs;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using CSharpUtils.Logger;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;

namespace QuaneVik.ViewModels.Commands
{
    public class PowerOptionsCommand : CommandBase
    {
        AreYouSure AreYouSure;
        AreYouSureDialogType AreYouSureDialogType;

        LicenseManager LicenseManager { get; }
        RemoteControlDetails RemoteControlDetails { get; }
        ElevateToAdminModeDetails ElevateToAdminModeDetails { get; }

        public PowerOptionsCommand(RemoteControlDetails RemoteControlDetails,
                                   LicenseManager      LicenseManager,
                                   ElevateToAdminModeDetails ElevateToAdminModeDetails)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.LicenseManager = LicenseManager;
                this.ElevateToAdminModeDetails = ElevateToAdminModeDetails;

            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }

        }

        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);

                SetAreYouSureDialogType((PowerOptionsCommands)parameter);

                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.PowerOptions) &&
                    RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    // Are you sure Dialog
                    if (!ElevateToAdminModeDetails.IsAssistRunningAsService)
                    {
                        string Text = string.Format(Application.Current.Resources["Notify.ElevateToAdminModeRequired"].ToString(), LicenseManager.GetFeatureName(FeaturesList.PowerOptions), LicenseManager.GetEditionName());

                        (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Failure, Text, HyperlinkID.ElevateToAdminMode);
                    }
                    else
                    {
                        HandleAreYouSureDialog();
                    }
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        void AreYouSure_AreYouSureUserConfirmedYes(object sender, AreYouSureDialogType AreYouSureDialogType)
        {
            try
            {
                if (this.AreYouSureDialogType != AreYouSureDialogType)
                {
                    return;
                }
                AreYouSure.AreYouSureUserConfirmedYes -= AreYouSure_AreYouSureUserConfirmedYes;

                TrackFeatureEvent(AreYouSureDialogType.ToString());

                Logger.Instance?.Info($"{AreYouSureDialogType} clicked");

                SendPowerOptionsCommand(AreYouSureDialogType);
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        void SetAreYouSureDialogType(PowerOptionsCommands PowerOptionsCommand)
        {
            try
            {
                switch (PowerOptionsCommand)
                {
                    case PowerOptionsCommands.LockScreen:
                        AreYouSureDialogType = AreYouSureDialogType.LockRemoteComputer;
                        break;

                    case PowerOptionsCommands.LogOff:
                        AreYouSureDialogType = AreYouSureDialogType.LogOffRemoteComputer;
                        break;

                    case PowerOptionsCommands.Reboot:
                        AreYouSureDialogType = AreYouSureDialogType.RebootRemoteComputer;
                        break;

                    case PowerOptionsCommands.SafeReboot:
                        AreYouSureDialogType = AreYouSureDialogType.SafeModeRebootRemoteComputer;
                        break;

                    case PowerOptionsCommands.ShutDown:
                        AreYouSureDialogType = AreYouSureDialogType.ShutdownRemoteComputer;
                        break;

                    default:
                        Logger.Instance?.Error($"Unhandled Power Option {PowerOptionsCommand}");
                        AreYouSureDialogType = AreYouSureDialogType.DefaultAreYouSureDialog;
                        break;
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        void HandleAreYouSureDialog()
        {
            try
            {
                AreYouSure = Application.Current.Windows
                                                .OfType<AreYouSure>()
                                                .FirstOrDefault(Dialog => Dialog.AreYouSureDialogType == AreYouSureDialogType);

                if (AreYouSure is null)
                {
                    AreYouSure = new AreYouSure(AreYouSureDialogType, new UserConfirmedYesCommand())
                    {
                        Owner = Application.Current.MainWindow
                    };
                    AreYouSure.Show();
                    AreYouSure.AreYouSureUserConfirmedYes += AreYouSure_AreYouSureUserConfirmedYes;
                }
                else
                {
                    AreYouSure.Activate();
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        void SendPowerOptionsCommand(AreYouSureDialogType AreYouSureDialogType)
        {
            try
            {
                switch (AreYouSureDialogType)
                {
                    case AreYouSureDialogType.LockRemoteComputer:
                        ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_POWER_OPTION} {ProtocolDefinitions.PO_LockScreen}");
                        break;

                    case AreYouSureDialogType.LogOffRemoteComputer:
                        ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_POWER_OPTION} {ProtocolDefinitions.PO_LogOff}");
                        break;

                    case AreYouSureDialogType.RebootRemoteComputer:
                        ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.CMD_FWD} {ProtocolDefinitions.PO_Reboot_Request} {ProtocolDefinitions.PO_Normal_Reboot}");
                        break;

                    case AreYouSureDialogType.SafeModeRebootRemoteComputer:
                        ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.CMD_FWD} {ProtocolDefinitions.PO_Reboot_Request} {ProtocolDefinitions.PO_Safe_Reboot}");
                        break;

                    case AreYouSureDialogType.ShutdownRemoteComputer:
                        ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_POWER_OPTION} {ProtocolDefinitions.PO_ShutDown}");
                        break;

                    default:
                        Logger.Instance?.Error("Unhandled Power Option");
                        break;
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

    }
}
