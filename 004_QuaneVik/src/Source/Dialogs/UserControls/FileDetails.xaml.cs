/*
 * Displays one file-transfer row. The constructor stores the name and the preformatted size, and
 * the first Loaded event copies them into the text blocks. Cancelling marks the row as cancelled,
 * hides the progress bar and raises CancelFileTransfer with an ID parsed from the control's Name.
 * Open folder starts Explorer on the downloads directory. Each handler sends exceptions to the
 * crash handler.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.FileUtils;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace QuaneVik.Dialogs.UserControls
{
    public partial class FileDetails : UserControl
    {
        private string FileName { get; set; }
        private string TotalSize { get; set; }
        /// <summary>
        /// Raised with the numeric ID taken from this control's Name, so subscribers can tell which
        /// transfer to stop.
        /// </summary>
        public event Action<long> CancelFileTransfer;

        public FileDetails(string FileName, string TotalSize)
        {
            try
            {
                this.FileName = FileName;
                this.TotalSize = TotalSize;
                InitializeComponent();
                Loaded += FileDetails_Loaded;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void FileDetails_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detached on first use, so the text is filled only once even if the control is
                // loaded again.
                Loaded -= FileDetails_Loaded;
                FileNameTextBlock.Text = FileName;
                FileSizeTextBlock.Text = TotalSize;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void CancelTransfer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StatusTextBlock.Text = (Application.Current.Resources["Label.Cancelled"]).ToString();
                Progress.Visibility = Visibility.Collapsed;
                // The ID is the Name after its first two characters: a Name of "ab42" gives "42".
                // A Name of two characters or fewer gives an empty ID, and then no event is
                // raised.
                string FileID = (this.Name.Length > 2) ? this.Name.Substring(2) : string.Empty;
                if (!string.IsNullOrEmpty(FileID))
                {
                    // If the suffix is not a valid long, TryParse leaves Result at 0, and the
                    // event still fires with that value.
                    long.TryParse(FileID, out long Result);
                    CancelFileTransfer?.Invoke(Result);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Explorer is started only when the downloads directory exists. Otherwise the
                // click does nothing.
                if (Directory.Exists(FileHandler.DownloadsDirectoryPath))
                {
                    Process.Start("explorer.exe", FileHandler.DownloadsDirectoryPath);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
