// The app's control library (ViewerControlLibrary): DialogButton, written from its callers.
// The plain action button of the app's dialogs (Apply, Invite, Configure, Continue, Submit...).
using System.Windows;
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class DialogButton : Button
    {
        public DialogButton()
        {
            MinWidth = 80;
            Padding = new Thickness(12, 4, 12, 4);
            Margin = new Thickness(4);
        }
    }
}
