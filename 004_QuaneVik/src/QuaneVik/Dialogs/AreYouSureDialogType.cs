/*
 * Confirmation dialog kinds numbered from 0 in order, with DefaultAreYouSureDialog as the zero
 * value; adding members in the middle shifts the later values.
 */
namespace QuaneVik.Dialogs
{
    public enum AreYouSureDialogType
    {
        DefaultAreYouSureDialog,
        EndSession,
        RebootRemoteComputer,
        SafeModeRebootRemoteComputer,
        ShareMyScreen,
        LockRemoteComputer,
        LogOffRemoteComputer,
        ShutdownRemoteComputer,
        CleanupDiskQuickLaunch,
        SetupUnattendedAccess,
        RemoveVirtualMonitor,
    }
}
