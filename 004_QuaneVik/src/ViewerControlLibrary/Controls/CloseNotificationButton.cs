// The app's control library (ViewerControlLibrary): CloseNotificationButton, written from its callers.
// The small flat "x" button that closes a notification, the chat panel or a dialog.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public class CloseNotificationButton : Button
    {
        public CloseNotificationButton()
        {
            Content = "\u2715";
            ToolTip = "Close";
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            Padding = new Thickness(6, 2, 6, 2);
        }
    }
}
