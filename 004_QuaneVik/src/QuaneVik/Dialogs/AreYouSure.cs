using System;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.Dialogs.UserControls;
using QuaneVik.Services.Dialogs;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>
    /// Asks the user to confirm an action. The right button runs the given command; when it is a
    /// UserConfirmedYesCommand, AreYouSureUserConfirmedYes tells the caller which confirmation was given.
    /// </summary>
    public class AreYouSure : DialogWindow
    {
        public AreYouSureDialogType AreYouSureDialogType { get; }
        public event EventHandler<AreYouSureDialogType> AreYouSureUserConfirmedYes;

        public AreYouSure(AreYouSureDialogType AreYouSureDialogType, CommandBase UserConfirmedYes)
        {
            try
            {
                this.AreYouSureDialogType = AreYouSureDialogType;
                GenericDialogContent GenericDialogContent = new GenericDialogContent(new DialogConfiguration
                {
                    Message = $"Are you sure you want to {GetAction(AreYouSureDialogType)}?",
                    ShowRightButton = true,
                    RightButtonText = AreYouSureDialogType == AreYouSureDialogType.EndSession ? "End Session" : "Yes",
                    RightButtonCommand = UserConfirmedYes,
                    IsRightButtonRed = AreYouSureDialogType == AreYouSureDialogType.EndSession,
                    ShowLeftButton = true,
                    LeftButtonText = "Cancel",
                    LeftButtonCommand = new UserConfirmedYesCommand(),
                });
                GenericDialogContent.CloseDialog += Close;
                SetDialogContent("Are you sure?", GenericDialogContent);

                if (UserConfirmedYes is UserConfirmedYesCommand ConfirmCommand)
                {
                    ConfirmCommand.UserConfirmedYes += AreYouSure_UserConfirmedYes;
                    Closed += (sender, e) => ConfirmCommand.UserConfirmedYes -= AreYouSure_UserConfirmedYes;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void AreYouSure_UserConfirmedYes()
        {
            AreYouSureUserConfirmedYes?.Invoke(this, AreYouSureDialogType);
        }

        private static string GetAction(AreYouSureDialogType AreYouSureDialogType)
        {
            switch (AreYouSureDialogType)
            {
                case AreYouSureDialogType.EndSession: return "end this session";
                case AreYouSureDialogType.RebootRemoteComputer: return "reboot the remote computer";
                case AreYouSureDialogType.SafeModeRebootRemoteComputer: return "reboot the remote computer in safe mode";
                case AreYouSureDialogType.ShareMyScreen: return "share your screen";
                case AreYouSureDialogType.LockRemoteComputer: return "lock the remote computer";
                case AreYouSureDialogType.LogOffRemoteComputer: return "log off the remote computer";
                case AreYouSureDialogType.ShutdownRemoteComputer: return "shut down the remote computer";
                case AreYouSureDialogType.CleanupDiskQuickLaunch: return "clean up the disk of the remote computer";
                case AreYouSureDialogType.SetupUnattendedAccess: return "set up unattended access on the remote computer";
                case AreYouSureDialogType.RemoveVirtualMonitor: return "remove the virtual monitor";
                default: return "continue";
            }
        }
    }
}
