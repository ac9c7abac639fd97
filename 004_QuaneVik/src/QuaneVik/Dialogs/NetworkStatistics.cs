using QuaneVik.Dialogs.UserControls;
using QuaneVik.Models.FeatureDetails;

namespace QuaneVik.Dialogs
{
    /// <summary>Shows the gateway and each participant's network figures from NetworkStatisticsDetails.</summary>
    public class NetworkStatistics : DialogWindow
    {
        public NetworkStatistics(NetworkStatisticsDetails NetworkStatisticsDetails)
        {
            SetDialogContent("Network statistics", new NetworkStatisticsContent { DataContext = NetworkStatisticsDetails });
        }
    }
}
