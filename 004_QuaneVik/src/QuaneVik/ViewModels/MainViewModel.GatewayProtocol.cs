/*
 * Runs the gateway side of the session: incoming protocol text, connection events, network changes
 * and crash reports. RegisterHandlers subscribes this object to a set of protocol names.
 * HandleProtocol then branches on each line's prefix, updates SessionDetails, AgentDetails and the
 * WebSocket handler, and sends view changes to the UI thread through DelegateThread. On connect,
 * FormWebSocketInitProtocol builds a key-value map that SendInitSessionProtocol turns into a
 * counted, newline-separated INIT block, and the remote-control init follows once the audio device
 * queries finish. When a gateway can't be used, WebSocketHandler_RetryWithAlternateGateway asks
 * the HTTP service for another.
 */
namespace QuaneVik.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using QuaneVik.Models;
    using QuaneVik.Models.AgentDetails;
    using QuaneVik.Models.RenderingEngineLauncher;
    using QuaneVik.Models.SessionDetails;
    using QuaneVik.Resources;
    using QuaneVik.Services;
    using QuaneVik.Services.HttpClient;
    using QuaneVik.Services.Navigation;
    using QuaneVik.Services.NativeMethods;
    using QuaneVik.Services.Notifications;
    using QuaneVik.Services.PerformanceTracker;
    using QuaneVik.Services.Thread;

    /// <summary>
    /// Class used to bind the data accordingly which is required in the XAML UI.
    /// MVVM Pattern is used to get feasibility of unit-testing.
    /// </summary>
    public partial class MainViewModel : ViewModelBase, CSharpUtils.WebSocketUtils.ProtocolHandlers.IProtocolConsumer
    {
        /// <summary>
        /// method used to process the collected exceptions and stack traces.
        /// </summary>
        /// <param name="Exception">Exception.</param>
        private void CrashHandlerUtil_ProcessExceptionStackTrace(Exception Exception)
        {
            // Every failure inside, including a non-numeric Zuid in long.Parse or a null
            // Exception, is passed to HandleCrash instead of being thrown back to the caller.
            try
            {
                // The crash-report endpoint is resolved first so the payload and its target are
                // both ready before one RequestReportException call.
                string ProcessExceptionNotifyAPI = HttpClientService.GetAPIUrl(APIType.SendCrashLogs, null);
                var ExceptionFingerPrint = new StringBuilder();

                // Frame 0 of the exception's stack trace is the innermost frame, where the
                // exception was thrown, so the fingerprint groups crashes by their throwing
                // method.
                var StackFrame = new StackTrace(Exception, true).GetFrame(0);
                // With no frame (for example an exception that was never thrown), nothing is
                // appended and the "hash" field is sent as an empty string.
                if (StackFrame != null)
                {
                    var DeclaringClass = StackFrame.GetMethod()?.DeclaringType?.FullName ?? "UnknownClass";
                    var MethodName = StackFrame.GetMethod()?.Name ?? "UnknownMethod";
                    var MethodIdentifier = DeclaringClass + "." + MethodName;
                    // The fingerprint is the string hash of "Namespace.Class.Method" from the top
                    // frame. Null method or type names fall back to the Unknown placeholders, so
                    // such crashes share one fingerprint.
                    ExceptionFingerPrint.Append(MethodIdentifier.GetHashCode().ToString());
                }

                // Stays 0.0.0 unless RtlGetVersion succeeds, so a failed query still yields a
                // valid os_full_name of "0.0.0".
                var Version = new Version(0, 0, 0);
                var OSVersion = new NativeMethods.OSVERSIONINFOEX();
                // RtlGetVersion requires the structure's size field to be set before the call,
                // which is why it is filled in from the marshalled size.
                OSVersion.dwOSVersionInfoSize = Marshal.SizeOf(typeof(NativeMethods.OSVERSIONINFOEX));
                // RtlGetVersion returns 0 (STATUS_SUCCESS) on success. Only then are the major,
                // minor and build numbers copied, giving for example 10.0.19045.
                if (NativeMethods.RtlGetVersion(ref OSVersion) == 0)
                {
                    Version = new Version(OSVersion.dwMajorVersion, OSVersion.dwMinorVersion, OSVersion.dwBuildNumber);
                }

                // One crash record. crash_count adds one to the stored relaunch count so the
                // current crash is included: after two earlier relaunches it reports 3.
                JObject ProtocolObject = new JObject
                                             {
                                                 { "module", "QuaneVik" },
                                                 { "version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                                                 { "uuid", this.GetUuid() },
                                                 { "zuid", long.Parse(this.SessionDetails.Zuid) },
                                                 { "os_full_name", Version.ToString() },
                                                 { "network_type", ProxyDetector.ProxySettings.IsDirectConnection ? "DIRECT" : "PROXY" },
                                                 { "connection_type", "GATEWAY" },
                                                 { "crash_count", this.SessionDetails.CrashRelaunchedCount + 1 },
                                                 { "call_stack", Exception.StackTrace },
                                                 { "error_code", Exception.HResult },
                                                 { "error_reason", Exception.Message },
                                                 { "hash", ExceptionFingerPrint.ToString() },
                                                 { "event_type", "Crash" }
                                             };

                // The report body is a JSON array holding the single record, serialized without
                // indentation.
                string ProcessExceptionNotifyPayload = new JArray
                                                           {
                                                               ProtocolObject
                                                           }
                                                           .ToString(Formatting.None);

                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.RequestReportException(ProcessExceptionNotifyAPI, ProcessExceptionNotifyPayload);
            }
            catch (Exception ex)
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Responding to runtime QuaneVik about relaunch confirm.
        /// </summary>
        /// <param name="ProcessID">ProcessID.</param>
        public void SendRelaunchConfirm(int ProcessID)
        {
            // Failures are routed to HandleCrash so the caller never sees an exception from the
            // relaunch reply.
            try
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.RespondRelaunchConfirm(ProcessID);
            }
            catch (Exception ex)
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Register for non-binary status protocol responses that needs to parsed and sent to WebSocket Gateway.
        /// </summary>
        private void RegisterHandlers()
        {
            // Each call subscribes this object, as IProtocolConsumer, to one protocol name. A
            // protocol missing from this list never reaches HandleProtocol through the handler,
            // even if a branch for it exists there.
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_SUCCEEDED, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_SWITCHGW, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_SHARING_STATUS, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ATT_AGENT_UP, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ATT_STOP, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ATT_AGENT_DOWN, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ATT_CHECK_GW, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ATT_SHARE_START, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ATT_SHARE_STOP, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_DIFFCONN, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_PINGGW, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_ZS, this);

                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_CONN_LOST_REASON, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_ERROR_IMG_ACCESS_DENIED, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_ERROR_IMG_ACCESS_DENIED_ON_RDP, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_REBOOT_STATUS_INITIATED, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_REBOOT_STATUS_RECONNECTED, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_APPLICATION_SHARING, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_DISCONNECTED, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_INVALID, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ZP2_IDLE_TIMEOUT, this);
            }
            catch (Exception ex)
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Method used to process the packet count and process the protocol.
        /// </summary>
        /// <param name="Protocol">Ptrotocol received from server.</param>
        private void ProcessInitSessionResponse(string Protocol)
        {
            try
            {
                // Splits a multi-line response into its lines, dropping empty ones. The first line
                // is a header such as "<name> 2" whose second space-separated token is a count.
                string[] ProtocolLines = Protocol.Trim(new char[] { '\n' }).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                int PacketCount;

                // The header count only has to parse. A missing second token throws and is logged
                // below.
                if (int.TryParse(ProtocolLines[0].Split(new char[] { ' ' })[1], out PacketCount))
                {
                    // The number of lines after the header replaces the parsed value, so every
                    // trailing line is visited whatever count the header states.
                    PacketCount = ProtocolLines.Length - 1;

                    // Lines are visited from last to first. For "<name> 2\nA x\nB y" the loop runs
                    // 2 then 1, handing over "B y" before "A x".
                    for (int LoopCounter = PacketCount; LoopCounter > 0; LoopCounter--)
                    {
                        string[] LineSplit = ProtocolLines[LoopCounter].Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                        // A line is handed on only if it has a key and a value after its first
                        // space. A bare word such as "A" is skipped.
                        if (!string.IsNullOrWhiteSpace(LineSplit[0]) && LineSplit.Length > 1)
                        {
                            // The whole line is passed as both the protocol text and the remainder
                            // argument.
                            this.ProtocolHandler.HandleProtocol(ProtocolLines[LoopCounter], ProtocolLines[LoopCounter]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged as fatal rather than sent to the crash handler, so one
                // bad response does not trigger a crash report.
                CSharpUtils.Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message, "ProcessInitSessionResponse");
            }
        }

        /// <summary>
        /// Method used to process the protocol and parse the protocol response.
        /// </summary>
        /// <param name="Protocol">Ptrotocol received from server.</param>
        /// <param name="RemainingProtocolToBeProcessed">(Optional) Remaining protocol to be processed.</param>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            // Branches are tried in order and only the first match runs. Most match by prefix, a
            // few need an exact match, and one searches the text, so the order decides which
            // branch takes overlapping text.
            try
            {
                CSharpUtils.Logger.Logger.Instance?.Debug("Received: " + Protocol, "HandleProtocol");
                // Tokens are split on single spaces, so fixed positions such as [2] and [3] below
                // assume single-space separation. A missing token throws IndexOutOfRange, which
                // the catch at the end passes to HandleCrash.
                var ProtocolTokens = Protocol.Split(new char[] { ' ' });

                // A different-connection or switch-gateway command carries the new gateway host as
                // its fourth token. The current connection is terminated first, then the stored
                // gateway is updated, remote audio is told of the network change, and a reconnect
                // to the new host is started.
                if (Protocol.StartsWith(ProtocolDefinitions.CMD_DIFFCONN) || Protocol.StartsWith(ProtocolDefinitions.CMD_SWITCHGW))
                {
                    this.ProtocolHandler.TerminateConnection();
                    this.SessionDetails.GatewayServer = ProtocolTokens[3];
                    CSharpUtils.Logger.Logger.Instance?.Info("Switch gateway received.Current gateway: " + SessionDetails.GatewayServer, "HandleProtocol");
                    FeatureDetailsHelper.RemoteAudioDetails.NetworkChanged();
                    this.WebSocketHandler.RetryConnection(this.SessionDetails.GatewayServer, 1000);
                }
                else if (ProtocolTokens[0].Equals(ProtocolDefinitions.INIT_SUCCEEDED))
                {
                    // The time of the gateway's init reply is recorded for the performance
                    // tracker.
                    this.PerformanceTracker.GatewayInitResponseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    // From here on, ending the session asks for confirmation. The disconnected
                    // branch resets the flag.
                    this.IsEndSessionConfirmationNeeded = true;

                    if (!SessionDetails.IsSessionURS)
                    {
                        // For non-URS sessions the customer-invite view is shown before the
                        // remaining lines of the response are processed.
                        this.CustomerInviteViewNavigationService.Navigate();
                    }

                    // The header line's own protocol name already set the view, and the following
                    // lines are dispatched individually.
                    this.ProcessInitSessionResponse(Protocol);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.INIT_DISCONNECTED))
                {
                    this.PerformanceTracker.GatewayInitResponseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    // The connection is terminated whether or not a different-connection command
                    // is present.
                    this.ProtocolHandler.TerminateConnection();
                    // When the response mentions CMD_DIFFCONN, the rendering engine and the
                    // current view are left as they are. The lines are still processed below.
                    if (!Protocol.Contains(ProtocolDefinitions.CMD_DIFFCONN))
                    {
                        this.IsEndSessionConfirmationNeeded = false;
                        this.CloseRenderingEngine();

                        this.SessionDisconnectedViewNavigationService.Navigate();
                    }

                    this.ProcessInitSessionResponse(Protocol);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_ZS))
                {
                    // The ZS handler receives the remainder argument, not the full protocol text.
                    // From ProcessInitSessionResponse the two are the same line.
                    this.HandleZSProtocol(RemainingProtocolToBeProcessed);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.ATT_CHECK_GW))
                {
                    // Answers the gateway's check with the OK response.
                    CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.ATT_RSP_OK);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_PINGGW))
                {
                    // The ping is echoed back to the gateway as the same text.
                    CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler.SendProtocolToGateway(Protocol);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.ATT_AGENT_UP))
                {
                    this.AgentDetails.IsAgentUp = true;
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.ATT_AGENT_DOWN))
                {
                    this.AgentDetails.IsAgentUp = false;
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.ATT_STOP))
                {
                    CSharpUtils.Logger.Logger.Instance?.Info("Received STOP session command: " + RemainingProtocolToBeProcessed, "HandleProtocol");

                    // The inactive-client stop returns here, before IsSessionActive is cleared, so
                    // the session stays marked active.
                    if (Protocol.Contains(ProtocolDefinitions.CMD_CLIENT_INACTIVE))
                    {
                        ////In-case of inactive client we might expect identity seal re sent on client inactive while account lock screen is presented as part of continuous auth
                        return;
                    }

                    // Any other stop marks the session inactive before its close reason is
                    // examined.
                    this.WebSocketHandler.IsSessionActive = false;

                    // The close reason is the fourth token. Shorter stop lines skip the reason
                    // checks and go straight to HandleATTStopProtocol.
                    if (ProtocolTokens.Length > 3)
                    {
                        string CloseReason = ProtocolTokens[3];

                        // The listed close reasons are handled by HandleZGProtocol on the UI
                        // thread, and the generic stop handling below is skipped.
                        if (new[] { ProtocolDefinitions.CMD_CUST_CLOSED, ProtocolDefinitions.CMD_SESSION_TIMEOUT, ProtocolDefinitions.CMD_REBOOT, ProtocolDefinitions.CMD_LOGOUT, ProtocolDefinitions.CMD_LOGON, ProtocolDefinitions.CMD_TECH_REBOOT }.Contains(CloseReason))
                        {
                            DelegateThread.PerformAsUIThread(() => this.HandleZGProtocol(CloseReason));
                            return;
                        }

                        ////Session can be moved to a different client in case of - Resume in a Different device
                        if (CloseReason.Equals(ProtocolDefinitions.CMD_SWITCHED_TO_OTHER_CLIENT))
                        {
                            // Clearing this flag keeps the session-summary screen from being
                            // shown, and the temporarily-lost-connection view is shown instead.
                            this.CanMoveToSessionSummary = false;
                            this.TemporarilyLostConnectionViewNavigationService.Navigate();
                            return;
                        }
                    }

                    // Stop lines with no recognised close reason, or with too few tokens, end
                    // here.
                    this.HandleATTStopProtocol();
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SHARING_STATUS) && int.TryParse(RemainingProtocolToBeProcessed, out int Status))
                {
                    // The status is applied first. The branches below read the resulting
                    // SharingStatus, not the raw integer.
                    this.AgentDetails.UpdateSharingStatus(Status);
                    if (this.AgentDetails.SharingStatus == Models.AgentDetails.SharingStatus.SharingAccepted)
                    {
                        // On acceptance the auto-logon public key request is made here, before the
                        // UI-thread work is queued.
                        this.SessionDetails.RequestAutoLogonPublicKey();

                        DelegateThread.PerformAsUIThread(() => this.HandleSharingStatusAcceptedOrATTShareStart());
                    }
                    else if (this.AgentDetails.SharingStatus == Models.AgentDetails.SharingStatus.SharingDenied)
                    {
                        DelegateThread.PerformAsUIThread(() => this.HandleSharingStatusDeclined());
                    }
                    else if (this.AgentDetails.SharingStatus == Models.AgentDetails.SharingStatus.WaitingForConfirmation)
                    {
                        DelegateThread.PerformAsUIThread(() => this.HandleSharingStatusWaitingForConfirmation());
                    }
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.ATT_SHARE_START))
                {
                    // Uses the same handler as an accepted sharing status, but without the
                    // public-key request.
                    DelegateThread.PerformAsUIThread(() => this.HandleSharingStatusAcceptedOrATTShareStart());
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.ATT_SHARE_STOP))
                {
                    DelegateThread.PerformAsUIThread(() => this.HandleAgentPausedScreenSharing());
                }
                else if (Protocol.Contains(ProtocolDefinitions.INIT_INVALID) && !Protocol.StartsWith(ProtocolDefinitions.CMD_INVALID_PROTOCOL))
                {
                    this.WebSocketHandler.IsSessionActive = false;
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_CONN_LOST_REASON))
                {
                    // The reason is copied into a local before the delegate is queued, so the
                    // UI-thread handler gets the third token of this line.
                    string Reason = ProtocolTokens[2];
                    // The agent is marked down here, before the UI handler runs.
                    this.AgentDetails.IsAgentUp = false;
                    DelegateThread.PerformAsUIThread(() => this.HandleAgentConnectionDown(Reason));
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.ZP2_IDLE_TIMEOUT))
                {
                    // ProtocolTokens[3] is read when the delegate runs on the UI thread, not here.
                    DelegateThread.PerformAsUIThread(() => this.HandleZP2IdleTimeout(ProtocolTokens[3]));
                }
                else if (Protocol.Equals(ProtocolDefinitions.FWD_ERROR_IMG_ACCESS_DENIED))
                {
                    DelegateThread.PerformAsUIThread(() => this.HandleImageAccessDenied());
                }
                else if (Protocol.Equals(ProtocolDefinitions.FWD_ERROR_IMG_ACCESS_DENIED_ON_RDP))
                {
                    // The notification text comes from the application resources under
                    // Notify.ImageAccessDeniedOnRDP. This call is not wrapped in PerformAsUIThread
                    // like its neighbours.
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["Notify.ImageAccessDeniedOnRDP"].ToString());
                }
                else if (Protocol.Equals(ProtocolDefinitions.FWD_REBOOT_STATUS_INITIATED))
                {
                    DelegateThread.PerformAsUIThread(() => this.HandleRebootInitiated());
                }
                else if (Protocol.Equals(ProtocolDefinitions.FWD_REBOOT_STATUS_RECONNECTED))
                {
                    DelegateThread.PerformAsUIThread(() => this.HandleRebootReconnected());
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_APPLICATION_SHARING))
                {
                    // The application-sharing handler gets the remainder argument rather than the
                    // full line.
                    DelegateThread.PerformAsUIThread(() => this.NotifyApplicationSharingStart(RemainingProtocolToBeProcessed));
                }
                else
                {
                    // Protocols with no matching branch are only logged.
                    CSharpUtils.Logger.Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n", "HandleProtocol");
                }
            }
            catch (Exception ex)
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Method called once the connection is back online.
        /// </summary>
        private async void NetworkUtils_BackOnline()
        {
            // Records when the outage ended, updates the network-available state, then awaits the
            // receive loop on the existing WebSocket client.
            this.PerformanceTracker.NetworkUnavailableEnd = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            this.NetworkChanged_NetworkAvailable();
            await this.WebSocketHandler.WebSocketMessageReceiver(this.WebSocketHandler.WebSocketClient);
        }

        /// <summary>
        /// Method called once the availability of network is changed.
        /// </summary>
        private void NetworkUtils_NetworkChanged()
        {
            try
            {
                // On any network change the proxy settings are refreshed. A failure goes to the
                // crash handler.
                this.UpdateProxySettings();
            }
            catch (Exception ex)
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Method called once the connection is offline.
        /// </summary>
        private async void NetworkUtils_NetworkNotAvailable()
        {
            // Records when the outage started and updates the state before awaiting the system
            // proxy lookup.
            this.PerformanceTracker.NetworkUnavailableStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            this.NetworkChanged_NetworkNotAvailable();
            await ProxyDetector.GetSystemProxyAsync();
        }

        /// <summary>
        /// Method used to try the alternate connection based on getting new server details from API.
        /// </summary>
        private void WebSocketHandler_RetryWithAlternateGateway()
        {
            try
            {
                // The request body names the failed gateway and the retry count as strings, for
                // example "retries":"3", and marks the connection as not established for the
                // viewer role.
                string JsonString = JsonConvert.SerializeObject(new JObject
                                                                    {
                                                                        { "gateway_name", this.WebSocketHandler.GatewayName },
                                                                        { "connection_established", "false" },
                                                                        { "role", "viewer" },
                                                                        { "retries", string.Format("{0}", this.WebSocketHandler.TotalNumberOfRetries) }
                                                                    }, Formatting.None);

                // The request is synchronous and its status and body come back through out
                // parameters. -1 is treated below as no response at all.
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.AlternateGateway, null, JsonString, ContentType.Json, HttpMethodType.Post, out int StatusCode, out string Response);

                if (StatusCode == 200)
                {
                    // The response must hold representation.connect_to and representation.retry. A
                    // missing retry value cannot convert to bool, which throws into the catch.
                    dynamic Json = JsonConvert.DeserializeObject(Response);
                    string ConnectTo = Json.representation.connect_to;
                    bool CanRetry = Json.representation.retry;

                    // A non-empty connect_to becomes the new gateway and a reconnect to it starts.
                    if (!string.IsNullOrEmpty(ConnectTo))
                    {
                        this.SessionDetails.GatewayServer = ConnectTo;
                        FeatureDetailsHelper.RemoteAudioDetails.NetworkChanged();
                        this.WebSocketHandler.RetryConnection(ConnectTo, 1000);
                    }
                    else if (CanRetry)
                    {
                        // With no target but retry allowed, this thread blocks for a second and
                        // the method calls itself, so each pass adds one more request and one more
                        // stack frame.
                        System.Threading.Thread.Sleep(1000);
                        this.WebSocketHandler_RetryWithAlternateGateway();
                    }
                    else
                    {
                        // PopulateReason needs Navigate to have made CurrentViewModel a
                        // ServerNotReachableViewModel. Otherwise the as-cast gives null and the
                        // call throws into the catch.
                        this.ServerNotReachableViewNavigationService?.Navigate();
                        (this.CurrentViewModel as ServerNotReachableViewModel).PopulateReason(ServerNotReachableReason.GatewayLimitReached);
                    }
                }
                else if (StatusCode == 400)
                {
                    // A 400 always shows the limit-reached reason. The marker text only decides
                    // whether it is logged.
                    if (Response.Contains(ProtocolDefinitions.URL_FIXED_THROTTLES_LIMIT_EXCEEDED))
                    {
                        CSharpUtils.Logger.Logger.Instance?.Error("Get alternate gateway limit reached");
                    }

                    this.ServerNotReachableViewNavigationService?.Navigate();
                    (this.CurrentViewModel as ServerNotReachableViewModel).PopulateReason(ServerNotReachableReason.GatewayLimitReached);
                }
                else if (StatusCode == -1)
                {
                    // -1 is reported as network unavailable. Status codes other than 200, 400 and
                    // -1 cause no action.
                    CSharpUtils.Logger.Logger.Instance?.Error("Get alternate gateway api failed");
                    this.ServerNotReachableViewNavigationService?.Navigate();
                    (this.CurrentViewModel as ServerNotReachableViewModel).PopulateReason(ServerNotReachableReason.NewtworkNotAvailable);
                }
            }
            catch (Exception ex)
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Method used to send the init protocol request to gateway.
        /// </summary>
        /// <param name="InitSessionJsonString">Init session Json string.</param>
        private void SendInitSessionProtocol(in string InitSessionJsonString)
        {
            // The builder is declared outside the try so the send below still runs after a
            // failure, with whatever text was built, possibly empty.
            var ProtocolBuilder = new StringBuilder(string.Empty);
            try
            {
                JObject JsonObject = JObject.Parse(InitSessionJsonString);

                ProtocolBuilder.Clear();
                // The header gives the property count. For {"KEY":"abc","OS_TYPE":"WINDOWS"} the
                // block is "<CMD_INIT_SESSION> 2\nKEY abc\nOS_TYPE WINDOWS\n".
                ProtocolBuilder.Append(string.Format("{0} {1}\n", ProtocolDefinitions.CMD_INIT_SESSION, JsonObject.Properties().Count()));

                foreach (JProperty Property in JsonObject.Properties())
                {
                    // String values are written without JSON quotes, since a string JValue formats
                    // as its raw text.
                    ProtocolBuilder.Append(string.Format("{0} {1}\n", Property.Name, Property.Value));
                }
            }
            catch (Exception ex)
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

            CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler.SendProtocolToGateway(ProtocolBuilder.ToString());
        }

        /// <summary>
        /// Forms the websocket init protocol.
        /// </summary>
        private void FormWebSocketInitProtocol()
        {
            try
            {
                string Features = string.Empty;
                // CL_VERSION is 4 by default and 5 when the rendering engine uses an AMD GPU.
                int ClVersion = 4;

                if (RenderingEngineProcessHelper.IsAmdGpuUsed)
                {
                    ClVersion = 5;
                }

                // Holds 18 pairs, so the INIT header carries a count of 18. Features is empty,
                // which makes CP_FEATURES_SUPPORTED the literal "[]".
                var InitProtocolKeyValue = new Dictionary<string, string>
                                               {
                                                   { "SERVICE", this.SessionDetails.Group },
                                                   { "KEY", this.SessionDetails.SessionID },
                                                   { "CLIENT_ID", this.SessionDetails.ClientID },
                                                   { "DISPLAY_NAME", this.SessionDetails.TechnicianEmail },
                                                   { "HOST", "--" },
                                                   { "SESSION_TYPE", "SPEED" },
                                                   { "PRESENTER", "FALSE" },
                                                   { "TECHNOLOGY_USED", "ACTIVEX" },
                                                   { "EMAIL", this.SessionDetails.TechnicianEmail },
                                                   { "OS_TYPE", "WINDOWS" },
                                                   { "CL_VERSION", string.Format("{0}", ClVersion) },
                                                   { "AUTHTOKEN", this.SessionDetails.ClientToken },
                                                   { "AUTH_TYPE", "0" },
                                                   { "GROUP", this.SessionDetails.Group },
                                                   { "CLIENT_BUILD_VERSION", "1030" },
                                                   { "PARTICIPANT_ROLE", "0" },
                                                   { "CP_TECH_SCREEN_NAME", this.SessionDetails.TechnicianEmail },
                                                   { "CP_FEATURES_SUPPORTED", "[" + Features + "]" }
                                               };

                // The map goes through JSON so SendInitSessionProtocol can list it as one "NAME
                // value" line per property.
                string JSONInitProtocolString = JObject.FromObject(InitProtocolKeyValue).ToString();
                this.SendInitSessionProtocol(in JSONInitProtocolString);
            }
            catch (Exception ex)
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Method called when connection to websocket connected.
        /// Sends INIT protocol to server with required details.
        /// </summary>
        private async void WebSocketHandler_WebSocketConnected()
        {
            // Both device queries start when this list is built, before the try, so they run while
            // the INIT protocol is formed and sent.
            var TaskList = new List<Task<string>>
                               {
                                   FeatureDetailsHelper.RemoteAudioDetails.GetVCDevicesAsync(),
                                   FeatureDetailsHelper.RemoteAudioDetails.GetSystemDevicesAsync()
                               };

            try
            {
                // Steps run in a set order: record the connect time, send INIT, tell remote audio
                // of the network change, and request the auth challenge.
                this.PerformanceTracker.NetworkConnectionEstablishedTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                this.FormWebSocketInitProtocol();
                FeatureDetailsHelper.RemoteAudioDetails.NetworkChanged();
                this.SessionDetails.RequestAuthChallenge();
                // ContinueWhenAll runs once both device tasks finish, whether they succeed or
                // fail. The remote-control init is then formed twice, once for the log and once to
                // hand to ProtocolHandler.
                await Task.Factory.ContinueWhenAll(TaskList.ToArray(), Tasks =>
                {
                    CSharpUtils.Logger.Logger.Instance?.Info(this.SessionDetails.FormRemoteControlInitProtocol(), "WebSocketConnected");
                    ProtocolHandler.HandleProtocol(this.SessionDetails.FormRemoteControlInitProtocol());
                });
            }
            catch (Exception ex)
            {
                // The failure path still waits for both device tasks and hands over the
                // remote-control init before reporting the exception. So it is sent even when an
                // earlier step throws.
                await Task.Factory.ContinueWhenAll(TaskList.ToArray(), Tasks =>
                {
                    CSharpUtils.Logger.Logger.Instance?.Info(this.SessionDetails.FormRemoteControlInitProtocol(), "WebSocketConnected");
                    ProtocolHandler.HandleProtocol(this.SessionDetails.FormRemoteControlInitProtocol());
                });

                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
