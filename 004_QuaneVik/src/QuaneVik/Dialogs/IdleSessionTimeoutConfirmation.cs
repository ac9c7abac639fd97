using QuaneVik.Dialogs.UserControls;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Counts down before an idle session ends; Continue keeps the session.</summary>
    public class IdleSessionTimeoutConfirmation : DialogWindow
    {
        private IdleSessionTimeoutConfirmationContent IdleSessionTimeoutConfirmationContent { get; }

        public IdleSessionTimeoutConfirmation(CommandBase KeepSessionIdleSessionTimeoutCommand)
        {
            IdleSessionTimeoutConfirmationContent = new IdleSessionTimeoutConfirmationContent(KeepSessionIdleSessionTimeoutCommand);
            IdleSessionTimeoutConfirmationContent.CloseDialog += Close;
            SetDialogContent("Idle session timeout", IdleSessionTimeoutConfirmationContent);
        }

        public void KillDialog()
        {
            IdleSessionTimeoutConfirmationContent.KillDialog();
        }
    }
}
