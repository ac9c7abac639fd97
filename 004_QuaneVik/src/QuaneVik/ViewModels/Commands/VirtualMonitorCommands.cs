/*
 * Virtual monitor commands, with RemoveVirtualMonitor at 0 and AddVirtualMonitor at 1.
 */
namespace QuaneVik.ViewModels.Commands
{
    public enum VirtualMonitorCommands
    {
        RemoveVirtualMonitor,
        AddVirtualMonitor
    }
}
