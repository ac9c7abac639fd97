// The app's control library (ViewerControlLibrary): DragAndDropControl, written from its callers.
// The file drop area of the file transfer dialog: raises FileAdded(path) for every file dropped on it,
// Dropped folders are skipped.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public class DragAndDropControl : Border
    {
        private static readonly Brush DragOverBrush = CreateDragOverBrush();

        public event Action<string> FileAdded;

        public DragAndDropControl()
        {
            AllowDrop = true;
            Background = Brushes.Transparent;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(4);
            Padding = new Thickness(12);
            MinHeight = 80;
            Child = new TextBlock
            {
                Text = "Drag and drop files here",
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (HasFiles(e))
            {
                Background = DragOverBrush;
            }
            SetDropEffect(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            SetDropEffect(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            Background = Brushes.Transparent;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            Background = Brushes.Transparent;
            if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            {
                foreach (string path in paths)
                {
                    AddFile(path);
                }
            }
            e.Handled = true;
        }

        private void AddFile(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                FileAdded?.Invoke(path);
            }
        }

        private static bool HasFiles(DragEventArgs e)
        {
            return e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop);
        }

        private static void SetDropEffect(DragEventArgs e)
        {
            e.Effects = HasFiles(e) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private static Brush CreateDragOverBrush()
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(0x30, 0x26, 0xA0, 0xDA));
            brush.Freeze();
            return brush;
        }
    }
}
