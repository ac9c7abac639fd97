/*
 * Screen-sharing confirmation states numbered 0 to 3, starting at WaitingForConfirmation.
 */
namespace QuaneVik.Models.AgentDetails
{
    public enum SharingStatus
    {
        WaitingForConfirmation,
        SharingAccepted,
        SharingDenied,
        ConfirmationTimedOut,
    }
}
