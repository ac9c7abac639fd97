// The app's control library (ViewerControlLibrary): FeedbackPoorRatingButton, written from its callers.
// The "Poor" choice of the session feedback rating (IsActive comes from FeedbackRatingButton).
namespace ViewerControlLibrary
{
    public class FeedbackPoorRatingButton : FeedbackRatingButton
    {
        public FeedbackPoorRatingButton() : base("Poor")
        {
        }
    }
}
