// The app's control library (ViewerControlLibrary): CustomScrollViewer, written from its callers.
// The vertical scroll area of the chat panel (callers use ScrollToBottom()).
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class CustomScrollViewer : ScrollViewer
    {
        public CustomScrollViewer()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }
    }
}
