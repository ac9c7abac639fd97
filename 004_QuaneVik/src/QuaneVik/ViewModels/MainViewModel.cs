/*
 * Sets up the main window's view model for a remote session and handles part of its reporting. The
 * constructor subscribes to crash-handler and network events and builds the HTTP client and
 * performance tracker. It then checks the session with a blocking session-config call and stops
 * early if that fails. On success it configures the WebSocket and protocol handlers, builds the
 * feature, permission and menu helpers and the navigation services, and spawns the rendering
 * engine process. Other methods send monitoring data over HTTP PUT and report rendering engine
 * crashes. After a relaunch they resynchronise the rendering engine.
 */
using System.Collections.Generic;
using System;
using QuaneVik.ViewModels.Commands;
using System.Windows.Threading;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using QuaneVik.Services.Communication;
using QuaneVik.Services.NativeMethods;
using QuaneVik.Stores;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.Navigation;
using QuaneVik.Models.RenderingEngineLauncher;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Services.HttpClient;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models;
using Newtonsoft.Json;
using System.Diagnostics;
using CSharpUtils.NetworkUtils;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Services.PerformanceTracker;
using Serilog.Events;
using System.Linq;
using System.Text;
using static QuaneVik.Resources.ProtocolDefinitions;
using QuaneVik.Resources;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.WebSocketHandler;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System.Net.NetworkInformation;
using System.Management;
using System.Security.Principal;
using QuaneVik.Views;
using System.Windows.Controls;
using QuaneVik.Services.DependencyManager;
using DependenciesManager = QuaneVik.Services.DependencyManager.DependencyManager;
using Application = System.Windows.Application;
using QuaneVik.Models.ServerProperties;
using CSharpUtils;
using System.Diagnostics.SymbolStore;
using CSharpUtils.CrashHandlerUtil;
using System.Windows.Automation.Peers;
using QuaneVik.Models.ZBHandlers;

