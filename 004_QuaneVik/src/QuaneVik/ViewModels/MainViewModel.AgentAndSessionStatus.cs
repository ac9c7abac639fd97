/*
 * Reacts to agent and session status changes for the main view model: agent reboot, log-off and
 * leave, idle-timeout protocol requests, window size and state changes, display setting changes,
 * and the end of a session. Each handler catches its own exceptions and passes them to
 * CrashHandlerUtil, since most are async void and nothing awaits them. Handlers that change
 * screens go through navigation services, and the lost-connection handlers set a reason on the new
 * view model once navigation has finished. Actions that only apply while streaming are gated on
 * CurrentViewModel being a StreamerViewModel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.NetworkUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Dialogs;
using QuaneVik.Resources;
using QuaneVik.Services.SystemKeyboardEventsCapturer;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IProtocolConsumer
    {
        private async void HandleRebootReconnected()
        {
            try
            {
                // The agent is marked up right away, but IsRebootInProgress is only cleared after
                // a fixed 300 ms wait, just before returning to the streamer view.
                AgentDetails.IsAgentUp = true;
                await Task.Delay(300);
                IsRebootInProgress = false;
                await StreamerViewNavigationService?.Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void HandleAgentLeft()
        {
            try
            {
                // If the confirmation-denied screen is showing, the handler returns without
                // tearing anything down or navigating.
                if (CurrentViewModel.GetType() == typeof(ConfirmationDeniedViewModel))
                {
                    return;
                }
                // Teardown runs in a fixed order: release the keyboard hook, stop remote audio,
                // close dialogs and stop both timers, and only then navigate to the customer-left
                // view.
                SystemKeyboardEventsCapturer.DetachKeyboardHook();
                FeatureDetailsHelper.RemoteAudioDetails.StopAudioClientProcess();
                CloseAllIrrelevantDialogs();
                StopSessionDurationTimer?.Invoke();
                StopSessionRecordingTimer();
                await CustomerLeftViewNavigationService.Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void HandleAgentLoggingOff()
        {
            try
            {
                // PopulateReason runs on CurrentViewModel after the await, so it relies on
                // navigation having already made the lost-connection view model current.
                await TemporarilyLostConnectionViewNavigationService.Navigate();
                (CurrentViewModel as TemporarilyLostConnectionViewModel).PopulateReason(LostConnectionReason.AgentLoggedOff);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void HandleAgentReboot()
        {
            try
            {
                // Works the same way as the log-off handler and differs only in passing the reboot
                // reason.
                await TemporarilyLostConnectionViewNavigationService.Navigate();
                (CurrentViewModel as TemporarilyLostConnectionViewModel).PopulateReason(LostConnectionReason.AgentReboot);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void HandleZP2IdleTimeout(string Request)
        {
            try
            {
                // A zero-length delay completes at once, so the checks below run without yielding.
                await Task.Delay(0);
                // Request must equal one of the two protocol constants exactly; any other value is
                // ignored.
                if (ProtocolDefinitions.ZP2_IDLE_TIMEOUT_SESSION_END_CONFIRMATION.Equals(Request))
                {
                    HandleNeedIdleSessionConfirmation();
                }
                else if (ProtocolDefinitions.ZP2_IDLE_TIMEOUT_SESSION_NOT_IDLE.Equals(Request))
                {
                    HandleSessionNotIdle();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void HandleNeedIdleSessionConfirmation()
        {
            try
            {
                await Task.Delay(0);
                // At most one confirmation dialog is created here: if one is already open it is
                // brought to the front instead of opening another.
                if (Application.Current.Windows.OfType<IdleSessionTimeoutConfirmation>().Any())
                {
                    Application.Current.Windows.OfType<IdleSessionTimeoutConfirmation>().First().Activate();
                }
                else
                {
                    // The new dialog is given the keep-session command and the main window as its
                    // owner.
                    IdleSessionTimeoutConfirmation IdleSessionTimeoutConfirmationDialog = new IdleSessionTimeoutConfirmation(MenuItemsCommandsHelper.KeepSessionIdleSessionTimeoutCommand)
                    {
                        Owner = Application.Current.MainWindow
                    };
                    IdleSessionTimeoutConfirmationDialog.Show();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void HandleSessionNotIdle()
        {
            try
            {
                await Task.Delay(0);
                // The first open confirmation dialog is closed; when none is open, nothing
                // happens.
                if (Application.Current.Windows.OfType<IdleSessionTimeoutConfirmation>().Any())
                {
                    Application.Current.Windows.OfType<IdleSessionTimeoutConfirmation>().First().KillDialog();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void HandleSessionTimedOut()
        {
            try
            {
                // The timed-out flag and the dialog removal run through DelegateThread on the UI
                // thread, because WPF windows may only be touched from that thread.
                DelegateThread.PerformAsUIThread(() =>
                {
                    IsIdleSessionTimedOut = true;
                    if (Application.Current.Windows.OfType<IdleSessionTimeoutConfirmation>().Any())
                    {
                        Application.Current.Windows.OfType<IdleSessionTimeoutConfirmation>().FirstOrDefault()?.KillDialog();
                    }
                });
                // Both timers are stopped before the idle-timeout view is shown.
                StopSessionDurationTimer?.Invoke();
                StopSessionRecordingTimer();
                await IdleSessionTimeoutViewNavigationService.Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        public async Task HandleAppSizeChangedEndedEvent()
        {
            try
            {
                // Resize notifications are only raised while the streamer view is current; other
                // views get nothing.
                if (CurrentViewModel?.GetType() == typeof(StreamerViewModel))
                {
                    await Task.Delay(0);
                    MainWindowResized?.Invoke();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        public async Task HandleAppStateChangedEvent()
        {
            try
            {
                // Minimizing sends a suspend message built as "{suspend} {clientId} {monitor}",
                // for example the constant followed by the client ID and the current monitor.
                // Restoring sends a resume message with the client ID only.
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    if (CurrentViewModel?.GetType() == typeof(StreamerViewModel))
                    {
                        CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler.SendProtocolToGateway(string.Format("{0} {1} {2}", ProtocolDefinitions.FWD_SCREENSHARE_SUSPEND, SessionDetails.ClientID, FeatureDetailsHelper.MonitorDetails.CurrentMonitor));
                    }
                }
                else
                {
                    if (CurrentViewModel?.GetType() == typeof(StreamerViewModel))
                    {
                        CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_SCREENSHARE_RESUME + " " + SessionDetails.ClientID);
                    }
                    if (CurrentViewModel?.GetType() == typeof(StreamerViewModel))
                    {
                        // After the resume is sent, a 5 ms wait comes before MainWindowResized is
                        // raised for the restored window.
                        await Task.Delay(5);
                        MainWindowResized?.Invoke();
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        public async Task HandleSystemDisplaySettingsChangedEvent()
        {
            try
            {
                if (CurrentViewModel?.GetType() == typeof(StreamerViewModel))
                {
                    await Task.Delay(0);
                    // When full screen is active, the full-screen command is run again so the mode
                    // is reapplied to the new display settings.
                    if (QuaneVikStates.FullScreenModeActive)
                    {
                        Logger.Instance?.Info("Ensuring full screen mode due to display settings changed");
                        MenuItemsCommandsHelper.FullScreenCommand?.Execute(FullScreenCommands.FullScreenMode);
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async void EndSessionCommand_EndSession()
        {
            try
            {
                // The confirmation flag is cleared first. The handler also unsubscribes itself
                // from EndSession below, so a later raise of that event does not run this teardown
                // again.
                IsEndSessionConfirmationNeeded = false;
                SystemKeyboardEventsCapturer.DetachKeyboardHook();
                ProtocolHandler.TerminateConnection();
                (MenuItemsCommandsHelper.EndSessionCommand as EndSessionCommand).EndSession -= EndSessionCommand_EndSession;
                StopSessionDurationTimer?.Invoke();
                StopSessionRecordingTimer();
                FeatureDetailsHelper.RemoteAudioDetails.StopAudioClientProcess();
                if (QuaneVikStates.FullScreenModeActive)
                {
                    MenuItemsCommandsHelper.FullScreenCommand?.Execute(FullScreenCommands.ExitFullScreenMode);
                }
                // The rendering engine is unloaded from the streamer view before it is closed.
                UnloadRenderingEngineFromStreamerView?.Invoke();
                CloseRenderingEngine();
                // The monitoring report runs on the thread pool at the same time as the rest of
                // the teardown.
                Task PerformSessionMonitoringReportTask = Task.Run(() => PerformanceTracker.ReportMonitoring());
                CloseAllIrrelevantDialogs();
                UnsubscribeAllIrrelaventEvents();
                // With a summary allowed, the network events are detached and the summary view is
                // shown. PopulateSessionSummaryDetailsEvent is raised only after the await, so the
                // summary view already exists when it is filled.
                if (CanMoveToSessionSummary)
                {
                    NetworkUtils.NetworkNotAvailable -= NetworkUtils_NetworkNotAvailable;
                    NetworkUtils.BackOnline -= NetworkUtils_BackOnline;
                    await SessionSummaryViewNavigationService.Navigate();
                    PopulateSessionSummaryDetailsEvent?.Invoke();
                }
                else
                {
                    // Without a summary, the engine handle is cleared and the app waits for the
                    // monitoring report task before closing the main window, so the report can
                    // finish before shutdown.
                    RenderingEngineHandle = IntPtr.Zero;
                    Task.WaitAny(PerformSessionMonitoringReportTask);
                    Application.Current?.MainWindow?.Close();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
