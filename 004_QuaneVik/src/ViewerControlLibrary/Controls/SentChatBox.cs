// The app's control library (ViewerControlLibrary): SentChatBox, written from its callers.
// A chat message the technician sent, right-aligned; it sits closer to the previous one when that was
// also sent by the technician (IsSameSenderAsPrevious).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public class SentChatBox : Border
    {
        public SentChatBox(string Message, bool IsSameSenderAsPrevious)
        {
            HorizontalAlignment = HorizontalAlignment.Right;
            MaxWidth = 260;
            Margin = new Thickness(40, IsSameSenderAsPrevious ? 2 : 10, 8, 0);
            Padding = new Thickness(8, 5, 8, 5);
            CornerRadius = new CornerRadius(6);
            Background = new SolidColorBrush(Color.FromRgb(0xDC, 0xEB, 0xFB));

            Child = new TextBlock
            {
                Text = Message ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
            };
        }
    }
}
