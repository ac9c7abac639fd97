using System.Windows;
using QuaneVik.Dialogs.UserControls;

namespace QuaneVik.Dialogs
{
    /// <summary>Asks whether to receive a file from the remote computer: ShowDialog() is true when accepted.</summary>
    public class ReceiveFilePermit : DialogWindow
    {
        public ReceiveFilePermit(string FileName, string FileSize, long FileID)
        {
            RecieveFilesPermitContent RecieveFilesPermitContent = new RecieveFilesPermitContent(FileName, FileSize, FileID);
            RecieveFilesPermitContent.AcceptTransfer += AcceptedFileID => DialogResult = true;
            RecieveFilesPermitContent.DenyTransfer += DeniedFileID => DialogResult = false;
            SetDialogContent(Application.Current.Resources["FileTransferHeader"]?.ToString(), RecieveFilesPermitContent);
        }
    }
}
