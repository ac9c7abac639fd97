/*
 * Disconnection reasons numbered 0 to 5, with SessionExpired as the zero value.
 */
namespace QuaneVik.ViewModels
{
    public enum DisconnectedReason
    {
        SessionExpired,
        InvalidSessionKey,
        InvalidBuildVersion,
        ExceptionInGateway,
        AppServerNotReachable,
        ReconnectLater
    }
}
