/*
 * Unreachable-server reasons, with GatewayLimitReached at 0 and NewtworkNotAvailable at 1.
 */
namespace QuaneVik.ViewModels
{
    public enum ServerNotReachableReason
    {
        GatewayLimitReached,
        NewtworkNotAvailable
    }
}
