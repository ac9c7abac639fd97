// The app's control library (ViewerControlLibrary): FeedbackGoodRatingButton, written from its callers.
// The "Good" choice of the session feedback rating (IsActive comes from FeedbackRatingButton).
namespace ViewerControlLibrary
{
    public class FeedbackGoodRatingButton : FeedbackRatingButton
    {
        public FeedbackGoodRatingButton() : base("Good")
        {
        }
    }
}
