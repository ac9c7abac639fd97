/*
 * Reads the server's session configuration JSON into SessionDetails, controls the
 * session-recording timer's paused, running and stopped states, and responds to protocol,
 * process-relaunch and network events. Each parser looks for its own top-level key and returns
 * without changes if that key is absent. Every handler catches its exceptions and sends them to
 * the crash handler, so nothing escapes the async void methods. Binary frames are routed to the
 * image, clipboard or file transfer handler by a token in their first line. Losing the network
 * shows the lost-connection view and pauses remote audio; regaining it retries the gateway and
 * resumes audio.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.WebSocketUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using QuaneVik.Dialogs;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services;
using Logger = CSharpUtils.Logger;

namespace QuaneVik.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IProtocolConsumer
    {
        #region Private methods
        /// <summary>
        /// Parses session details from protocol handlers
        /// </summary>
        /// <param name="Representation"></param>
        private void ParseSessionDetails(JObject Representation)
        {
            // A missing Representation, a non-object "session_details" or a failed conversion goes
            // to the crash handler, and the method returns without rethrowing.
            try
            {
                // If the section is absent, SessionDetails keeps whatever values it already holds.
                if (!Representation.ContainsKey("session_details"))
                {
                    return;
                }

                JObject SessionDetails = Representation["session_details"].ToObject<JObject>();
                // This is read before the type check, so KeyValidTill is updated even when "type"
                // is missing; a missing key gives "0".
                this.SessionDetails.KeyValidTill = JsonUtils.ReadJsonStringValue(SessionDetails, "key_valid_till", "0");

                string Type = JsonUtils.ReadJsonStringValue(SessionDetails, "type", string.Empty);
                // Without a type, the demo flag, the URS flag and the title keep their earlier
                // values.
                if (string.IsNullOrEmpty(Type))
                {
                    Logger.Logger.Instance?.Error($"No type in session configuration response", $"{nameof(ParseSessionDetails)}");
                    return;
                }

                // Both comparisons are exact and case-sensitive. Any other type, for example "dm",
                // sets both flags false and produces the Remote Support title.
                this.SessionDetails.IsDemoOptionEnabled = Type.Equals("DM");
                this.SessionDetails.IsSessionURS = Type.Equals("UNATTENDED_ACCESS");        /* CC evaluates this based on authentication type, this is sent for UI purpose only */

                // For unattended access, the KeyValidTill value read above is overwritten with
                // "0".
                if (this.SessionDetails.IsSessionURS)
                {
                    /* Extreme sessions dont have key valid till  */
                    this.SessionDetails.KeyValidTill = "0";
                    // The title embeds the SessionID that SessionDetails holds when this method
                    // runs. SessionID is not read from this JSON.
                    this.SessionDetails.SessionTitle = $"On Demand Remote Access #{this.SessionDetails.SessionID}";
                } 
                else
                {
                    this.SessionDetails.SessionTitle = $"On Demand Remote Support #{this.SessionDetails.SessionID}";
                }
            } 
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// Parses gateway details from protocol handlers
        /// </summary>
        /// <param name="Representation"></param>
        private void ParseGatewayDetails(JObject Representation)
        {
            try
            {
                if (!Representation.ContainsKey("gateway_details"))
                {
                    return;
                }

                JObject GatewayDetails = Representation["gateway_details"].ToObject<JObject>();
                // A missing field is stored as an empty string and overwrites any earlier value.
                SessionDetails.WebSocketPath = JsonUtils.ReadJsonStringValue(GatewayDetails, "web_socket_path", string.Empty);
                SessionDetails.Group = JsonUtils.ReadJsonStringValue(GatewayDetails, "group", string.Empty);

                // The callback runs only if "gateway_servers" exists. Otherwise GatewayServer and
                // AlternateGatewayServer keep their previous values.
                ParseAndAssignGateways(GatewayDetails, "gateway_servers", (Primary, Secondary) =>
                {
                    Logger.Logger.Instance?.Info($"PrimaryGW: {Primary} ALternateGW: {Secondary}", $"{nameof(ParseGatewayDetails)}");
                    this.SessionDetails.GatewayServer = Primary;
                    this.SessionDetails.AlternateGatewayServer = Secondary;
                });

                // The same rule applies to file transfer gateways. The two lists are independent,
                // so one can be updated while the other is not.
                ParseAndAssignGateways(GatewayDetails, "file_transfer_gateways", (Primary, Secondary) =>
                {
                    this.SessionDetails.FileTransferGateway = Primary;
                    this.SessionDetails.AlternateFileTransferGateway = Secondary;
                });
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// Looks up Key, converts its value to a JArray, takes the first two entries through
        /// FetchGateways and passes them to the callback. A missing key skips the callback. A value
        /// that is not an array throws in ToObject and goes to the crash handler, which also skips
        /// the callback.
        /// </summary>
        private void ParseAndAssignGateways(JObject GatewayDetails, string Key, Action<string, string> AssignGateways)
        {
            try
            {
                if (!GatewayDetails.ContainsKey(Key))
                {
                    return;
                }

                FetchGateways(GatewayDetails[Key].ToObject<JArray>(), out string Primary, out string Secondary);
                AssignGateways(Primary, Secondary);
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// Example: ["gw1","gw2","gw3"] gives Primary "gw1" and Secondary "gw2", and the third
        /// entry is ignored. ["gw1"] leaves Secondary empty, and [] leaves both empty.
        /// </summary>
        private void FetchGateways(JArray Gateways, out string PrimaryGateway, out string SecondaryGateway)
        {
            // Both outputs are assigned before the try block, so they are always set even when a
            // conversion throws. If entry 1 fails to convert, Primary keeps entry 0 and Secondary
            // stays empty.
            PrimaryGateway = SecondaryGateway = string.Empty;
            try
            {
                if (Gateways.Count > 0)
                {
                    PrimaryGateway = Gateways[0].ToObject<string>();
                }

                if (Gateways.Count > 1)
                {
                    SecondaryGateway = Gateways[1].ToObject<string>();
                }
            }
            catch(Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// Parses client details from protocol handlers
        /// </summary>
        /// <param name="Representation"></param>
        private void ParseClientDetails(JObject Representation)
        {
            try
            {
                if (!Representation.ContainsKey("client_details"))
                {
                    return;
                }

                // A missing client_id or client_token is stored as an empty string.
                JObject ClientDetails = Representation["client_details"].ToObject<JObject>();
                SessionDetails.ClientID = JsonUtils.ReadJsonStringValue(ClientDetails, "client_id", string.Empty);
                SessionDetails.ClientToken = JsonUtils.ReadJsonStringValue(ClientDetails, "client_token", string.Empty);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// IsRecordingPaused has three states. Stop sets it to null, Resume sets it to false, and
        /// this method sets it to true. This method only sets the flag and the tooltip; it does not
        /// stop the timer itself.
        /// </summary>
        private void PauseSessionRecordingTimer()
        {
            try
            {
                // When the flag is null, no recording is active and the call is ignored.
                if(FeatureDetailsHelper.SessionRecordingDetails.IsRecordingPaused.HasValue)
                {
                    FeatureDetailsHelper.SessionRecordingDetails.IsRecordingPaused = true;
                    // The tooltip shows the device details resource followed by the paused
                    // resource, separated by a bar.
                    RemoteSystemDetailsTooltip = $"{Application.Current.Resources["DeviceDetails"]}  |  {Application.Current.Resources["SessionRecording.IsPaused"]}";
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// The timer is started only when the flag is null. Resuming from a paused state only
        /// clears the flag. The null check must come before the flag is set to false, or the timer
        /// would never start.
        /// </summary>
        private void ResumeSessionRecordingTimer()
        {
            try
            {
                if(FeatureDetailsHelper.SessionRecordingDetails.IsRecordingPaused is null)
                {
                    SessionRecordingTimer.Start();
                }
                FeatureDetailsHelper.SessionRecordingDetails.IsRecordingPaused = false;
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// Setting the flag back to null means the next Resume starts the timer again.
        /// </summary>
        private void StopSessionRecordingTimer()
        {
            try
            {
                SessionRecordingTimer.Stop();
                FeatureDetailsHelper.SessionRecordingDetails.IsRecordingPaused = null;
                // The tooltip goes back to plain device details, removing the paused suffix.
                RemoteSystemDetailsTooltip = Application.Current.Resources["DeviceDetails"].ToString();
                // Both handlers are unsubscribed here. A restarted timer raises no handled ticks
                // unless they are subscribed again.
                SessionRecordingTimer.Tick -= SessionRecordingTimer_Tick;
                FeatureDetailsHelper.SessionRecordingDetails.UpdatedSessionProperties -= SessionRecordingDetails_UpdatedSessionProperties;
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// On user frame event, reports monitoring data
        /// </summary>
        /// <param name="JSON">Server response</param>
        private async void ProtocolHandler_HandleUserFramesProtocol(JObject JSON)
        {
            // The monitoring report runs on a separate task that is never awaited, so this handler
            // returns at once. Exceptions from the report are not caught here.
            var t = new Task(() => PerformanceTracker.ReportMonitoring());
            t.Start();
        }

        private async void ProtocolHandler_HandleMonitoringStatusProtocol(JObject JSON)
        {
            try
            {
                // Task.Delay(0) is already complete, so the rest of the method runs synchronously
                // on the caller.
                await Task.Delay(0);
                // The message is framed with the feature tracking table name. A dedicated thread
                // posts it, so the API call does not block this handler.
                var Message = FrameMonitoringProtocol(FeatureTrackingTableName, JSON);
                new Thread(() => HitMonitoringAPI(Message)).Start();
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
        private async void ProtocolHandler_HandlePerfMonitoringStatusProtocol(JObject JSON)
        {
            try
            {
                await Task.Delay(0);
                // Same as the handler above, except it uses the performance tracking table name.
                var Message = FrameMonitoringProtocol(PerformanceTrackingTableName, JSON);
                new Thread(() => HitMonitoringAPI(Message)).Start();
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
        #endregion

        /// <summary>
        /// Reacts only to the rendering engine process and ignores all other names. The extension
        /// is stripped before an exact comparison, so "Engine.exe" matches the name "Engine".
        /// </summary>
        private async void CrashHandlerUtil_RelaunchAckRequested(int ProcessID, string ProcessName)
        {
            await Task.Delay(0);
            try
            {
                /* RenderingEngineEXEName includes .exe */
                if (Path.GetFileNameWithoutExtension(RenderingEngineProcessHelper.RenderingEngineEXEName).Equals(ProcessName))
                {
                    // The rendering engine monitoring report is sent before listeners hear about
                    // the crash.
                    PerformanceTracker.ReportREMonitoring();

                    /* Notify restart of streaming service to do it's initialisation */
                    RenderingEngineCrashed?.Invoke(ProcessID);
                }

            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// IsRERelaunched is set before the new process handle is awaited. The launch time, in Unix
        /// milliseconds, is recorded only after the handle is received, and then the relaunch
        /// handling runs.
        /// </summary>
        private async void CrashHandlerUtil_ProcessRelaunched(int ProcessID, string ProcessName)
        {
            try
            {
                /* RenderingEngineEXEName includes .exe */
                if (Path.GetFileNameWithoutExtension(RenderingEngineProcessHelper.RenderingEngineEXEName).Equals(ProcessName))
                {
                    IsRERelaunched = true;
                    await RenderingEngineProcessHelper.UpdateProcessAndReceiveMainHandle(ProcessID);
                    PerformanceTracker.RenderingEngineLaunchTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    HandleRenderingEngineRelaunched();
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// On image received, navigate to streamer view
        /// </summary>
        /// <param name="ZBProtocol">ZB protocol</param>
        private async void ProtocolHandler_HandleBinaryProtocol(List<byte> ZBProtocol)
        {
            try
            {
                // Scans for the first newline. Only the bytes before it are decoded as ASCII as
                // the header, and the newline is excluded. A frame with no newline is neither
                // dispatched nor logged.
                for (int HeaderEndIndex = 0; HeaderEndIndex < ZBProtocol.Count; ++HeaderEndIndex)
                {
                    if (ZBProtocol[HeaderEndIndex] == '\n')
                    {
                        var FirstLineData = Encoding.ASCII.GetString(ZBProtocol.GetRange(0, HeaderEndIndex).ToArray());
                        // The header is split on single spaces, and the third token (index 2)
                        // selects the handler. With fewer than three tokens the index throws and
                        // the crash handler catches it.
                        var SplitHeader = FirstLineData.Split(' ');

                        if(SplitHeader[2].Equals(ProtocolDefinitions.ZB_STREAMING))
                        {
                            // After image access was denied, the first streaming frame clears the
                            // flag and navigates back to the streamer view before the frame is
                            // passed on.
                            if (IsImageAccessDenied)
                            {
                                IsImageAccessDenied = false;
                                await StreamerViewNavigationService?.Navigate();
                            }

                            /* Process ZB data */
                            HandleImageZB?.Invoke(ZBProtocol);
                        }
                        else if(SplitHeader[2].Equals(ProtocolDefinitions.ZB_CLIPBOARD))
                        {
                            /* Process clipboard zb data */
                            HandleClipboardZB?.Invoke(ZBProtocol);
                        }
                        else if (SplitHeader[2].Equals(ProtocolDefinitions.ZB_FT))
                        {
                            /* Process file transfer zb data */
                            HandleFileZB?.Invoke(ZBProtocol);
                        }
                        else
                        {
                            // Unknown types are only logged, and the frame is dropped.
                            Logger.Logger.Instance?.Error($"Unhandled ZB header {FirstLineData}", $"{nameof(ProtocolHandler_HandleBinaryProtocol)}");
                        }
                        // The loop stops at the first newline, so newline bytes inside the payload
                        // are never read as headers.
                        break;
                    }
                }

                await Task.Delay(0);
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// Navigates to the streamer view if needed and passes on the remaining textual protocol
        /// </summary>
        /// <param name="RemainingProtocolToBeProcessed"></param>
        private async void ProtocolHandler_HandleRemainingTextualProtocol(string RemainingProtocolToBeProcessed)
        {
            try
            {
                // Navigation finishes before HandleTextProtocol is raised, so the streamer view is
                // current when the text is handled.
                if (CurrentViewModel.GetType() != typeof(StreamerViewModel))
                {
                    await StreamerViewNavigationService?.Navigate();
                }
                HandleTextProtocol?.Invoke(RemainingProtocolToBeProcessed);
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// Initializes gateway connection
        /// </summary>
        private async void NetworkChanged_NetworkAvailable()
        {
            try
            {
                await Task.Delay(0);
                // The flag is set before any other step in this handler.
                WebSocketHandler.IsNetworkAvailable = true;

                /* Rest of the data is immaterial */
                if (FeatureDetailsHelper.SessionRecordingDetails.RecordingType == Models.FeatureDetails.RecordingType.OnDemand)
                {
                    FeatureDetailsHelper.SessionRecordingDetails.UpdateSessionPropsFromServer();
                }

                // The proxy settings are refreshed before the connection is retried. The retry
                // always uses the primary gateway server.
                if (WebSocketHandler.IsConnectionDown == false)
                {
                    UpdateProxySettings();
                    WebSocketHandler.RetryConnection(SessionDetails.GatewayServer);
                }

                /* Resume client audio */
                if (FeatureDetailsHelper.RemoteAudioDetails.IsRemoteAudioActive)
                {
                    FeatureDetailsHelper.RemoteAudioDetails.SendResumeToAudioClient();
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        private async void NetworkChanged_NetworkNotAvailable()
        {
            try
            {
                WebSocketHandler.IsNetworkAvailable = false;
                // Navigation is skipped when the lost-connection view is already current, so
                // repeated loss events do not navigate again.
                if (CurrentViewModel?.GetType() != typeof(TemporarilyLostConnectionViewModel))
                {
                    await TemporarilyLostConnectionViewNavigationService.Navigate();
                }

                /* Populate the UI to reflect reason for disconnect */
                ((CurrentViewModel as TemporarilyLostConnectionViewModel)).PopulateReason(LostConnectionReason.ConnectionLostOnTechnicianSide);

                /* Pause client audio */
                if (FeatureDetailsHelper.RemoteAudioDetails.IsRemoteAudioActive)
                {
                    FeatureDetailsHelper.RemoteAudioDetails.SendPauseToAudioClient();
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// Starts the protocol handler and sends the web socket initialisation protocol
        /// </summary>
        private async void MainViewModel_GatewayAndSessionDetailsReceived()
        {
            try
            {
                /* RE start will send frame data already, this event is common to both use cases */
                await Task.Delay(0);
                // The protocol handler is started before the initialisation protocol is formed and
                // sent.
                ProtocolHandler.StartProtocolHandler();

                /* Send Frame initialisation protocol */
                FormWebSocketInitProtocol();
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
    }
}
