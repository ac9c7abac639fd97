// The app's control library (ViewerControlLibrary): LeaveFeedbackButton, written from its callers.
// The "Leave Feedback" button of the session summary view.
using System.Windows;
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class LeaveFeedbackButton : Button
    {
        public LeaveFeedbackButton()
        {
            Content = "Leave Feedback";
            Padding = new Thickness(12, 4, 12, 4);
            Margin = new Thickness(4);
        }
    }
}
