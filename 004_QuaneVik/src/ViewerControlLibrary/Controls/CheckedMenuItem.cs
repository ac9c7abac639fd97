// The app's control library (ViewerControlLibrary): CheckedMenuItem, written from its callers.
// A menu entry that shows a tick while IsChecked (image quality, screen resolution, remote audio...).
// Callers set IsChecked themselves; the tick is the app's "SelectionDrawingImage" when that resource
// exists, else the menu's own check mark.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public class CheckedMenuItem : MenuItem
    {
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (TryFindResource("SelectionDrawingImage") is ImageSource tick)
            {
                Icon = new Image { Source = tick, Width = 16, Height = 16 };
            }
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            Icon = null;
        }
    }
}
