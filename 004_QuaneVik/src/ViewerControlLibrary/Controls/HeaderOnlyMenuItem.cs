// The app's control library (ViewerControlLibrary): HeaderOnlyMenuItem, written from its callers.
// A menu entry that shows only its Header text (saved-credential choices); callers handle Click.
using System.Windows;
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class HeaderOnlyMenuItem : MenuItem
    {
        static HeaderOnlyMenuItem()
        {
            // Header only: no icon.
            IconProperty.OverrideMetadata(typeof(HeaderOnlyMenuItem),
                new FrameworkPropertyMetadata(null, null, (d, value) => null));
        }

        public HeaderOnlyMenuItem()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Padding = new Thickness(8, 6, 8, 6);
        }
    }
}
