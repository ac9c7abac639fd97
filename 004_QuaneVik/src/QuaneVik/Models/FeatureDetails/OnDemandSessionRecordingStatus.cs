/*
 * Recording states where Automatic is -1, so the default value 0 is NotStartedOrPaused.
 */
namespace QuaneVik.Models.FeatureDetails
{
    public enum OnDemandSessionRecordingStatus
    {
        Automatic = -1,

        NotStartedOrPaused = 0,
        Started = 1
    }
}
