/*
 * Keeps the per-participant network statistics and gateway location of a session up to date from
 * gateway protocol messages. The constructor registers for four messages and starts a 60-second
 * timer that asks for statistics unless peer-to-peer is enabled; the first agent-details update
 * also triggers one immediate request. Each statistics response is turned into fresh
 * NetworkParticipant objects that replace the bound collection, and each one is compared with the
 * previous entry for the same client so a drop to poor connectivity can warn the user. Separate
 * location messages fill a per-client location cache, which statistics processing reads, and patch
 * the location of a participant already shown. Both orders of arrival are therefore covered.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    public class NetworkStatisticsDetails : ViewModelBase, IProtocolConsumer
    {
        #region Properties

        private bool _CanIShowThisFeature;
        public bool CanIShowThisFeature
        {
            get { return _CanIShowThisFeature; }
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged("CanIShowThisFeature");
                }
            }
        }
        /// <summary>
        /// Only set to false here. While it is true, timer ticks send no statistics request.
        /// </summary>
        public bool IsPeerToPeerEnabled { get; set; }

        private string _GatewayRegion = string.Empty;
        public string GatewayRegion
        {
            get { return _GatewayRegion; }
            set
            {
                if (_GatewayRegion != value)
                {
                    _GatewayRegion = value;
                    OnPropertyChanged("GatewayRegion");
                }
            }
        }

        private string _GatewayCountry = string.Empty;
        public string GatewayCountry
        {
            get { return _GatewayCountry; }
            set
            {
                if (_GatewayCountry != value)
                {
                    _GatewayCountry = value;
                    OnPropertyChanged("GatewayCountry");
                }
            }
        }

        #endregion

        protected ProtocolHandler ProtocolHandler { get; }
        private SessionDetails.SessionDetails SessionDetails { get; }
        private AgentDetails.AgentDetails AgentDetails { get; }
        /// <summary>
        /// Latest known location per client id, filled by HandleAsyncZs and read when participants
        /// are built. A participant whose location has not arrived yet gets a null location.
        /// </summary>
        private ConcurrentDictionary<string, LocationInfo> ClientLocationDetails { get; }
        /// <summary>
        /// Most recent participant per client id, kept across responses so each new reading can be
        /// compared with the one before. Entries are replaced or added but never removed.
        /// </summary>
        private Dictionary<string, NetworkParticipant> ClientNetworkDetails { get; }

        private ObservableCollection<NetworkParticipant> _NetworkParticipants;
        public ObservableCollection<NetworkParticipant> NetworkParticipants
        {
            get
            {
                return _NetworkParticipants;
            }
            set
            {
                if (_NetworkParticipants != value)
                {
                    _NetworkParticipants = value;
                    OnPropertyChanged("NetworkParticipants");
                }
            }
        }

        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher thread that created it. The first tick comes
        /// 60 seconds after Start.
        /// </summary>
        private DispatcherTimer NerdStatsRequest { get; }

        public NetworkStatisticsDetails(ProtocolHandler ProtocolHandler, SessionDetails.SessionDetails SessionDetails, AgentDetails.AgentDetails AgentDetails)
        {

            try
            {
                CanIShowThisFeature = true;
                IsPeerToPeerEnabled = false;
                ClientLocationDetails = new ConcurrentDictionary<string, LocationInfo>();
                ClientNetworkDetails = new Dictionary<string, NetworkParticipant>();
                NetworkParticipants = new ObservableCollection<NetworkParticipant>();
                this.SessionDetails = SessionDetails;

                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;

                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();

                NerdStatsRequest = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(60)
                };
                NerdStatsRequest.Tick += NerdStatsRequest_Tick;
                NerdStatsRequest.Start();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Sends one request as soon as agent details first arrive, so statistics do not have to
        /// wait for the first timer tick.
        /// </summary>
        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                // Unsubscribing here makes this a one-time request. Later agent updates rely on
                // the timer alone.
                AgentDetails.AgentDetailsUpdated -= AgentDetails_AgentDetailsUpdated;

                RequestNerdStats();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_ASYNC_ZS, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_NERD_STATS_RSP, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_GW_COUNTRY_NAME, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_GW_REGION, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {

            try
            {
                string[] tokens = Protocol.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (Protocol.StartsWith(ProtocolDefinitions.CMD_ASYNC_ZS))
                {
                    // The payload is base64-encoded JSON. An empty payload or the literal text
                    // null is skipped. Text that is not valid base64 throws and ends in the catch
                    // below.
                    string jsonData = RemainingProtocolToBeProcessed.Trim();
                    if (string.IsNullOrEmpty(jsonData) || jsonData.Equals("null")) return;

                    string jsonString = Encoding.UTF8.GetString(Convert.FromBase64String(jsonData));
                    HandleAsyncZs(jsonString);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_NERD_STATS_RSP))
                {
                    HandleNerdStatsResponse(RemainingProtocolToBeProcessed.Trim());
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.INIT_GW_COUNTRY_NAME))
                {
                    // A null payload leaves the region or country null through the ?. operator.
                    // Text is re-cased word by word, so "UNITED STATES" becomes "United States".
                    GatewayCountry = RemainingProtocolToBeProcessed?.CapitalizeEachWords();
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.INIT_GW_REGION))
                {
                    GatewayRegion = RemainingProtocolToBeProcessed?.CapitalizeEachWords();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }

        private void NerdStatsRequest_Tick(object sender, EventArgs e)
        {

            try
            {
                // Only the timer path checks this flag. The one-time request after agent details
                // are updated is sent regardless.
                if (!IsPeerToPeerEnabled)
                {
                    RequestNerdStats();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }

        private void RequestNerdStats()
        {

            try
            {
                ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.CMD_NERD_STATS ?? "");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }

        /// <summary>
        /// Builds one display object from a JSON participant entry and returns false when the entry
        /// is skipped. The location comes from the cache filled by HandleAsyncZs.
        /// </summary>
        private bool GenerateNetworkParticipant(JToken Participant, out NetworkParticipant ParticipantDetail)
        {

            ParticipantDetail = null;

            try
            {
                string clientId = Participant["CLIENT_ID"]?.ToString();
                // An entry without CLIENT_ID cannot be matched to earlier readings or locations,
                // so it is skipped.
                if (string.IsNullOrEmpty(clientId))
                {
                    return false;
                }
                // ROLE is read without a null check. An entry lacking it throws, goes to the crash
                // handler, and the method returns false.
                string role = Participant["ROLE"].ToString();

                string location;
                ClientLocationDetails.TryGetValue(clientId, out LocationInfo clientLocation);

                // A region gives "Region, Country", such as "Ontario, Canada". Otherwise only the
                // country name is used, which is empty when the cached entry has no country. With
                // no cached entry the location is null.
                location = !string.IsNullOrEmpty(clientLocation?.Region) ? $"{clientLocation?.Region}, {clientLocation?.CountryName}" : clientLocation?.CountryName;

                string userName = string.Empty;
                // The agent's name comes from the agent details rather than the message. Other
                // clients use CLIENT_NAME, URL-unescaped, or "-" when it is missing.
                if (string.Equals(role, "AGENT", StringComparison.OrdinalIgnoreCase))
                {
                    userName = AgentDetails.DisplayName;
                }
                else
                {
                    userName = Uri.UnescapeDataString(Participant["CLIENT_NAME"]?.ToString() ?? "-");
                }

                // The local client is labelled, so a name Sam becomes "You (Sam)". This applies to
                // the agent too when the ids match.
                if (clientId.Equals(SessionDetails.ClientID))
                {
                    userName = "You (" + userName + ")";
                }

                // Setting Latency in the initializer computes the connectivity grade at once,
                // which CheckConnectivityStatus relies on. A missing latency becomes -1 (UNKNOWN),
                // and missing rates become "0".
                ParticipantDetail = new NetworkParticipant()
                {
                    ClientId = clientId,
                    Name = userName,
                    IsTechnician = string.Equals(role, "VIEWER", StringComparison.OrdinalIgnoreCase),
                    Latency = Participant.GetInt("LAST_MINUTE_LATENCY", -1) ?? -1,
                    DownloadRateInKbps = Participant["LAST_MINUTE_DOWNLOAD_RATE"]?.ToString() ?? "0",
                    UploadRateInKbps = Participant["LAST_MINUTE_UPLOAD_RATE"]?.ToString() ?? "0",
                    Location = location,
                };
                return true;

            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return false;
        }

        /// <summary>
        /// Warns only about a change into poor connectivity, and only for the local client or the
        /// agent.
        /// </summary>
        private void CheckConnectivityStatus(NetworkParticipant ParticipantDetail, NetworkParticipant PreviousParticipantDetail)
        {

            try
            {
                // A client seen for the first time has no previous reading and is never reported.
                if (ParticipantDetail == null || PreviousParticipantDetail == null) return;
                // Stops unless the new status text is exactly "POOR" and differs from the previous
                // one. A client that stays poor across several responses is warned about once.
                if (!ParticipantDetail.ConnectivityStatus.Equals("POOR") || ParticipantDetail.ConnectivityStatus.Equals(PreviousParticipantDetail.ConnectivityStatus)) return;
                if (!AgentDetails.IsAgentUp) return;
                if (ParticipantDetail.ClientId.Equals(SessionDetails.ClientID) || ParticipantDetail.ClientId.Equals(AgentDetails.AgentClientID))
                {
                    // The notification is raised through the main window's view model on the UI
                    // thread.
                    DelegateThread.PerformAsUIThread(() =>
                    {
                        return (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Warning, Application.Current.Resources["Notify.PoorNetworkDetected"].ToString(), HyperlinkID.NetworkStats);
                    });
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }

        /// <summary>
        /// Rebuilds the whole participant list from one statistics response.
        /// </summary>
        private void HandleNerdStatsResponse(string ParticipantsJsonString)
        {
            try
            {
                if (!JsonUtils.ParseJsonString(ParticipantsJsonString, out object jsonObj)) return;
                // A response without a participants array leaves the current list untouched.
                if (!JsonUtils.TryGetArray(jsonObj, "participants", out object participantList) || participantList == null) return;

                JArray participantArray = participantList as JArray;
                // A new collection is filled and swapped in at the end, so bindings see one
                // replacement rather than many item changes.
                ObservableCollection<NetworkParticipant> participantDetails = new ObservableCollection<NetworkParticipant>();
                foreach (var participant in participantArray)
                {
                    if (GenerateNetworkParticipant(participant, out NetworkParticipant participantDetail))
                    {
                        // Replacing an existing entry and then comparing against the old one is
                        // what allows the poor-network warning. A new client is only added. If an
                        // id repeats within one response, the later entry is compared with the
                        // earlier one and both are listed.
                        if (ClientNetworkDetails.TryGetValue(participantDetail.ClientId, out NetworkParticipant previousParticipantDetail))
                        {
                            ClientNetworkDetails[participantDetail.ClientId] = participantDetail;
                            CheckConnectivityStatus(participantDetail, previousParticipantDetail);
                        }
                        else
                        {
                            ClientNetworkDetails.Add(participantDetail.ClientId, participantDetail);
                        }

                        participantDetails.Add(participantDetail);
                    }
                }

                // Clients missing from this response drop out of the displayed list, but they stay
                // in ClientNetworkDetails.
                NetworkParticipants = participantDetails;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }

        /// <summary>
        /// Records one client's location and pushes it into the matching participant if that
        /// participant is already shown.
        /// </summary>
        private void HandleAsyncZs(string ClientDetailJsonString)
        {

            try
            {
                if (!JsonUtils.ParseJsonString(ClientDetailJsonString, out object jsonObj)) return;
                // A message without a CLIENT_ID string is ignored.
                if (!JsonUtils.TryGetString(jsonObj, "CLIENT_ID", out string clientId)) return;

                LocationInfo currentClientLocation = new LocationInfo()
                {
                    ClientId = clientId,
                };
                if (JsonUtils.TryGetString(jsonObj, "COUNTRY_NAME", out string rawClientCountryName))
                {
                    currentClientLocation.CountryName = rawClientCountryName.CapitalizeEachWords();
                }
                if (JsonUtils.TryGetString(jsonObj, "COUNTRY_CODE", out string rawClientCountryCode))
                {
                    currentClientLocation.CountryCode = rawClientCountryCode;
                }
                if (JsonUtils.TryGetString(jsonObj, "REGION", out string rawClientRegion))
                {
                    currentClientLocation.Region = rawClientRegion.CapitalizeEachWords();
                }

                // A location identical to the cached one ends the method early, which avoids
                // rebuilding the list.
                if (!ClientLocationDetails.ContainsKey(clientId))
                {
                    ClientLocationDetails.TryAdd(clientId, currentClientLocation);
                }
                else
                {
                    if (!ClientLocationDetails[clientId].Equals(currentClientLocation))
                    {
                        ClientLocationDetails[clientId] = currentClientLocation;
                    }
                    else
                    {
                        return;
                    }
                }

                // Uses the same "Region, Country" or country-only format as
                // GenerateNetworkParticipant, so the strings can be compared directly.
                string location = !string.IsNullOrEmpty(currentClientLocation?.Region) ? $"{currentClientLocation?.Region}, {currentClientLocation?.CountryName}" : currentClientLocation?.CountryName;
                if (ClientNetworkDetails.TryGetValue(clientId, out NetworkParticipant participant))
                {
                    if (participant?.Location != location)
                    {
                        participant.Location = location;
                        // The participant was changed in place. Assigning a copy of the collection
                        // raises NetworkParticipants and makes bindings reload the list.
                        NetworkParticipants = new ObservableCollection<NetworkParticipant>(NetworkParticipants);
                    }
                }

            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }

    }

    public static class StringExtensions
    {
        /// <summary>
        /// Throws on null. An empty string comes back empty.
        /// </summary>
        public static string CapitalizeEachWords(this string input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // Splits on single spaces, capitalises the first letter of each word and lowercases
            // the rest, using the current culture. Empty pieces from double spaces are kept, so
            // "NEW  york" becomes "New  York".
            return input == "" ? string.Empty :
                string.Join(" ", input.Split(' ')
                    .Select(word => word.Length > 0 ? char.ToUpper(word[0]) + word.Substring(1).ToLower() : word));
        }
    }

    /// <summary>
    /// Location data for one client. The defaults are empty strings, so a message missing a field
    /// still compares and formats without nulls.
    /// </summary>
    public class LocationInfo
    {
        public string ClientId { get; set; } = string.Empty;
        public string CountryName { get; set; } = string.Empty;
        public string CountryCode { get; set; } = string.Empty;
        public string Region { get; set; } = string.Empty;

        public LocationInfo()
        {

        }

        /// <summary>
        /// Two locations are equal only when they are of the same runtime type and all four strings
        /// match exactly, including case. HandleAsyncZs uses this to skip repeats.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            LocationInfo other = (LocationInfo)obj;
            return ClientId.Equals(other.ClientId) &&
                   CountryName.Equals(other.CountryName) &&
                   CountryCode.Equals(other.CountryCode) &&
                   Region.Equals(other.Region);
        }

        public override int GetHashCode()
        {
            unchecked // Allow arithmetic overflow, which is fine for hash codes
            {
                // Uses the same four fields as Equals, so equal locations get equal hash codes.
                // Null fields add 0.
                int hash = 17;
                hash = hash * 23 + (ClientId != null ? ClientId.GetHashCode() : 0);
                hash = hash * 23 + (CountryName != null ? CountryName.GetHashCode() : 0);
                hash = hash * 23 + (CountryCode != null ? CountryCode.GetHashCode() : 0);
                hash = hash * 23 + (Region != null ? Region.GetHashCode() : 0);
                return hash;
            }
        }
    }
}
