/*
 * Connection-loss reasons numbered 0 to 3, with ConnectionLostOnTechnicianSide as the zero value.
 */
namespace QuaneVik.ViewModels
{
    public enum LostConnectionReason
    {
        ConnectionLostOnTechnicianSide,
        ConnectionLostOnAgentSide,
        AgentLoggedOff,
        AgentReboot
    }
}
