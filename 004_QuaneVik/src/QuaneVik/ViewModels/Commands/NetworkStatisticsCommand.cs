/*
 * Opens the network statistics window when the command runs, or brings an existing one to the
 * front. Execute tracks and logs the click. ShowNetworkStatistics then looks for an open
 * NetworkStatistics window, so repeated clicks reuse that window. It creates a new one, bound to
 * the shared NetworkStatisticsDetails, only when none is found.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Dialogs;
using QuaneVik.Models.FeatureDetails;

namespace QuaneVik.ViewModels.Commands
{
    #region NetworkStatistics Command
    public class NetworkStatisticsCommand : CommandBase
    {
        #region Properties
        public NetworkStatisticsDetails NetworkStatisticsDetails { get; }
        #endregion

        public NetworkStatisticsCommand(NetworkStatisticsDetails NetworkStatisticsDetails)
        {
            try
            {
                this.NetworkStatisticsDetails = NetworkStatisticsDetails;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        public override async void Execute(object parameter)
        {
            try
            {
                TrackFeatureEvent(string.Empty);
                Logger.Instance?.Debug("Network Statistics clicked");
                ShowNetworkStatistics();
                await Task.Delay(0);
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        private void ShowNetworkStatistics()
        {
            try
            {
                // This searches every window the application has open. FirstOrDefault yields null
                // when none of them is a NetworkStatistics, and that null leads to the creation
                // path below.
                NetworkStatistics window = Application.Current.Windows.OfType<NetworkStatistics>().FirstOrDefault();
                if (window != null)
                {
                    window.Activate();
                    return;
                }

                // Owner is set to the main window, so in WPF the statistics window stays above it
                // and closes with it. Show is non-modal, so Execute returns without waiting for
                // the window to close.
                window = new NetworkStatistics(NetworkStatisticsDetails)
                {
                    Owner = Application.Current.MainWindow,
                };

                window.Show();
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
    #endregion
}
