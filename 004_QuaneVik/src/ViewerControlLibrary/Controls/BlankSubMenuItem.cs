// The app's control library (ViewerControlLibrary): BlankSubMenuItem, written from its callers.
// A menu row that cannot be clicked or focused: blank padding, or a plain message such as
// "No results found" in the Tools search.
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class BlankSubMenuItem : MenuItem
    {
        public BlankSubMenuItem()
        {
            Focusable = false;
            IsHitTestVisible = false;
            StaysOpenOnClick = true;
            MinHeight = 8;
        }
    }
}
