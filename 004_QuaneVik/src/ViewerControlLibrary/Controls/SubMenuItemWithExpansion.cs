// The app's control library (ViewerControlLibrary): SubMenuItemWithExpansion, written from its callers.
// A menu group that expands in place (accordion) instead of opening a side submenu: its header row
// toggles ShowExpansion, which shows or hides its sub-items below it (they scroll when the group's
// MaxHeight is reached). With AutoHideSiblingExpansion, expanding one group collapses its sibling groups;
// the Tools search turns that off while it expands every group with a match.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public class SubMenuItemWithExpansion : MenuItem
    {
        private const string HeaderPartName = "PART_ExpansionHeader";
        private FrameworkElement HeaderPart;

        public static readonly DependencyProperty ShowExpansionProperty =
            DependencyProperty.Register(nameof(ShowExpansion), typeof(bool), typeof(SubMenuItemWithExpansion),
                new FrameworkPropertyMetadata(false, OnShowExpansionChanged));

        public static readonly DependencyProperty AutoHideSiblingExpansionProperty =
            DependencyProperty.Register(nameof(AutoHideSiblingExpansion), typeof(bool), typeof(SubMenuItemWithExpansion),
                new FrameworkPropertyMetadata(true));

        public bool ShowExpansion
        {
            get { return (bool)GetValue(ShowExpansionProperty); }
            set { SetValue(ShowExpansionProperty, value); }
        }

        public bool AutoHideSiblingExpansion
        {
            get { return (bool)GetValue(AutoHideSiblingExpansionProperty); }
            set { SetValue(AutoHideSiblingExpansionProperty, value); }
        }

        public SubMenuItemWithExpansion()
        {
            StaysOpenOnClick = true;
            Template = BuildTemplate();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            HeaderPart = GetTemplateChild(HeaderPartName) as FrameworkElement;
        }

        private static void OnShowExpansionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubMenuItemWithExpansion item = (SubMenuItemWithExpansion)d;
            if ((bool)e.NewValue && item.AutoHideSiblingExpansion)
            {
                ItemsControl parent = ItemsControlFromItemContainer(item) ?? item.Parent as ItemsControl;
                if (parent == null)
                {
                    return;
                }
                foreach (object sibling in parent.Items)
                {
                    if (sibling is SubMenuItemWithExpansion group && !ReferenceEquals(group, item))
                    {
                        group.ShowExpansion = false;
                    }
                }
            }
        }

        // A click on the header row toggles the group; clicks on the sub-items go to them.
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (!e.Handled && HeaderPart != null && HeaderPart.IsMouseOver)
            {
                ShowExpansion = !ShowExpansion;
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (ReferenceEquals(e.OriginalSource, this))
            {
                switch (e.Key)
                {
                    case Key.Enter:
                    case Key.Space:
                        ShowExpansion = !ShowExpansion;
                        e.Handled = true;
                        return;
                    case Key.Right:
                        ShowExpansion = true;
                        e.Handled = true;
                        return;
                    case Key.Left:
                        if (ShowExpansion)
                        {
                            ShowExpansion = false;
                            e.Handled = true;
                            return;
                        }
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        // Header row (header + arrow) over the sub-items, which show only while ShowExpansion.
        private static ControlTemplate BuildTemplate()
        {
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            root.SetValue(DockPanel.LastChildFillProperty, true);
            root.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));

            FrameworkElementFactory headerBorder = new FrameworkElementFactory(typeof(Border), HeaderPartName);
            headerBorder.SetValue(DockPanel.DockProperty, Dock.Top);
            headerBorder.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            headerBorder.SetValue(Border.PaddingProperty, new Thickness(8, 6, 8, 6));

            FrameworkElementFactory headerRow = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory arrow = new FrameworkElementFactory(typeof(TextBlock), "Arrow");
            arrow.SetValue(DockPanel.DockProperty, Dock.Right);
            arrow.SetValue(TextBlock.TextProperty, "\u25B8");
            arrow.SetValue(TextBlock.MarginProperty, new Thickness(12, 0, 0, 0));
            arrow.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            headerRow.AppendChild(arrow);

            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(HeaderTemplateProperty));
            header.SetValue(ContentPresenter.ContentTemplateSelectorProperty, new TemplateBindingExtension(HeaderTemplateSelectorProperty));
            header.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
            header.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            headerRow.AppendChild(header);
            headerBorder.AppendChild(headerRow);
            root.AppendChild(headerBorder);

            FrameworkElementFactory expansion = new FrameworkElementFactory(typeof(ScrollViewer), "Expansion");
            expansion.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            expansion.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            expansion.SetValue(Grid.IsSharedSizeScopeProperty, true);
            expansion.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            FrameworkElementFactory items = new FrameworkElementFactory(typeof(ItemsPresenter));
            items.SetValue(FrameworkElement.MarginProperty, new Thickness(12, 0, 0, 0));
            expansion.AppendChild(items);
            root.AppendChild(expansion);

            ControlTemplate template = new ControlTemplate(typeof(SubMenuItemWithExpansion)) { VisualTree = root };

            Trigger expanded = new Trigger { Property = ShowExpansionProperty, Value = true };
            expanded.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Visible, "Expansion"));
            expanded.Setters.Add(new Setter(TextBlock.TextProperty, "\u25BE", "Arrow"));
            template.Triggers.Add(expanded);

            Trigger hovered = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true, SourceName = HeaderPartName };
            hovered.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x3D, 0x26, 0xA0, 0xDA)), HeaderPartName));
            template.Triggers.Add(hovered);

            Trigger disabled = new Trigger { Property = IsEnabledProperty, Value = false };
            disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.5));
            template.Triggers.Add(disabled);

            return template;
        }
    }
}
