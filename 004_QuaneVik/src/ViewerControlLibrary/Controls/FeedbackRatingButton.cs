// The app's control library (ViewerControlLibrary): FeedbackRatingButton, the shared base of the five
// feedback rating buttons (Feedback{Terrible,Poor,Okay,Good,Great}RatingButton), written from their callers.
// IsActive marks the rating the user picked: the active button is shown fully, the others dimmed.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public abstract class FeedbackRatingButton : Button
    {
        private const double InactiveOpacity = 0.6;

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(FeedbackRatingButton),
                new FrameworkPropertyMetadata(false, OnIsActiveChanged));

        protected FeedbackRatingButton(string Rating)
        {
            Content = Rating;
            ToolTip = Rating;
            MinWidth = 64;
            Margin = new Thickness(4);
            Padding = new Thickness(8, 4, 8, 4);
            Background = Brushes.Transparent;
            Opacity = InactiveOpacity;
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FeedbackRatingButton button = (FeedbackRatingButton)d;
            bool active = (bool)e.NewValue;
            button.Opacity = active ? 1.0 : InactiveOpacity;
            button.FontWeight = active ? FontWeights.Bold : FontWeights.Normal;
        }
    }
}
