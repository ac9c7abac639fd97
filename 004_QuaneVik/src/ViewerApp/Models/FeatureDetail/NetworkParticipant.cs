/*
 * Holds one session participant's network figures for display and raises a property-change
 * notification only when a value really changes. Latency drives a private connectivity grade
 * through fixed millisecond bands, and the ConnectivityStatus text is looked up from application
 * resources when read. The download and upload rates are taken in as strings, rescaled and rounded
 * to two decimals, and kept as doubles. Setting Latency raises the ConnectivityStatus notification
 * before the Latency one, because the grade is recomputed first.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Windows;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    public class NetworkParticipant : ViewModelBase
    {
        /// <summary>
        /// Ordered from best to worst. UNKNOWN covers a latency of -1 and any value that falls
        /// outside every band in UpdateConnectivityStatus.
        /// </summary>
        enum ConnectivityStatusCodes
        {
            EXCELLENT,
            GOOD,
            AVERAGE,
            POOR,
            UNKNOWN,
        }
        public string ClientId { get; set; }

        private bool _IsTechnician;
        public bool IsTechnician
        {
            get { return _IsTechnician; }
            set
            {
                if (_IsTechnician != value)
                {
                    _IsTechnician = value;
                    OnPropertyChanged("IsTechnician");
                }
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// -1 means no measurement. It matches the UNKNOWN starting grade, so assigning -1 to a new
        /// object changes nothing and raises no notification.
        /// </summary>
        private long _Latency = -1;
        public long Latency
        {
            get { return _Latency; }
            set
            {
                if (_Latency != value)
                {
                    _Latency = value;
                    // The grade is updated before Latency is announced, so listeners that react to
                    // Latency already see the matching ConnectivityStatus.
                    UpdateConnectivityStatus(value);
                    OnPropertyChanged("Latency");
                }
            }
        }

        /// <summary>
        /// Kept as a number so the change threshold in SetDownloadRate can be applied. The property
        /// exposes it as text.
        /// </summary>
        private double _DownloadRateInKbps;

        public string DownloadRateInKbps
        {
            // G15 prints up to 15 significant digits, so a rounded value such as 12.5 is shown as
            // "12.5" and not padded.
            get { return _DownloadRateInKbps.ToString("G15"); }
            set
            {
                // Text that is not a number is ignored and the previous rate stays as it was.
                if (double.TryParse(value, out double parsedValue))
                {
                    SetDownloadRate(parsedValue);
                }
            }
        }

        private void SetDownloadRate(double value)
        {

            // The input is multiplied by 8, divided by 1000 and rounded to two places. For
            // example, "1500" becomes 12 and "1234" becomes 9.87.
            double newValue = Math.Round(((value * 8) / 1000), 2);
            // Changes of 0.01 or less are dropped. A move from 9.87 to 9.88 is not stored, while a
            // move to 9.89 is.
            if (Math.Abs(_DownloadRateInKbps - newValue) > 0.01)
            {
                _DownloadRateInKbps = newValue;
                OnPropertyChanged("DownloadRateInKbps");
            }
        }

        private double _UploadRateInKbps = 0;

        public string UploadRateInKbps
        {
            get { return _UploadRateInKbps.ToString("G15"); }
            set
            {
                if (double.TryParse(value, out double parsedValue))
                {
                    SetUploadRate(parsedValue);
                }
            }
        }

        private void SetUploadRate(double value)
        {
            // Uses the same scaling and 0.01 threshold as SetDownloadRate. For example, "250000"
            // becomes 2000.
            double newValue = Math.Round(((value * 8) / 1000), 2);
            if (Math.Abs(_UploadRateInKbps - newValue) > 0.01)
            {
                _UploadRateInKbps = newValue;
                OnPropertyChanged("UploadRateInKbps");
            }
        }

        /// <summary>
        /// Starts at UNKNOWN to match the -1 latency default. Only UpdateConnectivityStatus changes
        /// it.
        /// </summary>
        private ConnectivityStatusCodes _ConnectivityStatus = ConnectivityStatusCodes.UNKNOWN;

        public string ConnectivityStatus
        {
            get { return GetConnectivityStatusString(_ConnectivityStatus); }
        }

        /// <summary>
        /// The bands are 0–50 EXCELLENT, 51–150 GOOD, 151–300 AVERAGE and above 300 POOR. For
        /// example, 120 gives GOOD. A negative value other than -1, such as -5, matches no branch
        /// and stays UNKNOWN.
        /// </summary>
        private void UpdateConnectivityStatus(long Latency)
        {
            try
            {
                ConnectivityStatusCodes currentConnectivityStatus = ConnectivityStatusCodes.UNKNOWN;
                if (Latency == -1)
                {
                    currentConnectivityStatus = ConnectivityStatusCodes.UNKNOWN;
                }
                else if (Latency <= 50 && Latency >= 0)
                {
                    currentConnectivityStatus = ConnectivityStatusCodes.EXCELLENT;
                }
                else if (Latency > 50 && Latency <= 150)
                {
                    currentConnectivityStatus = ConnectivityStatusCodes.GOOD;
                }
                else if (Latency > 150 && Latency <= 300)
                {
                    currentConnectivityStatus = ConnectivityStatusCodes.AVERAGE;
                }
                else if (Latency > 300)
                {
                    currentConnectivityStatus = ConnectivityStatusCodes.POOR;
                }

                // Notifies only when the grade changes. Moving from 60 to 140 keeps GOOD and
                // raises nothing.
                if (_ConnectivityStatus != currentConnectivityStatus)
                {
                    _ConnectivityStatus = currentConnectivityStatus;
                    OnPropertyChanged("ConnectivityStatus");
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        private string _Location;
        public string Location
        {
            get { return _Location; }
            set
            {
                if (_Location != value)
                {
                    _Location = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        /// <summary>
        /// Maps a grade to its resource text in upper case. UNKNOWN gives "-". If the resource
        /// lookup throws, the crash handler is called and "-" is still returned.
        /// </summary>
        private string GetConnectivityStatusString(ConnectivityStatusCodes ConnectivityStatusCode)
        {

            try
            {
                switch (ConnectivityStatusCode)
                {
                    case ConnectivityStatusCodes.EXCELLENT:
                        return Application.Current.Resources["Excellent"].ToString().ToUpper();
                    case ConnectivityStatusCodes.GOOD:
                        return Application.Current.Resources["Good"].ToString().ToUpper();
                    case ConnectivityStatusCodes.AVERAGE:
                        return Application.Current.Resources["Average"].ToString().ToUpper();
                    case ConnectivityStatusCodes.POOR:
                        return Application.Current.Resources["Poor"].ToString().ToUpper();
                    case ConnectivityStatusCodes.UNKNOWN:
                    default:
                        return "-";
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }

            // Reached only after an exception in the switch, since every case returns.
            return "-";
        }
    }
}
