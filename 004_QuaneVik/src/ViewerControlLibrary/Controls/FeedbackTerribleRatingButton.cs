// The app's control library (ViewerControlLibrary): FeedbackTerribleRatingButton, written from its callers.
// The "Terrible" choice of the session feedback rating (IsActive comes from FeedbackRatingButton).
namespace ViewerControlLibrary
{
    public class FeedbackTerribleRatingButton : FeedbackRatingButton
    {
        public FeedbackTerribleRatingButton() : base("Terrible")
        {
        }
    }
}
