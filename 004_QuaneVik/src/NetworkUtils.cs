/*
 * Turns system address-change notifications into three static events and uses wininet's
 * InternetGetConnectedState as the connectivity test. Nothing fires until MonitorNetwork
 * subscribes the handler, and each further call adds another subscription, so events would fire
 * once per call. On each change, a connected result raises NetworkChanged, while
 * WasNetworkFailureDetected makes NetworkNotAvailable and BackOnline fire once per outage rather
 * than on every change.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace CSharpUtils.NetworkUtils
{
    public static class NetworkUtils
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        public static event Action NetworkNotAvailable;
        public static event Action BackOnline;
        public static event Action NetworkChanged;
        /// <summary>
        /// Starts false, so the first connected check raises NetworkChanged but not BackOnline.
        /// </summary>
        private static bool WasNetworkFailureDetected;

        private static bool IsNetworkAvailable()
        {
            // Only the boolean result is used; the connection description is discarded, and the
            // reserved argument must be 0.
            return InternetGetConnectedState(out _, 0);
        }

        public static void MonitorNetwork()
        {
            try
            {

                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
            }
        }

        private static void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            try
            {
                CheckNetworkAndUpdateStatus();
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
            }

        }

        private static void CheckNetworkAndUpdateStatus()
        {
            try
            {
                if (IsNetworkAvailable())
                {
                    NetworkChanged?.Invoke();
                    if (WasNetworkFailureDetected)
                    {
                        WasNetworkFailureDetected = false;
                        BackOnline?.Invoke();
                    }
                }
                else if (!WasNetworkFailureDetected)
                {
                    // Set before the event is raised, so further disconnected notifications during
                    // the same outage stay silent.
                    WasNetworkFailureDetected = true;
                    NetworkNotAvailable?.Invoke();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
            }
        }
    }
}
