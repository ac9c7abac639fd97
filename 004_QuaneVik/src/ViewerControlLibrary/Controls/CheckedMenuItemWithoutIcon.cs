// The app's control library (ViewerControlLibrary): CheckedMenuItemWithoutIcon, written from its callers.
// A menu entry with only the menu's check mark while IsChecked, never an icon (monitor list,
// add/remove virtual monitor).
using System.Windows;
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class CheckedMenuItemWithoutIcon : MenuItem
    {
        static CheckedMenuItemWithoutIcon()
        {
            // No icon, ever: the check mark is all this entry shows besides its Header.
            IconProperty.OverrideMetadata(typeof(CheckedMenuItemWithoutIcon),
                new FrameworkPropertyMetadata(null, null, (d, value) => null));
        }
    }
}