namespace QuaneVik.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IProtocolConsumer
    {
        #region Public events
        public event Action<DateTime, TimeSpan> StartSessionDurationTimer;
        public event Action StopSessionDurationTimer;
        public event Action PopulateSessionSummaryDetailsEvent;
        public event Action UnsubscribeAllEvents;
        public event Action<int> RenderingEngineCrashed;
        public event Action RenderingEngineLaunched;
        public event Action RenderingEngineClosed;
        public event Action UnloadRenderingEngineFromStreamerView;
        public event Action MainWindowResized;
        public event Action<List<byte>> HandleFileZB;
        public event Action<List<byte>> HandleClipboardZB;
        public event Action<List<byte>> HandleImageZB;
        public event Action<string> HandleTextProtocol;
        #endregion

        #region Private variables
        /// <summary>
        /// Table-name constants for monitoring records; FrameMonitoringProtocol writes whatever
        /// table name it is given under REPORTS_TABLE.
        /// </summary>
        internal const string PerformanceTrackingTableName = "NATIVE_VIEWER_PERFORMANCE_TRACKING";
        internal const string FeatureTrackingTableName = "NATIVE_VIEWER_FEATURE_TRACKING";

        /// <summary>
        /// Assigned only at the end of the constructor with a one-second interval, so it stays null
        /// if the constructor returns early on a failed session check or throws before that point.
        /// It is not started here.
        /// </summary>
        private readonly DispatcherTimer SessionRecordingTimer;
        /// <summary>
        /// Starts at zero; the Tick handler that advances it is defined elsewhere in the class.
        /// </summary>
        private TimeSpan SessionRecordingTimeSpan;

        // Backing fields
        private string _RemoteSystemDetailsTooltip;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: later steps read SessionDetails fields that are filled by parsing the
        /// session-config response. Any exception goes to CrashHandlerUtil.HandleCrash and
        /// construction stops there, leaving the remaining properties null.
        /// </summary>
        public MainViewModel(NavigationStore NavigationStore, SessionDetails SessionDetails, QuaneVikStates QuaneVikStates, ProxyDetector ProxyDetector, WebSocketHandler WebSocketHandler, ProtocolHandler ProtocolHandler)
        {
            try
            {
                // Subscribed first so that relaunch and stack-trace events from the crash handler
                // are wired before any later step can fail.
                CrashHandlerUtil.Instance.RelaunchAckRequested += CrashHandlerUtil_RelaunchAckRequested;
                CrashHandlerUtil.Instance.HandleProcessRelaunched += CrashHandlerUtil_ProcessRelaunched;
                CrashHandlerUtil.Instance.ProcessExceptionStackTrace += CrashHandlerUtil_ProcessExceptionStackTrace;
                // Initial state: no rendering engine window handle yet. Every flag starts false
                // except IsFirstRenderingEngineUpdatedEvent, which starts true.
                RenderingEngineHandle = IntPtr.Zero;
                isEndSessionAreYouDialogActive = false;
                IsEndSessionConfirmationNeeded = false;
                IsImageAccessDenied = false;
                CanMoveToSessionSummary = false;
                IsIdleSessionTimedOut = false;
                IsRebootInProgress = false;
                IsValidSession = false;
                IsRERelaunched = false;
                IsFirstRenderingEngineUpdatedEvent = true;
                Logger.Instance?.Debug("Initializing MainViewModel");

                // Monitoring network
                NetworkUtils.MonitorNetwork();
                // Network availability events are wired right after monitoring starts; their
                // handlers live elsewhere in the class.
                NetworkUtils.NetworkNotAvailable += NetworkUtils_NetworkNotAvailable;
                NetworkUtils.BackOnline += NetworkUtils_BackOnline;
                NetworkUtils.NetworkChanged += NetworkUtils_NetworkChanged;

                // Initialising proxy detector
                this.SessionDetails = SessionDetails;
                this.ProxyDetector = ProxyDetector;

                // Configuring HTTP wrapper
                HttpClientService = new HttpClientService(this.SessionDetails);
                // The proxy settings found by the detector are handed to the HTTP wrapper; the
                // same settings are later given to the WebSocket handler.
                HttpClientService.InitHTTPWrapper(ProxyDetector.ProxySettings);

                #region Gateway server config
                // Configuring performance manager
                PerformanceTracker = new PerformanceTracker(HttpClientService, this.SessionDetails, 1000);
                PerformanceTracker.SendMonitoringRequest += PerformanceTracker_SendMonitoringRequest;

                // Tracking app startup time
                PerformanceTracker.AppLaunchTime = new DateTimeOffset(Process.GetCurrentProcess().StartTime).ToUnixTimeMilliseconds();
                PerformanceTracker.StartTrackingProcess(Process.GetCurrentProcess().Id);

                // The hit and response timestamps bracket the blocking session-config call, so
                // their difference is the call's round-trip time in milliseconds.
                PerformanceTracker.SessionConfigAPIHitTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // Synchronous call with no path argument and no body; the status code and response
                // text come back through out parameters.
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.SessionConfig, null, null, ContentType.PlainText, HttpMethodType.Post, out int SessionConfigAPIStatusCode, out string SessionConfigAPIResponse);
                PerformanceTracker.SessionConfigAPIResponseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                // PARSE SESSION CONFIG API RESPONSE
                if (SessionConfigAPIStatusCode == 200) ParseSessionConfigAPIResponse(SessionConfigAPIResponse);
                else
                {
                    // Status -1 is treated as a network failure and 400 as an expired or invalid
                    // key. Any other non-200 code gets a generic message. In each case the window
                    // is closed, HandleCloseQuaneVik runs and the constructor returns with
                    // IsValidSession still false.
                    if (SessionConfigAPIStatusCode == -1) MessageBox.Show("Unable to reach our servers due to network issue. Kindly check your internet connection", "Evdeza Assist - Network issue", MessageBoxButton.OK);
                    else if (SessionConfigAPIStatusCode == 400) MessageBox.Show("The session key you have provided is expired or invalid. Kindly take a new session", "Evdeza Assist - Invalid or exipred key", MessageBoxButton.OK);
                    else MessageBox.Show("Unable to reach our servers", "Evdeza Assist - Session key validation failed", MessageBoxButton.OK);
                    Logger.Instance?.Fatal("Session configuration API failed.");

                    // Close viewer
                    Application.Current?.MainWindow?.Close();
                    HandleCloseQuaneVik();
                    return;
                }
                // Reached only when the status was 200 and parsing did not throw, so
                // IsValidSession marks a fully checked session.
                IsValidSession = true;

                // Navigation store
                this.NavigationStore = NavigationStore;
                // The change handler updates the session-initialization flag and raises the
                // CurrentViewModel notification.
                this.NavigationStore.CurrentViewModelChanged += NavigationStore_CurrentViewModelChanged;

                // Viewer States
                this.QuaneVikStates = QuaneVikStates;

                // Websocket Handler
                this.WebSocketHandler = WebSocketHandler;
                // Gateway server and WebSocket path are read from SessionDetails after the
                // session-config response has been parsed.
                this.WebSocketHandler.ConfigureWebSocketHandler(this.SessionDetails.GatewayServer, this.SessionDetails.WebSocketPath, 3, ProxyDetector.ProxySettings);
                this.WebSocketHandler.UpdateProxySettings += UpdateProxySettings;
                this.WebSocketHandler.WebSocketConnected += WebSocketHandler_WebSocketConnected;
                // Subscriptions for proxy updates, successful connections and alternate-gateway
                // retries; the handlers are defined elsewhere in the class.
                this.WebSocketHandler.RetryWithAlternateGateway += WebSocketHandler_RetryWithAlternateGateway;

                // Protocol Handler
                this.ProtocolHandler = ProtocolHandler;
                this.ProtocolHandler.HandleBinaryProtocol += ProtocolHandler_HandleBinaryProtocol;
                // RegisterHandlers runs after ProtocolHandler is assigned and its binary-protocol
                // event is subscribed.
                RegisterHandlers();
                #endregion

                #region RE config

                // Rendering engine communicator
                RenderingEngineCommunicator = new RenderingEngineCommunicator(PerformanceTracker, this.SessionDetails, this.ProtocolHandler, this);
                // The communicator receives this view model as well as the tracker, session
                // details and protocol handler. Its exception reports are turned into crash
                // records by RenderingEngineCommunicator_ReportException.
                RenderingEngineCommunicator.ReportException += RenderingEngineCommunicator_ReportException;

                // Init services
                LicenseManager = new LicenseManager(this.SessionDetails, this.ProtocolHandler);
                // ServerProperties is created before UserPermissionHandler, which takes it as a
                // constructor argument.
                ServerProperties = new ServerProperties(ProtocolHandler, HttpClientService);
                AgentDetails = new AgentDetails(this.ProtocolHandler, this.SessionDetails.IsSessionURS);
                DependencyManager = new DependencyManager(HttpClientService);
                ProcessService = Services.ProcessService.Instance;

                // Feature details helper
                FeatureDetailsHelper = new FeatureDetailsHelper(this);
                // FeatureDetailsHelper must exist before these subscriptions, before
                // FileZBHandler, and before the admin-mode status view factory reads its members.
                FeatureDetailsHelper.SessionRecordingDetails.UpdatedSessionProperties += SessionRecordingDetails_UpdatedSessionProperties;
                // Admin elevation flow: a logon success opens the elevation status view, a service
                // confirmation success closes it, and a confirmation failure closes the startup
                // status view.
                FeatureDetailsHelper.ElevateToAdminModeDetails.LogonSuccess += EscalateToAdminModeStatusViewOpenRequestedEventHandler;
                FeatureDetailsHelper.ElevateToAdminModeDetails.ServiceConfirmSuccess += ElevateToAdminModeStatusViewCloseRequestedEventHandler;
                FeatureDetailsHelper.ElevateToAdminModeDetails.ServiceConfirmFailure += CloseStartupStatusViewRequestedEventHandler;

                // User permissions
                UserPermissionHandler = new UserPermissionHandler(this.ProtocolHandler, this.SessionDetails, ServerProperties);

                // Menu Items commands
                MenuItemsCommandsHelper = new MenuItemsCommandsHelper(this);
                // Feature usage raised by menu commands is forwarded to the tracker only when the
                // monitoring server is enabled.
                MenuItemsCommandsHelper.TrackFeature += MenuItemsCommandsHelper_TrackFeature;
                (MenuItemsCommandsHelper.EndSessionCommand as EndSessionCommand).EndSession += EndSessionCommand_EndSession;
                // FileZBHandler is wired to the remote print details and the send and receive file
                // commands, so it is created only after both helpers exist.
                FileZBHandler = new FileZBHandler(this, FeatureDetailsHelper.RemotePrintDetails, MenuItemsCommandsHelper.SendFilesCommand, MenuItemsCommandsHelper.ReceiveFilesCommand);
                // Permissions are applied to the menu commands once the commands helper exists.
                UserPermissionHandler.SetExecutableActions(MenuItemsCommandsHelper);

                // Init navigation services
                InitialiseAllNavigationServices();

                // Rendering Engine
                RenderingEngineProcessHelper = new RenderingEngineProcessHelper(this.SessionDetails, ProcessService);
                // Handle updates from the spawned process arrive through this event;
                // RenderingEngineHandle stays IntPtr.Zero until then.
                RenderingEngineProcessHelper.RenderingEngineHandleUpdatedEvent += RenderingEngineProcessHelper_RenderingEngineHandleUpdatedEvent;
                // The launch timestamp is taken immediately before SpawnProcess so the tracker
                // measures from the actual spawn request.
                PerformanceTracker.RenderingEngineLaunchTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                RenderingEngineProcessHelper.SpawnProcess();
                #endregion

                // Miscellaneous
                RemoteSystemDetailsTooltip = Application.Current.Resources["DeviceDetails"].ToString();

                // Session Duration Timer
                SessionRecordingTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                SessionRecordingTimeSpan = TimeSpan.Zero;
                SessionRecordingTimer.Tick += SessionRecordingTimer_Tick;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #region Properties

        // Structure to hold attendee details for update attendee API call
        private List<Dictionary<string, string>> AttendeeList { get; } = new List<Dictionary<string, string>>();

        /// <summary>
        /// IntPtr.Zero until the rendering engine process reports its window handle.
        /// </summary>
        public IntPtr RenderingEngineHandle { get; private set; }

        public bool isEndSessionAreYouDialogActive { get; private set; }

        private bool IsEndSessionConfirmationNeeded { get; set; }

        public bool IsImageAccessDenied { get; private set; }

        private bool CanMoveToSessionSummary { get; set; }

        private bool IsIdleSessionTimedOut { get; set; }

        public bool IsRebootInProgress { get; private set; }

        public bool IsValidSession { get; private set; }

        public bool IsRERelaunched { get; private set; }

        private bool IsFirstRenderingEngineUpdatedEvent { get; set; }

        public PerformanceTracker PerformanceTracker { get; set; }

        public NavigationStore NavigationStore { get; }

        public SessionDetails SessionDetails { get; }

        public AgentDetails AgentDetails { get; }

        public DependencyManager DependencyManager { get; }

        public ServerProperties ServerProperties { get; }

        public LicenseManager LicenseManager { get; }

        public UserPermissionHandler UserPermissionHandler { get; }

        public QuaneVikStates QuaneVikStates { get; }

        private WebSocketHandler WebSocketHandler { get; }

        public ProxyDetector ProxyDetector { get; private set; }

        public ProtocolHandler ProtocolHandler { get; }

        public HttpClientService HttpClientService { get; private set; }

        private RenderingEngineProcessHelper RenderingEngineProcessHelper { get; }

        public RenderingEngineCommunicator RenderingEngineCommunicator { get; }

        public FeatureDetailsHelper FeatureDetailsHelper { get; private set; }

        // Backing fields
        private MenuItemsCommandsHelper _MenuItemsCommandsHelper;
        /// <summary>
        /// The setter raises PropertyChanged so that bindings to the menu commands refresh when the
        /// helper is assigned in the constructor.
        /// </summary>
        public MenuItemsCommandsHelper MenuItemsCommandsHelper
        {
            get => _MenuItemsCommandsHelper;
            private set
            {
                _MenuItemsCommandsHelper = value;
                OnPropertyChanged(nameof(MenuItemsCommandsHelper));
            }
        }

        public FileZBHandler FileZBHandler { get; private set; }

        public Services.IProcessService ProcessService { get; private set; }

        /// <summary>
        /// Computed from the navigation store, so it has no backing field. Its change notification
        /// is raised by NavigationStore_CurrentViewModelChanged.
        /// </summary>
        public ViewModelBase CurrentViewModel => NavigationStore?.CurrentViewModel;

        public string RemoteSystemDetailsTooltip
        {
            get => _RemoteSystemDetailsTooltip;
            set
            {
                // The equality check skips the notification when the same tooltip text is assigned
                // again.
                if (_RemoteSystemDetailsTooltip != value)
                {
                    _RemoteSystemDetailsTooltip = value;
                    OnPropertyChanged(nameof(RemoteSystemDetailsTooltip));
                }
            }
        }
        #endregion

        #region Services

        // Navigation services
        private NavigationService<StreamerViewModel> StreamerViewNavigationService { get; set; }

        private NavigationService<WaitingForConfirmationViewModel> WaitingForConfirmationViewNavigationService { get; set; }

        private NavigationService<ConfirmationDeniedViewModel> ConfirmationDeniedViewNavigationService { get; set; }

        private NavigationService<ScreenSharingPausedViewModel> ScreenSharingPausedViewNavigationService { get; set; }

        private NavigationService<CustomerLeftViewModel> CustomerLeftViewNavigationService { get; set; }

        private NavigationService<TemporarilyLostConnectionViewModel> TemporarilyLostConnectionViewNavigationService { get; set; }

        private NavigationService<ServerNotReachableViewModel> ServerNotReachableViewNavigationService { get; set; }

        private NavigationService<SessionSummaryViewModel> SessionSummaryViewNavigationService { get; set; }

        private NavigationService<CustomerInviteViewModel> CustomerInviteViewNavigationService { get; set; }

        private NavigationService<CustomerRebootingViewModel> CustomerRebootingViewNavigationService { get; set; }

        private NavigationService<IdleSessionTimeoutViewModel> IdleSessionTimeoutViewNavigationService { get; set; }

        private NavigationService<SessionDisconnectedViewModel> SessionDisconnectedViewNavigationService { get; set; }

        private NavigationService<NotSupportedViewModel> NotSupportedViewNavigationService { get; set; }

        private NavigationService<CustomerJoinDurationTimerExceededViewModel> CustomerJoinDurationTimerExceededViewNavigationService { get; set; }

        private NavigationService<ElevateToAdminModeStatusViewModel> ElevateToAdminModeStatusViewNavigationService { get; set; }

        private NavigationService<ScreenSharingBlockedDueToAdminLevelActionViewModel> ScreenSharingBlockedDueToAdminLevelActionViewNavigationService { get; set; }

        private NavigationService<LoadingSplashViewModel> LoadingSplashViewNavigationService { get; set; }

        /// <summary>
        /// Each service gets a factory lambda rather than a view model instance. The lambdas read
        /// fields such as MenuItemsCommandsHelper, FeatureDetailsHelper and ProtocolHandler when
        /// they are invoked, not when the service is built. Most views that offer an end-session
        /// action share the single EndSessionCommand from the menu helper.
        /// </summary>
        private void InitialiseAllNavigationServices()
        {
            try
            {
                SessionDisconnectedViewNavigationService = new(NavigationStore, () => new SessionDisconnectedViewModel(ProtocolHandler));
                NotSupportedViewNavigationService = new(NavigationStore, () => new NotSupportedViewModel());
                CustomerJoinDurationTimerExceededViewNavigationService = new(NavigationStore, () => new CustomerJoinDurationTimerExceededViewModel());
                ElevateToAdminModeStatusViewNavigationService = new(NavigationStore, () => new ElevateToAdminModeStatusViewModel(ProtocolHandler, FeatureDetailsHelper.ElevateToAdminModeDetails, FeatureDetailsHelper.RemoteControlDetails, SessionDetails));
                ServerNotReachableViewNavigationService = new(NavigationStore, () => new ServerNotReachableViewModel());
                TemporarilyLostConnectionViewNavigationService = new(NavigationStore, () => new TemporarilyLostConnectionViewModel(MenuItemsCommandsHelper.EndSessionCommand));
                CustomerRebootingViewNavigationService = new(NavigationStore, () => new CustomerRebootingViewModel(ProtocolHandler, MenuItemsCommandsHelper.EndSessionCommand));
                ScreenSharingBlockedDueToAdminLevelActionViewNavigationService = new(NavigationStore, () => new ScreenSharingBlockedDueToAdminLevelActionViewModel(MenuItemsCommandsHelper.EndSessionCommand));
                IdleSessionTimeoutViewNavigationService = new(NavigationStore, () => new IdleSessionTimeoutViewModel(MenuItemsCommandsHelper.EndSessionCommand));
                CustomerLeftViewNavigationService = new(NavigationStore, () => new CustomerLeftViewModel(MenuItemsCommandsHelper.EndSessionCommand));
                SessionSummaryViewNavigationService = new(NavigationStore, () => new SessionSummaryViewModel(MenuItemsCommandsHelper.SessionNotesCommand, MenuItemsCommandsHelper.LeaveFeedbackCommand));
                ScreenSharingPausedViewNavigationService = new(NavigationStore, () => new ScreenSharingPausedViewModel(MenuItemsCommandsHelper.ChatCommand));
                // The streamer view model receives this main view model itself instead of
                // individual services.
                StreamerViewNavigationService = new(NavigationStore, () => new StreamerViewModel(this));
                ConfirmationDeniedViewNavigationService = new(NavigationStore, () => new ConfirmationDeniedViewModel());
                WaitingForConfirmationViewNavigationService = new(NavigationStore, () => new WaitingForConfirmationViewModel());
                CustomerInviteViewNavigationService = new(NavigationStore, () => new CustomerInviteViewModel(SessionDetails, ProtocolHandler, MenuItemsCommandsHelper.InviteCustomerViaEmailCommand, MenuItemsCommandsHelper.CopyTextToClipboardCommand));
                LoadingSplashViewNavigationService = new(NavigationStore, () => new LoadingSplashViewModel());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #region Event handlers - View models
        private void NavigationStore_CurrentViewModelChanged()
        {
            // True only while the loading splash or the customer invite view is shown; every other
            // view sets it false.
            QuaneVikStates.InSessionInitializationView = CurrentViewModel is LoadingSplashViewModel || CurrentViewModel is CustomerInviteViewModel;
            OnPropertyChanged(nameof(CurrentViewModel));
        }
        #endregion

        #region Event handlers - Services
        /// <summary>
        /// Builds a compact JSON update record for the monitoring table. ID joins the session ID
        /// and the current Unix time in milliseconds, for example session S1 at 1000 ms gives
        /// "S1_1000". The caller's JSON goes under DATA. Returns an empty string if serialization
        /// throws.
        /// </summary>
        private string FrameMonitoringProtocol(string TableName, JObject PerformanceDetailsJSON)
        {
            string Message = string.Empty;
            try
            {
                JObject json = new()
                {
                    { "REPORTS_TABLE", TableName },
                    { "ID", $"{SessionDetails.SessionID}_{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}" },
                    { "OPERATION","UPDATE" },
                    { "DATA", PerformanceDetailsJSON }
                };
                Message = JsonConvert.SerializeObject(json, Formatting.None);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return Message;
        }

        private async void MenuItemsCommandsHelper_TrackFeature(JObject JSON)
        {
            // Feature-tracking data is dropped silently when the session has the monitoring server
            // disabled.
            if (SessionDetails.IsMonitoringServerEnabled)
                PerformanceTracker.SendFeatureTrackingInformation(JSON);
        }

        /// <summary>
        /// The tracker's JSON is combined with process monitoring information before being PUT.
        /// </summary>
        private async void PerformanceTracker_SendMonitoringRequest(JObject JSON)
        {
            string MonitoringInformation = await PerformanceTracker.GetMonitoringInformation(Process.GetCurrentProcess(), JSON);
            HitMonitoringAPI(MonitoringInformation);
        }

        /// <summary>
        /// Null or empty messages, such as the empty string FrameMonitoringProtocol returns on
        /// failure, are skipped. A non-200 status is logged as an error and not retried, and the
        /// response body is discarded.
        /// </summary>
        private void HitMonitoringAPI(string Message)
        {
            try
            {
                if (!string.IsNullOrEmpty(Message))
                {
                    HttpClientService.MakeHttpRequestForNonFileContentType(APIType.Monitoring, null, Message, ContentType.Json, HttpMethodType.Put, out int StatusCode, out string _);
                    if (StatusCode != 200) Logger.Instance?.Error("Monitoring api failed");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Turns a rendering engine exception report into a one-element JSON array of crash details
        /// and passes it to the crash handler with the crash-log API URL. The report must contain
        /// ExceptionAt, ErrorCode and Exception fields, and Zuid must parse as a 64-bit integer.
        /// Otherwise the exception goes to HandleCrash and no report is sent.
        /// </summary>
        private void RenderingEngineCommunicator_ReportException(string JSON)
        {
            try
            {
                // Version
                Version OSVersion = new(0, 0, 0);
                NativeMethods.OSVERSIONINFOEX osInfo = new();
                // RtlGetVersion requires the structure size to be set before the call.
                osInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(NativeMethods.OSVERSIONINFOEX));

                // A return of 0 means success. On any other result the OS version stays 0.0.0 in
                // the report.
                if (NativeMethods.RtlGetVersion(ref osInfo) == 0)
                {
                    OSVersion = new Version(osInfo.dwMajorVersion, osInfo.dwMinorVersion, osInfo.dwBuildNumber);
                }

                StringBuilder ExceptionFingerPrint = new StringBuilder();

                string URL = HttpClientService.GetAPIUrl(APIType.SendCrashLogs, null);

                JObject JSONObject = JObject.Parse(JSON);
                // The fingerprint is the hash code of the ExceptionAt token as a decimal string,
                // so identical call stacks within a run share the same hash value.
                ExceptionFingerPrint.Append(JSONObject["ExceptionAt"].GetHashCode().ToString());
                JObject CrashDetails = new()
                {
                    {"module", "RenderingEngine" },
                    {"version", FileVersionInfo.GetVersionInfo("RenderingEngine.exe").ProductVersion },
                    {"uuid", GetUuid() },
                    {"zuid", Int64.Parse(SessionDetails.Zuid) },
                    {"os_full_name", OSVersion.ToString() },
                    {"network_type", ProxyDetector.ProxySettings.IsDirectConnection ? "DIRECT" : "PROXY" },
                    {"connection_type", "GATEWAY" },
                    {"crash_count", SessionDetails.CrashRelaunchedCount + 1 },
                    {"call_stack", JSONObject["ExceptionAt"] },
                    {"error_code", JSONObject["ErrorCode"] },
                    {"error_reason", JSONObject["Exception"] },
                    {"hash", ExceptionFingerPrint.ToString() },
                    {"event_type", "Crash" }
                };
                // The API receives an array even though it holds exactly one crash record.
                JArray jarray = new()
                {
                    CrashDetails
                };

                string Content = jarray.ToString(Newtonsoft.Json.Formatting.None);

                CrashHandlerUtil.Instance?.RequestReportException(URL, Content);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Resynchronises after the rendering engine process is relaunched. It first resets the
        /// communicator, then asks the gateway for a forced refresh, then reapplies the remote
        /// cursor setting.
        /// </summary>
        private void HandleRenderingEngineRelaunched()
        {
            try
            {
                // Resetting RC
                RenderingEngineCommunicator.HandleRenderingEngineRelaunched();

                // RC
                ProtocolHandler.SendProtocolToGateway(REFRESH_FORCE_REFRESH);

                (MenuItemsCommandsHelper.ShowRemoteCursorCommand as ShowRemoteCursorCommand).RemoteCursorDetails_AgentDetailsParsed();

                // Exact type comparison: only when the streamer view is current is the new engine
                // told it is hosted and asked for the viewer resolution. A null CurrentViewModel
                // throws here and is caught below.
                if (CurrentViewModel.GetType() == typeof(StreamerViewModel))
                {
                    RenderingEngineCommunicator.SendMessage(RE_HOSTED_SUCCESSFULLY);
                    RenderingEngineCommunicator.SendMessage(RE_REQUEST_VIEWER_RES);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Queries WMI for the machine's product UUID and returns the hash code of the first row's
        /// value as a decimal string. It returns an empty string when there are no rows or on
        /// error, and null when the UUID property is null.
        /// </summary>
        private string GetUuid()
        {
            string Uuid = string.Empty;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        Uuid = obj["UUID"]?.GetHashCode().ToString();
                        // Only the first result is used, even if the query returns several rows.
                        break;
                    }
                }

                return Uuid;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return Uuid;
            }
        }
        #endregion
    }
}
