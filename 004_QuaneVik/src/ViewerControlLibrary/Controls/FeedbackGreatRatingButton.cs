// The app's control library (ViewerControlLibrary): FeedbackGreatRatingButton, written from its callers.
// The "Great" choice of the session feedback rating (IsActive comes from FeedbackRatingButton).
namespace ViewerControlLibrary
{
    public class FeedbackGreatRatingButton : FeedbackRatingButton
    {
        public FeedbackGreatRatingButton() : base("Great")
        {
        }
    }
}
