/*
 * Notification hyperlink identifiers, with DefaultHyperlinkCommand as the zero value.
 */
namespace QuaneVik.Services.Notifications
{
    public enum HyperlinkID
    {
        DefaultHyperlinkCommand,
        ElevateToAdminMode,
        AutoImageQuality,
        NetworkStats,
        UpgradePlan,
    }
}
