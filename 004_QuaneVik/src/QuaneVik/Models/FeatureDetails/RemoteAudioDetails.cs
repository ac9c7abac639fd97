/*
 * Runs a companion audio client process for a remote session. It launches a signed executable from
 * the application folder, opens a named-pipe IPC server to it, and sends an INIT command with
 * session and proxy settings once the write pipe connects. It then drives pause, resume, stop and
 * network-change commands, and tells the gateway about enable and disable through a protocol line.
 * JSON replies on the pipe update IsRemoteAudioActive and can chain into enabling or disabling
 * audio. AudioClientProcessID is the shared state behind most decisions: zero means no client is
 * running, and an exit during active audio triggers up to three relaunches.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.IPCDllUtils;
using CSharpUtils.Logger;
using CSharpUtils.SignatureUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.NativeMethods;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Implements IProtocolConsumer so the ProtocolHandler can route the registered protocol to
    /// HandleProtocol, and derives from ViewModelBase so the two bindable flags notify the UI.
    /// </summary>
    public class RemoteAudioDetails : ViewModelBase, IProtocolConsumer
    {
        /// <summary>
        /// Follows the agent's isRemoteAudioSupported flag through
        /// AgentDetails_AgentDetailsUpdated; a change is raised only when the value actually
        /// differs.
        /// </summary>
        private bool _CanIShowThisFeature;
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

        /// <summary>
        /// Set true only by the AC_RESUMED or AC_PAUSE_FAILED acknowledgements. Its value when the
        /// process exits decides whether AudioClientProcess_Exited relaunches the client.
        /// </summary>
        private bool _IsRemoteAudioActive;
        public bool IsRemoteAudioActive
        {
            get => _IsRemoteAudioActive;
            set
            {
                if (_IsRemoteAudioActive != value)
                {
                    _IsRemoteAudioActive = value;
                    OnPropertyChanged(nameof(IsRemoteAudioActive));
                }
            }
        }

        private AgentDetails.AgentDetails AgentDetails { get; }

        private SessionDetails.SessionDetails SessionDetails { get; }

        private ProxyDetector ProxyDetector { get; }

        private ProtocolHandler ProtocolHandler { get; }

        private IProcessService ProcessService { get; }

        /// <summary>
        /// Null until the first launch, and replaced by a new server each time
        /// LaunchRemoteAudioProcess starts a client.
        /// </summary>
        private IPCDllServerUtil IPCDllServerUtil { get; set; }

        /// <summary>
        /// Counts automatic relaunches after unexpected exits. EnableRemoteAudio resets it to 0,
        /// and a relaunch is allowed while it is below 3.
        /// </summary>
        private int NumberOfTimesRemoteAudioLaunched { get; set; }
        private string AudioClientEXEName { get; } = "ZAAudioClient.exe";
        /// <summary>
        /// Includes this process's id, so separate viewer instances get distinct pipe names; for
        /// example, process id 4120 yields a name ending in "_4120".
        /// </summary>
        private string AudioClientPipeName { get; } = $"ZAudioClientPipe_{Process.GetCurrentProcess().Id}";

        /// <summary>
        /// Zero means no client is running. It is set after a successful start and cleared only in
        /// AudioClientProcess_Exited, not when STOP is sent.
        /// </summary>
        private int AudioClientProcessID { get; set; }

        private Process AudioClientProcess { get; set; }

        /// <summary>
        /// Command names placed in outgoing messages and the acknowledgement texts the client
        /// returns for them; the receive handler matches acknowledgements by the same text.
        /// </summary>
        private const string AC_INIT_COMMAND = "INIT";
        private const string AC_INIT_SUCCESS = "AC_SUCCESSFULLY_INITED";
        private const string AC_INIT_FAILED = "AC_INIT_FAILED";

        private const string AC_PAUSE_COMMAND = "PAUSE";
        private const string AC_PAUSE_SUCCESS = "AC_PAUSED";
        private const string AC_PAUSE_FAILED = "AC_PAUSE_FAILED";

        private const string AC_RESUME_COMMAND = "RESUME";
        private const string AC_RESUME_SUCCESS = "AC_RESUMED";
        private const string AC_RESUME_FAILED = "AC_RESUME_FAILED";

        private const string AC_STOP_COMMAND = "STOP";
        private const string AC_STOP_SUCCESS = "AC_STOPPED";
        private const string AC_STOP_FAILED = "AC_STOPP_FAILED";

        private const string AC_NETWORK_CHANGE_COMMAND = "NETWORK_CHANGE";
        private const string AC_NETWORK_CHANGE_SUCCESS = "AC_NW_RECONNECTED_SUCCESS";
        private const string AC_NETWORK_CHANGE_FAILED = "AC_NW_RECONNECTED_FAILED";

        private const string AC_BITRATE_CONFIG_CHANGE_COMMAND = "BITRATE_CONFIG_CHANGE";

        private const string ERROR_MSG_COMMAND = "ERROR_MSG";
        private const string ERROR_MSG_ACK = "AC_ERROR_MSG_SENT";

        private const string RESTART_COMMAND = "RESTART";
        private const string RESTART_ACK = "AC_ERROR_MSG_SENT";

        /// <summary>
        /// Every exception is handed to the crash handler, so construction never throws. A failure
        /// part-way leaves the later properties unassigned.
        /// </summary>
        public RemoteAudioDetails(SessionDetails.SessionDetails SessionDetails, ProxyDetector ProxyDetector, AgentDetails.AgentDetails AgentDetails, ProtocolHandler ProtocolHandler, IProcessService ProcessService)
        {
            try
            {
                CanIShowThisFeature = false;
                IsRemoteAudioActive = false;
                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;
                this.SessionDetails = SessionDetails;
                this.ProxyDetector = ProxyDetector;
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
                // A null process service falls back to the shared ProcessService.Instance.
                this.ProcessService = (ProcessService == null ? QuaneVik.Services.ProcessService.Instance : ProcessService);
                Logger.Instance?.Debug("Remote audio details initialized successfully");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Only the capture-not-supported protocol is registered, so that is the only protocol
        /// HandleProtocol acts on; anything else it just logs.
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_REMOTE_AUDIO_CLIENT_CAPTURE_NOT_SUPPORTED, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Clears the active flag before sending STOP, so that when the client exits,
        /// AudioClientProcess_Exited sees the flag false and does not relaunch it. Without a
        /// running client (id 0), nothing is sent.
        /// </summary>
        public void StopAudioClientProcess()
        {
            try
            {
                IsRemoteAudioActive = false;
                if (AudioClientProcessID != 0)
                {
                    // STOP carries no payload (empty string, length 0) and asks for an
                    // acknowledgement; AC_STOPPED clears the active flag again.
                    Message Message = new Message("", 0, IPCMessageType.COMMAND, IPCCommandCategory.ZA_AUDIO, AC_STOP_COMMAND, ack: true, AudioClientProcessID);
                    IPCDllServerUtil.SendMessage(Message);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// The prefix match lets a protocol line with trailing arguments still be recognised. The
        /// user is notified of the failure, and the client is then stopped because the remote side
        /// cannot capture audio.
        /// </summary>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_REMOTE_AUDIO_CLIENT_CAPTURE_NOT_SUPPORTED))
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["Notify.UnableToCaptureAudioInClientMachine"].ToString());
                    StopAudioClientProcess();
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Sends PAUSE without checking the process id; DisableRemoteAudio performs that check. The
        /// AC_PAUSED acknowledgement clears the active flag, and AC_PAUSE_FAILED sets it back to
        /// true.
        /// </summary>
        public void SendPauseToAudioClient()
        {
            try
            {
                Message Message = new Message("", 0, IPCMessageType.COMMAND, IPCCommandCategory.ZA_AUDIO, AC_PAUSE_COMMAND, ack: true, AudioClientProcessID);
                IPCDllServerUtil.SendMessage(Message);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Pauses the local client and tells the gateway with a space-separated line: the ZP5
        /// command, the agent client id, the session client id, then the disable flag. The active
        /// flag is left for the PAUSE acknowledgement to update.
        /// </summary>
        public void DisableRemoteAudio()
        {
            try
            {
                if (AudioClientProcessID != 0)
                {
                    SendPauseToAudioClient();
                    ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.CMD_ZP5 + " " + AgentDetails.AgentClientID + " " + SessionDetails.ClientID + " " + ProtocolDefinitions.ZP5_REMOTE_AUDIO_DISABLE);
                }
                else
                {
                    Logger.Instance?.Info("AudioClientProcessID is 0. Unable to perform disable audio client");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Sends RESUME without checking the process id; callers are expected to check it. The
        /// acknowledgement, not this call, sets IsRemoteAudioActive.
        /// </summary>
        public void SendResumeToAudioClient()
        {
            try
            {
                Message Message = new Message("", 0, IPCMessageType.COMMAND, IPCCommandCategory.ZA_AUDIO, AC_RESUME_COMMAND, ack: true, AudioClientProcessID);
                IPCDllServerUtil.SendMessage(Message);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// With a client running, resumes it and tells the gateway audio is enabled. Otherwise it
        /// resets the relaunch counter and launches a new client. When that client acknowledges
        /// INIT, the receive handler calls this method again, which now finds a non-zero id and
        /// takes the resume branch.
        /// </summary>
        public void EnableRemoteAudio()
        {
            try
            {
                if (AudioClientProcessID != 0)
                {
                    SendResumeToAudioClient();
                    // Same gateway line as DisableRemoteAudio, but ending with the enable flag.
                    ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.CMD_ZP5 + " " + AgentDetails.AgentClientID + " " + SessionDetails.ClientID + " " + ProtocolDefinitions.ZP5_REMOTE_AUDIO_ENABLE);
                }
                else
                {
                    Logger.Instance?.Info("AudioClient process does not exist. Launching audio client");
                    NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["Notify.InitializingRemoteAudio"].ToString());
                    NumberOfTimesRemoteAudioLaunched = 0;
                    LaunchRemoteAudioProcess();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Starts the client only if the executable exists in the application base directory and
        /// passes SignatureUtils.IsSignatureMatch. Either failure is only logged and leaves
        /// AudioClientProcessID at 0, so callers see no client.
        /// </summary>
        private void LaunchRemoteAudioProcess()
        {
            try
            {
                // For example, session id "abc" and process id 4120 give "-k abc -pid 4120".
                string arguments = $"-k {SessionDetails.SessionID} -pid {ProcessService.GetCurrentProcessID()}";
                string text = AppDomain.CurrentDomain.BaseDirectory + AudioClientEXEName;
                if (!File.Exists(text))
                {
                    Logger.Instance?.Info(AudioClientEXEName + " or configuration does not exist at desired location.");
                }
                else if (!SignatureUtils.IsSignatureMatch(text))
                {
                    Logger.Instance?.Info("Signature check failed for " + AudioClientEXEName + ".");
                }
                else
                {
                    // Starts the executable directly rather than through the shell, and without a
                    // console window.
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(text)
                    {
                        Arguments = arguments,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    AudioClientProcess = ProcessService.Start(processStartInfo);
                    // A null result from ProcessService.Start means no client started; it is
                    // logged as an error and no pipe is opened.
                    if (AudioClientProcess != null)
                    {
                        AudioClientProcessID = AudioClientProcess.Id;
                        // Without EnableRaisingEvents, Process never raises Exited, and neither
                        // relaunching nor cleanup would happen.
                        AudioClientProcess.EnableRaisingEvents = true;
                        AudioClientProcess.Exited += AudioClientProcess_Exited;
                        CrashHandlerUtil.Instance?.InitiateChildProcessMonitoring(AudioClientProcessID);
                        // A fresh IPC server per launch, using the per-process pipe name and two
                        // 10000 arguments. The handlers are attached before ConnectToPipe so
                        // events raised during connection reach them.
                        IPCDllServerUtil = new IPCDllServerUtil(AudioClientPipeName, 10000, 10000);
                        IPCDllServerUtil.WritePipeConnected += IPCDllServerUtil_WritePipeConnected;
                        IPCDllServerUtil.HandleReceivedMessage += IPCDllServerUtil_HandleReceivedMessage;
                        IPCDllServerUtil.ConnectToPipe();
                    }
                    else
                    {
                        Logger.Instance?.Error(AudioClientEXEName + " couldn't be launched");
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Runs when a launched client exits. It resets the client state, closes the pipe and
        /// decides whether to relaunch.
        /// </summary>
        private void AudioClientProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                // Ignores an exit from an older process once a replacement is stored, as happens
                // after RESTART launches a new client before the old one has exited.
                if (AudioClientProcess != null && !ReferenceEquals(sender, AudioClientProcess))
                {
                    return;
                }
                AudioClientProcessID = 0;
                AudioClientProcess = null;
                IPCDllServerUtil.CloseConnection();
                // A relaunch happens only if audio was active, meaning the client died during use
                // rather than after StopAudioClientProcess cleared the flag. Trace: counter 0, 1
                // and 2 each relaunch and step to 1, 2 and 3; at 3 the user is notified instead.
                // The flag is cleared first, so the next exit counts only if the new client was
                // resumed again.
                if (IsRemoteAudioActive)
                {
                    IsRemoteAudioActive = false;
                    if (NumberOfTimesRemoteAudioLaunched < 3)
                    {
                        NumberOfTimesRemoteAudioLaunched++;
                        LaunchRemoteAudioProcess();
                    }
                    else
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["Notify.RemoteAudioKeepsFailing"].ToString());
                        Logger.Instance?.Error("Audio client crashed 3 times");
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Builds the NETWORK_CHANGE payload as compact JSON: the current gateway, fixed "0" flags
        /// and the five proxy keys. A direct connection sends port "-1" and empty strings.
        /// Credentials are included only for a protected proxy. On an exception it returns an empty
        /// string, which NetworkChanged sends as a zero-length payload.
        /// </summary>
        private string FormRemoteAudioNetworkChangeDetails()
        {
            try
            {
                JObject jObject = new JObject
                {
                    { "enableaudio", "0" },
                    { "gateway", SessionDetails.GatewayServer },
                    { "forcerestartnw", "0" }
                };
                if (ProxyDetector.ProxySettings.IsDirectConnection)
                {
                    jObject.Add("isproxyenabled", "0");
                    jObject.Add("proxyport", "-1");
                    jObject.Add("proxyhostname", "");
                    jObject.Add("proxypassword", "");
                    jObject.Add("proxyusername", "");
                }
                else
                {
                    jObject.Add("isproxyenabled", "1");
                    jObject.Add("proxyport", ProxyDetector.ProxySettings.PortNumber.ToString());
                    jObject.Add("proxyhostname", ProxyDetector.ProxySettings.Host);
                    if (ProxyDetector.ProxySettings.IsProxyProtected)
                    {
                        jObject.Add("proxypassword", ProxyDetector.ProxySettings.Password);
                        jObject.Add("proxyusername", ProxyDetector.ProxySettings.Username);
                    }
                    else
                    {
                        jObject.Add("proxypassword", "");
                        jObject.Add("proxyusername", "");
                    }
                }
                return jObject.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Sends the new network settings only when a client is running. Success leads to
        /// re-enabling if audio was active, and failure leads to disabling.
        /// </summary>
        public void NetworkChanged()
        {
            try
            {
                if (AudioClientProcessID != 0)
                {
                    string NetworkChangeDetails = FormRemoteAudioNetworkChangeDetails();
                    Message message = new Message(NetworkChangeDetails, NetworkChangeDetails.Length, IPCMessageType.COMMAND, IPCCommandCategory.ZA_AUDIO, AC_NETWORK_CHANGE_COMMAND, ack: true, AudioClientProcessID);
                    IPCDllServerUtil.SendMessage(message);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Builds the INIT payload with machine, OS, session, media and proxy settings as compact
        /// JSON. On an exception it returns an empty string, which
        /// IPCDllServerUtil_WritePipeConnected still sends.
        /// </summary>
        private string FormRemoteAudioConfDetails()
        {
            try
            {
                int OsMajorVersion = 0;
                Version version = new Version(0, 0, 0);
                QuaneVik.Services.NativeMethods.NativeMethods.OSVERSIONINFOEX OsVersionInfo = default(QuaneVik.Services.NativeMethods.NativeMethods.OSVERSIONINFOEX);
                // The structure's size field must be filled in before RtlGetVersion is called.
                OsVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(QuaneVik.Services.NativeMethods.NativeMethods.OSVERSIONINFOEX));
                // RtlGetVersion returns 0 on success. On failure the version stays 0.0.0 and the
                // major version stays 0, so "iswin10below" is sent as "1".
                if (QuaneVik.Services.NativeMethods.NativeMethods.RtlGetVersion(ref OsVersionInfo) == 0)
                {
                    version = new Version(OsVersionInfo.dwMajorVersion, OsVersionInfo.dwMinorVersion, OsVersionInfo.dwBuildNumber);
                    OsMajorVersion = version.Major;
                }
                // Ports come from parsing each host with a scheme: "host:8443" gives 8443, while a
                // host without a port gets the scheme default of 443 for both wss and https. The
                // media fields are fixed at one channel, 20 ms packet time, 48000 Hz and 64000
                // bit/s.
                JObject jObject = new JObject
                {
                    { "pcname", Environment.MachineName },
                    { "ostype", RuntimeInformation.OSDescription },
                    { "iswin10below", (OsMajorVersion < 10) ? "1" : "0" },
                    { "osversion", version.ToString() },
                    { "systemlanguage", CultureInfo.CurrentCulture.Name },
                    { "gatewayport", new Uri("wss://" + SessionDetails.GatewayServer).Port.ToString() },
                    { "apptype", "VIEWER" },
                    { "webservername", SessionDetails.WebServer },
                    { "webserverport", new Uri("https://" + SessionDetails.WebServer).Port.ToString() },
                    { "sessionTypeContext", SessionDetails.IsSessionURS ? "URS" : "RS" },
                    { "authkey", SessionDetails.ClientToken },
                    { "gateway", SessionDetails.GatewayServer },
                    { "altgateway", SessionDetails.AlternateGatewayServer },
                    { "clientid", SessionDetails.ClientID },
                    { "displayname", SessionDetails.TechnicianEmail },
                    { "servicename", "ASSIST" },
                    { "email", SessionDetails.TechnicianEmail },
                    { "groupname", SessionDetails.Group },
                    { "authtype", "0" },
                    { "protocolversion", "4.0" },
                    { "clientbuildversion", "1030" },
                    { "urskey", "" },
                    { "enableaudio", "0" },
                    { "forcerestartnw", "0" },
                    { "channelcount", "1" },
                    { "ptime", "20" },
                    { "samplerate", "48000" },
                    { "bitrate", "64000" },
                    { "websocketpath", SessionDetails.WebSocketPath }
                };
                // Same proxy block as in FormRemoteAudioNetworkChangeDetails, so both payloads
                // describe the proxy the same way.
                if (ProxyDetector.ProxySettings.IsDirectConnection)
                {
                    jObject.Add("isproxyenabled", "0");
                    jObject.Add("proxyport", "-1");
                    jObject.Add("proxyhostname", "");
                    jObject.Add("proxypassword", "");
                    jObject.Add("proxyusername", "");
                }
                else
                {
                    jObject.Add("isproxyenabled", "1");
                    jObject.Add("proxyport", ProxyDetector.ProxySettings.PortNumber.ToString());
                    jObject.Add("proxyhostname", ProxyDetector.ProxySettings.Host);
                    if (ProxyDetector.ProxySettings.IsProxyProtected)
                    {
                        jObject.Add("proxypassword", ProxyDetector.ProxySettings.Password);
                        jObject.Add("proxyusername", ProxyDetector.ProxySettings.Username);
                    }
                    else
                    {
                        jObject.Add("proxypassword", "");
                        jObject.Add("proxyusername", "");
                    }
                }
                return jObject.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Raised once the pipe to the client can be written. INIT is the first command sent, and
        /// its acknowledgement drives the first EnableRemoteAudio.
        /// </summary>
        private void IPCDllServerUtil_WritePipeConnected()
        {
            try
            {
                string ConfDetails = FormRemoteAudioConfDetails();
                Message Message = new Message(ConfDetails, ConfDetails.Length, IPCMessageType.COMMAND, IPCCommandCategory.ZA_AUDIO, AC_INIT_COMMAND, ack: true, AudioClientProcessID);
                IPCDllServerUtil.SendMessage(Message);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Expects JSON with "messageType", "messageContent" and a "cmd" object holding
        /// "commandCategory" and "commandVal". Missing fields fall back to DEFAULT or empty values.
        /// Text that is not valid JSON makes JObject.Parse throw, which goes to the crash handler.
        /// </summary>
        private void IPCDllServerUtil_HandleReceivedMessage(string MessageReceived)
        {
            try
            {
                JObject MessageJson = JObject.Parse(MessageReceived);
                string MessageContent = CSharpUtils.JsonUtils.JsonUtils.ReadJsonStringValue(MessageJson, "messageContent", string.Empty);
                IPCMessageType MessageType = (IPCMessageType)CSharpUtils.JsonUtils.JsonUtils.ReadJsonIntValue(MessageJson, "messageType", (int)IPCMessageType.DEFAULT);
                if (MessageType == IPCMessageType.COMMAND)
                {
                    JObject CommandJson = CSharpUtils.JsonUtils.JsonUtils.ReadJsonObjectValue(MessageJson, "cmd", new JObject());
                    IPCCommandCategory CommandCategory = (IPCCommandCategory)CSharpUtils.JsonUtils.JsonUtils.ReadJsonIntValue(CommandJson, "commandCategory", (int)IPCCommandCategory.DEFAULT);
                    string CommandValue = CSharpUtils.JsonUtils.JsonUtils.ReadJsonStringValue(CommandJson, "commandVal", string.Empty);
                    // Commands outside the audio category are logged and dropped without an
                    // acknowledgement.
                    if (CommandCategory != IPCCommandCategory.ZA_AUDIO)
                    {
                        Logger.Instance?.Error($"Unkonwn command category message received from audio client. IPCCommandCategory: {CommandCategory}");
                        return;
                    }
                    switch (CommandValue)
                    {
                        case "ERROR_MSG":
                            {
                                // Acknowledges the client's error message without requesting an
                                // acknowledgement back.
                                Message Message = new Message("AC_ERROR_MSG_SENT", "AC_ERROR_MSG_SENT".Length, IPCMessageType.ACK, IPCCommandCategory.ZA_AUDIO, "ERROR_MSG", ack: false, AudioClientProcessID);
                                IPCDllServerUtil.SendMessage(Message);
                                break;
                            }
                        case "RESTART":
                            {
                                // After acknowledging, the old client is stopped and a new one
                                // launched. Stopping first clears the active flag, and the launch
                                // replaces AudioClientProcess, so the old process's exit neither
                                // relaunches nor resets the new client's state. The relaunch
                                // counter is not changed.
                                Message Message = new Message("AC_ERROR_MSG_SENT", "AC_ERROR_MSG_SENT".Length, IPCMessageType.ACK, IPCCommandCategory.ZA_AUDIO, "RESTART", ack: false, AudioClientProcessID);
                                IPCDllServerUtil.SendMessage(Message);
                                StopAudioClientProcess();
                                LaunchRemoteAudioProcess();
                                break;
                            }
                        default:
                            Logger.Instance?.Error("Unkonwn command value from audio client. Command value: " + CommandValue);
                            break;
                    }
                }
                else if (MessageType == IPCMessageType.ACK)
                {
                    switch (MessageContent)
                    {
                        case "AC_SUCCESSFULLY_INITED":
                            Logger.Instance?.Info("Audio client init success");
                            // By this point AudioClientProcessID is set, so EnableRemoteAudio
                            // resumes the client and notifies the gateway rather than launching
                            // another client.
                            EnableRemoteAudio();
                            break;
                        case "AC_INIT_FAILED":
                            Logger.Instance?.Error("Audio client init failed");
                            NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["Notify.UnableToInitAudioClient"].ToString());
                            break;
                        case "AC_RESUMED":
                            IsRemoteAudioActive = true;
                            Logger.Instance?.Info("Audio client resume success");
                            break;
                        case "AC_RESUME_FAILED":
                            IsRemoteAudioActive = false;
                            Logger.Instance?.Error("Audio client resume failed");
                            break;
                        case "AC_PAUSED":
                            IsRemoteAudioActive = false;
                            Logger.Instance?.Info("Audio client pause success");
                            break;
                        case "AC_PAUSE_FAILED":
                            IsRemoteAudioActive = true;
                            Logger.Instance?.Error("Audio client pause failed");
                            break;
                        case "AC_STOPPED":
                            IsRemoteAudioActive = false;
                            Logger.Instance?.Info("Audio client stop success");
                            break;
                        case "AC_STOPP_FAILED":
                            Logger.Instance?.Error("Audio client stop failed");
                            break;
                        case "AC_NW_RECONNECTED_SUCCESS":
                            Logger.Instance?.Info("Audio client network change success");
                            // Resumes and notifies the gateway again only if audio was active
                            // before the network change; a paused client stays paused.
                            if (IsRemoteAudioActive)
                            {
                                EnableRemoteAudio();
                            }
                            break;
                        case "AC_NW_RECONNECTED_FAILED":
                            Logger.Instance?.Error("Audio client network change failed");
                            // Pauses the client and tells the gateway audio is disabled; the PAUSE
                            // acknowledgement then clears the active flag.
                            DisableRemoteAudio();
                            break;
                        default:
                            Logger.Instance?.Error("Unkonwn ack from audio client: " + MessageContent);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Audio endpoints (speakers, microphones) of this machine that the audio client can play to or capture from, as a JSON array of names
        /// </summary>
        public Task<string> GetVCDevicesAsync()
        {
            // Task.Run moves the blocking WMI enumeration onto a thread-pool thread.
            return Task.Run(() => GetDeviceNames("SELECT Name FROM Win32_PnPEntity WHERE PNPClass = 'AudioEndpoint'"));
        }

        /// <summary>
        /// Sound devices installed in this machine, as a JSON array of names
        /// </summary>
        public Task<string> GetSystemDevicesAsync()
        {
            return Task.Run(() => GetDeviceNames("SELECT Name FROM Win32_SoundDevice"));
        }

        /// <summary>
        /// Runs a WMI query and collects each result's Name as compact JSON; for example, two
        /// devices give ["A","B"]. A null name is added as an empty string. On failure it returns
        /// whatever names were collected before the error, possibly "[]".
        /// </summary>
        private string GetDeviceNames(string Query)
        {
            JArray DeviceNames = new JArray();
            try
            {
                using (var Searcher = new ManagementObjectSearcher(Query))
                {
                    foreach (ManagementBaseObject Device in Searcher.Get())
                    {
                        DeviceNames.Add(Device["Name"]?.ToString() ?? string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return DeviceNames.ToString(Formatting.None);
        }

        /// <summary>
        /// Called when agent details change, so feature visibility follows the agent's current
        /// remote-audio support.
        /// </summary>
        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                CanIShowThisFeature = AgentDetails.isRemoteAudioSupported;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
