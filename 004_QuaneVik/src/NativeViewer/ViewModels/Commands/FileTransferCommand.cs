/*
 * Starts a file transfer, with the path chosen by the agent's platform. For a Windows agent,
 * Execute only asks the DependencyManager to check and fetch the file-transfer dependency. The
 * transfer then continues in DependencyManager_ExecuteFileTransfer, which the constructor hooks to
 * the manager's ExecuteFileTransfer event. For other agents, Execute calls that handler directly.
 * The handler needs a FileTransferFull license, available remote control and the FILE_TRANSFER
 * consent, then either launches the external app or shows a FileTransfer window built around the
 * send and receive commands.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Dialogs;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.DependencyManager;
using QuaneVik.Services.Thread;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace QuaneVik.ViewModels.Commands
{
    public class FileTransferCommand : CommandBase
    {
        private AgentDetails AgentDetails { get; set; }
        private FileTransferDetails FileTransferDetails { get; set; }
        private RemoteControlDetails RemoteControlDetails { get; set; }
        private LicenseManager LicenseManager { get; set; }
        private UserConsent UserConsent { get; set; }
        private SessionDetails SessionDetails { get; set; }
        private CommandBase SendFilesCommand { get; set; }
        private CommandBase ReceiveFilesCommand { get; set; }
        private DependencyManager DependencyManager { get; set; }
        public FileTransferCommand(AgentDetails AgentDetails, RemoteControlDetails RemoteControlDetails,
            LicenseManager LicenseManager, UserPermissionHandler UserPermissionHandler,
            FileTransferDetails FileTransferDetails, SessionDetails SessionDetails,
            CommandBase SendFilesCommand, CommandBase ReceiveFilesCommand, DependencyManager DependencyManager)
        {
            try
            {
                this.AgentDetails = AgentDetails;
                this.RemoteControlDetails = RemoteControlDetails;
                this.LicenseManager = LicenseManager;
                // The consent object is looked up once and kept. If this lookup throws, the catch
                // leaves every later field unset and the event unsubscribed.
                this.UserConsent = UserPermissionHandler.UserConsents["FILE_TRANSFER"];
                this.FileTransferDetails = FileTransferDetails;
                this.SessionDetails = SessionDetails;
                this.SendFilesCommand = SendFilesCommand;
                this.ReceiveFilesCommand = ReceiveFilesCommand;
                this.DependencyManager = DependencyManager;
                // This subscription is the only way the Windows path reaches the handler. It also
                // keeps this command referenced by the DependencyManager for as long as the
                // manager lives.
                this.DependencyManager.ExecuteFileTransfer += DependencyManager_ExecuteFileTransfer;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        private void DependencyManager_ExecuteFileTransfer()
        {
            try
            {
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.FileTransferFull) &&
                    RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    // Without consent, the request is made and the method ends without launching,
                    // so a transfer needs a fresh call after consent is given.
                    if (UserConsent.CanExecuteAction())
                    {
                        TrackFeatureEvent("");
                        Logger.Instance?.Info("File transfer clicked");
                        if (AgentDetails.IsWindowsAgent)
                        {
                            FileTransferDetails.LaunchFileTransferApp();
                        }
                        else
                        {
                            // The dialog code reads Application.Current.Windows and creates a
                            // window, which WPF allows only on the UI thread. It is therefore
                            // marshalled there, whatever thread raised the event.
                            DelegateThread.PerformAsUIThread(() =>
                            {
                                OpenFileTransferDialog();
                            });
                        }
                    }
                    else
                    {
                        UserConsent.RequestConsent();
                    }
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        private void OpenFileTransferDialog()
        {
            try
            {
                // At most one FileTransfer window is kept: an open one is shown again and brought
                // to the front. A new one is owned by the main window, so it stays above that
                // window and closes with it.
                if (Application.Current.Windows.OfType<FileTransfer>().Any())
                {
                    var fileTransferDialog = Application.Current.Windows.OfType<FileTransfer>().First();
                    fileTransferDialog.Show();
                    fileTransferDialog.Activate();
                }
                else
                    new FileTransfer(SendFilesCommand, ReceiveFilesCommand) { Owner = Application.Current.MainWindow }.Show();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                if (AgentDetails.IsWindowsAgent)
                {
                    DependencyManager.CheckUpdateAndDownloadDependency(AdditionalDependencies.FileTransfer);
                }
                else
                    DependencyManager_ExecuteFileTransfer();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }
    }
}
