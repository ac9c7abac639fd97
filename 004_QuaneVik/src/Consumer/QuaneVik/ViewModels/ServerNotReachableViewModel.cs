/*
 * Maps a server-not-reachable reason to localized text that the view binds through Reason, raising
 * PropertyChanged only when the text changes.
 */
using System;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System.Windows;

namespace QuaneVik.ViewModels
{
    public class ServerNotReachableViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays null until PopulateReason assigns text.
        /// </summary>
        private String _Reason;
        public String Reason
        {
            get => _Reason;
            set
            {
                if (_Reason != value)
                {
                    _Reason = value;
                    this.OnPropertyChanged("Reason");
                }
            }
        }
        public void PopulateReason(ServerNotReachableReason ServerNotReachableReason)
        {
            try
            {
                // Only the gateway-limit and network cases produce text. Any other value is logged
                // as an error and leaves Reason as it was, which is still null if it was never
                // set.
                switch (ServerNotReachableReason)
                {
                    case ServerNotReachableReason.GatewayLimitReached:
                        Reason = Application.Current.Resources["ServerNotReachable.GatewayLimitReached"].ToString();
                        break;
                    case ServerNotReachableReason.NewtworkNotAvailable:
                        Reason = Application.Current.Resources["ServerNotReachable.NetworkNotAvailable"].ToString();
                        break;
                    default:
                        Logger.Instance?.Error(string.Format("Unhandled ServerNotReachableReason: {0}", ServerNotReachableReason), nameof(PopulateReason));
                        break;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
