using System.Windows;
using QuaneVik.Dialogs.UserControls;

namespace QuaneVik.Dialogs
{
    /// <summary>Lists the documents received for remote printing; closing only hides it, so the list stays.</summary>
    public class PrinterQueue : DialogWindow
    {
        private PrinterQueueContent PrinterQueueContent { get; } = new PrinterQueueContent();

        public PrinterQueue()
        {
            HideOnClose = true;
            SetDialogContent(Application.Current.Resources["RemotePrintHeader"]?.ToString(), PrinterQueueContent);
        }

        public void AddToQueue(string FileName, long TotalSize)
        {
            PrinterQueueContent.AddToQueue(FileName, TotalSize);
        }
    }
}
