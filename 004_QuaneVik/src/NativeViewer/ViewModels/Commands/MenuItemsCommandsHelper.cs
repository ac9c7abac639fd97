/*
 * Builds every viewer menu command from the services and feature-detail objects exposed by
 * MainViewModel, and funnels their feature-usage events into one analytics stream. The constructor
 * creates each command, passing shared instances such as RemoteControlDetails and LicenseManager
 * to many of them. It subscribes each command's TrackFeature to CommandBaseTrackFeature, which
 * wraps the feature name with session, module and version data in a JObject and re-raises it
 * through this class's TrackFeature event. UnSubscribeEvents detaches those handlers by reflecting
 * over the public command properties, so it reaches only commands stored there.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Services.Thread;
using QuaneVik.Dialogs;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace QuaneVik.ViewModels.Commands
{
    /// <summary>
    /// Each command property is set once, in the constructor, and can only be read from outside.
    /// Any property the constructor had not reached when an exception was thrown stays null.
    /// </summary>
    public class MenuItemsCommandsHelper
    {
        /// <summary>
        /// Supplies every service handed to the commands, and the session values read each time a
        /// feature is tracked. Because this property is private, the reflection in
        /// UnSubscribeEvents does not see it.
        /// </summary>
        private MainViewModel MainViewModel { get; set; }
        public CommandBase InviteTechnicianCommand { get; private set; }
        public CommandBase ShareMyScreenCommand { get; private set; }
        public CommandBase SendCADCommand { get; private set; }
        public CommandBase SendClipboardKeystrokesCommand { get; private set; }
        public CommandBase ChooseMonitorCommand { get; private set; }
        public CommandBase ShowRemoteCursorCommand { get; private set; }
        public CommandBase RemoteAudioCommand { get; private set; }
        public CommandBase RequestControlCommand { get; private set; }
        public CommandBase ElevateToAdminModeCommand { get; private set; }
        public CommandBase RemotePrintCommand { get; private set; }
        public CommandBase ConfigurePrinterCommand { get; private set; }
        public CommandBase BlackenScreenCommand { get; private set; }
        public CommandBase RemoteInputCommand { get; private set; }
        public CommandBase ChatCommand { get; private set; }
        public CommandBase SendChatCommand { get; private set; }
        public CommandBase SendFilesCommand { get; private set; }
        public CommandBase ReceiveFilesCommand { get; private set; }
        public CommandBase FileTransferCommand { get; private set; }
        public CommandBase ScreenShotSaveAsCommand { get; private set; }
        public CommandBase ScreenShotCommand { get; private set; }
        public CommandBase ScreenSizeCommand { get; private set; }
        public CommandBase ImageQualityAutoCommand { get; private set; }
        public CommandBase ImageQuality100Command { get; private set; }
        public CommandBase ImageQuality75Command { get; private set; }
        public CommandBase ImageQuality50Command { get; private set; }
        public CommandBase ImageQuality25Command { get; private set; }
        public CommandBase FullScreenCommand { get; private set; }
        public CommandBase InviteCustomerViaEmailSendInviteCommand { get; private set; }
        public CommandBase InviteCustomerViaEmailCommand { get; private set; }
        public CommandBase InviteTechnicianSendInviteCommand { get; private set; }
        public CommandBase CopyImageToClipboardCommand { get; private set; }
        public CommandBase CopyTextToClipboardCommand { get; private set; }
        public CommandBase UpgradePlanCommand { get; private set; }
        public CommandBase EndSessionCommand { get; private set; }
        public CommandBase KeepSessionIdleSessionTimeoutCommand { get; private set; }
        public CommandBase SaveSessionNotesCommand { get; private set; }
        public CommandBase SessionNotesCommand { get; private set; }
        public CommandBase ApplyCredentialsCommand { get; private set; }
        public CommandBase ChooseFromCredentialManagerCommand { get; private set; }
        public CommandBase PromptAtCustomerEndCommand { get; private set; }
        public CommandBase SubmitFeedbackCommand { get; private set; }
        public CommandBase LeaveFeedbackCommand { get; private set; }
        public CommandBase GetDeviceDetailsCommand { get; private set; }
        public CommandBase RequestScreenResolutionCommand { get; private set; }
        public CommandBase QuickLaunchCommand { get; private set; }
        public CommandBase AdministratorTaskCommand { get; private set; }
        public CommandBase PowerOptionCommand { get; private set; }
        public CommandBase SetupUnattendedAccessCommand { get; private set; }
        public CommandBase SessionRecordingCommand { get; private set; }
        public CommandBase ClipboardSyncCommand { get; private set; }
        public CommandBase NetworkStatisticsCommand { get; private set; }
        public CommandBase OpenScriptCommand { get; private set; }
        public CommandBase VirtualMonitorCommand { get; private set; }
        /// <summary>
        /// Carries the enriched payload built in CommandBaseTrackFeature. When there is no
        /// subscriber, the null-conditional raise simply drops the payload.
        /// </summary>
        public event Action<JObject> TrackFeature;
        /// <summary>
        /// Order matters here: several commands take other commands as arguments, so each inner
        /// command is built before the command that wraps it. Examples are ConfigurePrinterCommand
        /// before RemotePrintCommand, and SendFilesCommand and ReceiveFilesCommand before
        /// FileTransferCommand. Moving a wrapper above its inner command would pass it null.
        /// </summary>
        public MenuItemsCommandsHelper(MainViewModel MainViewModel)
        {
            try
            {
                Logger.Instance?.Debug("Initializing MenuItems Commands Helper");
                this.MainViewModel = MainViewModel;
                CopyImageToClipboardCommand = new CopyImageToClipboardCommand();
                CopyImageToClipboardCommand.TrackFeature += CommandBaseTrackFeature;
                CopyTextToClipboardCommand = new CopyTextToClipboardCommand();
                CopyTextToClipboardCommand.TrackFeature += CommandBaseTrackFeature;
                UpgradePlanCommand = new UpgradePlanCommand();
                UpgradePlanCommand.TrackFeature += CommandBaseTrackFeature;
                GetDeviceDetailsCommand = new GetDeviceDetailsCommand(MainViewModel.AgentDetails);
                GetDeviceDetailsCommand.TrackFeature += CommandBaseTrackFeature;
                EndSessionCommand = new EndSessionCommand();
                EndSessionCommand.TrackFeature += CommandBaseTrackFeature;
                // The new RequestControlCommand is handed back to the shared RemoteControlDetails
                // right after creation, before any later command that shares that object is built.
                RequestControlCommand = new RequestControlCommand(MainViewModel.SessionDetails, MainViewModel.FeatureDetailsHelper.RemoteControlDetails);
                MainViewModel.FeatureDetailsHelper.RemoteControlDetails.UpdateRequestControlCommand(RequestControlCommand);
                RequestControlCommand.TrackFeature += CommandBaseTrackFeature;
                // The send-invite command is created first so it can be passed into
                // InviteTechnicianCommand. Both commands get their own tracking subscription, so
                // each reports its own feature events.
                InviteTechnicianSendInviteCommand = new InviteTechnicianSendInviteCommand(MainViewModel.HttpClientService);
                InviteTechnicianSendInviteCommand.TrackFeature += CommandBaseTrackFeature;
                InviteTechnicianCommand = new InviteTechnicianCommand(MainViewModel.LicenseManager, InviteTechnicianSendInviteCommand);
                InviteTechnicianCommand.TrackFeature += CommandBaseTrackFeature;
                ShareMyScreenCommand = new ShareMyScreenCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.SessionDetails);
                ShareMyScreenCommand.TrackFeature += CommandBaseTrackFeature;
                SendCADCommand = new SendCtrlAltDelCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.FeatureDetailsHelper.ElevateToAdminModeDetails);
                SendCADCommand.TrackFeature += CommandBaseTrackFeature;
                ChooseMonitorCommand = new ChooseMonitorCommand(MainViewModel.LicenseManager);
                ChooseMonitorCommand.TrackFeature += CommandBaseTrackFeature;
                ShowRemoteCursorCommand = new ShowRemoteCursorCommand(MainViewModel.FeatureDetailsHelper.RemoteCursorDetails, MainViewModel.RenderingEngineCommunicator);
                ShowRemoteCursorCommand.TrackFeature += CommandBaseTrackFeature;
                RemoteAudioCommand = new RemoteAudioCommand(MainViewModel.FeatureDetailsHelper.RemoteAudioDetails, MainViewModel.AgentDetails, MainViewModel.DependencyManager);
                RemoteAudioCommand.TrackFeature += CommandBaseTrackFeature;
                ConfigurePrinterCommand = new ConfigurePrinterCommand(MainViewModel.SessionDetails, MainViewModel.FeatureDetailsHelper.RemoteControlDetails);
                ConfigurePrinterCommand.TrackFeature += CommandBaseTrackFeature;
                // This command receives the ConfigurePrinterCommand built just above, plus the
                // UserPermissionHandler that other commands also share.
                RemotePrintCommand = new RemotePrintCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.FeatureDetailsHelper.ElevateToAdminModeDetails, MainViewModel.LicenseManager, MainViewModel.FeatureDetailsHelper.RemotePrintDetails, ConfigurePrinterCommand, MainViewModel.UserPermissionHandler);
                RemotePrintCommand.TrackFeature += CommandBaseTrackFeature;
                ElevateToAdminModeCommand = new ElevateToAdminModeCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.AgentDetails, MainViewModel.ServerProperties);
                ElevateToAdminModeCommand.TrackFeature += CommandBaseTrackFeature;
                SendClipboardKeystrokesCommand = new SendClipboardKeystrokesCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.ServerProperties);
                SendClipboardKeystrokesCommand.TrackFeature += CommandBaseTrackFeature;
                BlackenScreenCommand = new BlackenScreenCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.FeatureDetailsHelper.BlackenScreenDetails, MainViewModel.UserPermissionHandler, MainViewModel.FeatureDetailsHelper.ElevateToAdminModeDetails);
                BlackenScreenCommand.TrackFeature += CommandBaseTrackFeature;
                RemoteInputCommand = new RemoteInputCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.FeatureDetailsHelper.RemoteInputDetails, MainViewModel.UserPermissionHandler, MainViewModel.FeatureDetailsHelper.ElevateToAdminModeDetails);
                RemoteInputCommand.TrackFeature += CommandBaseTrackFeature;
                QuickLaunchCommand = new QuickLaunchCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails);
                QuickLaunchCommand.TrackFeature += CommandBaseTrackFeature;
                AdministratorTaskCommand = new AdministratorTasksCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails);
                AdministratorTaskCommand.TrackFeature += CommandBaseTrackFeature;
                PowerOptionCommand = new PowerOptionsCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.FeatureDetailsHelper.ElevateToAdminModeDetails);
                PowerOptionCommand.TrackFeature += CommandBaseTrackFeature;
                // The property type is CommandBase, so a caller that needs the ChatClicked event
                // has to cast it to ChatCommand. That event is not wired here.
                ChatCommand = new ChatCommand(MainViewModel.LicenseManager);
                ChatCommand.TrackFeature += CommandBaseTrackFeature;
                // SendChatCommand gets no TrackFeature subscription here, so feature events it
                // raises do not reach CommandBaseTrackFeature or this class's TrackFeature.
                SendChatCommand = new SendChatCommand();
                SendFilesCommand = new SendFilesCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.SessionDetails, MainViewModel.ProtocolHandler, MainViewModel.AgentDetails);
                SendFilesCommand.TrackFeature += CommandBaseTrackFeature;
                ReceiveFilesCommand = new ReceiveFilesCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.SessionDetails);
                ReceiveFilesCommand.TrackFeature += CommandBaseTrackFeature;
                // Building FileTransferCommand also subscribes it to
                // DependencyManager.ExecuteFileTransfer inside its own constructor.
                // UnSubscribeEvents removes only the tracking handler, not that subscription.
                FileTransferCommand = new FileTransferCommand(MainViewModel.AgentDetails, MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.UserPermissionHandler, MainViewModel.FeatureDetailsHelper.FileTransferDetails, MainViewModel.SessionDetails, SendFilesCommand, ReceiveFilesCommand, MainViewModel.DependencyManager);
                FileTransferCommand.TrackFeature += CommandBaseTrackFeature;
                ScreenShotSaveAsCommand = new ScreenShotSaveAsCommand();
                ScreenShotSaveAsCommand.TrackFeature += CommandBaseTrackFeature;
                // ScreenShotCommand wraps the clipboard and save-as commands created earlier.
                // Those inner commands keep their own tracking subscriptions, so one screenshot
                // flow can report through several commands.
                ScreenShotCommand = new ScreenShotCommand(CopyImageToClipboardCommand, ScreenShotSaveAsCommand, MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.UserPermissionHandler);
                ScreenShotCommand.TrackFeature += CommandBaseTrackFeature;
                ScreenSizeCommand = new ScreenSizeCommand(MainViewModel.FeatureDetailsHelper.ScreenSizeDetails, MainViewModel.RenderingEngineCommunicator);
                ScreenSizeCommand.TrackFeature += CommandBaseTrackFeature;
                ImageQualityAutoCommand = new ImageQualityAutoCommand();
                ImageQualityAutoCommand.TrackFeature += CommandBaseTrackFeature;
                ImageQuality100Command = new ImageQuality100Command();
                ImageQuality100Command.TrackFeature += CommandBaseTrackFeature;
                ImageQuality75Command = new ImageQuality75Command();
                ImageQuality75Command.TrackFeature += CommandBaseTrackFeature;
                ImageQuality50Command = new ImageQuality50Command();
                ImageQuality50Command.TrackFeature += CommandBaseTrackFeature;
                ImageQuality25Command = new ImageQuality25Command();
                ImageQuality25Command.TrackFeature += CommandBaseTrackFeature;
                FullScreenCommand = new FullScreenCommand(MainViewModel.QuaneVikStates);
                FullScreenCommand.TrackFeature += CommandBaseTrackFeature;
                RequestScreenResolutionCommand = new RequestScreenResolutionCommand();
                RequestScreenResolutionCommand.TrackFeature += CommandBaseTrackFeature;
                InviteCustomerViaEmailSendInviteCommand = new InviteCustomerViaEmailSendInviteCommand(MainViewModel.HttpClientService);
                InviteCustomerViaEmailSendInviteCommand.TrackFeature += CommandBaseTrackFeature;
                // The email invite command wraps the send-invite command built on the line above,
                // so the send step must exist first.
                InviteCustomerViaEmailCommand = new InviteCustomerViaEmailCommand(InviteCustomerViaEmailSendInviteCommand);
                InviteCustomerViaEmailCommand.TrackFeature += CommandBaseTrackFeature;
                KeepSessionIdleSessionTimeoutCommand = new KeepSessionIdleSessionTimeoutCommand();
                KeepSessionIdleSessionTimeoutCommand.TrackFeature += CommandBaseTrackFeature;
                SaveSessionNotesCommand = new SaveSessionNotesCommand(MainViewModel.HttpClientService, MainViewModel.SessionDetails);
                SaveSessionNotesCommand.TrackFeature += CommandBaseTrackFeature;
                // SessionNotesCommand receives SaveSessionNotesCommand along with the same
                // SessionDetails and HttpClientService that the save command uses.
                SessionNotesCommand = new SessionNotesCommand(MainViewModel.SessionDetails, MainViewModel.LicenseManager, SaveSessionNotesCommand, MainViewModel.HttpClientService);
                SessionNotesCommand.TrackFeature += CommandBaseTrackFeature;
                ApplyCredentialsCommand = new ApplyCredentialsCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.HttpClientService, MainViewModel.SessionDetails);
                ApplyCredentialsCommand.TrackFeature += CommandBaseTrackFeature;
                ChooseFromCredentialManagerCommand = new ChooseCredentialsFromCredentialManagerCommand(MainViewModel.HttpClientService, MainViewModel.SessionDetails, MainViewModel.FeatureDetailsHelper.RemoteControlDetails);
                ChooseFromCredentialManagerCommand.TrackFeature += CommandBaseTrackFeature;
                PromptAtCustomerEndCommand = new PromptAtCustomerEndCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.AgentDetails, MainViewModel.ServerProperties);
                // The three credential commands are handed to ElevateToAdminModeDetails in one
                // call, so that call must come after all three exist. That is why it sits after
                // PromptAtCustomerEndCommand is created and before its subscription.
                MainViewModel.FeatureDetailsHelper.ElevateToAdminModeDetails.UpdateEnterAdminCredentialsDialogCommands(ApplyCredentialsCommand, ChooseFromCredentialManagerCommand, PromptAtCustomerEndCommand);
                PromptAtCustomerEndCommand.TrackFeature += CommandBaseTrackFeature;
                SubmitFeedbackCommand = new SubmitFeedbackCommand(MainViewModel.HttpClientService, MainViewModel.SessionDetails, MainViewModel.AgentDetails);
                SubmitFeedbackCommand.TrackFeature += CommandBaseTrackFeature;
                // LeaveFeedbackCommand wraps SubmitFeedbackCommand, which must therefore be built
                // first.
                LeaveFeedbackCommand = new LeaveFeedbackCommand(SubmitFeedbackCommand);
                LeaveFeedbackCommand.TrackFeature += CommandBaseTrackFeature;
                SetupUnattendedAccessCommand = new SetupUnattendedAccessCommand(MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.LicenseManager, MainViewModel.HttpClientService, MainViewModel.FeatureDetailsHelper.ElevateToAdminModeDetails, MainViewModel.AgentDetails);
                SetupUnattendedAccessCommand.TrackFeature += CommandBaseTrackFeature;
                SessionRecordingCommand = new SessionRecordingCommand(MainViewModel.FeatureDetailsHelper.SessionRecordingDetails, MainViewModel.AgentDetails);
                SessionRecordingCommand.TrackFeature += CommandBaseTrackFeature;
                ClipboardSyncCommand = new ClipboardSyncCommand(MainViewModel.LicenseManager, MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.FeatureDetailsHelper.ClipboardSyncDetails);
                ClipboardSyncCommand.TrackFeature += CommandBaseTrackFeature;
                NetworkStatisticsCommand = new NetworkStatisticsCommand(MainViewModel.FeatureDetailsHelper.NetworkStatisticsDetails);
                NetworkStatisticsCommand.TrackFeature += CommandBaseTrackFeature;
                OpenScriptCommand = new OpenScriptCommand(MainViewModel.AgentDetails, MainViewModel.LicenseManager, MainViewModel.FeatureDetailsHelper.RemoteControlDetails, MainViewModel.UserPermissionHandler, MainViewModel.SessionDetails);
                OpenScriptCommand.TrackFeature += CommandBaseTrackFeature;
                VirtualMonitorCommand = new VirtualMonitorCommand(MainViewModel.LicenseManager, MainViewModel.SessionDetails);
                VirtualMonitorCommand.TrackFeature += CommandBaseTrackFeature;
                // VirtualMonitorDetails receives the command only after its tracking subscription
                // is in place, making this the last step of construction.
                MainViewModel.FeatureDetailsHelper.VirtualMonitorDetails.UpdateVirtualMonitorDialogCommand(VirtualMonitorCommand);
            }
            catch (Exception e)
            {
                // The exception is handed to the crash handler and not rethrown, so the caller
                // still gets this object, partly built, with null for every command not yet
                // reached.
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Detaches CommandBaseTrackFeature from each command held in a public property, found by
        /// reflection instead of a hand-kept list. GetType() returns the runtime type, so public
        /// properties added by a subclass are included as well. A command kept in a field or a
        /// non-public property would stay subscribed.
        /// </summary>
        public void UnSubscribeEvents()
        {
            try
            {
                foreach (PropertyInfo CommandProperty in GetType().GetProperties())
                {
                    // The pattern match skips properties that are null, such as commands never
                    // created after an early constructor failure, and properties that do not hold
                    // a CommandBase. The loop therefore also runs after a partial construction.
                    if (CommandProperty.GetValue(this) is CommandBase Command)
                    {
                        Command.TrackFeature -= CommandBaseTrackFeature;
                    }
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Turns the bare feature name raised by any command into the analytics payload. Session
        /// values are read at call time, so they describe the session when the feature is used, not
        /// when the command was created.
        /// </summary>
        private void CommandBaseTrackFeature(string FeatureName)
        {
            try
            {
                // VERSION comes from the assembly that contains this class. SESSION_TYPE is
                // UNATTENDED when IsSessionURS is true and REMOTE_SUPPORT otherwise. If
                // SessionDetails is null, this throws and the crash handler runs, so no event is
                // raised.
                var obj = new JObject
                {
                    { "SESSION_ID", MainViewModel.SessionDetails.SessionID },
                    { "MODULE", "NativeViewer" },
                    { "VERSION", Assembly.GetExecutingAssembly().GetName().Version.ToString()},
                    { "SESSION_TYPE", MainViewModel.SessionDetails.IsSessionURS ? "UNATTENDED" : "REMOTE_SUPPORT" },
                    { "FEATURE_NAME", FeatureName},
                    { "ZUID", MainViewModel.SessionDetails.Zuid },
                    { "ZSOID", MainViewModel.SessionDetails.Zsoid }
                };
                // A new JObject is built for each call, so subscribers can keep or change the one
                // they receive without affecting later events.
                TrackFeature?.Invoke(obj);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }
    }
}
