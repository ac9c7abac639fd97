/*
 * Keeps the remote side's settings as flags for the rest of the client. It subscribes itself to
 * three protocol messages, and HandleProtocol routes each one by its prefix. Agent settings and
 * general settings arrive as JSON payloads and are parsed at once, each raising
 * UpdatedServerProperties. The init-features message instead starts a worker thread that makes a
 * blocking HTTP request for technician details and updates one flag from the response. Parse
 * errors and exceptions go to the crash handler, which leaves the earlier values in place.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Resources;
using QuaneVik.Services.HttpClient;

namespace QuaneVik.Models.ServerProperties
{
    public class ServerProperties : IProtocolConsumer
    {
        /// <summary>
        /// Method to indicate successful parsing of Server Features
        /// </summary>
        public event Action UpdatedServerProperties;

        public bool IsRemoteKeyboardLocked { get; set; }

        public bool IsRemoteBlackened { get; private set; }

        private bool CanAllowAutoColorQuality { get; set; }

        private bool IsRemotePrintSupported { get; set; }

        public bool NeedConfirmationPromptForFileTransfer { get; private set; }

        public bool NeedConfirmationPromptForClipboard { get; private set; }

        public bool NeedConfirmationPromptForScreenShot { get; private set; }

        public bool NeedConfirmationPromptForRemotePrint { get; private set; }

        public bool NeedConfirmationPromptForBlackenMonitor { get; private set; }

        public bool NeedConfirmationPromptForDisableRemoteInput { get; private set; }

        public bool NeedConfirmationPromptForScriptLauncher { get; set; }

        public bool IsOldUserAccountControlEnabled { get; private set; }

        /// <summary>
        /// Until a general-settings message arrives, clipboard use stays at the most restrictive
        /// setting.
        /// </summary>
        public ClipboardSettings ClipboardSetting { get; private set; } = ClipboardSettings.DoNotAllowClipboard;

        private IProtocolHandler ProtocolHandler { get; set; }

        private HttpClientService HttpClientService{ get; set; }

        public ServerProperties(IProtocolHandler ProtocolHandler,HttpClientService HttpClientService)
        {
            try
            {
                // Starts as true and changes only if a technician-details response contains the
                // configuration flag.
                IsOldUserAccountControlEnabled = true;
                this.ProtocolHandler=ProtocolHandler;
                // Registration uses the handler passed in, so the handler must not be null.
                RegisterHandlers();
                this.HttpClientService = HttpClientService;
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
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_FEATURES, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_AGENT_SETTINGS, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_GENERAL_SETTINGS, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }


        /// <summary>
        /// The checks use prefixes and run in this order, so a protocol that matches two
        /// definitions goes to the first branch that fits; anything else is only logged.
        /// </summary>
        public void HandleProtocol(string Protocol,string RemainingProtocolToBeProcessed ="")
        {
            try
            {
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_AGENT_SETTINGS))
                {
                    ParseServerSettings(RemainingProtocolToBeProcessed);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.INIT_FEATURES))
                {
                    // The HTTP call is synchronous and returns its results through out parameters,
                    // so it runs on its own thread to keep the protocol handler from blocking.
                    Thread UpdateTechnicianDetailsWorker = new Thread(UpdateTechnicianDetails);
                    UpdateTechnicianDetailsWorker.Start();
                }
                else if(Protocol.StartsWith(ProtocolDefinitions.FWD_GENERAL_SETTINGS))
                {
                    ParseGeneralSettings(RemainingProtocolToBeProcessed);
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

        private void UpdateTechnicianDetails()
        {
            try
            {
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.TechnicianDetails, null, null, ContentType.URLEncoded, HttpMethodType.Get, out int status, out string result);
                // Only status 200 is parsed; any other status, such as 401 or 500, is logged, and
                // the UAC flag keeps its current value.
                if (status == 200)
                {
                    ParseAndUpdateTechnicianDetails(result);
                }
                else
                {
                    Logger.Instance?.Error("Technician Details API failed");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public void ParseServerSettings(string AgentSettingsJson)
        {
            try
            {
                JObject AgentSettingsJObject = JObject.Parse(AgentSettingsJson);
                // Each read passes the property's current value as the third argument, so one
                // payload can refresh every flag. The JSON key names differ from the property
                // names, for example ConfirmationNeededForDisableRemoteIp feeds
                // NeedConfirmationPromptForDisableRemoteInput.
                IsRemoteKeyboardLocked = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "LockKeyboardStatus", IsRemoteKeyboardLocked);
                IsRemoteBlackened = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "IsScreenBlanked", IsRemoteBlackened);
                IsRemotePrintSupported= JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "RemotePrintSupport", IsRemotePrintSupported);
                CanAllowAutoColorQuality = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "AutoColorQuality", CanAllowAutoColorQuality);
                NeedConfirmationPromptForFileTransfer = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "ConfirmationNeededForFileTransfer", NeedConfirmationPromptForFileTransfer);
                NeedConfirmationPromptForClipboard = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "ConfirmationNeededForClipboard", NeedConfirmationPromptForClipboard);
                NeedConfirmationPromptForScreenShot = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "ConfirmationNeededForScreenShot", NeedConfirmationPromptForScreenShot);
                NeedConfirmationPromptForRemotePrint = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "ConfirmationNeededForRemotePrint", NeedConfirmationPromptForRemotePrint);
                NeedConfirmationPromptForBlackenMonitor = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "ConfirmationNeededForBlackenMonitor", NeedConfirmationPromptForBlackenMonitor);
                NeedConfirmationPromptForDisableRemoteInput = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "ConfirmationNeededForDisableRemoteIp", NeedConfirmationPromptForDisableRemoteInput);
                NeedConfirmationPromptForScriptLauncher = JsonUtils.ReadJsonBoolValue(AgentSettingsJObject, "ConfirmationNeededForScriptLauncher", NeedConfirmationPromptForScriptLauncher);
                // Raised only after all the reads succeed; invalid JSON throws at Parse, so
                // subscribers hear nothing for that message.
                UpdatedServerProperties?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ParseAndUpdateTechnicianDetails(string ApiResponse)
        {
            try
            {
                // Walks the path representation, then configurations, then
                // is_run_as_service_old_uac_enabled; if any step is missing or has the wrong type,
                // the chain stops and an error is logged.
                if (JsonUtils.ParseJsonString(ApiResponse, out object ParsedApiResponse) &&
                    JsonUtils.TryGetObject(ParsedApiResponse, "representation", out object representation) &&
                    JsonUtils.TryGetObject(representation, "configurations", out object configurations) &&
                    JsonUtils.TryGetBool(configurations, "is_run_as_service_old_uac_enabled", out bool oldUacEnabled))
                {
                    // Written from the worker thread, and UpdatedServerProperties is not raised
                    // here, so subscribers must read this flag themselves.
                    IsOldUserAccountControlEnabled = oldUacEnabled;
                }
                else
                {
                    Logger.Instance?.Error("Cannot parse technician details response");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ParseGeneralSettings(string GeneralSettingsJson)
        {
            try
            {
                JObject GeneralSettingsJObject = JObject.Parse(GeneralSettingsJson);
                // The integer is cast straight to the enum; C# does not check the cast, so a
                // number with no named member is still stored as it is.
                ClipboardSetting = (ClipboardSettings) JsonUtils.ReadJsonIntValue(GeneralSettingsJObject, "clipboard_settings", (int)ClipboardSetting);
                bool IsFileTransferSecConnectionEnabled = false;
                IsFileTransferSecConnectionEnabled = JsonUtils.ReadJsonBoolValue(GeneralSettingsJObject, "enable_ft_sec_connection", IsFileTransferSecConnectionEnabled);
                // The event fires for general settings too, so subscribers cannot tell from the
                // event which of the two messages changed the values.
                UpdatedServerProperties?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
