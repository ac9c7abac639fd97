/*
 * Owns one consent object per permission-gated feature of a session and routes the remote side's
 * consent replies to them. The constructor builds the consents and subscribes to server-property
 * updates that switch each feature's prompt on or off. It also registers for FWD_CONCERN_RESPONSE
 * messages. Replies pass through HandleProtocol to ParseUserConsentResponse, which filters by
 * client id and hands the answer to the matching UserConsent. SetExecutableActions is called
 * separately to bind the commands that run after an acceptance.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using QuaneVik.Models.ServerProperties;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.ViewModels.Commands;
using QuaneVik.Services.Notifications;

namespace QuaneVik.Models.PermissionsManager {
    public class UserPermissionHandler : IProtocolConsumer {
        /// <summary>
        /// Keyed by feature id and filled with six entries in the constructor, so a response for
        /// any other id is logged as not found.
        /// </summary>
        public readonly Dictionary<string, UserConsent> UserConsents;
        public const string ScreenShotFeatureId = "SCREEN_SHOT";
        public const string FileTransferFeatureId = "FILE_TRANSFER";
        public const string ClipBoardFeatureId = "CLIP_BOARD";
        public const string RemotePrintFeatureId = "REMOTE_PRINT";
        public const string BlackenMonitorFeatureId = "BLACKEN_MONITOR";
        public const string DisableRemoteInputFeatureId = "DISABLE_REMOTE_INPUT";
        public const string ExecuteScriptFeatureId = "TOOLS_EXECUTE_SCRIPT";

        readonly IProtocolHandler ProtocolHandler;
        readonly SessionDetails.SessionDetails SessionDetails;
        readonly ServerProperties.ServerProperties ServerProperties;

        public UserPermissionHandler(IProtocolHandler ProtocolHandler, SessionDetails.SessionDetails SessionDetails, ServerProperties.ServerProperties ServerProperties) {
            try {
                this.SessionDetails = SessionDetails;
                string ClientId = this.SessionDetails.ClientID;
                // SessionDetails is assigned first so ClientID can be read; each consent gets its
                // localized header as the name shown in notifications and starts with permission
                // required.
                UserConsents = new Dictionary<string, UserConsent>
                {
                    { ScreenShotFeatureId, new(ScreenShotFeatureId, Application.Current.Resources["ScreenshotHeader"]
                        .ToString(), ClientId, ProtocolHandler) },
                    { FileTransferFeatureId, new(FileTransferFeatureId, Application.Current.Resources["FileTransferHeader"]
                        .ToString(), ClientId, ProtocolHandler) },
                    { RemotePrintFeatureId, new(RemotePrintFeatureId, Application.Current.Resources["RemotePrintHeader"]
                        .ToString(), ClientId, ProtocolHandler) },
                    { BlackenMonitorFeatureId, new(BlackenMonitorFeatureId, Application.Current.Resources["Header.BlackenScreen"]
                        .ToString(), ClientId, ProtocolHandler) },
                    { DisableRemoteInputFeatureId, new(DisableRemoteInputFeatureId, Application.Current.Resources["DisableRemoteInputHeader"]
                        .ToString(), ClientId, ProtocolHandler) },
                    { ExecuteScriptFeatureId, new(ExecuteScriptFeatureId, Application.Current.Resources["Header.ExecuteScript"]
                        .ToString(), ClientId, ProtocolHandler) }
                };
                this.ServerProperties = ServerProperties;
                // Until this event fires, every feature keeps the constructor's default of
                // requiring permission.
                this.ServerProperties.UpdatedServerProperties += ServerProperties_UpdatedServerProperties;

                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
            }
            catch(Exception ex) {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Each entry is read through the indexer, so all six ids must be in the dictionary; a
        /// false flag makes that feature's CanExecuteAction return true without asking.
        /// </summary>
        private void ServerProperties_UpdatedServerProperties()
        {
            try
            {
                UserConsents[ScreenShotFeatureId].IsUserPermissionRequired = ServerProperties.NeedConfirmationPromptForScreenShot;
                UserConsents[FileTransferFeatureId].IsUserPermissionRequired = ServerProperties.NeedConfirmationPromptForFileTransfer;
                UserConsents[RemotePrintFeatureId].IsUserPermissionRequired = ServerProperties.NeedConfirmationPromptForRemotePrint;
                UserConsents[BlackenMonitorFeatureId].IsUserPermissionRequired = ServerProperties.NeedConfirmationPromptForBlackenMonitor;
                UserConsents[DisableRemoteInputFeatureId].IsUserPermissionRequired = ServerProperties.NeedConfirmationPromptForDisableRemoteInput;
                UserConsents[ExecuteScriptFeatureId].IsUserPermissionRequired = ServerProperties.NeedConfirmationPromptForScriptLauncher;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Call this before consent replies arrive; an acceptance received earlier finds no action
        /// and only shows the notification. Script execution gets an empty action, so accepting it
        /// runs nothing here.
        /// </summary>
        public void SetExecutableActions(MenuItemsCommandsHelper MenuItemsCommandsHelper)
        {
            try
            {
                UserConsents[ScreenShotFeatureId].ExecutableAction = () => MenuItemsCommandsHelper.ScreenShotCommand.Execute(null);
                UserConsents[FileTransferFeatureId].ExecutableAction = () => MenuItemsCommandsHelper.FileTransferCommand.Execute(null);
                UserConsents[RemotePrintFeatureId].ExecutableAction = () => MenuItemsCommandsHelper.RemotePrintCommand.Execute(null);
                UserConsents[BlackenMonitorFeatureId].ExecutableAction = () => MenuItemsCommandsHelper.BlackenScreenCommand.Execute(null);
                UserConsents[DisableRemoteInputFeatureId].ExecutableAction = () => MenuItemsCommandsHelper.RemoteInputCommand.Execute(null);
                UserConsents[ExecuteScriptFeatureId].ExecutableAction = () => { };
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// After this registration the protocol handler calls HandleProtocol for
        /// FWD_CONCERN_RESPONSE messages, passing the rest of the message as the second argument.
        /// </summary>
        private void RegisterHandlers() {
            try {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_CONCERN_RESPONSE, this);
            }
            catch (Exception ex) {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "") {
            try {
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_CONCERN_RESPONSE)) {
                    ParseUserConsentResponse(RemainingProtocolToBeProcessed);
                }
                else {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n");
                }
            }
            catch (Exception ex) {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Example: client_id equal to this session's id, feature_id SCREEN_SHOT, concern_response
        /// Allow and apply_for_session true becomes UpdateConsent(true, true), a session-wide
        /// acceptance. JSON that doesn't parse, or a missing feature_id, leaves every consent
        /// unchanged.
        /// </summary>
        private void ParseUserConsentResponse(string UserConsentResponseJson) {
            try {
                bool AcceptedOnce = false, ApplicableForSession = false;
                if (JsonUtils.ParseJsonString(UserConsentResponseJson, out object? JsonObject)) {
                    // Replies for another client are dropped; a reply with no client_id is still
                    // processed.
                    if (JsonUtils.TryGetString(JsonObject, "client_id", out string ClientId)
                        && !ClientId.Equals(SessionDetails.ClientID))
                        return;

                    JsonUtils.TryGetBool(JsonObject, "apply_for_session", out ApplicableForSession);
                    // Only allow in any letter case counts as acceptance; any other value, or a
                    // missing field, leaves AcceptedOnce false and so records a rejection.
                    if (JsonUtils.TryGetString(JsonObject, "concern_response", out string ConcernResponse)) {
                        AcceptedOnce = ConcernResponse.Equals("allow", StringComparison.CurrentCultureIgnoreCase);
                    }
                    if (!JsonUtils.TryGetString(JsonObject, "feature_id", out string FeatureId)) return;

                    if (UserConsents.TryGetValue(FeatureId, out UserConsent? UserConsent)) {
                        UserConsent.UpdateConsent(ApplicableForSession, AcceptedOnce);
                    }
                    else {
                        Logger.Instance?.Error("User Consent not found for " + FeatureId + ".");
                    }
                }
            }
            catch (Exception ex) {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
