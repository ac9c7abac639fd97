/*
 * Reacts to gateway protocol messages about connection state and screen sharing by updating agent
 * and session state, showing notifications and moving the main view to the matching screen.
 * HandleZSProtocol parses a JSON payload and branches on its "state" (up, down, lost) and "c_role"
 * (agent or viewer). HandleZGProtocol branches on a reason string. The other handlers each cover
 * one sharing-status change. The flags IsRebootInProgress, IsImageAccessDenied and
 * ElevateToAdminModeDetails.isElevateToAdminModeInProgress are shared across the handlers and
 * decide whether a navigation happens. Every handler wraps its body in try/catch and passes any
 * exception to CrashHandlerUtil.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using QuaneVik.Resources;
using QuaneVik.Services;
using QuaneVik.Services.Navigation;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.SystemKeyboardEventsCapturer;
using QuaneVik.ViewModels.Commands;
using static QuaneVik.ViewModels.Commands.FullScreenCommands;

namespace QuaneVik.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IProtocolConsumer
    {
        #region Protocol related Methods

        /// <summary>
        /// Declared async void, so the caller cannot observe failures; the catch block below is the
        /// only place exceptions from parsing, navigation or notifications end up. A missing
        /// "state" or "c_role" is read as an empty string.
        /// </summary>
        private async void HandleZSProtocol(string RemainingProtocolToBeProcessed)
        {
            try
            {
                // JObject.Parse throws on text that is not a JSON object, and that exception goes
                // straight to the catch block.
                JObject protocol = JObject.Parse(RemainingProtocolToBeProcessed);
                string state = JsonUtils.ReadJsonStringValue(protocol, "state", string.Empty);
                string ClientRole = JsonUtils.ReadJsonStringValue(protocol, "c_role", string.Empty);

                if (ProtocolDefinitions.CMD_UP.Equals(state))
                {
                    if (ProtocolDefinitions.CMD_AGENT.Equals(ClientRole))
                    {
                        // Agent details are updated first because the checks just below read
                        // IsWayland and IsMobileAgent from them.
                        AgentDetails.HandleAgentConnectionUp(protocol);

                        // For a Wayland or mobile agent, rendering is closed and the connection
                        // terminated before navigating to the not-supported view. The early return
                        // skips the remote audio setup and attendee handling.
                        if (AgentDetails.IsWayland || AgentDetails.IsMobileAgent)
                        {
                            CloseRenderingEngine();
                            ProtocolHandler.TerminateConnection();
                            IsEndSessionConfirmationNeeded = false;
                            await NotSupportedViewNavigationService.Navigate();
                            // The pattern match calls PopulateReason only when navigation has
                            // actually made the current view model a NotSupportedViewModel.
                            if (CurrentViewModel is NotSupportedViewModel notSupportViewModel)
                                notSupportViewModel.PopulateReason(AgentDetails.IsWayland, AgentDetails.IsMobileAgent);
                            return;
                        }

                        // When the feature can be shown, audio that is already active is
                        // re-enabled locally. Otherwise a ZP5 disable command addressed with the
                        // agent's and the session's client IDs is sent to the gateway.
                        if (FeatureDetailsHelper.RemoteAudioDetails.CanIShowThisFeature)
                        {
                            if (FeatureDetailsHelper.RemoteAudioDetails.IsRemoteAudioActive)
                                FeatureDetailsHelper.RemoteAudioDetails.EnableRemoteAudio();
                            else
                                ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.CMD_ZP5} {AgentDetails.AgentClientID} {SessionDetails.ClientID} {ProtocolDefinitions.ZP5_REMOTE_AUDIO_DISABLE}");
                        }

                        HandleAttendeeConnected(protocol);
                        Logger.Instance.Info("Received agent connection up");
                    }
                    else if (ProtocolDefinitions.CMD_VIEWER.Equals(ClientRole))
                    {
                        // A viewer joining only updates attendees and shows a notification; the
                        // resource format is filled with "c_name", or an empty string when the
                        // name is missing.
                        HandleAttendeeConnected(protocol);
                        NotificationService.ShowNewNotification(
                            NotificationSeverity.Info,
                            string.Format(Application.Current.Resources["Notify.TechnicianConnected"].ToString(),
                            JsonUtils.ReadJsonStringValue(protocol, "c_name", string.Empty)));
                    }
                    else
                        Logger.Instance.Error($"Ignoring ZS since unknown role received in agent connection UP. Role: {ClientRole}");
                }
                else if (ProtocolDefinitions.CMD_DOWN.Equals(state))
                {
                    if (ProtocolDefinitions.CMD_VIEWER.Equals(ClientRole))
                    {
                        HandleAttendeeDisconnected(protocol);
                        NotificationService.ShowNewNotification(
                            NotificationSeverity.Info,
                            string.Format(Application.Current.Resources["Notify.TechnicianDisconnected"].ToString(),
                            JsonUtils.ReadJsonStringValue(protocol, "c_name", string.Empty)));
                    }
                    else if (ProtocolDefinitions.CMD_AGENT.Equals(ClientRole))
                    {
                        // HandleSharingStatusAcceptedOrATTShareStart checks IsAgentUp, so while
                        // this flag is false an accepted sharing status does not start streaming.
                        AgentDetails.IsAgentUp = false;
                        HandleAttendeeDisconnected(protocol);
                        Logger.Instance.Info("Received agent connection down");
                    }
                    else
                        Logger.Instance.Error($"Ignoring ZS since unknown role received in agent connection DOWN. Role: {ClientRole}");
                }
                else if (ProtocolDefinitions.CMD_LOST.Equals(state))
                {
                    // A lost connection is handled like a down one, and for the agent it may also
                    // change the view.
                    if (ProtocolDefinitions.CMD_VIEWER.Equals(ClientRole))
                    {
                        HandleAttendeeDisconnected(protocol);
                        NotificationService.ShowNewNotification(
                            NotificationSeverity.Info,
                            string.Format(Application.Current.Resources["Notify.TechnicianDisconnected"].ToString(),
                            JsonUtils.ReadJsonStringValue(protocol, "c_name", string.Empty)));
                    }
                    else if (ProtocolDefinitions.CMD_AGENT.Equals(ClientRole))
                    {
                        AgentDetails.IsAgentUp = false;
                        HandleAttendeeDisconnected(protocol);
                        Logger.Instance.Info("Received agent connection lost");

                        // While IsRebootInProgress is set (HandleRebootInitiated sets it), the
                        // lost-connection screen is skipped and the rebooting view stays in place.
                        if (!IsRebootInProgress)
                        {
                            // The view model is populated after navigation so the screen reports
                            // that the connection was lost on the agent side.
                            await TemporarilyLostConnectionViewNavigationService.Navigate();
                            (CurrentViewModel as TemporarilyLostConnectionViewModel).PopulateReason(LostConnectionReason.ConnectionLostOnAgentSide);
                        }
                    }
                    else
                        Logger.Instance.Error($"Ignoring ZS since unknown role received in agent connection LOST. Role: {ClientRole}");
                }
                else
                    Logger.Instance.Error($"Ignoring ZS since unknown connection state received. State: {state}");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Returns without navigating in three cases: the current view is already the denied view,
        /// an admin elevation is in progress, or a reboot is in progress. In every other case it
        /// shows the waiting-for-confirmation view.
        /// </summary>
        private async Task HandleSharingStatusWaitingForConfirmation()
        {
            try
            {
                // The check compares exact types, so only a ConfirmationDeniedViewModel instance
                // itself, not a subclass, keeps the denied screen in place.
                if (CurrentViewModel.GetType() == typeof(ConfirmationDeniedViewModel))
                    return;

                if (FeatureDetailsHelper.ElevateToAdminModeDetails.isElevateToAdminModeInProgress)
                    return;

                if (IsRebootInProgress)
                    return;

                await WaitingForConfirmationViewNavigationService.Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async Task HandleSharingStatusDeclined()
        {
            try
            {
                // Unlike the waiting case, no state is checked, so a decline always replaces the
                // current view.
                await ConfirmationDeniedViewNavigationService.Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void HandleAgentPausedScreenSharing()
        {
            try
            {
                // Full screen is exited before the paused view is shown. The null-conditional call
                // skips this when no command is set.
                if (QuaneVikStates.FullScreenModeActive)
                    MenuItemsCommandsHelper.FullScreenCommand?.Execute(ExitFullScreenMode);

                await ScreenSharingPausedViewNavigationService.Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        //Triggered only for enabling screen sharing
        private async Task HandleSharingStatusAcceptedOrATTShareStart()
        {
            try
            {
                // The keyboard capturer is initialised before the reboot check, so it runs even
                // when the method returns early.
                SystemKeyboardEventsCapturer.InitSystemKeyboardEventsCapturer();

                if (IsRebootInProgress)
                    return;

                // Work proceeds only when the agent is up and the status is SharingAccepted; any
                // other status makes the method do nothing past this point.
                if (AgentDetails.IsAgentUp)
                {
                    if (AgentDetails.SharingStatus == QuaneVik.Models.AgentDetails.SharingStatus.SharingAccepted)
                    {
                        CanMoveToSessionSummary = true;
                        // If an elevation was in progress, the method waits 500 ms before
                        // continuing. The flag is then cleared in either case.
                        if (FeatureDetailsHelper.ElevateToAdminModeDetails.isElevateToAdminModeInProgress)
                            await Task.Delay(500);
                        FeatureDetailsHelper.ElevateToAdminModeDetails.isElevateToAdminModeInProgress = false;

                        if (string.IsNullOrEmpty(AgentDetails.AgentLocation))
                        {
                            // The location lookup runs on its own thread and is not awaited, so
                            // streaming setup continues without the location.
                            Thread getLocationThread = new Thread(GetAgentLocationRoutine);
                            getLocationThread.Start();
                        }

                        // DateTime.MinValue marks "not yet started", so the start time is set only
                        // once. A later accept, for example after a pause, keeps the first start
                        // time and the session timer continues from it.
                        if (SessionDetails.SharingStartedTime == System.DateTime.MinValue)
                            SessionDetails.SharingStartedTime = System.DateTime.Now;

                        // Session timer should be started first before moving to Streamer.xaml
                        StartSessionDurationTimer?.Invoke(SessionDetails.SharingStartedTime, System.TimeSpan.Parse(SessionDetails.SessionDuration));

                        // Navigation is skipped when the streamer view is already current, so a
                        // repeated accept does not reload it.
                        if (CurrentViewModel.GetType() != typeof(StreamerViewModel))
                        {
                            await StreamerViewNavigationService?.Navigate();
                        }

                        SessionRecordingDetails_UpdatedSessionProperties();
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Declared async void; Task.Delay(0) returns an already completed task, so the await
        /// continues synchronously.
        /// </summary>
        private async void HandleZGProtocol(string Reason)
        {
            try
            {
                await Task.Delay(0);

                // Full screen is exited before the reason is checked, so it also happens for
                // LOGON, for unknown reasons and for the logout-during-elevation early return.
                if (QuaneVikStates.FullScreenModeActive)
                    MenuItemsCommandsHelper.FullScreenCommand.Execute(ExitFullScreenMode);

                // A logout reported while an admin elevation is in progress is ignored and does
                // not trigger the logging-off handling.
                if (ProtocolDefinitions.CMD_LOGOUT.Equals(Reason) && FeatureDetailsHelper.ElevateToAdminModeDetails.isElevateToAdminModeInProgress)
                    return;

                if (ProtocolDefinitions.CMD_CUST_CLOSED.Equals(Reason))
                {
                    HandleAgentLeft();
                }
                else if (ProtocolDefinitions.CMD_SESSION_TIMEOUT.Equals(Reason))
                {
                    HandleSessionTimedOut();
                }
                else if (ProtocolDefinitions.CMD_REBOOT.Equals(Reason))
                {
                    HandleAgentReboot();
                }
                else if (ProtocolDefinitions.CMD_LOGOUT.Equals(Reason))
                {
                    HandleAgentLoggingOff();
                }
                else if (ProtocolDefinitions.CMD_LOGON.Equals(Reason))
                {
                    //do nothing
                }
                else if (ProtocolDefinitions.CMD_TECH_REBOOT.Equals(Reason))
                {
                    // A repeated technician reboot message during a reboot is ignored, so
                    // HandleRebootInitiated runs once per reboot.
                    if (IsRebootInProgress)
                        return;
                    HandleRebootInitiated();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// When no hyperlink ID is given, the notification is shown with empty link text and a null
        /// command. Any other ID makes GenerateHyperlinkMessageAndCommand fill both.
        /// </summary>
        private async Task HandleZNProtocol(NotificationSeverity NotificationSeverity, string NotificationMessage, HyperlinkID HyperlinkID = HyperlinkID.DefaultHyperlinkCommand)
        {
            try
            {
                // The await finishes at once and continues synchronously.
                await Task.Delay(0);

                string HyperlinkText = string.Empty;
                CommandBase NotificationCommand = null;

                if (HyperlinkID != HyperlinkID.DefaultHyperlinkCommand)
                    GenerateHyperlinkMessageAndCommand(HyperlinkID, out HyperlinkText, out NotificationCommand);

                NotificationService.ShowNewNotification(NotificationSeverity, NotificationMessage, HyperlinkText, NotificationCommand);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void HandleImageAccessDenied()
        {
            try
            {
                // Denials are ignored during an admin elevation and while the blocked view is
                // already showing.
                if (!FeatureDetailsHelper.ElevateToAdminModeDetails.isElevateToAdminModeInProgress)
                {
                    //While in ScreenSharingBlockedDueToAdminLevelAction, do nothing!
                    if (CurrentViewModel.GetType() != typeof(ScreenSharingBlockedDueToAdminLevelActionViewModel))
                    {
                        if (!IsImageAccessDenied)
                        {
                            // The flag is set before the navigation is awaited, so a second denial
                            // that arrives during navigation sees it and does not navigate again.
                            IsImageAccessDenied = true;

                            await ScreenSharingBlockedDueToAdminLevelActionViewNavigationService?.Navigate();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        //State when customer reboots the machine
        private async void HandleRebootInitiated()
        {
            try
            {
                // The agent is marked down and the reboot flag is set before the await, so
                // handlers that run meanwhile (lost connection, waiting for confirmation, sharing
                // accepted, technician reboot) already see the reboot and skip their own
                // navigation.
                AgentDetails.IsAgentUp = false;
                IsRebootInProgress = true;

                await CustomerRebootingViewNavigationService?.Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        #endregion Protocol related Methods
    }
}
