// The app's control library (ViewerControlLibrary): FeedbackOkayRatingButton, written from its callers.
// The "Okay" choice of the session feedback rating (IsActive comes from FeedbackRatingButton).
namespace ViewerControlLibrary
{
    public class FeedbackOkayRatingButton : FeedbackRatingButton
    {
        public FeedbackOkayRatingButton() : base("Okay")
        {
        }
    }
}
