/*
 * Recording availability states numbered 0 to 3, with Enabled as the default.
 */
namespace QuaneVik.Models.FeatureDetails
{
    public enum RecordStatus
    {
        Enabled,
        StorageFull,
        NotConfigured,
        NotAvailable,
    }
}
