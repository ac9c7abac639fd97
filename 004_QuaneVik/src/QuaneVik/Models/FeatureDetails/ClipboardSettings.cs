/*
 * Clipboard direction options with AllowTwoWayClipboard fixed at 0 and the others at 1 to 3.
 */
namespace QuaneVik.Models.FeatureDetails
{
    public enum ClipboardSettings
    {
        AllowTwoWayClipboard = 0,
        AllowAgentToViewerClipboard,
        AllowViewerToAgentClipboard,
        DoNotAllowClipboard
    }
}
