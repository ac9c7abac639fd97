/*
 * Lists received print-queue files with the newest first. AddToQueue builds a FileDetails row with
 * a byte-formatted size and puts it in a finished, received state before inserting it at the top
 * of FileDetailsStack. Clear all logs the action and removes every row at once.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.UnitsConvertingUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaneVik.Dialogs.UserControls
{
    public partial class PrinterQueueContent : UserControl
    {
        public PrinterQueueContent()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public void AddToQueue(string FileName, long TotalSize)
        {
            try
            {
                // The size is formatted here, before it is handed over, so FileDetails only ever
                // stores and shows a string, for example the output of FormatBytes for the given
                // byte count.
                FileDetails fileDetails = new FileDetails(FileName, UnitsConvertor.FormatBytes(TotalSize));
                // A green left arrow marks the row as incoming, as opposed to sent.
                fileDetails.SendOrReceive.Source = (Application.Current.Resources["LeftFullArrowGreenDrawingImage"] as DrawingImage);
                fileDetails.StatusTextBlock.Text = (Application.Current.Resources["Label.Received"]).ToString();
                // Received entries are already complete, so the progress indicator is hidden from
                // the start.
                fileDetails.Progress.Visibility = Visibility.Collapsed;
                // Inserting at index 0 places each new entry above all earlier ones.
                FileDetailsStack.Children.Insert(0, fileDetails);
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Instance?.Info($"Clear all in print queue");
                FileDetailsStack.Children.Clear();
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
