// The app's control library (ViewerControlLibrary): ShowToolbarPopupButton, written from its callers.
// The small tab shown over the remote screen in full screen mode; clicking it brings the toolbar back.
using System.Windows;
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class ShowToolbarPopupButton : Button
    {
        public ShowToolbarPopupButton()
        {
            Content = "\u25BE";
            ToolTip = "Show toolbar";
            Padding = new Thickness(16, 0, 16, 2);
        }
    }
}
