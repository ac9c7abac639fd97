/*
 * Decides whether several remote-session features are visible and tracks their live state. Most
 * classes combine a license flag, which LicenseManager pushes through a per-feature event, with
 * agent or server properties pushed through their own update events. Setters raise change
 * notifications only when a value actually changes. VirtualMonitorDetails and BlackenScreenDetails
 * also register with the protocol handler and turn incoming protocol strings into state changes,
 * notifications or dialogs. ClipboardSyncDetails takes raw byte frames from the main view model
 * and copies the decoded text to the local clipboard.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using CSharpUtils.ClipboardUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.ServerProperties;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Dialogs;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Shows the virtual monitor feature only when the agent supports it and the license allows it.
    /// Whether a virtual monitor exists comes from monitor details messages, and that decides which
    /// of the add and remove actions is offered.
    /// </summary>
    public class VirtualMonitorDetails : ViewModelBase, IProtocolConsumer
    {
        #region Private Fields
        private bool _CanIShowThisFeature;

        private AgentDetails.AgentDetails AgentDetails { get; }

        private IProtocolHandler ProtocolHandler { get; }

        /// <summary>
        /// Holds the last license value so an agent-details update can recombine it with agent
        /// support. It stays false until the license event first fires.
        /// </summary>
        private bool IsFeatureSupportedInLicense { get; set; }

        private bool _IsVirtualMonitorPresent;

        /// <summary>
        /// Both dialog configurations are built lazily and cached, so a command swapped in by
        /// UpdateVirtualMonitorDialogCommand stays in effect for later displays.
        /// </summary>
        private DialogConfiguration _ConfigureVirtualMonitor;

        private DialogConfiguration _PromoteVirtualMonitor;

        #endregion

        #region Public Properties
        /// <summary>
        /// The setter also raises change events for the add and remove properties, because they
        /// read the backing fields directly and bindings would not otherwise re-evaluate them.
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
                    OnPropertyChanged(nameof(CanIShowAddVirtualMonitor));
                    OnPropertyChanged(nameof(CanIShowRemoveVirtualMonitor));
                }
            }
        }

        /// <summary>
        /// When the feature is shown, exactly one of add and remove is true; when it is hidden,
        /// both are false. For example, shown true and present false gives add true and remove
        /// false.
        /// </summary>
        public bool CanIShowAddVirtualMonitor
        {
            get
            {
                return _CanIShowThisFeature && !_IsVirtualMonitorPresent;
            }
        }

        public bool CanIShowRemoveVirtualMonitor
        {
            get
            {
                return _CanIShowThisFeature && _IsVirtualMonitorPresent;
            }
        }

        /// <summary>
        /// Like CanIShowThisFeature, a change here notifies both derived properties.
        /// </summary>
        public bool IsVirtualMonitorPresent
        {
            get { return _IsVirtualMonitorPresent; }
            set
            {
                if (_IsVirtualMonitorPresent != value)
                {
                    _IsVirtualMonitorPresent = value;
                    OnPropertyChanged(nameof(IsVirtualMonitorPresent));
                    OnPropertyChanged(nameof(CanIShowAddVirtualMonitor));
                    OnPropertyChanged(nameof(CanIShowRemoveVirtualMonitor));
                }
            }
        }

        /// <summary>
        /// Resource strings are read from the application when the dialog is first needed. A
        /// missing key gives null text because of the ?. call.
        /// </summary>
        private DialogConfiguration ConfigureVirtualMonitor
        {
            get
            {
                if (_ConfigureVirtualMonitor == null)
                {
                    _ConfigureVirtualMonitor = new DialogConfiguration
                    {
                        DialogTitle = Application.Current.Resources["VirtualMonitor.Configure"]?.ToString(),
                        Message = Application.Current.Resources["VirtualMonitor.ConfigureDescription"]?.ToString(),
                        ShowRightButton = true,
                        RightButtonText = Application.Current.Resources["Okay"]?.ToString(),
                        RightButtonCommand = new OpenDisplaySettingsCommand(),
                        ShowLeftButton = true,
                        LeftButtonText = Application.Current.Resources["LearnMore"]?.ToString(),
                        LeftButtonCommand = new VirtualMonitorLearnMoreCommand(),
                    };
                }
                return _ConfigureVirtualMonitor;
            }
        }

        /// <summary>
        /// By default the right button runs UserConfirmedYesCommand with AddVirtualMonitor as its
        /// parameter. UpdateVirtualMonitorDialogCommand can replace the command but leaves that
        /// parameter in place.
        /// </summary>
        private DialogConfiguration PromoteVirtualMonitor
        {
            get
            {
                if (_PromoteVirtualMonitor == null)
                {
                    _PromoteVirtualMonitor = new DialogConfiguration
                    {
                        DialogTitle = Application.Current.Resources["VirtualMonitor.Title"]?.ToString(),
                        Message = Application.Current.Resources["VirtualMonitor.Promotion"]?.ToString(),
                        ShowRightButton = true,
                        RightButtonText = Application.Current.Resources["GetStarted"]?.ToString(),
                        RightButtonCommand = new UserConfirmedYesCommand(),
                        RightButtonCommandParams = VirtualMonitorCommands.AddVirtualMonitor,
                        IsRightButtonRed = false
                    };
                }
                return _PromoteVirtualMonitor;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Starts hidden, subscribes to license and agent updates, and registers the fixed
        /// protocols. The client-specific protocols are registered now if a client ID exists, or
        /// later when one arrives.
        /// </summary>
        public VirtualMonitorDetails(AgentDetails.AgentDetails AgentDetails, LicenseManager LicenseManager, IProtocolHandler ProtocolHandler, SessionDetails.SessionDetails SessionDetails)
        {
            try
            {
                // The backing fields already default to false, so the setters' change guards raise
                // no events here.
                CanIShowThisFeature = false;
                IsVirtualMonitorPresent = false;
                LicenseManager.UpdateCanIShowThisFeature[FeaturesList.VirtualMonitor] += LicenseManager_UpdateCanIShowVirtualMonitor;

                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;

                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
                // The create and destroy protocol names embed the client ID, so they can only be
                // registered once a non-empty ID is known.
                if (!string.IsNullOrEmpty(SessionDetails.ClientID))
                {
                    RegisterVirtualMonitorProtocols(SessionDetails.ClientID);
                }
                else
                {
                    SessionDetails.ClientIDChanged += SessionDetails_ClientIDChanged;
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reading PromoteVirtualMonitor builds the configuration if needed, so this can be called
        /// before the dialog has ever been shown.
        /// </summary>
        public void UpdateVirtualMonitorDialogCommand(CommandBase VirtualMonitorCommand)
        {
            try
            {
                PromoteVirtualMonitor.RightButtonCommand = VirtualMonitorCommand;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// If agent details arrive before any license event, this yields false until the license
        /// handler runs.
        /// </summary>
        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                CanIShowThisFeature = (AgentDetails.isVirtualMonitorSupported && IsFeatureSupportedInLicense);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// The parameter shadows the property of the same name, so the property is reached through
        /// this.
        /// </summary>
        private void LicenseManager_UpdateCanIShowVirtualMonitor(bool IsFeatureSupportedInLicense)
        {
            try
            {
                this.IsFeatureSupportedInLicense = IsFeatureSupportedInLicense;
                CanIShowThisFeature = (this.IsFeatureSupportedInLicense && AgentDetails.isVirtualMonitorSupported);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// These protocol names do not depend on the client ID, so they are registered straight
        /// away.
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_MONITOR_DETAILS, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ZP2_VIRTUAL_MONITOR, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ZP2_HEADLESS_DEVICE, this);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Unsubscribes after the first non-empty ID so the client-specific registration happens
        /// only once. Empty IDs, or a sender that is not SessionDetails, keep the subscription
        /// waiting.
        /// </summary>
        private void SessionDetails_ClientIDChanged(object sender, string ClientID)
        {
            try
            {
                SessionDetails.SessionDetails SessionDetails = sender as SessionDetails.SessionDetails;
                if (SessionDetails != null && !string.IsNullOrEmpty(ClientID))
                {
                    SessionDetails.ClientIDChanged -= SessionDetails_ClientIDChanged;
                    RegisterVirtualMonitorProtocols(ClientID);
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// string.Format substitutes the client ID into each protocol template before registering.
        /// </summary>
        private void RegisterVirtualMonitorProtocols(string ClientID)
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(string.Format(ProtocolDefinitions.ZP2_CID_VIRTUAL_MONITOR_CREATE, ClientID), this);
                ProtocolHandler.RegisterToProtocol(string.Format(ProtocolDefinitions.ZP2_CID_VIRTUAL_MONITOR_DESTROY, ClientID), this);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// The awaited zero delay is already complete, so execution continues synchronously on the
        /// caller's thread. Branches are tested in order, and create is checked before destroy.
        /// </summary>
        public async void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            await Task.Delay(0);

            try
            {
                // Empty entries are dropped, so repeated spaces do not shift token positions.
                string[] Tokens = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // A create reply must have exactly six tokens, and the sixth (index 5) is the
                // status. Only 1 counts as success. For example, "0" or a non-numeric token shows
                // the failure notification.
                if (Protocol.Contains(ProtocolDefinitions.CMD_VIRTUAL_MONITOR_CREATE) && Tokens.Length == 6)
                {
                    int Status;
                    if (int.TryParse(Tokens[5], out Status) && Status == 1)
                    {
                        NotificationService.ShowNewNotification(
                            NotificationSeverity.Success,
                            Application.Current.Resources["Notify.AddVirtualMonitor.Success"].ToString(),
                            string.Empty);
                    }
                    else
                    {
                        NotificationService.ShowNewNotification(
                            NotificationSeverity.Failure,
                            Application.Current.Resources["Notify.AddVirtualMonitor.Failed"].ToString(),
                            string.Empty);
                    }
                }
                else if (Protocol.Contains(ProtocolDefinitions.CMD_VIRTUAL_MONITOR_DESTROY) && Tokens.Length == 6)
                {
                    // A destroy reply with six tokens always reports success; its status token is
                    // not read.
                    NotificationService.ShowNewNotification(
                        NotificationSeverity.Success,
                        Application.Current.Resources["Notify.RemoveVirtualMonitor"].ToString(),
                        string.Empty);
                }
                else if (Protocol.Equals(ProtocolDefinitions.ZP2_VIRTUAL_MONITOR_CLONED))
                {
                    // The cloned message must match the definition exactly, unlike the prefix
                    // tests around it.
                    GenericDialogService.ShowGenericDialog(ConfigureVirtualMonitor);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.ZP2_HEADLESS_DEVICE) && CanIShowThisFeature)
                {
                    // When the feature is hidden, a headless-device message falls through to the
                    // later checks and ends up logged as unhandled.
                    GenericDialogService.ShowGenericDialog(PromoteVirtualMonitor);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_MONITOR_DETAILS))
                {
                    // The monitor details arrive as JSON in the remaining protocol text, not in
                    // Protocol itself.
                    UpdateVirtualMonitorToggle(RemainingProtocolToBeProcessed);
                }
                else
                {
                    // Any other message is only logged, at debug level.
                    Logger.Instance?.Debug($"Unhandled protocol: \n{Protocol}\n");
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Presence becomes true if any entry in the Monitors array has virtual_monitor set to
        /// true. For example, [{false},{true}] becomes true at index 1, and the loop stops there.
        /// </summary>
        private void UpdateVirtualMonitorToggle(string MonitorDetailsJson)
        {
            try
            {
                // Malformed JSON throws and goes to the crash handler. A response without Monitors
                // leaves the current presence flag untouched.
                JObject Response = JObject.Parse(MonitorDetailsJson);
                if (Response.ContainsKey("Monitors"))
                {
                    JArray MonitorDetailsJsonArray = Response["Monitors"].ToObject<JArray>();
                    // Resetting first means a flag that was already true goes false and back to
                    // true, raising change notifications twice even when nothing changed overall.
                    IsVirtualMonitorPresent = false;
                    for (int i = 0; i < MonitorDetailsJsonArray.Count; i++)
                    {
                        JObject MonitorObject = (JObject)MonitorDetailsJsonArray[i];
                        // A monitor without the virtual_monitor key counts as not virtual, because
                        // false is the fallback.
                        IsVirtualMonitorPresent = (IsVirtualMonitorPresent || JsonUtils.ReadJsonBoolValue(MonitorObject, "virtual_monitor", false));
                        if (IsVirtualMonitorPresent)
                        {
                            break;
                        }
                    }
                }
            }
            catch(Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// Shows administrator tasks only for Windows agents; no license flag is consulted.
    /// </summary>
    public class AdministratorTaskDetails : ViewModelBase
    {
        #region Private Fields
        private readonly AgentDetails.AgentDetails AgentDetails;

        private bool _CanIShowThisFeature;

        #endregion

        #region Public Properties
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
        #endregion

        #region Constructor
        public AdministratorTaskDetails(AgentDetails.AgentDetails AgentDetails)
        {
            try
            {
                CanIShowThisFeature = false;

                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
        #endregion

        #region Private Methods
        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                // Re-evaluated on every agent-details update, so the value follows the agent's
                // current report.
                CanIShowThisFeature = AgentDetails.IsWindowsAgent;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// Shows blacken screen when the license allows it and the agent is not Linux. The active state
    /// comes from both server properties and blacken-monitor messages, and a state change from a
    /// message is mirrored into RemoteInputDetails.
    /// </summary>
    public class BlackenScreenDetails : ViewModelBase, IProtocolConsumer
    {
        #region Private Fields
        private bool _CanIShowThisFeature;

        private bool _IsBlackenScreenActive;

        private LicenseManager LicenseManager { get; }

        private AgentDetails.AgentDetails AgentDetails { get; }

        private IProtocolHandler ProtocolHandler { get; }

        private ServerProperties.ServerProperties ServerProperties { get; }

        private RemoteInputDetails RemoteInputDetails { get; }

        #endregion

        #region Public Properties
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
        public bool IsBlackenScreenActive
        {
            get { return _IsBlackenScreenActive; }
            set
            {
                if (_IsBlackenScreenActive != value)
                {
                    _IsBlackenScreenActive = value;
                    OnPropertyChanged(nameof(IsBlackenScreenActive));
                }
            }
        }

        /// <summary>
        /// Holds the last license value so agent updates can recombine it with the Linux check.
        /// </summary>
        private bool IsFeatureSupportedInLicense { get; set; }
        #endregion

        #region Constructor
        public BlackenScreenDetails(LicenseManager LicenseManager,
            AgentDetails.AgentDetails AgentDetails,
            IProtocolHandler ProtocolHandler,
            ServerProperties.ServerProperties ServerProperties,
            RemoteInputDetails RemoteInputDetails)
        {
            try
            {
                IsBlackenScreenActive = false;

                this.LicenseManager = LicenseManager;
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.BlackenScreen] += LicenseManager_UpdateCanIShowBlackenScreen;

                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;

                this.ServerProperties = ServerProperties;
                // Server property updates overwrite the active flag directly, without touching
                // remote input or showing notifications.
                this.ServerProperties.UpdatedServerProperties += ServerProperties_UpdatedServerProperties;

                this.RemoteInputDetails = RemoteInputDetails;

                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();

                Logger.Instance?.Debug($"Blacken screen details initialized successfully");
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
        #endregion

        #region Private Methods
        private void ServerProperties_UpdatedServerProperties()
        {
            try
            {
                IsBlackenScreenActive = ServerProperties.IsRemoteBlackened;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_BLACKEN_MONITOR, this);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// A Linux agent is always hidden; otherwise the last license value decides.
        /// </summary>
        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                if (AgentDetails.IsLinuxAgent)
                {
                    CanIShowThisFeature = false;
                }
                else
                {
                    CanIShowThisFeature = IsFeatureSupportedInLicense;
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// The parameter is named like the property, so the property is written through this.
        /// </summary>
        private void LicenseManager_UpdateCanIShowBlackenScreen(bool CanIShowThisFeature)
        {
            try
            {
                IsFeatureSupportedInLicense = CanIShowThisFeature;
                this.CanIShowThisFeature = (IsFeatureSupportedInLicense && !AgentDetails.IsLinuxAgent);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                // Empty entries are removed, so the indexes used below count only non-empty
                // tokens.
                string[] Tokens = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // At least five tokens are required because indexes 2, 3 and 4 are read. Index 2
                // holds the blackened status.
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_BLACKEN_MONITOR) && Tokens.Length >= 5)
                {
                    int Status;

                    // An unparsable status, or one equal to the current state, returns early. This
                    // avoids repeat notifications but also skips the not-supported and CAD checks.
                    // For example, active true with status 1 returns.
                    if (!int.TryParse(Tokens[2], out Status) ||
                        IsBlackenScreenActive == (Status == 1))
                    {
                        return;
                    }

                    IsBlackenScreenActive = (Status == 1);

                    // Remote input is disabled exactly while the screen is blackened.
                    RemoteInputDetails.IsDisableRemoteInputActive = IsBlackenScreenActive;

                    // The ordinary unblank notice is suppressed when the CAD marker is present,
                    // because a separate info notice covers that case below.
                    if (IsBlackenScreenActive)
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Success,
                        Application.Current.Resources["Notify.BlankSuccess"].ToString(),
                        string.Empty);
                    }
                    else if (!Protocol.Contains(ProtocolDefinitions.FWD_UNBLANK_DUE_TO_CAD))
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Success,
                        Application.Current.Resources["Notify.UnblankSuccess"].ToString(),
                        string.Empty);
                    }

                    // A failed parse leaves 0, so the check then depends on token 4 alone. For
                    // example, tokens 3 and 4 of "0" and the not-supported code show the failure
                    // notice after the state has already changed.
                    int NotSupported;

                    int.TryParse(Tokens[3], out NotSupported);

                    if (NotSupported != 1 && Tokens[4].Equals(ProtocolDefinitions.CMD_ERROR_NOT_SUPPORTED))
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Failure,
                        Application.Current.Resources["Notify.BlackenScreenNotSupported"].ToString(),
                        string.Empty);
                    }

                    // Unblanking caused by CAD gets its own info-level notice.
                    if (Protocol.Contains(ProtocolDefinitions.FWD_UNBLANK_DUE_TO_CAD))
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Info,
                        Application.Current.Resources["Notify.UnblankedDueToCAD"].ToString(),
                        string.Empty);
                    }
                }
                else
                {
                    // Unmatched messages are logged at info level.
                    Logger.Instance?.Info($"Unhandled protocol: \n{Protocol}\n");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// Chat visibility follows the instant chat license flag alone.
    /// </summary>
    public class ChatDetails : ViewModelBase
    {
        #region Private Fields
        private bool _CanIShowThisFeature;

        private LicenseManager LicenseManager { get; }
        #endregion

        #region Public Properties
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
        #endregion

        #region Constructor
        public ChatDetails(LicenseManager LicenseManager)
        {
            try
            {
                this.LicenseManager = LicenseManager;
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.InstantChat] += LicenseManager_UpdateCanIShowChat;

                Logger.Instance?.Debug($"Chat details initialized successfully");
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
        #endregion

        #region Private Methods
        private void LicenseManager_UpdateCanIShowChat(bool CanIShowThisFeature)
        {
            try
            {
                // The property setter only raises a change event when the license value differs
                // from the current one.
                this.CanIShowThisFeature = CanIShowThisFeature;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Clipboard handling runs in two directions. Visibility reflects the viewer-to-agent direction
    /// together with the license, while incoming agent text is applied only when two-way or
    /// agent-to-viewer sharing is set.
    /// </summary>
    public class ClipboardSyncDetails : ViewModelBase
    {
        #region Private Fields
        private bool _CanIShowThisFeature;

        private bool _IsClipboardSyncActive;

        private LicenseManager LicenseManager { get; }

        private ServerProperties.ServerProperties ServerProperties { get; }
        #endregion

        #region Public Properties
        /// <summary>
        /// Records the last text copied from the agent into the local clipboard.
        /// </summary>
        public string LastClipboardTextFromAgent { get; set; } = string.Empty;

        /// <summary>
        /// Incoming agent text equal to this value is ignored, so text the viewer just sent is not
        /// written back.
        /// </summary>
        public string LastClipboardTextToAgent { get; set; } = string.Empty;

        /// <summary>
        /// Stored from the license event and consulted only when server properties update.
        /// </summary>
        public bool IsClipboardSharingAllowedByLicense { get; set; }

        public bool CanIShowThisFeature
        {
            get { return _CanIShowThisFeature; }
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }

        public bool IsClipboardSyncActive
        {
            get { return _IsClipboardSyncActive; }
            set
            {
                if (_IsClipboardSyncActive != value)
                {
                    _IsClipboardSyncActive = value;
                    OnPropertyChanged(nameof(IsClipboardSyncActive));
                }
            }
        }
        #endregion

        #region Constructor
        public ClipboardSyncDetails(LicenseManager LicenseManager,
            ServerProperties.ServerProperties ServerProperties,
            MainViewModel MainViewModel)
        {
            try
            {
                CanIShowThisFeature = false;
                // Sync starts active, so incoming frames are applied as soon as the server setting
                // permits.
                IsClipboardSyncActive = true;

                MainViewModel.HandleClipboardZB += MainViewModel_HandleClipboardZB;

                this.LicenseManager = LicenseManager;
                this.ServerProperties = ServerProperties;
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.ClipboardSupport] += LicenseManager_UpdateCanIShowClipboardSharingFeatures;

                // Visibility is recomputed only here, so a license change takes effect at the next
                // server properties update.
                this.ServerProperties.UpdatedServerProperties += ServerProperties_UpdatedServerProperties;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A frame is a text header line whose second space-separated field is the payload length,
        /// followed by the payload bytes. For example, a header with 5 in that field reads the next
        /// 5 bytes.
        /// </summary>
        private void MainViewModel_HandleClipboardZB(List<byte> ZBProtocol)
        {
            try
            {
                // Incoming text is dropped while sync is off, or when the server setting allows
                // neither two-way nor agent-to-viewer copying.
                if (!IsClipboardSyncActive ||
                    (ServerProperties.ClipboardSetting != ClipboardSettings.AllowTwoWayClipboard &&
                    ServerProperties.ClipboardSetting != ClipboardSettings.AllowAgentToViewerClipboard))
                {
                    return;
                }

                int ClipboardDataLength = 0;
                // The whole frame is decoded as ASCII only to find the first line. Without a
                // newline, the whole text becomes the first line.
                string FirstLine = System.Text.Encoding.ASCII.GetString(ZBProtocol.ToArray()).Split('\n')[0];
                // ASCII maps one byte to one character, so the header's length equals its byte
                // count, and the +1 removes the newline. With no newline, the range overruns the
                // list and throws.
                ZBProtocol.RemoveRange(0, FirstLine.Length + 1);

                var Params = FirstLine.Split(' ');

                // The length must be positive and no larger than the remaining bytes; otherwise
                // the frame is silently dropped. Bytes beyond the length are ignored.
                if ((Params.Length > 1 &&
                int.TryParse(Params[1], out ClipboardDataLength)) &&
                ClipboardDataLength > 0 &&
                ClipboardDataLength <= ZBProtocol.Count)
                {
                    // The payload is decoded as UTF-8 and then percent-unescaped, so "a%20b"
                    // becomes "a b".
                    string ClipboardText = System.Uri.UnescapeDataString(System.Text.Encoding.UTF8.GetString(ZBProtocol.GetRange(0, ClipboardDataLength).ToArray()));

                    if (ClipboardText.Equals(LastClipboardTextToAgent))
                    {
                        return;
                    }

                    LastClipboardTextFromAgent = ClipboardText;

                    // The clipboard is written on the UI thread.
                    DelegateThread.PerformAsUIThread(() =>
                    {
                        ClipboardService.CopyTextToClipboard(ClipboardText);
                    });
                }
            }
            catch (Exception Ex)
            {
                // Failures here are only logged; they are not passed to the crash handler.
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace +
                "\nErrorMessage: " + Ex.Message);
            }
        }

        /// <summary>
        /// Only stores the flag; visibility waits for the next server properties update.
        /// </summary>
        private void LicenseManager_UpdateCanIShowClipboardSharingFeatures(bool IsClipboardSharingAllowedByLicense)
        {
            try
            {
                this.IsClipboardSharingAllowedByLicense = IsClipboardSharingAllowedByLicense;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        private void ServerProperties_UpdatedServerProperties()
        {
            try
            {
                if (!IsClipboardSharingAllowedByLicense)
                {
                    CanIShowThisFeature = false;
                    return;
                }

                // For example, with the license allowed and the setting
                // AllowAgentToViewerClipboard, the feature is hidden because only that direction
                // is permitted.
                CanIShowThisFeature = (ServerProperties.ClipboardSetting == ClipboardSettings.AllowTwoWayClipboard ||
                    ServerProperties.ClipboardSetting == ClipboardSettings.AllowViewerToAgentClipboard);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        #endregion
    }
}
