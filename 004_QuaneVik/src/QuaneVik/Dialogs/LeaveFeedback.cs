using System;
using System.Windows.Threading;
using QuaneVik.Dialogs.UserControls;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Lets the technician rate the session and leave a comment; closes once the feedback is sent.</summary>
    public class LeaveFeedback : DialogWindow
    {
        public event Action FeedbackSentSuccessfully;

        public LeaveFeedback(CommandBase SubmitFeedback)
        {
            LeaveFeedbackContent LeaveFeedbackContent = new LeaveFeedbackContent(SubmitFeedback);
            LeaveFeedbackContent.CloseDialog += () =>
            {
                FeedbackSentSuccessfully?.Invoke();
                Close();
            };
            // The content grows when a rating is chosen: center the dialog again once it is laid out.
            LeaveFeedbackContent.RepositionDialog += () => Dispatcher.BeginInvoke(new Action(PositionDialog), DispatcherPriority.Loaded);
            SetDialogContent("Leave feedback", LeaveFeedbackContent);
        }
    }
}
