// The app's control library (ViewerControlLibrary): SubMenuItemWithExtraIcon, written from its callers.
// A menu entry whose Header is followed by an extra glyph telling it opens a window of its own
// (e.g. "Execute Script").
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ViewerControlLibrary
{
    public class SubMenuItemWithExtraIcon : MenuItem
    {
        public SubMenuItemWithExtraIcon()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            header.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(header);

            FrameworkElementFactory extraIcon = new FrameworkElementFactory(typeof(TextBlock));
            extraIcon.SetValue(TextBlock.TextProperty, "\u2197");
            extraIcon.SetValue(TextBlock.MarginProperty, new Thickness(8, 0, 0, 0));
            extraIcon.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(extraIcon);

            HeaderTemplate = new DataTemplate { VisualTree = panel };
        }
    }
}
