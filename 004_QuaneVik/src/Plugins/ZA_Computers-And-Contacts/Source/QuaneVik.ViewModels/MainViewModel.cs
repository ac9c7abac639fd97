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
using QuaneVik.Models.QuaneVikStates.StatesID;
using QuaneVik.Services.Communication;
using QuaneVik.Services.FileTransfer;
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
                    foreach (var NoButtonDialogWindow in Application.Current.Windows.OfType<DialogWithNoButton>())
                    {
                        if (NoButtonDialogWindow.DialogTitle == Application.Current.Resources["NotifyAppSharingTitle"].ToString())
                        {
                            NoButtonDialogWindow.Activate();
                            return;
                        }
                    }
                }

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
                    if (Attendee["ClientID"].Equals(ClientID))
                    {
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
                    if (Attendee["ClientID"].Equals(ClientID))
                    {
                        return Attendee[DetailKey];
                    }
                }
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
                RenderingEngineClosed?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleZSProtocol(string RemainingProtocolToBeProcessed)
        {
            try
            {
                var IncomingMessageDetails = RemainingProtocolToBeProcessed.Split(ProtocolDefinitions.CMD_SEPERATOR_CHAR);

                switch (IncomingMessageDetails[0])
                {
                    case ProtocolDefinitions.ZS_SESSION_TIMEOUT:
                        HandleZP2IdleTimeout(IncomingMessageDetails[1]);
                        break;

                    case ProtocolDefinitions.ZS_BOTTOM_TOOLBAR_IDLE_TIMEOUT_ALERT:
                        HandleNeedIdleSessionConfirmation();
                        break;

                    case ProtocolDefinitions.ZS_BOTTOM_TOOLBAR_END_SESSION:
                        HandleSessionNotIdle();
                        break;

                    case ProtocolDefinitions.ZS_ATTENDEE_JOINED_SESSION_WITH_CONFERENCE_MODULE:
                    case ProtocolDefinitions.ZS_ATTENDEE_JOIN_SESSION:
                        {
                            var AttendeeData = JObject.Parse(IncomingMessageDetails[1]);
                            HandleAttendeeConnected(AttendeeData);
                            break;
                        }

                    case ProtocolDefinitions.ZS_ATTENDEE_LEFT_SESSION_WITH_CONFERENCE_MODULE:
                    case ProtocolDefinitions.ZS_ATTENDEE_LEAVE_SESSION:
                        {
                            var AttendeeData = JObject.Parse(IncomingMessageDetails[1]);
                            HandleAttendeeDisconnected(AttendeeData);
                            break;
                        }

                    case ProtocolDefinitions.ZS_ATTENDEE_STARTED_SCREEN_SHARING:
                    case ProtocolDefinitions.ZS_ATTENDEE_SCREEN_SHARE_START:
                        {
                            NotifyApplicationSharingStart(ApplicationTitle: string.Empty);
                            break;
                        }
                    case ProtocolDefinitions.ZS_ATTENDEE_STOPPED_SCREEN_SHARING:
                    case ProtocolDefinitions.ZS_ATTENDEE_SCREEN_SHARE_STOP:
                        {
                            break;
                        }

                    case ProtocolDefinitions.ZS_ATTENDEE_ANNOTATION_STATUS:
                        {
                            QuaneVikStates.IsAnnotationOn = IncomingMessageDetails[1].Equals(ProtocolDefinitions.ANNOTATION_STATUS_ON);
                            break;
                        }

                    case ProtocolDefinitions.ATT_SHARING:
                    case ProtocolDefinitions.ATT_SHARE_START:
                        {
                            NotifyApplicationSharingStart(ApplicationTitle: IncomingMessageDetails[2]);
                            break;
                        }
                    case ProtocolDefinitions.ATT_SHARING_STATUS:
                        {
                            switch (IncomingMessageDetails[1])
                            {
                                case ProtocolDefinitions.ATT_SHARING_STATUS_WAITING_CONFIRMATION:
                                    await HandleSharingStatusWaitingForConfirmation();
                                    break;

                                case ProtocolDefinitions.ATT_SHARING_STATUS_DECLINED:
                                    await HandleSharingStatusDeclined();
                                    break;

                                case ProtocolDefinitions.ATT_SHARING_STATUS_ACCEPTED:
                                    await HandleSharingStatusAcceptedOrATTShareStart();
                                    break;
                                default:
                                    break;
                            }

                            break;
                        }

                    case ProtocolDefinitions.ATT_PAUSE_RESUME:
                    case ProtocolDefinitions.ATT_SHARE_PAUSE:
                        HandleAgentPausedScreenSharing();
                        break;

                    case ProtocolDefinitions.ATT_STOP:
                    case ProtocolDefinitions.ATT_SHARE_STOP:
                        HandleATTStopProtocol();
                        break;

                    case ProtocolDefinitions.ZS_CONNECTION_DOWN:
                        HandleAgentConnectionDown(Application.Current.Resources[CommonHelper.ATTENDEE_DISCONNECTED_REASON].ToString());
                        break;

                    case ProtocolDefinitions.ZS_NETWORK_STATS:
                        {
                            var NetworkStatsTimeout = Convert.ToInt32(IncomingMessageDetails[1]) * 1000;

                            await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.NETWORK_PAUSE].ToString(),
                                                    HyperlinkID.NetworkStats);

                            await Task.Delay(NetworkStatsTimeout);

                            await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.NETWORK_RESUME].ToString(),
                                                    HyperlinkID.NetworkStats);

                            break;
                        }

                    case ProtocolDefinitions.ZS_UPGRADE_IN_PROGRESS:
                        {
                            var UpgradeInProgressTimeout = Convert.ToInt32(IncomingMessageDetails[1]) * 1000;

                            await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.UPGRADE_IN_PROGRESS].ToString(),
                                                HyperlinkID.NetworkStats);

                            await Task.Delay(UpgradeInProgressTimeout);

                            await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.UPGRADE_SUCCESS].ToString(), HyperlinkID.NetworkStats);
                            break;
                        }

                    case ProtocolDefinitions.ZS_E17_UPGRADE_IN_PROGRESS:
                        {
                            var UpgradeInProgressTimeout = Convert.ToInt32(IncomingMessageDetails[1]) * 1000;

                            await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.PAUSE_FOR_UPGRADE].ToString(),
                                                HyperlinkID.NetworkStats);

                            await Task.Delay(UpgradeInProgressTimeout);

                            await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.RESUME_AFTER_UPGRADE].ToString(), HyperlinkID.NetworkStats);
                            break;
                        }

                    case ProtocolDefinitions.ZS_E17_UPGRADE_VIEWER:
                        break;

                    case ProtocolDefinitions.ZS_ATTENDEE_REQUESTED_FOR_CONTROL:
                        {
                            FeatureDetailsHelper.RemoteControlDetails.RequestReceived();
                            if (MenuItemsStateHelper.IsRemoteControlMenuItemEnabled)
                            {
                                MenuItemsCommandsHelper.RequestControlCommand.Execute(null);
                            }
                            break;
                        }

                    case ProtocolDefinitions.ZS_START_REMOTE_ADMIN_ACCESS:
                        break;

                    case ProtocolDefinitions.ZS_START_SCREEN_SHARING:
                        {
                            NotifyApplicationSharingStart(ApplicationTitle: IncomingMessageDetails[2]);
                            if (MenuItemsStateHelper.IsSharingMenuItemEnabled)
                            {
                                await MenuItemsCommandsHelper.ChangeShareCommand.ExecuteAsync(null);
                            }
                            break;
                        }

                    case ProtocolDefinitions.ZS_ALL_APPLICATION_SHARING:
                        {
                            NotifyApplicationSharingStart(ApplicationTitle: IncomingMessageDetails[1]);
                            if (MenuItemsStateHelper.IsSharingMenuItemEnabled)
                            {
                                await MenuItemsCommandsHelper.ChangeShareCommand.ExecuteAsync(null);
                            }
                            break;
                        }
                    case ProtocolDefinitions.ZS_FILE_SYNC_AGENT_TO_CUSTOMER:// File moved from Agent to your computer.
                        {
                            await FeatureDetailsHelper.CopySyncDetails.NotifyFileMoved(isZPMovedFileToCustomerPC: false);
                            break;
                        }
                    case ProtocolDefinitions.ZS_FILE_SYNC_CUSTOMER_TO_AGENT:// File moved from your computer to Agent.
                        {
                            await FeatureDetailsHelper.CopySyncDetails.NotifyFileMoved(isZPMovedFileToCustomerPC: true);
                            break;
                        }
                    case ProtocolDefinitions.ZS_ATTENDEE_REQESTED_FOR_FILE_TRANSFER:
                        {
                            if (MenuItemsStateHelper.IsFileTransferMenuItemEnabled)
                            {
                                MenuItemsCommandsHelper.FileTransferCommand.Execute(null);
                                await Task.Delay(TimeSpan.FromMilliseconds(FileTransferNotificationNavigation.NotificationOnZPRequestMs)); // Allow some time for the file transfer panel to open, before playing notification sound.
                                PlayNotificationSoundOrNavigateToSummary(FileTransferNotificationNavigation.ShouldNavigateToSummaryList, NotificationSounds.ZoomPresenter_Request);
                            }
                            break;
                        }

                    case ProtocolDefinitions.ZS_SCREEN_CAPTURED:
                        {
                            if (MenuItemsStateHelper.IsScreenCaptureMenuItemEnabled)
                            {
                                FeatureDetailsHelper.AutomaticSaveImageDetails.IsZPRequestedToSave = true;
                                MenuItemsCommandsHelper.CaptureScreenCommand?.Execute(null);
                            }
                            break;
                        }

                    case ProtocolDefinitions.ZS_IMAGE_ACCESS_DENIED:
                        HandleImageAccessDenied();
                        break;

                    case ProtocolDefinitions.ZS_ZA_REBOOT_INITIALIZED:
                        HandleRebootInitiated();
                        break;

                    case ProtocolDefinitions.ZS_AGENT_REBOOTED:
                        HandleRebootReconnected();
                        break;

                    default:
                        Logger.Instance?.Info("Unhandled Protocol " + IncomingMessageDetails[0], nameof(HandleIncomingMessage));
                        break;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async Task HandleSharingStatusWaitingForConfirmation()
        {
            try
            {
                await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.SHARE_CONFIRMATION1].ToString(),
                            HyperlinkID.NetworkStats);
                await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.SHARE_CONFIRMATION2].ToString(),
                            HyperlinkID.NetworkStats);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async Task HandleSharingStatusDeclined()
        {
            try
            {
                await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.SHARING_DECIDED].ToString(), HyperlinkID.NetworkStats);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleAgentPausedScreenSharing()
        {
            try
            {
                if (FeatureDetailsHelper.IsSharingPaused != null)
                {
                    await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.SHARING_PAUSE].ToString(), HyperlinkID.DefaultHyperlinkCommand);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async Task HandleSharingStatusAcceptedOrATTShareStart()
        {
            try
            {
                await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.NOW_SHARING_MESSAGE].ToString(),
                            HyperlinkID.NetworkStats);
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
                if (QuaneVikCloseCommand.IsQuaneVikCloseInitiated)
                {
                    return;
                }
                await NotifyUser(NotificationSeverity.Warning, Application.Current.Resources[CommonHelper.USER_DISCONNECTED].ToString() + Reason, HyperlinkID.NetworkStats);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void GenerateHyperlinkMessageAndCommand(HyperlinkID HyperlinkID, out string HyperlinkMessage, out CommandBase HyperlinkCommand)
        {
            HyperlinkMessage = string.Empty;
            HyperlinkCommand = null;

            try
            {
                switch (HyperlinkID)
                {
                    case HyperlinkID.NetworkStats:
                        HyperlinkMessage = Application.Current.Resources["NetworkStats.Hyperlink"]?.ToString();
                        HyperlinkCommand = MenuItemsCommandsHelper.NetworkStatisticsCommand;
                        break;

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

                if (QuaneVikStates.InSessionInitializationView)
                {
                    StreamerViewNavigationService?.Navigate();
                }

                await NotificationService.ShowNewNotificationAsync(NotificationSeverity, NotificationMessage, HyperlinkMessage, HyperlinkCommand);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleImageAccessDenied()
        {
            try
            {
                await NotifyUser(NotificationSeverity.Warning, Application.Current.Resources[CommonHelper.REQUEST_DENIED].ToString(), HyperlinkID.NetworkStats);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleRebootInitiated()
        {
            FeatureDetailsHelper.RebootDetails.IsRebootInProgress = true;
        }

        /// <summary>
        /// RE initiated launch
        /// </summary>
        private void RenderingEngineProcessHelper_RenderingEngineHandleUpdatedEvent(IntPtr RenderingEngineHandle)
        {
            try
            {
                this.RenderingEngineHandle = RenderingEngineHandle;
                NativeMethods.GetWindowThreadProcessId(RenderingEngineHandle, out int ProcessID);

                PerformanceTracker.StartTrackingProcess(ProcessID);

                StreamerViewNavigationService?.Navigate();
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

        private void HandleRebootReconnected()
        {
            FeatureDetailsHelper.RebootDetails.IsRebootInProgress = false;
        }

        /// <summary>
        /// Does immediately after RE launched & WMCreate
        /// </summary>
        public void ConnectToGateway()
        {
            try
            {
                if (IsFirstRenderingEngineUpdatedEvent)
                {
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

        private async void HandleAgentLeft()
        {
            try
            {
                if (await ConfirmIfRemoteSupportIsEnded())
                {
                    EndSessionCommand.EndSession();
                }
                else
                {
                    EndTimedOutSession();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleAgentLoggingOff()
        {
            try
            {
                var IsUserChoseToEndApplication = await ConfirmIfRemoteSupportIsEnded(AreYouSureDialogType.CloseAfterDisconnection);
                if (IsUserChoseToEndApplication)
                {
                    ExitQuaneVikCommand.IsExitCommandActivated = true;
                    ExitQuaneVikCommand.ExecuteCommand();
                }
                else
                {
                    EndLogOffOrRebootSession();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleAgentReboot()
        {
            try
            {
                var IsUserChoseToEndApplication = await ConfirmIfRemoteSupportIsEnded(AreYouSureDialogType.EndSessionAfterReboot);
                if (IsUserChoseToEndApplication)
                {
                    ExitQuaneVikCommand.IsExitCommandActivated = true;
                    ExitQuaneVikCommand.ExecuteCommand();
                }
                else
                {
                    EndLogOffOrRebootSession();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleZP2IdleTimeout(string Request)
        {
            try
            {
                var RequestStrings = Request.Split(' ');
                ShowEndSessionDueToTimeOutDialog(TimeSpan.FromSeconds(Convert.ToInt32(RequestStrings[1])));
                await ConfirmIfRemoteSupportIsEnded(AreYouSureDialogType.CloseOnTimeOut);
                if (QuaneVikStates.ApplicationState == ApplicationStatesID.InConference)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(Convert.ToInt32(RequestStrings[1])));
                    ExitQuaneVikCommand.ExecuteCommand();
                    return;
                }
                IsIdleSessionTimedOut = true;
                HandleSessionTimedOut();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleNeedIdleSessionConfirmation()
        {
            try
            {
                await NotifyUser(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.MESSAGE_NEED_IDLE_SESSION_CONFIRMATION].ToString(), HyperlinkID.DefaultHyperlinkCommand);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleSessionNotIdle()
        {
            try
            {
                await NotificationService.ShowNewNotificationAsync(NotificationSeverity.Info, Application.Current.Resources[CommonHelper.MESSAGE_SESSION_NOT_IDLE].ToString());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void HandleSessionTimedOut()
        {
            try
            {
                await ConfirmIfRemoteSupportIsEnded(AreYouSureDialogType.EndSessionOnTimeOut);
                EndSessionCommand.EndSession();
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
                if (IsIdleSessionTimedOut)
                {
                    return;
                }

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
                if (IsEndSessionConfirmationNeeded)
                {
                    ShowEndSessionAreYouSureDialog();
                    return true;
                }

                CrashHandlerUtil.Instance?.NotifyProperEnd();
                CrashHandlerUtil.Instance?.RequestCloseCrashHandler();
                CrashHandlerUtil.Instance?.ClosePipe();
                RenderingEngineHandle = IntPtr.Zero;
                UnsubscribeAllIrrelaventEvents();

                CloseAllIrrelevantDialogs();
                Logger.Instance?.Info("Closing Application", nameof(HandleCloseQuaneVik));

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
                isEndSessionAreYouDialogActive = true;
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
                isEndSessionAreYouDialogActive = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Handles zoom app resize or maximize/minimize request
        /// </summary>
        public async Task HandleAppSizeChangedEndedEvent()
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(1.5));//to make sure RE window is loaded properly (for smooth resizing)
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;

                System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(500)).ContinueWith(UITask =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        /// Workaround to trigger App size changed.
                        /// Needed for re-layout for RE to prevent WPF black screen issue
                        if (App.Current.MainWindow != null)
                        {
                            App.Current.MainWindow.Width += 0.01;
                            // Similarly to the Width hack, trigger UIElement.Arrange & Measure.
                            // Without the following line, the remote control RE window does not cover the entire screen.
                            App.Current.MainWindow.InvalidateVisual();
                            App.Current.MainWindow.Height += 0.01;
                        }
                    }));
                });
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Handles zoom app minimize/maximize request
        /// </summary>
        public async Task HandleAppStateChangedEvent()
        {
            try
            {
                if (QuaneVikStates.IsScreensaverActivated)
                {
                    return;
                }

                if (QuaneVikStates.IsOrganizationPolicyEnabledToMinimize)
                {
                    // Organization restricts to swith to RE window on windows key press or swichting thro screenshot diaglog
                    if (DateTimeOffset.Now.ToUnixTimeMilliseconds() > QuaneVikStates.SwitchToRenderingEngineWindowTime)
                    {
                        System.Windows.Application.Current.MainWindow.WindowState = WindowState.Maximized;
                    }
                    return;
                }

                await HandleAppSizeChangedEndedEvent();

                SetAsForegroundWindow(RenderingEngineHandle);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Handles windows display settings resize 
        /// ex: taskbar portrait/landscape
        /// </summary>
        public async Task HandleSystemDisplaySettingsChangedEvent()
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(2000);//to make sure RE window is loaded properly (for smooth resizing)
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;

                System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(1000)).ContinueWith(UITask =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        /// Workaround to trigger App size changed.
                        /// Needed for re-layout for RE to prevent WPF black screen issue
                        if (App.Current.MainWindow != null)
                        {
                            App.Current.MainWindow.Width += 0.01;
                            // Similarly to the Width hack, trigger UIElement.Arrange & Measure.
                            // Without the following line, the remote control RE window does not cover the entire screen.
                            App.Current.MainWindow.InvalidateVisual();
                            App.Current.MainWindow.Height += 0.01;
                            Logger.Instance?.Info($"Zoom App resized for, OnDisplaySettingsChanged.", nameof(HandleSystemDisplaySettingsChangedEvent));
                        }
                    }));
                });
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
            return false;
        }

        private void SendKeyboardProtocol(int VirtualKeyCode, int Unicode, bool IsKeyUp, int ModifierKeys, string KeyboardLocale, bool IsCapsLockToggle, bool IsCapsLockOn)
        {
            try
            {
                var TimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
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
                if (!FeatureDetailsHelper.RemoteControlDetails.CheckIfControlAvailable(isNotifiyNotAvailable: false))
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Warning,
                                        Application.Current.Resources["CantCaptureMouseOrKeyboardEventsSinceNoControl"].ToString(),
                                        Application.Current.Resources["ClickHere"].ToString(),
                                        MenuItemsCommandsHelper.RequestControlCommand);
                    return true;
                }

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
                return true;
            }
        }

        private async void EndSessionCommand_EndSession()
        {
            try
            {
                SessionRecordingTimer.Stop();
                await HandleFileTransferAbortIfAny();
                var IsUserChoseToEndApplication = await ConfirmIfRemoteSupportIsEnded();
                if (IsUserChoseToEndApplication)
                {
                    ExitQuaneVikCommand.ExecuteCommand();
                }
                else
                {
                    EndSessionEndProcess();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void SessionRecordingTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (FeatureDetailsHelper.SessionRecordingDetails?.IsRecordingPaused == false)
                {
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
                if (FeatureDetailsHelper.SessionRecordingDetails.RecordStatus == SessionRecordingStatus.Started
                    && FeatureDetailsHelper.SessionRecordingDetails.RecordingType == RecordingType.Automatic)
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Info,
                                                            Application.Current.Resources["Notify.SessionRecording.Started"].ToString());
                    ResumeSessionRecordingTimer();
                }
                else if (FeatureDetailsHelper.SessionRecordingDetails.RecordStatus != SessionRecordingStatus.Started
                         || FeatureDetailsHelper.SessionRecordingDetails.RecordingType == RecordingType.Disabled)
                {
                    FeatureDetailsHelper.SessionRecordingDetails.IsRecordingPaused = null;
                }
                else if (FeatureDetailsHelper.SessionRecordingDetails.OnDemandSessionRecordingStatus == OnDemandSessionRecordingStatus.Started)
                {
                    ResumeSessionRecordingTimer();
                }
                else if (FeatureDetailsHelper.SessionRecordingDetails.OnDemandSessionRecordingStatus == OnDemandSessionRecordingStatus.Stopped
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

        private async void ElevateToAdminModeDetails_ServiceConfirmSuccess()
        {
            try
            {
                var Message = Application.Current.Resources[CommonHelper.ELEVATE_TO_ADMIN_MODE_NOTIFICATION_MESSAGE].ToString();
                await NotificationService.ShowNewNotificationAsync(NotificationSeverity.InfoWithCommand,
                                                                Message,
                                                                Application.Current.Resources[CommonHelper.RESTART_NOW_LINK].ToString(),
                                                                MenuItemsCommandsHelper.ElevateToAdminModeCommand);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void ElevateToAdminModeDetails_ServiceConfirmFailure()
        {
            try
            {
                await NotificationService.ShowNewNotificationAsync(NotificationSeverity.Error,
                                                        Application.Current.Resources[CommonHelper.SERVICE_CONFIRM_FAILED_NOTIFICATION_MESSAGE].ToString());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void ElevateToAdminModeDetails_LogonSuccess()
        {
            try
            {
                var Message = Application.Current.Resources[CommonHelper.ALREADY_ELEVATED_NOTIFICATION_MESSAGE].ToString();

                await NotificationService.ShowNewNotificationAsync(NotificationSeverity.Info, Message);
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
                var OriginalProxy = ProxyDetector.ProxySettings;
                ProxyDetector.DetectProxy(SessionDetails.WebServer);
                if (!OriginalProxy.Equals(ProxyDetector.ProxySettings))/// Proxy settings changed
                {
                    Logger.Instance?.Info("Proxy settings changed. Updating proxy settings", nameof(UpdateProxySettings));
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

        /// <summary>
        /// Periodically trigger the function from MainWindow.CS instead of getting updated from session api as this may be shown for longer period before gets countered with <see cref="SessionSummaryViewModel.National_Dialing_Code"/>
        /// </summary>
        private async void GetAgentLocationRoutine()
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(2));

                /// Run the below routine only when ACTS did not sent the <see cref="ProtocolDefinitions.ZS_SERVER_KEEP_ALIVE_REQUEST"/> containing pre-populated Daling code and Country from API.
                var IsAcutalAgentLocationYetToBeUpdated = SessionDetails.National_Dialing_Code.IsNullOrEmpty() || ProtocolRequestStatus.UpdateSessionSummary == false;
                ProtocolRequestStatus.UpdateSessionSummary = false;
                while (IsAcutalAgentLocationYetToBeUpdated)
                {
                    Logger.Instance?.Info($"Trying to get agent location. National Code : {SessionDetails.National_Dialing_Code}, {nameof(GetAgentLocationRoutine)}");
                    var AgentLocation = await CountryDetailsService.GetAgentLocationAsync();

                    /// Breack the <see cref="GetAgentLocationRoutine()"/> incase the API Response contain empty National Code.
                    if (AgentLocation.Item1.IsNullOrEmpty())
                    {
                        break;
                    }
                    if (ProtocolRequestStatus.UpdateSessionSummary)
                    {
                        Logger.Instance?.Info("Update Location request from ACTS/SimuSearch(B-63963). HTTP task is breaking.");
                        SessionDetails.National_Dialing_Code = AgentLocation.Item1;
                        SessionDetails.CountryName = AgentLocation.Item2;
                        break;
                    }

                    IsAcutalAgentLocationYetToBeUpdated = !CountryDetailsService.IsCountryKeptIntentionaltlyEmpty() && SessionDetails.National_Dialing_Code != AgentLocation.Item1;

                    /// Try til to get the appropriate National Code (Country Support Number)
                    if (IsAcutalAgentLocationYetToBeUpdated)
                    {
                        await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(ProtocolRequestStatus.EvaluationDelayForAgentLocation));
                        continue;
                    }

                    SessionDetails.National_Dialing_Code = AgentLocation.Item1;
                    SessionDetails.CountryName = AgentLocation.Item2;
                    break;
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
                SessionDetails.SessionDuration = SessionDuration;
                (CurrentViewModel as SessionSummaryViewModel).PopulateSessionSummaryView(SessionDetails, AgentDetails);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async Task UnsubscribeAllIrrelaventEvents()
        {
            try
            {
                WebSocketHandler.UnSubscribeEvents();
                ProtocolHandler.UnSubscribeEvents();
                ElevateToAdminModeDetails.UnSubscribeEvents();
                RenderingEngineCommunicator.Close();
                ProcessHelper.RemoveExitedEvent();
                ProcessHelper.CloseHandle();
                MenuItemsCommandsHelper.UnSubscribeEvents();
                await ShortCutKeysHandler.UnSubscribeEvents();
                SessionRecordingDetails.DisableSessionRecording();
                ClipboardMethods.CloseHandle();
                await JobObject.UnSubscribeEvents();
                await SingleInstanceApp.UnSubscribeEvents();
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

        public async Task CustomerJoinDurationTimerExceeded()
        {
            try
            {
                if (QuaneVikStates.InSessionInitializationView)
                {
                    Application.Current.MainWindow.Hide();

                    await NotifyUser(NotificationSeverity.Warning, Application.Current.Resources[CommonHelper.SUPPORT_AGENT_NOT_AVAILABLE].ToString(), HyperlinkID.DefaultHyperlinkCommand);

                    EndSessionCommand.EndSession();
                }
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
