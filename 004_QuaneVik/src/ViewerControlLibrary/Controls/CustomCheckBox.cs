// The app's control library (ViewerControlLibrary): CustomCheckBox, written from its callers.
// The app's check box (e.g. "Save credentials"); callers read IsChecked.
using System.Windows;
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class CustomCheckBox : CheckBox
    {
        public CustomCheckBox()
        {
            VerticalAlignment = VerticalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
