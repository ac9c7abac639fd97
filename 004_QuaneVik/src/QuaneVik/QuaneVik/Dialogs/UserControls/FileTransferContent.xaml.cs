/*
 * Shows a list of file transfers in both directions and updates each row as its transfer moves
 * through its stages. On load it subscribes to the stage events of the send command and of the
 * receive command's handler, and on unload it removes them. A file dropped on the drag-and-drop
 * area starts a send permission request. Each permit request adds a FileDetails row at the top,
 * named "X_" plus the file ID. Later events find that row by its name and change its status text,
 * progress bar and buttons. A cancel from any row is passed to both the sender and the receiver.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for FileTransferContent.xaml
    /// </summary>
    public partial class FileTransferContent : UserControl
    {
        /// <summary>
        /// Typed as CommandBase but cast to SendFilesCommand wherever it is used, because the
        /// events and methods used here belong to that type.
        /// </summary>
        public CommandBase SendFilesCommand { get; set; }


        /// <summary>
        /// Typed as CommandBase but cast to ReceiveFilesCommand. The receive-side events come from
        /// its FileTransferZBHandler, not from the command itself.
        /// </summary>
        public CommandBase ReceiveFilesCommand { get; set; }
        public FileTransferContent(CommandBase SendFilesCommand, CommandBase ReceiveFilesCommand)
        {
            try
            {
                this.InitializeComponent();
                this.SendFilesCommand = SendFilesCommand;
                this.ReceiveFilesCommand = ReceiveFilesCommand;
                // Subscriptions wait for Loaded, so the DragAndDrop element and the command
                // objects are only touched once the control is in the visual tree.
                this.Loaded += this.FileTransferContent_Loaded;
                this.Unloaded += this.FileTransferContent_Unloaded;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void FileTransferContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removing this handler first means a second Loaded event does not add the same
                // handlers twice.
                this.Loaded -= this.FileTransferContent_Loaded;
                this.DragAndDrop.FileAdded += this.DragAndDrop_FileAdded;
                (this.SendFilesCommand as SendFilesCommand).PermitRequested += this.FileTransfer_PermitRequested;
                (this.SendFilesCommand as SendFilesCommand).PermitAccepted += this.FileTransfer_PermitAccepted;
                (this.SendFilesCommand as SendFilesCommand).PermitDenied += this.FileTransfer_PermissionDenied;
                (this.SendFilesCommand as SendFilesCommand).SendStarted += this.FileTransfer_Started;
                (this.SendFilesCommand as SendFilesCommand).UpdatePercentage += this.FileTransfer_UpdatePercentage;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.PermitRequested += this.FileTransfer_PermitRequested;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.PermitAccepted += this.FileTransfer_PermitAccepted;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.PermitDenied += this.FileTransfer_PermissionDenied;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.ReceiveStarted += this.FileTransfer_Started;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.UpdatePercentage += this.FileTransfer_UpdatePercentage;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void FileTransferContent_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mirrors the Loaded subscriptions one for one, so that after unload the command
                // objects no longer hold references to this control's handlers.
                this.Unloaded -= this.FileTransferContent_Unloaded;
                this.DragAndDrop.FileAdded -= this.DragAndDrop_FileAdded;
                (this.SendFilesCommand as SendFilesCommand).PermitRequested -= this.FileTransfer_PermitRequested;
                (this.SendFilesCommand as SendFilesCommand).PermitAccepted -= this.FileTransfer_PermitAccepted;
                (this.SendFilesCommand as SendFilesCommand).PermitDenied -= this.FileTransfer_PermissionDenied;
                (this.SendFilesCommand as SendFilesCommand).SendStarted -= this.FileTransfer_Started;
                (this.SendFilesCommand as SendFilesCommand).UpdatePercentage -= this.FileTransfer_UpdatePercentage;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.PermitRequested -= this.FileTransfer_PermitRequested;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.PermitAccepted -= this.FileTransfer_PermitAccepted;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.PermitDenied -= this.FileTransfer_PermissionDenied;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.ReceiveStarted -= this.FileTransfer_Started;
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.UpdatePercentage -= this.FileTransfer_UpdatePercentage;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// File.Exists is false for a directory or a missing path, so a dropped folder is ignored.
        /// The file's name, its length in bytes and its full path go into the permit request. The
        /// row appears only when PermitRequested is raised back to this control.
        /// </summary>
        private void DragAndDrop_FileAdded(string FilePath)
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    FileInfo FileInfo = new FileInfo(FilePath);
                    (this.SendFilesCommand as SendFilesCommand).SendFileTransferPermitRequest(FileInfo.Name, FileInfo.Length, FilePath);
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Raised by a row's cancel action. A row does not record its direction, so the ID is
        /// passed to both the send command and the receive handler.
        /// </summary>
        private void FileDetails_CancelFileTransfer(long FileID)
        {
            try
            {
                (this.SendFilesCommand as SendFilesCommand).CancelFileTransfer(FileID);
                (this.ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.CancelFileTransfer(FileID);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Builds the row for a new transfer. FileSize arrives already formatted as text and is
        /// shown unchanged. The row starts with a permission-requested status and "0%".
        /// </summary>
        private void FileTransfer_PermitRequested(long FileID, string FileName, string FileSize, bool IsSending)
        {
            try
            {
                FileDetails FileDetails = new FileDetails(FileName, FileSize);
                // A WPF element name must start with a letter or underscore, so a bare number
                // would be rejected. For example, ID 42 gives the name "X_42", which is the key
                // every later event searches for.
                FileDetails.Name = $"X_{FileID}";
                if (IsSending)
                {
                    // Direction is shown only by the icon: a yellow right arrow for sending, a
                    // green left arrow for receiving.
                    FileDetails.SendOrReceive.Source = Application.Current.Resources["RightFullArrowYellowDrawingImage"] as DrawingImage;
                }
                else
                {
                    FileDetails.SendOrReceive.Source = Application.Current.Resources["LeftFullArrowGreenDrawingImage"] as DrawingImage;
                }
                FileDetails.StatusTextBlock.Text = Application.Current.Resources["Label.PermissionRequested"].ToString();
                FileDetails.CompletionPercentageTextBlock.Text = "0%";
                // Inserting at index 0 keeps the newest transfer at the top of the list.
                this.FileDetailsStack.Children.Insert(0, FileDetails);
                FileDetails.CancelFileTransfer += this.FileDetails_CancelFileTransfer;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Linear search by row name. The loop casts each child to FileDetails, so the stack is
        /// expected to hold only such rows. If no row matches, nothing changes, and break stops at
        /// the first match.
        /// </summary>
        private void FileTransfer_PermitAccepted(long FileID)
        {
            try
            {
                foreach (FileDetails FileDetails in this.FileDetailsStack.Children)
                {
                    if (FileDetails.Name.Equals($"X_{FileID}"))
                    {
                        FileDetails.StatusTextBlock.Text = Application.Current.Resources["Label.Waiting"].ToString();
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Marks the row as denied and hides its progress area. The row stays in the list.
        /// </summary>
        private void FileTransfer_PermissionDenied(long FileID)
        {
            try
            {
                foreach (FileDetails FileDetails in this.FileDetailsStack.Children)
                {
                    if (FileDetails.Name.Equals($"X_{FileID}"))
                    {
                        FileDetails.StatusTextBlock.Text = Application.Current.Resources["Label.PermissionDenied"].ToString();
                        FileDetails.Progress.Visibility = Visibility.Collapsed;
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// The same ID lookup as the other handlers. The status text depends on IsSending, which
        /// the send and receive sources pass in.
        /// </summary>
        private void FileTransfer_Started(long FileID, bool IsSending)
        {
            try
            {
                foreach (FileDetails FileDetails in this.FileDetailsStack.Children)
                {
                    if (FileDetails.Name.Equals($"X_{FileID}"))
                    {
                        if (IsSending)
                        {
                            FileDetails.StatusTextBlock.Text = Application.Current.Resources["Label.Sending"].ToString();
                        }
                        else
                        {
                            FileDetails.StatusTextBlock.Text = Application.Current.Resources["Label.Receiving"].ToString();
                        }
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// The percentage goes to both the bar and the text. Only a value of exactly 100 finishes
        /// the row. For example, 99 keeps the progress visible, while 100 hides it and sets the
        /// final status. The open-folder button appears only for received files.
        /// </summary>
        private void FileTransfer_UpdatePercentage(long FileID, int Percentage, bool IsSending)
        {
            try
            {
                foreach (FileDetails FileDetails in this.FileDetailsStack.Children)
                {
                    if (FileDetails.Name.Equals($"X_{FileID}"))
                    {
                        FileDetails.CompletionPercentageProgressBar.Value = Percentage;
                        FileDetails.CompletionPercentageTextBlock.Text = $"{Percentage}%";
                        if (Percentage == 100)
                        {
                            FileDetails.Progress.Visibility = Visibility.Collapsed;
                            if (IsSending)
                            {
                                FileDetails.StatusTextBlock.Text = Application.Current.Resources["Label.Sent"].ToString();
                            }
                            else
                            {
                                FileDetails.StatusTextBlock.Text = Application.Current.Resources["Label.Received"].ToString();
                                FileDetails.OpenFolder.Visibility = Visibility.Visible;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
    }
}
