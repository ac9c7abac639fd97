/*
 * Tracks remote printing for a session and exposes it to the UI through change-notifying
 * properties. The constructor subscribes to agent-details and license updates and registers this
 * instance with the protocol handler for four protocol prefixes. HandleProtocol then routes each
 * incoming message by prefix. An agent-up message triggers a status reply to the gateway. Agent
 * settings decide whether the agent supports remote printing, a status message updates the
 * selected printer, and a notification message records the configuration outcome and shows a
 * success or failure notification. Visibility combines the license flag, stored by the license
 * callback, with the agent platform, which is checked whenever agent details change.
 */
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using CSharpUtils.JsonUtils;
using System.Windows;
using QuaneVik.ViewModels;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.Models.FeatureDetails
{
    public class RemotePrintDetails : ViewModelBase, IProtocolConsumer
    {
        private bool _CanSupportRemotePrint = false;
        private bool _CanIShowThisFeature = false;
        private bool _IsRemotePrinterConfigured = false;
        /// <summary>
        /// Filled by PopulatePrintersList from the printers installed on this machine. The same
        /// list instance is cleared and refilled on each call, so callers holding it see the new
        /// contents.
        /// </summary>
        public List<string> AvailablePrintersList = new List<string>();
        private SessionDetails.SessionDetails SessionDetails { get; set; }
        private AgentDetails.AgentDetails AgentDetails { get; set; }
        private LicenseManager LicenseManager { get; set; }
        private ProtocolHandler ProtocolHandler { get; set; }
        /// <summary>
        /// Set to true by the constructor. The license callback overwrites it later, and
        /// AgentDetails_AgentDetailsUpdated reads it to decide visibility.
        /// </summary>
        private bool IsFeatureSupportedInLicense { get; set; } = false;

        /// <summary>
        /// Represents whether the current agent support remote print capability.
        /// </summary>
        public bool CanSupportRemotePrint
        {
            get
            {
                return _CanSupportRemotePrint;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so assigning the same value
                // again does not make bound UI refresh.
                if (_CanSupportRemotePrint != value)
                {
                    _CanSupportRemotePrint = value;
                    OnPropertyChanged(nameof(CanSupportRemotePrint));
                }
            }
        }

        /// <summary>
        /// Represents whether the feature is available in the current platform, license ...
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
        /// This property show thed current selected printer that is showns in the dropdown menu in the remote print config UI page
        /// </summary>
        public string SelectedPrinter { get; set; } = string.Empty;

        /// <summary>
        /// Represents whether the agent has successfully configure the remote printer
        /// </summary>
        public bool IsRemotePrinterConfigured
        {
            get
            {
                return _IsRemotePrinterConfigured;
            }
            private set
            {
                if (_IsRemotePrinterConfigured != value)
                {
                    _IsRemotePrinterConfigured = value;
                    OnPropertyChanged(nameof(IsRemotePrinterConfigured));
                }
            }
        }

        /// <summary>
        /// Each subscription and the protocol registration dereference the arguments directly. If
        /// one of them is null, the throw goes to the crash handler and every later step is
        /// skipped, leaving the object only partly wired.
        /// </summary>
        public RemotePrintDetails(SessionDetails.SessionDetails SessionDetails, AgentDetails.AgentDetails AgentDetails, LicenseManager LicenseManager, ProtocolHandler ProtocolHandler)
        {
            try
            {
                // The license flag starts true, so a Windows agent shows the feature even before
                // the license manager reports. A later license callback can still set it to false.
                IsFeatureSupportedInLicense = true;
                CanSupportRemotePrint = false;
                CanIShowThisFeature = false;
                this.SessionDetails = SessionDetails;
                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
                this.LicenseManager = LicenseManager;
                // Subscribes through the remote-print entry of the license manager's per-feature
                // update table, so only changes for this feature reach the callback.
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.RemotePrint] += LicenseManager_UpdateCanIShowRemotePrint;
                Logger.Instance?.Debug("Remote print details initialized successfully");
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        #region Agent Details
        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                // This handler only ever sets visibility to true, when the license flag is true
                // and the agent is a Windows agent. For example, license true with a non-Windows
                // agent leaves CanIShowThisFeature at whatever value it already had.
                if (this.IsFeatureSupportedInLicense && this.AgentDetails.IsWindowsAgent)
                {
                    this.CanIShowThisFeature = true;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #region Handle Protocol
        /// <summary>
        /// Handle all the protocols registered to in the remote print details page
        /// </summary>
        /// <param name="Protocol">Command supposed to be executed</param>
        /// <param name="RemainingProtocolToBeProcessed">Remainig to be process to be parsed from the websocket protocol</param>
        public async void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                // Task.Delay(0) returns an already completed task, so the await continues at once
                // and the routing below runs synchronously on the caller's thread.
                await Task.Delay(0);
                // Matching uses StartsWith on the whole protocol string, so if one definition were
                // a prefix of another, the earlier branch would win.
                if (Protocol.StartsWith(ProtocolDefinitions.ATT_AGENT_UP))
                {
                    SendRemotePrintStatus();
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_AGENT_SETTINGS))
                {
                    ParseAgentSettings(RemainingProtocolToBeProcessed);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_REMOTE_PRINT_STATUS))
                {
                    // The body is JSON. If SelectedPrinter is absent, the current value is passed
                    // as the default and kept; malformed JSON throws into the crash handler below.
                    JObject JsonProtocol = JObject.Parse(RemainingProtocolToBeProcessed);
                    this.SelectedPrinter = JsonUtils.ReadJsonStringValue(JsonProtocol, "SelectedPrinter", this.SelectedPrinter);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_REMOTE_PRINT_NOTIFICATION))
                {
                    // That method catches its own exceptions, so failures inside it are handled
                    // there and never reach the catch below.
                    HandleRemotePrintConfigNotification(RemainingProtocolToBeProcessed);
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
        /// Send the remote print status and client details to the agent.
        /// </summary>
        private void SendRemotePrintStatus()
        {
            try
            {
                // The reply reports remote print as true, the print driver as false, an empty
                // selected printer and an empty printer list, tagged with this session's client
                // ID.
                JObject JsonProtocol = new JObject
                {
                    { "RemotePrintStatus", true },
                    { "PrintDriverStatus", false },
                    { "ClientID", this.SessionDetails.ClientID },
                    { "SelectedPrinter", "" },
                    { "Printers", new JArray() }
                };
                // Formatting.None produces single-line JSON. It is appended after one space to the
                // status prefix, giving the prefix followed by {"RemotePrintStatus":true,...}.
                string FinalJsonString = JsonProtocol.ToString(Newtonsoft.Json.Formatting.None);
                ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_REMOTE_PRINT_STATUS + " " + FinalJsonString);
            }
            catch (Exception Ex)
            {
                // Unlike the other handlers in this class, a failure here is only logged and is
                // not passed to the crash handler.
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message);
            }
        }

        /// <summary>
        /// Parse the agent settings message sent by the agent
        /// </summary>
        /// <param name="AgentSettings">Protocol string to be parsed</param>
        public void ParseAgentSettings(string AgentSettings)
        {
            try
            {
                JObject JsonProtocol = JObject.Parse(AgentSettings);
                // If RemotePrintSupport is missing, the current support flag is kept. Malformed
                // JSON throws before any assignment, so the state stays unchanged.
                this.CanSupportRemotePrint = JsonUtils.ReadJsonBoolValue(JsonProtocol, "RemotePrintSupport", this.CanSupportRemotePrint);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Handles the remote config notification and show error, success ... messages accordingly.
        /// </summary>
        /// <param name="RemainingProtocolToBeProcessed">Json string that needs to be parsed</param>
        private async Task HandleRemotePrintConfigNotification(string RemainingProtocolToBeProcessed)
        {
            try
            {
                await Task.Delay(0);
                JObject JsonConfigProtocol = JObject.Parse(RemainingProtocolToBeProcessed);
                // A missing ShowNotification counts as false, and then nothing changes, not even
                // IsRemotePrinterConfigured.
                bool ShowNotification = JsonUtils.ReadJsonBoolValue(JsonConfigProtocol, "ShowNotification", false);
                if (ShowNotification)
                {
                    // A missing Success is read as false, so an incomplete message is reported as
                    // a failed configuration.
                    IsRemotePrinterConfigured = JsonUtils.ReadJsonBoolValue(JsonConfigProtocol, "Success", false);
                    if (this.IsRemotePrinterConfigured)
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Success, Application.Current.Resources["PrinterConfigSuccess"].ToString());
                    }
                    else
                    {
                        string Reason = JsonUtils.ReadJsonStringValue(JsonConfigProtocol, "Reason", string.Empty);
                        string DisplayMessage = Application.Current.Resources["PrinterConfigFailed"].ToString();
                        // string.Format puts the reason into the resource text's placeholder. If
                        // Reason is absent, an empty string is inserted.
                        DisplayMessage = string.Format(DisplayMessage, Reason);
                        NotificationService.ShowNewNotification(NotificationSeverity.Failure, DisplayMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        /// <summary>
        /// Populates the AvailablePrintersList with the printers available on the computer.
        /// </summary>
        public void PopulatePrintersList()
        {
            try
            {
                // Clearing first makes each call replace the list rather than add duplicates. If
                // enumeration throws partway, the list holds only the printers added before the
                // failure.
                AvailablePrintersList.Clear();
                foreach (var Printer in PrinterSettings.InstalledPrinters)
                {
                    AvailablePrintersList.Add((string)Printer);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        #region License Features Update
        private void LicenseManager_UpdateCanIShowRemotePrint(bool CanIShowThisFeature)
        {
            try
            {
                // Only stores the flag; visibility is re-evaluated from it the next time agent
                // details are updated.
                this.IsFeatureSupportedInLicense = CanIShowThisFeature;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        /// <summary>
        /// Register the respective protocols and callbacks that this view model needs to handle
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                // The same instance is registered for all four prefixes, so every one of them
                // arrives at HandleProtocol and is told apart there.
                this.ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.ATT_AGENT_UP, this);
                this.ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_AGENT_SETTINGS, this);
                this.ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_REMOTE_PRINT_STATUS, this);
                this.ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_REMOTE_PRINT_NOTIFICATION, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
