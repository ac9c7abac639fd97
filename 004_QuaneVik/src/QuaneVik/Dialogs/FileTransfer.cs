using System.Windows;
using QuaneVik.Dialogs.UserControls;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Lists the files sent and received; closing only hides it, so the list and transfers stay.</summary>
    public class FileTransfer : DialogWindow
    {
        public FileTransfer(CommandBase SendFilesCommand, CommandBase ReceiveFilesCommand)
        {
            HideOnClose = true;
            SetDialogContent(Application.Current.Resources["FileTransferHeader"]?.ToString(), new FileTransferContent(SendFilesCommand, ReceiveFilesCommand));
        }
    }
}
