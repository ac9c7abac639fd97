// The app's control library (ViewerControlLibrary): SearchBox, written from its callers.
// The text field of the Tools menu search: MyText is its text, SearchTextUpdated is raised on every change.
using System;
using System.Windows;
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class SearchBox : TextBox
    {
        public event Action SearchTextUpdated;

        public string MyText
        {
            get { return Text; }
            set { Text = value ?? string.Empty; }
        }

        public SearchBox()
        {
            MinWidth = 180;
            Padding = new Thickness(4, 2, 4, 2);
            VerticalContentAlignment = VerticalAlignment.Center;
            ToolTip = "Search tools";
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            SearchTextUpdated?.Invoke();
        }
    }
}
