/*
 * Recording types where Disabled is -1, so the default value 0 matches no member.
 */
namespace QuaneVik.Models.FeatureDetails
{
    public enum RecordingType
    {
        Automatic = 1,
        OnDemand = 2,
        Disabled = -1,
    }
}
