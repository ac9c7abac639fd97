// The app's control library (ViewerControlLibrary): SearchBoxMenuItem, written from its callers.
// The menu row that holds a SearchBox: its XAML child becomes the Header (not a sub-item), clicking it
// keeps the menu open, and it draws a border (callers recolour BorderBrush on focus).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    [ContentProperty("Header")]
    public class SearchBoxMenuItem : MenuItem
    {
        public SearchBoxMenuItem()
        {
            StaysOpenOnClick = true;
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.LightGray;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }
    }
}
