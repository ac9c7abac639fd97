// The app's control library (ViewerControlLibrary): CustomDropDown, written from its callers.
// A drop-down list of strings (printer choice): PopulateDropDown fills it and selects the given entry
// when it is in the list; SelectedItem is the chosen string (null when nothing is chosen).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class CustomDropDown : ComboBox
    {
        public CustomDropDown()
        {
            MinWidth = 200;
            Padding = new Thickness(6, 3, 6, 3);
        }

        public new string SelectedItem
        {
            get { return base.SelectedItem as string; }
        }

        public void PopulateDropDown(List<string> DropDownItems, string ItemToSelect)
        {
            Items.Clear();
            if (DropDownItems != null)
            {
                foreach (string item in DropDownItems)
                {
                    Items.Add(item);
                }
            }
            SelectedIndex = string.IsNullOrEmpty(ItemToSelect) ? -1 : Items.IndexOf(ItemToSelect);
        }
    }
}
