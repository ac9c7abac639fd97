/*
 * Asks the user to accept or deny one incoming file. The constructor shows the file name and size
 * and keeps the transfer ID. Each button raises its event, DenyTransfer or AcceptTransfer, with
 * that ID so the owner can act on it. This control does not close itself or remember which button
 * was pressed.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaneVik.Dialogs.UserControls
{
    public partial class RecieveFilesPermitContent : UserControl
    {
        /// <summary>
        /// Passed back unchanged in both events so the answer can be matched to its transfer.
        /// </summary>
        private long FileID { get; set; }
        public event Action<long> DenyTransfer;
        public event Action<long> AcceptTransfer;

        public RecieveFilesPermitContent(string FileName, string FileSize, long FileID)
        {
            try
            {
                InitializeComponent();
                FileNameTextBlock.Text = FileName;
                FileSizeTextBlock.Text = FileSize;
                // Stored after the text is shown. Both click handlers read it.
                this.FileID = FileID;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DenyTransfer?.Invoke(FileID);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AcceptTransfer?.Invoke(FileID);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
