/*
 * Keeps a list of connected attendees, one string dictionary per client ID, and answers lookups
 * against it. It also drives the session lifecycle around the rendering engine: it stores the
 * engine's window handle and connects to the gateway once, turns user notifications into toasts
 * with optional hyperlink commands, handles the end-session confirmation and application close,
 * sends keyboard input to the gateway as a text protocol, and tracks the recording timer, proxy
 * changes and the session config response. Each method catches its own exceptions and passes them
 * to the crash handler, so none of them throws to its caller.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using CSharpUtils.WebSocketUtils.WebSocketHandler;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using QuaneVik.Dialogs;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.Communication;
using QuaneVik.Services.NativeMethods;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.PerformanceTracker;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels.Commands;
using System.Windows.Input;
using QuaneVik.Resources;
using System.Windows.Controls;

namespace QuaneVik.ViewModels
{
    /// <summary>
    /// Handles GUI events and updates the GUI elements
    /// </summary>
    public partial class MainViewModel : ViewModelBase, IProtocolConsumer
    {

        #region AttendeeList

        private void NotifyApplicationSharingStart(string ApplicationTitle)
        {
            try
            {
                if (Application.Current.Windows.OfType<DialogWithNoButton>().Any())
                {
                    // If a no-button dialog with the sharing title is already open, it is brought
                    // forward and nothing new is shown, so a second sharing start leaves the
                    // earlier application title on screen.
                    foreach (var NoButtonDialogWindow in Application.Current.Windows.OfType<DialogWithNoButton>())
                    {
                        if (NoButtonDialogWindow.DialogTitle == Application.Current.Resources["NotifyAppSharingTitle"].ToString())
                        {
                            NoButtonDialogWindow.Activate();
                            return;
                        }
                    }
                }

                // The content resource is used as a format string whose placeholder receives
                // ApplicationTitle. The dialog is shown modeless and owned by the main window.
                var NotifyApplicationSharingDialog = new DialogWithNoButton(Application.Current.Resources["NotifyAppSharingTitle"].ToString(),
                                                                    string.Format(Application.Current.Resources["NotifyAppSharingContent"].ToString(), ApplicationTitle))
                {
                    Owner = Application.Current.MainWindow
                };
                NotifyApplicationSharingDialog.Show();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleAttendeeConnected(JObject AttendeeData)
        {
            try
            {
                // Every entry gets the same eleven keys, with string.Empty passed as the fallback
                // for each JSON field. GetAttendeeDetail and HandleAttendeeDisconnected rely on
                // the "ClientID" key being present.
                Dictionary<string, string> AttendeeDetails = new Dictionary<string, string>
                {
                    {
                        "ClientID",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "c_id", string.Empty)
                    },
                    {
                        "IP",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "c_ip", string.Empty)
                    },
                    {
                        "DeviceName",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "c_devicename", string.Empty)
                    },
                    {
                        "OSType",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "c_os_type", string.Empty)
                    },
                    {
                        "OSVersion",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "CP_OS_VERSION", string.Empty)
                    },
                    {
                        "Module",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "c_module", string.Empty)
                    },
                    {
                        "OSArchitecture",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "CP_ARCH", string.Empty)
                    },
                    {
                        "Name",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "c_name", string.Empty)
                    },
                    {
                        "Email",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "c_email", string.Empty)
                    },
                    {
                        "Technology",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "c_tech", string.Empty)
                    },
                    {
                        "Role",
                        JsonUtils.ReadJsonStringValue(AttendeeData, "c_role", string.Empty)
                    }
                };
                // Entries are appended without a duplicate check, so two connect messages with the
                // same c_id leave two entries, and a later disconnect removes only the first of
                // them.
                AttendeeList.Add(AttendeeDetails);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleAttendeeDisconnected(JObject AttendeeData)
        {
            try
            {
                var ClientID = JsonUtils.ReadJsonStringValue(AttendeeData, "c_id", string.Empty);
                foreach (var Attendee in AttendeeList)
                {
                    // Matching is an ordinal string comparison against the stored "ClientID"
                    // value.
                    if (Attendee["ClientID"].Equals(ClientID))
                    {
                        // Leaving the loop right after Remove means the enumerator never advances
                        // over the changed collection, and at most one entry is removed per
                        // message.
                        AttendeeList.Remove(Attendee);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        #endregion // AttendeeList

        #region SubscribeToEvents

        /// <summary>
        /// Gets the specific details of the Attendee.
        /// </summary>
        public string GetAttendeeDetail(string ClientID, string DetailKey)
        {
            try
            {
                foreach (var Attendee in AttendeeList)
                {
                    // The first entry with a matching client ID wins. A DetailKey outside the
                    // eleven keys makes the dictionary indexer throw KeyNotFoundException, which
                    // the catch turns into string.Empty.
                    if (Attendee["ClientID"].Equals(ClientID))
                    {
                        return Attendee[DetailKey];
                    }
                }
                // An unknown client ID, or an empty list, yields string.Empty, the same value an
                // attendee with an empty field would give.
                return string.Empty;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return string.Empty;
            }
        }

        private void CloseRenderingEngine()
        {
            try
            {
                RenderingEngineCommunicator.CloseRenderingEngine();
                // The closed event is raised only after CloseRenderingEngine returns, so
                // subscribers are not told when the close call throws.
                RenderingEngineClosed?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleAgentConnectionDown(string Reason)
        {
            try
            {
                // Reason is appended directly to the resource text with no separator, and the
                // toast offers the network statistics link.
                await NotifyUser(NotificationSeverity.Warning, Application.Current.Resources["TemporarilyLostConnectionAtCustomerEndReasoning"].ToString() + Reason, HyperlinkID.NetworkStats);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void GenerateHyperlinkMessageAndCommand(HyperlinkID HyperlinkID, out string HyperlinkMessage, out CommandBase HyperlinkCommand)
        {
            // The out values are set before the try, so they are definitely assigned, with no
            // message and no command, even when the switch throws.
            HyperlinkMessage = string.Empty;
            HyperlinkCommand = null;

            try
            {
                switch (HyperlinkID)
                {
                    case HyperlinkID.NetworkStats:
                        // The null-conditional gives a null message, not an exception, when the
                        // resource key is missing, while the command is still attached.
                        HyperlinkMessage = Application.Current.Resources["NetworkStats.Hyperlink"]?.ToString();
                        HyperlinkCommand = MenuItemsCommandsHelper.NetworkStatisticsCommand;
                        break;

                    // This case ends with the same values as the defaults, which means the
                    // notification carries no link.
                    case HyperlinkID.DefaultHyperlinkCommand:
                        HyperlinkMessage = string.Empty;
                        HyperlinkCommand = null;
                        break;

                    case HyperlinkID.ElevateToAdminMode:
                        HyperlinkMessage = "Elevate to admin mode";
                        HyperlinkCommand = MenuItemsCommandsHelper.ElevateToAdminModeCommand;
                        break;

                    case HyperlinkID.AutoImageQuality:
                        HyperlinkMessage = "Set automatic color quality";
                        HyperlinkCommand = MenuItemsCommandsHelper.ImageQualityAutoCommand;
                        break;

                    case HyperlinkID.UpgradePlan:
                        HyperlinkMessage = "Upgrade Now";
                        HyperlinkCommand = MenuItemsCommandsHelper.UpgradePlanCommand;
                        break;

                    default:
                        // An unlisted HyperlinkID is logged as fatal but still returns an empty
                        // message and a null command, so the notification is shown without a link.
                        Logger.Instance?.Fatal("Unhandled hyperlink ", nameof(GenerateHyperlinkMessageAndCommand));
                        HyperlinkMessage = string.Empty;
                        HyperlinkCommand = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public async Task NotifyUser(NotificationSeverity NotificationSeverity, string NotificationMessage, HyperlinkID HyperlinkID)
        {
            try
            {
                GenerateHyperlinkMessageAndCommand(HyperlinkID, out string HyperlinkMessage, out CommandBase HyperlinkCommand);

                // During session initialization the streamer view is navigated to before the
                // notification is raised.
                if (QuaneVikStates.InSessionInitializationView)
                {
                    StreamerViewNavigationService?.Navigate();
                }

                // The hyperlink message and command were resolved above, so this call receives
                // them ready to use.
                await NotificationService.ShowNewNotificationAsync(NotificationSeverity, NotificationMessage, HyperlinkMessage, HyperlinkCommand);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// RE initiated launch
        /// </summary>
        private void RenderingEngineProcessHelper_RenderingEngineHandleUpdatedEvent(IntPtr RenderingEngineHandle)
        {
            try
            {
                // The stored handle is later compared with the foreground window in
                // ShouldWeProcessKeyboardEvent.
                this.RenderingEngineHandle = RenderingEngineHandle;
                // GetWindowThreadProcessId returns, through the out parameter, the ID of the
                // process that owns the window, and performance tracking then follows that
                // process.
                NativeMethods.GetWindowThreadProcessId(RenderingEngineHandle, out int ProcessID);

                PerformanceTracker.StartTrackingProcess(ProcessID);

                StreamerViewNavigationService?.Navigate();
                // On a first launch the splash navigation runs after the streamer navigation. On a
                // relaunch only the streamer navigation happens.
                if (!IsRERelaunched)
                {
                    LoadingSplashViewNavigationService?.Navigate();
                }

                RenderingEngineLaunched?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Does immediately after RE launched & WMCreate
        /// </summary>
        public void ConnectToGateway()
        {
            try
            {
                // The flag limits connecting to once. It is cleared only after EstablishConnection
                // returns, so if that call throws, the flag stays true and the next call tries
                // again.
                if (IsFirstRenderingEngineUpdatedEvent)
                {
                    // The request time is taken in Unix milliseconds before connecting, so the
                    // recorded time comes before any connection work.
                    PerformanceTracker.GatewayInitRequestedTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    WebSocketHandler.EstablishConnection();
                    IsFirstRenderingEngineUpdatedEvent = false;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleATTStopProtocol()
        {
            try
            {
                // After an idle-session timeout the stop message is ignored, and
                // EndSessionCommand_EndSession is not called from here.
                if (IsIdleSessionTimedOut)
                {
                    return;
                }

                // The end-session handler is marshalled to the UI thread.
                DelegateThread.PerformAsUIThread(() =>
                    EndSessionCommand_EndSession());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public bool HandleCloseQuaneVik()
        {
            try
            {
                // A return value of true means only the confirmation dialog was shown and nothing
                // was torn down. False follows full teardown, and also follows an exception.
                if (IsEndSessionConfirmationNeeded)
                {
                    ShowEndSessionAreYouSureDialog();
                    return true;
                }

                // The crash handler is told about the proper end before it is asked to close and
                // its pipe is closed.
                CrashHandlerUtil.Instance?.NotifyProperEnd();
                CrashHandlerUtil.Instance?.RequestCloseCrashHandler();
                CrashHandlerUtil.Instance?.ClosePipe();
                // Clearing the handle ends the match between the stored handle and the rendering
                // engine window in the foreground check.
                RenderingEngineHandle = IntPtr.Zero;
                UnsubscribeAllIrrelaventEvents();

                CloseAllIrrelevantDialogs();
                Logger.Instance?.Info("Closing Application", nameof(HandleCloseQuaneVik));

                // The logger is destroyed last so that the closing message above can still be
                // written.
                Logger.Instance?.DestroyLogger();
                return false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return false;
            }
        }

        private void ShowEndSessionAreYouSureDialog()
        {
            try
            {
                Logger.Instance?.Info("Waiting for end session confirmation", nameof(ShowEndSessionAreYouSureDialog));

                // An open end-session confirmation is reused and activated. Otherwise a new one is
                // created, bound to EndSessionCommand and owned by the main window.
                var EndSessionAreYouSureDialogWindow = Application.Current.Windows.OfType<AreYouSure>()?
                                                    .FirstOrDefault(Dialog => Dialog.AreYouSureDialogType == AreYouSureDialogType.EndSession);
                if (EndSessionAreYouSureDialogWindow != null)
                {
                    EndSessionAreYouSureDialogWindow.Activate();
                }
                else
                {
                    EndSessionAreYouSureDialogWindow = new AreYouSure(AreYouSureDialogType.EndSession, MenuItemsCommandsHelper.EndSessionCommand)
                    {
                        Owner = Application.Current.MainWindow
                    };
                    EndSessionAreYouSureDialogWindow.Show();
                }
                // While this flag is true, ShouldWeProcessKeyboardEvent returns false, so no keys
                // are forwarded while the confirmation is up.
                isEndSessionAreYouDialogActive = true;
                // The Closed handler is attached in both branches, and all it does is clear the
                // flag.
                EndSessionAreYouSureDialogWindow.Closed += EndSessionAreYouSure_Closed;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void EndSessionAreYouSure_Closed(object sender, EventArgs e)
        {
            try
            {
                // Resetting the flag lets keyboard forwarding resume once the confirmation window
                // is gone.
                isEndSessionAreYouDialogActive = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public bool ShouldWeProcessKeyboardEvent()
        {
            try
            {
                // All of these must hold. Either the rendering engine window or the main window
                // has focus, the main window is not minimized, the current view model is exactly
                // StreamerViewModel (a subclass would not match), application control is
                // available, and no end-session confirmation is open.
                return
                    (NativeMethods.GetForegroundWindow() == RenderingEngineHandle
                        || Application.Current.MainWindow.IsActive)
                    && Application.Current.MainWindow.WindowState != WindowState.Minimized
                    && CurrentViewModel?.GetType() == typeof(StreamerViewModel)
                    && FeatureDetailsHelper.RemoteControlDetails.IsApplicationControlAvailable
                    && !isEndSessionAreYouDialogActive;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            // This is reached only when the check above throws, so a failure blocks keyboard
            // forwarding.
            return false;
        }

        private void SendKeyboardProtocol(int VirtualKeyCode, int Unicode, bool IsKeyUp, int ModifierKeys, string KeyboardLocale, bool IsCapsLockToggle, bool IsCapsLockOn)
        {
            try
            {
                var TimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                // For example, virtual key 65 on key down with no caps toggle gives the fields
                // "0x41", the Unicode value, 'D', the timestamp, the modifiers, the locale, 0, and
                // the caps-on flag, separated by spaces after CMD_KEYBOARD. The Unix millisecond
                // value does not depend on the local offset.
                var KeyDetails = $"{ProtocolDefinitions.CMD_KEYBOARD} 0x{VirtualKeyCode:X} {Unicode} {(IsKeyUp ? 'U' : 'D')} {TimeStamp} {ModifierKeys} {KeyboardLocale} {(IsCapsLockToggle ? 1 : 0)} {(IsCapsLockOn ? 1 : 0)}";
                ProtocolHandler.SendProtocolToGateway(KeyDetails);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public async Task<bool> HandleKeyboardEvent(int VirtualKeyCode, int Unicode, int ModifierKeys, string KeyboardLocale, bool IsKeyUp, bool IsCapLockToggle, bool IsCapsLockOn)
        {
            try
            {
                // Without control the key is not sent. A warning offers the request-control
                // command, and the method still reports true.
                if (!FeatureDetailsHelper.RemoteControlDetails.CheckIfControlAvailable(false))
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Warning,
                                        Application.Current.Resources["CantCaptureMouseOrKeyboardEventsSinceNoControl"].ToString(),
                                        Application.Current.Resources["ClickHere"].ToString(),
                                        MenuItemsCommandsHelper.RequestControlCommand);
                    return true;
                }

                // When the search box or chat box has focus, the key is not sent, and false is
                // returned so that the key stays local.
                if (!QuaneVikStates.IsSearchBoxFocused && !QuaneVikStates.IsChatBoxFocused)
                {
                    SendKeyboardProtocol(VirtualKeyCode, Unicode, IsKeyUp, ModifierKeys, KeyboardLocale, IsCapLockToggle, IsCapsLockOn);
                    return true;
                }
                await Task.Delay(0);
                return false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                // An exception reports true, the same result as a key that was handled.
                return true;
            }
        }

        private void SessionRecordingTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The count advances only when IsRecordingPaused is exactly false. Null, true, or
                // missing recording details all skip the tick.
                if (FeatureDetailsHelper.SessionRecordingDetails?.IsRecordingPaused == false)
                {
                    // Each tick adds a fixed second, regardless of the actual time elapsed. After
                    // 3725 ticks the tooltip reads 01:02:05. The hh field shows only the hours
                    // component, so a span past 24 hours wraps.
                    SessionRecordingTimeSpan = SessionRecordingTimeSpan.Add(TimeSpan.FromSeconds(1));
                    RemoteSystemDetailsTooltip =
                        $"{Application.Current.Resources["DeviceDetails"]}  |  {Application.Current.Resources["SessionRecording.InProgress"]} - {SessionRecordingTimeSpan:hh\\:mm\\:ss}";
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void SessionRecordingDetails_UpdatedSessionProperties()
        {
            try
            {
                // The branches are tried in order. Enabled and Automatic shows the start
                // notification and resumes the timer.
                if (FeatureDetailsHelper.SessionRecordingDetails.RecordStatus == RecordStatus.Enabled
                    && FeatureDetailsHelper.SessionRecordingDetails.RecordingType == RecordingType.Automatic)
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Info,
                                                            Application.Current.Resources["Notify.SessionRecording.Started"].ToString());
                    ResumeSessionRecordingTimer();
                }
                else if (FeatureDetailsHelper.SessionRecordingDetails.RecordStatus != RecordStatus.Enabled
                         || FeatureDetailsHelper.SessionRecordingDetails.RecordingType == RecordingType.Disabled)
                {
                    FeatureDetailsHelper.SessionRecordingDetails.IsRecordingPaused = null;
                }
                else if (FeatureDetailsHelper.SessionRecordingDetails.OnDemandSessionRecordingStatus == OnDemandSessionRecordingStatus.Started)
                {
                    ResumeSessionRecordingTimer();
                }
                else if (FeatureDetailsHelper.SessionRecordingDetails.OnDemandSessionRecordingStatus == OnDemandSessionRecordingStatus.NotStartedOrPaused
                     && FeatureDetailsHelper.SessionRecordingDetails.IsRecordingPaused != null)
                {
                    PauseSessionRecordingTimer();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void UpdateProxySettings()
        {
            try
            {
                // The old settings are kept so that the result of detecting against the web server
                // can be compared with them. Nothing is reconfigured when the two are equal.
                var OriginalProxy = ProxyDetector.ProxySettings;
                ProxyDetector.DetectProxy(SessionDetails.WebServer);
                if (!OriginalProxy.Equals(ProxyDetector.ProxySettings))/// Proxy settings changed
                {
                    Logger.Instance?.Info("Proxy settings changed. Updating proxy settings", nameof(UpdateProxySettings));
                    // When the proxy changed, the WebSocket handler, the HTTP wrapper and remote
                    // audio are all refreshed with the new settings, in that order.
                    WebSocketHandler.ConfigureWebSocketHandler(SessionDetails.GatewayServer, SessionDetails.WebSocketPath, 3, ProxyDetector.ProxySettings);
                    HttpClientService.InitHTTPWrapper(ProxyDetector.ProxySettings);
                    FeatureDetailsHelper.RemoteAudioDetails.NetworkChanged();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public void PopulateSessionSummaryDetails(string SessionDuration)
        {
            try
            {
                // The duration is stored first. If the current view model is not
                // SessionSummaryViewModel, the cast yields null, the next call throws, and the
                // crash handler receives it while the duration stays set.
                SessionDetails.SessionDuration = SessionDuration;
                (CurrentViewModel as SessionSummaryViewModel).PopulateSessionSummaryView(SessionDetails, AgentDetails);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// With no await inside, the body runs synchronously on the calling thread. The first call
        /// that throws skips the unsubscribes after it.
        /// </summary>
        private async Task UnsubscribeAllIrrelaventEvents()
        {
            try
            {
                WebSocketHandler.UnSubscribeEvents();
                ProtocolHandler.UnSubscribeEvents();
                FeatureDetailsHelper.ElevateToAdminModeDetails.UnSubscribeEvents();
                RenderingEngineCommunicator.StopNamedPipeListener();
                MenuItemsCommandsHelper.UnSubscribeEvents();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public async Task CloseAllIrrelevantDialogs()
        {
            try
            {
                // The closing runs on the UI thread and shuts every window except the main window.
                DelegateThread.PerformAsUIThread(() =>
                {
                    foreach (Window OpenedWindow in Application.Current.Windows)
                    {
                        if (OpenedWindow == Application.Current.MainWindow)
                        {
                            continue;
                        }

                        OpenedWindow.Close();
                    }
                });
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ParseSessionConfigAPIResponse(string SessionConfigAPIResponse)
        {
            try
            {
                // A missing "representation" key makes ToObject throw on null, and then none of
                // the three parse steps run. Otherwise they run in order on the same object.
                var SessionObject = JObject.Parse(SessionConfigAPIResponse)["representation"].ToObject<JObject>();
                ParseSessionDetails(SessionObject);
                ParseGatewayDetails(SessionObject);
                ParseClientDetails(SessionObject);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion // SubscribeToEvents
    }
}
