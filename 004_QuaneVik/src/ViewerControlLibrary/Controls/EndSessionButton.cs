// The app's control library (ViewerControlLibrary): EndSessionButton, written from its callers.
// The red "End Session" button (lost-connection view, red right button of the generic dialog).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public class EndSessionButton : Button
    {
        public EndSessionButton()
        {
            Content = "End Session";
            MinWidth = 80;
            Padding = new Thickness(12, 4, 12, 4);
            Margin = new Thickness(4);
            Background = new SolidColorBrush(Color.FromRgb(0xD9, 0x30, 0x25));
            Foreground = Brushes.White;
        }
    }
}
