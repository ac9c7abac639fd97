/*
 * Keeps the remote session's monitor state: how many monitors there are, which one is current,
 * each monitor's geometry, each monitor's list of offered resolutions, and whether the monitor
 * menu should be enabled. Protocol messages registered with the protocol handler arrive at
 * HandleProtocol, which matches them by prefix and hands the payload to JSON parsers or property
 * setters. Those update the concurrent maps and raise parameterless events so listeners can
 * re-read the state. License callbacks, agent-detail updates and the monitor count together decide
 * whether the menu is enabled. A virtual-monitor create or destroy reply sets a flag for five
 * seconds through a timer, and connect, disconnect and resolution-change notifications are
 * suppressed while it is set.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Implements IProtocolConsumer so the protocol handler can deliver registered messages to
    /// HandleProtocol; ViewModelBase supplies OnPropertyChanged for the bindable flags.
    /// </summary>
    public class MonitorDetails : ViewModelBase, IProtocolConsumer
    {
        #region Properties
        private LicenseManager LicenseManager { get; }
        private IProtocolHandler ProtocolHandler { get; }
        private AgentDetails.AgentDetails AgentDetails { get; }

        private bool _CanIShowThisFeature;
        /// <summary>
        /// Mirrors the license's multi-monitor visibility and raises a change notification only
        /// when the value actually differs.
        /// </summary>
        public bool CanIShowThisFeature
        {
            get => _CanIShowThisFeature;
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }

        private bool _IsMonitorMenuEnabled;
        /// <summary>
        /// True when more than one monitor exists, or when both the agent and the license support
        /// virtual monitors; the same formula is recomputed in the MonitorCount setter, the agent
        /// callback and the virtual-monitor license callback.
        /// </summary>
        public bool IsMonitorMenuEnabled
        {
            get => _IsMonitorMenuEnabled;
            set
            {
                if (_IsMonitorMenuEnabled != value)
                {
                    _IsMonitorMenuEnabled = value;
                    OnPropertyChanged(nameof(IsMonitorMenuEnabled));
                }
            }
        }

        /// <summary>
        /// All three events carry no data, so listeners re-read MonitorsMap, ResolutionList or
        /// CurrentMonitor; SwitchedMonitor also fires when only the monitor count changes.
        /// </summary>
        public event Action? MonitorListUpdated;
        public event Action? SwitchedMonitor;
        public event Action? MonitorDetailsUpdated;

        /// <summary>
        /// Keyed by one-based monitor index; each value is that monitor's resolutions as "W x H"
        /// strings (with spaces), largest first.
        /// </summary>
        public ConcurrentDictionary<int, List<string>> ResolutionList { get; set; }
        /// <summary>
        /// Keyed by one-based monitor index, matching the Index stored in each Monitor.
        /// </summary>
        public ConcurrentDictionary<int, Monitor> MonitorsMap { get; set; }

        private int _CurrentMonitor;
        /// <summary>
        /// The value is not checked against MonitorCount; any integer the agent sends is stored and
        /// announced.
        /// </summary>
        public int CurrentMonitor
        {
            get => _CurrentMonitor;
            set
            {
                if (_CurrentMonitor != value)
                {
                    _CurrentMonitor = value;
                    SwitchedMonitor?.Invoke();
                }
            }
        }

        private int _MonitorCount;
        public int MonitorCount
        {
            get => _MonitorCount;
            set
            {
                // The menu flag is recomputed only when the count changes, and before the new
                // value is stored and SwitchedMonitor fires, so listeners already see the updated
                // flag.
                if (_MonitorCount != value)
                {
                    if(value > 1)
                    {
                        IsMonitorMenuEnabled = true;
                    }
                    else
                    {
                        IsMonitorMenuEnabled = (AgentDetails?.isVirtualMonitorSupported == true) && IsVirtualMonitorSupportedInLicense;
                    }
                    _MonitorCount = value;
                    SwitchedMonitor?.Invoke();
                }
            }
        }

        /// <summary>
        /// Stays false until the virtual-monitor license callback runs, so until then the menu is
        /// enabled only by a count above one.
        /// </summary>
        private bool IsVirtualMonitorSupportedInLicense;
        private bool _VirtualMonitorNotificationShown;
        /// <summary>
        /// Read under the lock because the flag is cleared on a thread-pool timer thread while
        /// protocol handling reads it.
        /// </summary>
        public bool VirtualMonitorNotificationShown 
        {
            get
            {
                lock(_VirtualMonitorNotificationFlagLock)
                {
                    return _VirtualMonitorNotificationShown;
                }
            }
        }

        private readonly object _VirtualMonitorNotificationFlagLock = new object();
        /// <summary>
        /// Created disarmed with Infinite due time and period; SetVirtualMonitorNotifyFlag arms it
        /// as a one-shot.
        /// </summary>
        private readonly Timer VirtualMonitorNotifyTimer;
        #endregion

        /// <summary>
        /// Every step runs inside one try block, so an exception part-way through is reported to
        /// the crash handler and leaves the later subscriptions and registrations undone.
        /// </summary>
        public MonitorDetails(LicenseManager LicenseManager, IProtocolHandler ProtocolHandler, AgentDetails.AgentDetails AgentDetails, SessionDetails.SessionDetails SessionDetails)
        {
            try
            {
                IsMonitorMenuEnabled = false;
                ResolutionList = new ConcurrentDictionary<int, List<string>>();
                MonitorsMap = new ConcurrentDictionary<int, Monitor>();
                VirtualMonitorNotifyTimer = new Timer(ResetVirtualMonitorNotifyFlag, null, Timeout.Infinite, Timeout.Infinite);
                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;
                this.LicenseManager = LicenseManager;
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.MultiMonitor] += LicenseManager_UpdateCanIShowMultiMonitor;
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.VirtualMonitor] += LicenseManager_UpdateCanIShowVirtualMonitor;
                this.ProtocolHandler = ProtocolHandler;

                RegisterHandlers();

                // The virtual-monitor protocol names are formatted with the client ID, so they can
                // be registered only once the ID is known; otherwise registration waits for the
                // ClientIDChanged event.
                if (!string.IsNullOrEmpty(SessionDetails.ClientID)) 
                { 
                    RegisterVirtualMonitorProtocols(SessionDetails.ClientID);
                }
                else
                {
                    SessionDetails.ClientIDChanged += SessionDetails_ClientIDChanged;
                }
                
                // Both backing fields start at 0, so these assignments pass the change checks:
                // SwitchedMonitor is raised and the count setter computes the initial menu state.
                CurrentMonitor = 1;
                MonitorCount = 1;
                Logger.Instance?.Debug("Monitor details initialized successfully");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        #region Handle Protocol logic
        /// <summary>
        /// Each protocol registered here must have a matching branch in HandleProtocol, or its
        /// messages end in the unhandled-protocol log.
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_MONITOR_DETAILS, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_CUR_MONITOR, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_NUMOFMONITORS, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_CURRENT_RESOLUTION, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_MONITOR_RESOLUTION_DETAILS, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_MONITOR_CONNECTED, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_MONITOR_DISCONNECTED, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_SCREEN_RES_CHANGED, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        private void SessionDetails_ClientIDChanged(object? sender, string ClientID)
        {
            try
            {
                // Unsubscribes at the first non-empty ID so registration happens once; empty IDs
                // keep the subscription waiting.
                if(sender is SessionDetails.SessionDetails SessionDetails && !string.IsNullOrEmpty(ClientID)) 
                {
                    SessionDetails.ClientIDChanged -= SessionDetails_ClientIDChanged;
                    RegisterVirtualMonitorProtocols(ClientID);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        /// <summary>
        /// Registers both the ID-specific and the general create and destroy names; HandleProtocol
        /// recognises all of them by Contains on the shared command text, not by these exact names.
        /// </summary>
        private void RegisterVirtualMonitorProtocols(string ClientID)
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(string.Format(ProtocolDefinitions.ZP2_CID_VIRTUAL_MONITOR_CREATE, ClientID), this);
                ProtocolHandler.RegisterToProtocol(string.Format(ProtocolDefinitions.ZP2_CID_VIRTUAL_MONITOR_DESTROY, ClientID), this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ZP2_VIRTUAL_MONITOR_CREATE, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ZP2_VIRTUAL_MONITOR_DESTROY, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        /// <summary>
        /// Protocol holds the command name and RemainingProtocolToBeProcessed holds its payload;
        /// branches are tested in order and the first match wins.
        /// </summary>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {

                // Only the virtual-monitor branches use these tokens; removing empty entries keeps
                // repeated spaces from shifting the token count.
                string[] Tokens = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (Protocol.StartsWith(ProtocolDefinitions.CMD_MONITOR_DETAILS))
                {
                    UpdateMonitorDetails(RemainingProtocolToBeProcessed);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_CUR_MONITOR) && int.TryParse(RemainingProtocolToBeProcessed, out int CurMonitor))
                {
                    CurrentMonitor = CurMonitor;
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_NUMOFMONITORS) && int.TryParse(RemainingProtocolToBeProcessed, out int NumMonitors))
                {
                    MonitorCount = NumMonitors;
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_CURRENT_RESOLUTION))
                {
                    UpdateCurrentResolution(RemainingProtocolToBeProcessed);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_MONITOR_RESOLUTION_DETAILS))
                {
                    UpdateMonitorResolutionDetails(RemainingProtocolToBeProcessed);
                }
                else if (Protocol.Contains(ProtocolDefinitions.CMD_VIRTUAL_MONITOR_CREATE) && Tokens.Length == 6)
                {
                    if(int.TryParse(Tokens[5],out int IsSuccess) && IsSuccess == 1)
                    {
                        SetVirtualMonitorNotifyFlag();
                    }
                }
                else if (Protocol.Contains(ProtocolDefinitions.CMD_VIRTUAL_MONITOR_DESTROY) && Tokens.Length == 6)
                {
                    SetVirtualMonitorNotifyFlag();
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_MONITOR_CONNECTED))
                {
                    // True for five seconds after the latest virtual-monitor create or destroy, so
                    // the connect, disconnect and resolution-change notices that follow it are
                    // silenced.
                    if (VirtualMonitorNotificationShown)
                    {
                        Logger.Instance?.Debug("Suppressed Notification for Monitor Connected");
                        return;
                    }

                    // The text is looked up by resource key; the fallback only covers a null
                    // ToString result.
                    NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["MonitorConnected"].ToString() ?? "");
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_MONITOR_DISCONNECTED))
                {
                    if (VirtualMonitorNotificationShown)
                    {
                        Logger.Instance?.Debug("Suppressed Notification for Monitor Disconnected");
                        return;
                    }

                    NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["MonitorDisconnected"].ToString() ?? "");
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SCREEN_RES_CHANGED))
                {
                    if (VirtualMonitorNotificationShown)
                    {
                        Logger.Instance?.Debug("Suppressed Notification for Resolution Change");
                        return;
                    }

                    NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["ScreenResolutionChanged"].ToString() ?? "");
                }
                else
                {
                    Logger.Instance?.Info($"Unhandled protocol: \n{Protocol}\n");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }

        }

        /// <summary>
        /// Expects a JSON object with keys Monitor1, Monitor2 and so on, each holding an array of
        /// objects with width and height. The scan stops at the first missing index, so with keys
        /// Monitor1 and Monitor3 only monitor 1 is kept.
        /// </summary>
        private void UpdateMonitorResolutionDetails(string MonitorResolutionList)
        {
            try
            {
                JObject JsonMonitorList = JObject.Parse(MonitorResolutionList);

                // Cleared first so that monitors absent from the new payload disappear from the
                // list.
                ResolutionList.Clear();
                int MonitorIndex = 1;
                while (JsonMonitorList.ContainsKey($"Monitor{MonitorIndex}"))
                {
                    string MonitorKey = $"Monitor{MonitorIndex}";

                    JArray MonitorArray = (JArray)JsonMonitorList[MonitorKey];

                    //Sort monitor resolution list by width and height and get formated list of resolutions
                    var sortedList = MonitorArray
                            .OrderByDescending(item => item["width"].Value<int>())
                            .ThenByDescending(item => item["height"].Value<int>())
                            .Select(item => $"{item["width"]} x {item["height"]}")
                            .ToList();

                    // After the Clear above this always adds; the update delegate supplies the
                    // same list in any case.
                    ResolutionList.AddOrUpdate(MonitorIndex, sortedList, (key,value) => sortedList);

                    MonitorIndex++;
                }

                // Raised only when the whole payload parses; an exception mid-scan skips it and
                // leaves the entries added so far.
                MonitorListUpdated?.Invoke(); //Monitor resolution list updated
            }
            catch (Exception ex)
            {
                // The raw payload is logged at debug level before the crash report so the failing
                // input can be inspected.
                Logger.Instance?.Debug(MonitorResolutionList ?? "");
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        /// <summary>
        /// Reads optional keys count, Monitors and current_monitor; a missing count or
        /// current_monitor keeps the existing value. Width is right minus left and height is bottom
        /// minus top, so left 1920 and right 3840 give 1920.
        /// </summary>
        private void UpdateMonitorDetails(string MonitorDetailsJson)
        {
            try
            {
                bool IsMonitorListUpdated = false;
                JObject jsonObject = JObject.Parse(MonitorDetailsJson);

                // Read count and monitor details
                MonitorCount = JsonUtils.ReadJsonIntValue(jsonObject, "count", MonitorCount);

                if (jsonObject.ContainsKey("Monitors"))
                {
                    var monitorsArray = jsonObject["Monitors"].ToObject<JArray>();
                    // The map is emptied before the rebuild, so UpdateMonitorsMap finds no
                    // existing key and reports every entry as changed; any non-empty array
                    // therefore raises MonitorDetailsUpdated, while an empty one clears the map
                    // silently.
                    MonitorsMap.Clear();
                    for (int index = 0; index < monitorsArray.Count; index++)
                    {
                        JObject monitorInfoJson = (JObject)monitorsArray[index];
                        Monitor monitorInfo = new Monitor()
                        {
                            Index = index + 1,  // one-based indexing
                            Width = JsonUtils.ReadJsonIntValue(monitorInfoJson, "right",0) - JsonUtils.ReadJsonIntValue(monitorInfoJson, "left",0),
                            Height = JsonUtils.ReadJsonIntValue(monitorInfoJson, "bottom",0) - JsonUtils.ReadJsonIntValue(monitorInfoJson, "top", 0),
                            IsVirtualMonitor = JsonUtils.ReadJsonBoolValue(monitorInfoJson, "virtual_monitor", false)
                        };
                        // The call is placed before the OR so it always runs, even once an earlier
                        // monitor has already set the flag.
                        IsMonitorListUpdated = UpdateMonitorsMap(monitorInfo.Index, monitorInfo) || IsMonitorListUpdated;
                    }
                }

                // Read after the map is rebuilt, so SwitchedMonitor listeners see the new
                // monitors; the count was set earlier, before the rebuild.
                CurrentMonitor = JsonUtils.ReadJsonIntValue(jsonObject, "current_monitor", CurrentMonitor);

                if (IsMonitorListUpdated)
                {
                    MonitorDetailsUpdated?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance?.Debug(MonitorDetailsJson ?? "");
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        /// <summary>
        /// Only sets feature visibility; menu enablement depends on the virtual-monitor license
        /// flag instead.
        /// </summary>
        private void LicenseManager_UpdateCanIShowMultiMonitor(bool CanIShowThisFeature)
        {
            try
            {
                this.CanIShowThisFeature = CanIShowThisFeature;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        /// <summary>
        /// The payload is "width height index" separated by spaces, so "1920 1080 2" updates
        /// monitor 2. Extra tokens are ignored, and any token that fails to parse drops the update
        /// without a log.
        /// </summary>
        private void UpdateCurrentResolution(string CurrentResolutionProtocolData)
        {
            try
            {
                // Split without removing empty entries, so a doubled space shifts the tokens and
                // the parses fail.
                string[] Tokens = CurrentResolutionProtocolData.Split(' ');

                if (Tokens.Length > 2)
                {
                    if (int.TryParse(Tokens[2], out int MonitorIndex))
                    {
                        if (int.TryParse(Tokens[0], out int CurWidth))
                        {
                            if (int.TryParse(Tokens[1],out int CurHeight))
                            {
                                if (UpdateCurrentScreenResolution(MonitorIndex, CurWidth, CurHeight))
                                {
                                    MonitorDetailsUpdated?.Invoke();
                                }
                            }                      
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        /// <summary>
        /// Returns true when the index is new or the stored monitor differs under Monitor.Equals,
        /// which compares index, width, height and the virtual flag.
        /// </summary>
        private bool UpdateMonitorsMap(int MonitorIndex, Monitor monitor)
        {
            try
            {
                if(!MonitorsMap.ContainsKey(MonitorIndex) || !monitor.Equals(MonitorsMap[MonitorIndex]))
                {
                    MonitorsMap[MonitorIndex] = monitor;
                    return true;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
            return false;
        }

        /// <summary>
        /// Changes the stored Monitor object in place rather than replacing it; an index not yet in
        /// the map returns false, so the resolution is dropped.
        /// </summary>
        private bool UpdateCurrentScreenResolution(int MonitorIndex, int Width, int Height)
        {
            try
            {
                if(MonitorsMap.TryGetValue(MonitorIndex, out Monitor? cur_monitor))
                {
                    // Compares against the "WxH" form of Resolution, for example "1920x1080", so
                    // only a real size change reports true.
                    if(!cur_monitor.Resolution.Equals($"{Width}x{Height}"))
                    {
                        cur_monitor.Width = Width;
                        cur_monitor.Height = Height;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
            return false;
        }

        /// <summary>
        /// Recomputes the same menu formula whenever agent details change, since the agent's
        /// virtual-monitor support may have changed.
        /// </summary>
        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                IsMonitorMenuEnabled = MonitorCount > 1 || (AgentDetails.isVirtualMonitorSupported && IsVirtualMonitorSupportedInLicense);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        private void LicenseManager_UpdateCanIShowVirtualMonitor(bool CanIShowThisFeature)
        {
            try
            {
                // Stored before the recomputation below, because the formula reads this field.
                IsVirtualMonitorSupportedInLicense = CanIShowThisFeature;
                IsMonitorMenuEnabled = MonitorCount > 1 || (AgentDetails.isVirtualMonitorSupported && IsVirtualMonitorSupportedInLicense);

            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }
        /// <summary>
        /// Each call restarts the 5000 ms one-shot timer, so repeated create or destroy replies
        /// stretch the suppression window from the latest one.
        /// </summary>
        private void SetVirtualMonitorNotifyFlag()
        {
            try
            {
                int NotifyTimeoutInMilliSecs = 5000;
                lock(_VirtualMonitorNotificationFlagLock)
                {
                    _VirtualMonitorNotificationShown = true;
                }
                VirtualMonitorNotifyTimer.Change(NotifyTimeoutInMilliSecs, Timeout.Infinite);
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires; it disarms the timer and clears the
        /// flag under the same lock the getter uses.
        /// </summary>
        private void ResetVirtualMonitorNotifyFlag(object? state)
        {
            try
            {
                lock (_VirtualMonitorNotificationFlagLock)
                {
                    VirtualMonitorNotifyTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _VirtualMonitorNotificationShown = false;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
        }
        #endregion
    }

    /// <summary>
    /// Describes one monitor by one-based index, pixel size and whether it is virtual; equality is
    /// by value over these fields.
    /// </summary>
    public class Monitor
    {
        public int Width { get; set; } 
        public int Height { get; set; }
        public int Index { get; set; } = -1;
        /// <summary>
        /// Derived from Width and Height without spaces, unlike the "W x H" strings stored in
        /// ResolutionList.
        /// </summary>
        public string Resolution => $"{Width}x{Height}";
        public bool IsVirtualMonitor { get; set; } = false;
        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a Monitor; any
        /// exception is reported and treated as not equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            try
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                Monitor other = (Monitor)obj;
                return (Width.Equals(other.Width) && Height.Equals(other.Height) && IsVirtualMonitor.Equals(other.IsVirtualMonitor) && Index.Equals(other.Index));
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, SendCrashReport: true);
            }
            return false;
        }

        /// <summary>
        /// Mixes the same fields that Equals compares, plus Resolution, which comes from Width and
        /// Height, so equal monitors hash equally; unchecked lets the multiply wrap on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + Index.GetHashCode();
                hash = hash * 23 + Width.GetHashCode();
                hash = hash * 23 + Height.GetHashCode();
                hash = hash * 23 + IsVirtualMonitor.GetHashCode();
                hash = hash * 23 + (Resolution != null ? Resolution.GetHashCode() : 0);
                return hash;
            }
        }
    }
}
