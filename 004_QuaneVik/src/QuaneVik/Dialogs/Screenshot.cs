using System.Drawing;
using System.Windows;
using QuaneVik.Dialogs.UserControls;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Offers to copy the screenshot to the clipboard or save it; closes once either is done.</summary>
    public class Screenshot : DialogWindow
    {
        public Screenshot(Bitmap Image, CommandBase CopyImageToClipboard, CommandBase ScreenShotSaveAs)
        {
            ScreenshotContent ScreenshotContent = new ScreenshotContent(Image, CopyImageToClipboard, ScreenShotSaveAs);
            ScreenshotContent.CloseDialog += Close;
            SetDialogContent(Application.Current.Resources["ScreenshotHeader"]?.ToString(), ScreenshotContent);
        }
    }
}
