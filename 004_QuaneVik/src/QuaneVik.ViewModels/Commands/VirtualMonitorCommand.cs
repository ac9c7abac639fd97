using CSharpUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Dialogs;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using System;
using System.Linq;
using System.Windows;

namespace QuaneVik.ViewModels.Commands
{
    public class VirtualMonitorCommand : UserConfirmedYesCommand
    {
        private int MonitorNumber { get; set; } = 1;
        private LicenseManager LicenseManager { get; }
        private SessionDetails SessionDeatails { get; }
        private AreYouSure AreYouSure { get; set; }
        private CommandBase UserConfirmedYesCommand { get; }

        public VirtualMonitorCommand(LicenseManager LicenseManager, SessionDetails SessionDetails)
        {
            try
            {
                this.LicenseManager = LicenseManager;
                this.SessionDeatails = SessionDetails;
                UserConfirmedYesCommand = new UserConfirmedYesCommand();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public override void Execute(object parameter)
        {
            try
            {
                Logger.Instance?.Debug("Executing Virtual Monitor Command");
                if (!LicenseManager.CheckIfFeatureAvailable(FeaturesList.VirtualMonitor))
                {
                    return;
                }
                if (parameter is VirtualMonitorCommands Key)
                {
                    MonitorNumber = 1;
                    switch (Key)
                    {
                        case VirtualMonitorCommands.RemoveVirtualMonitor:
                            HandleAreYouSureDialog();
                            break;
                        case VirtualMonitorCommands.AddVirtualMonitor:
                            TrackFeatureEvent("AddVirtualMonitor");
                            ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.ZP2_VIRTUAL_MONITOR_CREATE} {MonitorNumber} {SessionDeatails.ClientID}");
                            base.Execute(Key);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(parameter), Key, "Invalid Command");
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid parameter for Virtual Monitor Command", nameof(parameter));
                }

            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleAreYouSureDialog()
        {
            try
            {
                AreYouSure FoundAreYouSureDialog = FindExistingAreYouSureDialog(AreYouSureDialogType.RemoveVirtualMonitor);

                if (FoundAreYouSureDialog != null)
                {
                    AreYouSure = FoundAreYouSureDialog;
                    AreYouSure.Activate();
                }
                else
                {
                    CreateAndShowNewAreYouSureDialog();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /* Search for and return an already opened AreYouSure dialog window */
        private AreYouSure FindExistingAreYouSureDialog(AreYouSureDialogType AreYouSureDialogType)
        {
            try
            {
                return Application.Current.Windows.OfType<AreYouSure>().FirstOrDefault(Dialog => Dialog.AreYouSureDialogType == AreYouSureDialogType);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

            return null;
        }

        private void CreateAndShowNewAreYouSureDialog()
        {
            try
            {
                AreYouSure = new AreYouSure(AreYouSureDialogType.RemoveVirtualMonitor, this.UserConfirmedYesCommand)
                {
                    Owner = Application.Current.MainWindow
                };

                AreYouSure.Show();
                AreYouSure.AreYouSureUserConfirmedYes += AreYouSure_AreYouSureUserConfirmedYes;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void AreYouSure_AreYouSureUserConfirmedYes(object sender, AreYouSureDialogType AreYouSureDialogType)
        {
            try
            {
                if (AreYouSureDialogType == AreYouSureDialogType.RemoveVirtualMonitor)
                {
                    AreYouSure.AreYouSureUserConfirmedYes -= AreYouSure_AreYouSureUserConfirmedYes;
                    TrackFeatureEvent("RemoveVirtualMonitor");
                    ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.ZP2_VIRTUAL_MONITOR_DESTROY} {MonitorNumber} {SessionDeatails.ClientID}");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
