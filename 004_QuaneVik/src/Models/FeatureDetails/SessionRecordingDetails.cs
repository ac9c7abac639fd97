using CSharpUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using QuaneVik.Resources;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Notifications;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Session Recording additional session details.
    /// </summary>
    public class SessionRecordingDetails : ViewModelBase, IProtocolConsumer
    {
        /// <summary>
        /// Protocol handler instance.
        /// </summary>
        private IProtocolHandler ProtocolHandler { get; }

        /// <summary>
        /// The field that represents whether the session recording feature should be shown or not.
        /// </summary>
        private bool _CanIShowThisFeature = false;
        /// <summary>
        /// Property that represents whether the session recording feature should be shown or not.
        /// </summary>
        public bool CanIShowThisFeature
        {
            get
            {
                return _CanIShowThisFeature;
            }
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }

        /// <summary>
        /// Http service instance.
        /// </summary>
        private HttpClientService HttpClientService { get; }

        /// <summary>
        /// The field that represents whether the session recording is paused or not.
        /// </summary>
        private bool? _IsRecordingPaused = null;
        /// <summary>
        /// Property that represents whether the session recording is paused or not.
        /// </summary>
        public bool? IsRecordingPaused
        {
            get
            {
                return _IsRecordingPaused;
            }
            set
            {
                if (_IsRecordingPaused != value)
                {
                    _IsRecordingPaused = value;
                    OnPropertyChanged(nameof(IsRecordingPaused));
                }
            }
        }

        /// <summary>
        /// The current status of the record action.
        /// Fetched and updated via the session properties api.
        /// </summary>
        public RecordStatus RecordStatus { get; private set; } = RecordStatus.NotConfigured;

        /// <summary>
        /// The current mode of the session recording feature.
        /// </summary>
        public RecordingType RecordingType { get; private set; } = RecordingType.Disabled;

        /// <summary>
        /// The status of the session recording from the agent
        /// </summary>
        public OnDemandSessionRecordingStatus OnDemandSessionRecordingStatus { get; private set; } = OnDemandSessionRecordingStatus.NotStartedOrPaused;

        /// <summary>
        /// Event Handle for UpdatedSessionProperties.
        /// </summary>
        public event Action UpdatedSessionProperties;

        /// <summary>
        /// Constructor for SessionRecordingDetails
        /// </summary>
        /// <param name="ProtocolHandler">Protocol handler instance.</param>
        /// <param name="HttpClientService">Http service instance.</param>
        public SessionRecordingDetails(IProtocolHandler ProtocolHandler, HttpClientService HttpClientService)
        {
            try
            {
                this.ProtocolHandler = ProtocolHandler;
                this.HttpClientService = HttpClientService;
                RegisterHandlers();
                // The fetch runs on its own thread, so the constructor returns before any
                // response. Until then the recording values stay at NotConfigured, Disabled and
                // NotStartedOrPaused, and CanIShowThisFeature stays false.
                UpdateSessionPropsFromServer();
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Fetch session props from server and update session props.
        /// </summary>
        public void UpdateSessionPropsFromServer()
        {
            try
            {
                // The HTTP call returns its results through out parameters and blocks until done,
                // so it is moved off the calling thread.
                Thread HttpRequestThread = new Thread(() =>
                {
                    HttpClientService.MakeHttpRequestForNonFileContentType(APIType.SessionProperties, null, null, ContentType.PlainText,
                    HttpMethodType.Get, out int ResponseCode, out string ResponseString);
                    // Only 200 is parsed. Any other code, including other 2xx codes, leaves the
                    // previous values untouched and is only logged.
                    if (ResponseCode == 200)
                    {
                        // This runs on the worker thread, so any PropertyChanged raised while
                        // parsing fires off the UI thread.
                        ParseAndUpdateSessionProperties(ResponseString);
                    }
                    else
                    {
                        Logger.Instance?.Error("Session properties API failed", nameof(UpdateSessionPropsFromServer));
                    }
                });
                // A new Thread is a foreground thread by default, so a pending request can keep
                // the process alive until it returns.
                HttpRequestThread.Start();
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Update the field CanIShowThisFeature based on the record status and recording type.
        /// Evaluates to true if recording is enabled or storage is full and the recording type is on-demand.
        /// </summary>
        private void SetCanIShowThisFeature()
        {
            try
            {
                // Example: Enabled with OnDemand gives true, and StorageFull with OnDemand gives
                // true. Enabled or StorageFull with any other recording type gives false, as does
                // NotConfigured with OnDemand.
                CanIShowThisFeature = (RecordStatus == RecordStatus.Enabled || RecordStatus == RecordStatus.StorageFull) &&
                    RecordingType == RecordingType.OnDemand;
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message, MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Get particular enum value from the session props json.
        /// </summary>
        /// <typeparam name="TEnum">Type of enum to update the value in</typeparam>
        /// <param name="SessionProps">Session props json object</param>
        /// <param name="Key">Key to get value for</param>
        /// <param name="Value">Actual value</param>
        /// <returns>Value, if not present returns same value that is passed in the param.</returns>
        private TEnum GetEnumValue<TEnum>(JObject SessionProps, string Key, TEnum Value) where TEnum : struct, IConvertible
        {
            try
            {
                if (SessionProps.ContainsKey(Key))
                {
                    // Enum.ToObject accepts numbers with no named member, so an unknown integer is
                    // stored as is. Only a value that cannot convert to int falls back to Value.
                    return (TEnum)Enum.ToObject(typeof(TEnum), SessionProps[Key].ToObject<int>());
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message, MethodBase.GetCurrentMethod().Name);
            }
            // Reached when the key is absent or conversion throws. The caller's current value
            // comes back unchanged.
            return Value;
        }

        /// <summary>
        /// Parse json response and update the corresponding values in sessiondetails.
        /// </summary>
        /// <param name="SessionProperties">Json response string.</param>
        public void ParseAndUpdateSessionProperties(string SessionProperties)
        {
            try
            {
                JObject SessionPropsFullJson = JObject.Parse(SessionProperties);
                // A response without representation, or without session_props inside it, returns
                // early. All three values and CanIShowThisFeature then stay as they were.
                if (!SessionPropsFullJson.ContainsKey("representation"))
                {
                    return;
                }
                JObject RepresentationJson = SessionPropsFullJson["representation"].ToObject<JObject>();
                if (!RepresentationJson.ContainsKey("session_props"))
                {
                    return;
                }
                JObject SessionPropJson = RepresentationJson["session_props"].ToObject<JObject>();

                // Each read passes the current value as the fallback, so a partial session_props
                // updates only the keys it contains.
                RecordingType = GetEnumValue(SessionPropJson, "recording_type", RecordingType);
                RecordStatus = GetEnumValue(SessionPropJson, "record_status", RecordStatus);
                OnDemandSessionRecordingStatus = GetEnumValue(SessionPropJson, "on_demand_session_recording_status", OnDemandSessionRecordingStatus);
                // This must follow both RecordingType and RecordStatus, since the result depends
                // on the two of them.
                SetCanIShowThisFeature();
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Show notification for the start recording action.
        /// </summary>
        private void OnDemandSessionRecordingStarted()
        {
            try
            {
                // The status is set before UpdatedSessionProperties is raised, so listeners read
                // the new value.
                OnDemandSessionRecordingStatus = OnDemandSessionRecordingStatus.Started;
                UpdatedSessionProperties?.Invoke();
                NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["Notify.SessionRecording.Started"].ToString(), string.Empty);
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Show notification for the stop recording action.
        /// </summary>
        private void OnDemandSessionRecordingStopped()
        {
            try
            {
                OnDemandSessionRecordingStatus = OnDemandSessionRecordingStatus.NotStartedOrPaused;
                UpdatedSessionProperties?.Invoke();
                NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["Notify.SessionRecording.Paused"].ToString(), string.Empty);
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Register to protocols.
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.APP_FWD_START_RECORDING, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.APP_FWD_STOP_RECORDING, this);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Handle received protocols.
        /// </summary>
        /// <param name="Protocol"></param>
        /// <param name="RemainingProtocolToBeProcessed"></param>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                // These are matched with Equals rather than StartsWith, so the protocol must
                // arrive with no trailing arguments or text.
                if (Protocol.Equals(ProtocolDefinitions.APP_FWD_START_RECORDING))
                {
                    OnDemandSessionRecordingStarted();
                }
                else if(Protocol.Equals(ProtocolDefinitions.APP_FWD_STOP_RECORDING))
                {
                    OnDemandSessionRecordingStopped();
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n", MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
    }
}
