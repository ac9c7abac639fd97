// The app's control library (ViewerControlLibrary): ReceivedChatBox, written from its callers.
// A received chat message, left-aligned: the sender's name over the message, the name left out when the
// previous message came from the same sender (IsSameSenderAsPrevious).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public class ReceivedChatBox : Border
    {
        public ReceivedChatBox(string Sender, string Message, bool IsSameSenderAsPrevious)
        {
            HorizontalAlignment = HorizontalAlignment.Left;
            MaxWidth = 260;
            Margin = new Thickness(8, IsSameSenderAsPrevious ? 2 : 10, 40, 0);
            Padding = new Thickness(8, 5, 8, 5);
            CornerRadius = new CornerRadius(6);
            Background = new SolidColorBrush(Color.FromRgb(0xF0, 0xF0, 0xF0));

            StackPanel content = new StackPanel();
            if (!IsSameSenderAsPrevious)
            {
                content.Children.Add(new TextBlock
                {
                    Text = Sender ?? string.Empty,
                    FontWeight = FontWeights.SemiBold,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Margin = new Thickness(0, 0, 0, 2),
                });
            }
            content.Children.Add(new TextBlock
            {
                Text = Message ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
            });
            Child = content;
        }
    }
}
