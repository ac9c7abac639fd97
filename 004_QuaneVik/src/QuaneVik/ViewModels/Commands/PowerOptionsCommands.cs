/*
 * Power commands numbered 0 to 4, from LockScreen to ShutDown.
 */
namespace QuaneVik.ViewModels.Commands
{
    public enum PowerOptionsCommands
    {
        LockScreen,
        LogOff,
        Reboot,
        SafeReboot,
        ShutDown
    }
}
