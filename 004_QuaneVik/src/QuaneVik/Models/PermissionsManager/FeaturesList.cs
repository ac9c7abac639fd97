/*
 * Feature identifiers starting at 0 with later values implicit, so VirtualMonitor is 17; inserting
 * a member shifts every value after it.
 */
namespace QuaneVik.Models.PermissionsManager
{
    public enum FeaturesList
    {
        InviteTechnician = 0,
        ElevateToAdminMode,
        CtrlAltDelSupport,
        DisableInput,
        BlackenScreen,
        ClipboardSupport,
        TakeScreenShot,
        RemotePrint,
        PowerOptions,
        FileTransferFull,
        InstantChat,
        SessionNotes,
        MultiMonitor,
        SwapScreen,
        CredentialManager,
        Deployment,
        ExecuteScript,
        VirtualMonitor
    }
}
