/*
 * Builds the detail object for each UI feature in one constructor pass and exposes each through
 * its own property. Each object gets only the shared services it needs from the main view model:
 * the license manager, protocol handler, session and agent details, server properties and a few
 * others. This way every feature reads and reacts to the same shared state. One object depends on
 * another, since the remote input details are passed into the blacken screen details, and that
 * fixes their creation order. Construction failures go to the crash handler instead of being
 * thrown to the caller.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.ViewModels;
using QuaneVik.Services;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Initializes details for all features presented within the UI.
    /// </summary>
    public class FeatureDetailsHelper
    {
        /// <summary>
        /// Each property holds the instance built in the constructor. The setters are public, so
        /// other code can swap in a different instance, but this class raises no change
        /// notification, so bindings made against the old instance are not told.
        /// </summary>
        public AdministratorTaskDetails AdministratorTaskDetails { get; set; }
        public BlackenScreenDetails BlackenScreenDetails { get; set; }
        public ChatDetails ChatDetails { get; set; }
        public ClipboardSyncDetails ClipboardSyncDetails { get; set; }
        public ElevateToAdminModeDetails ElevateToAdminModeDetails { get; set; }
        public FileTransferDetails FileTransferDetails { get; set; }
        public ImageQualityDetails ImageQualityDetails { get; set; }
        public InviteTechnicianDetails InviteTechnicianDetails { get; set; }
        public MonitorDetails MonitorDetails { get; set; }
        public PowerOptionDetails PowerOptionDetails { get; set; }
        public QuickLaunchDetails QuickLaunchDetails { get; set; }
        public RemoteAudioDetails RemoteAudioDetails { get; set; }
        public RemoteControlDetails RemoteControlDetails { get; set; }
        public RemoteCursorDetails RemoteCursorDetails { get; set; }
        public RemoteInputDetails RemoteInputDetails { get; set; }
        public RemotePrintDetails RemotePrintDetails { get; set; }
        public ScreenshotDetails ScreenshotDetails { get; set; }
        public ScreenSizeDetails ScreenSizeDetails { get; set; }
        public SendCADDetails SendCADDetails { get; set; }
        public SendClipboardKeystrokesDetails SendClipboardKeystrokesDetails { get; set; }
        public SessionNotesDetails SessionNotesDetails { get; set; }
        public SessionRecordingDetails SessionRecordingDetails { get; set; }
        public SetupUnattendedAccessDetails SetupUnattendedAccessDetails { get; set; }
        public ShareMyScreenDetails ShareMyScreenDetails { get; set; }
        public NetworkStatisticsDetails NetworkStatisticsDetails { get; set; }
        public ExecuteScriptDetails ExecuteScriptDetails { get; set; }
        public VirtualMonitorDetails VirtualMonitorDetails { get; set; }

        /// <summary>
        /// All dependencies are read from the given view model, so its services must be set up
        /// before this runs. A null view model throws on the first assignment and leaves every
        /// property null.
        /// </summary>
        public FeatureDetailsHelper(MainViewModel MainViewModel)
        {
            try
            {
                // The assignments run in order inside one try block. An exception at any step
                // leaves that property and all later ones null, while the earlier ones stay set.
                AdministratorTaskDetails = new AdministratorTaskDetails(MainViewModel.AgentDetails);
                // Created ahead of the blacken screen details because that constructor takes this
                // instance as its last argument; moving this line below it would pass null there.
                RemoteInputDetails = new RemoteInputDetails(MainViewModel.LicenseManager, MainViewModel.ProtocolHandler, MainViewModel.ServerProperties);
                BlackenScreenDetails = new BlackenScreenDetails(MainViewModel.LicenseManager, MainViewModel.AgentDetails, MainViewModel.ProtocolHandler, MainViewModel.ServerProperties, RemoteInputDetails);
                ChatDetails = new ChatDetails(MainViewModel.LicenseManager);
                ClipboardSyncDetails = new ClipboardSyncDetails(MainViewModel.LicenseManager, MainViewModel.ServerProperties, MainViewModel);
                ElevateToAdminModeDetails = new ElevateToAdminModeDetails(MainViewModel.LicenseManager, MainViewModel.ProtocolHandler, MainViewModel.SessionDetails);
                FileTransferDetails = new FileTransferDetails(MainViewModel.LicenseManager, MainViewModel.SessionDetails, MainViewModel.ProtocolHandler, MainViewModel.ProcessService);
                ImageQualityDetails = new ImageQualityDetails(MainViewModel.AgentDetails, MainViewModel.ProtocolHandler);
                InviteTechnicianDetails = new InviteTechnicianDetails(MainViewModel.LicenseManager);
                MonitorDetails = new MonitorDetails(MainViewModel.LicenseManager, MainViewModel.ProtocolHandler, MainViewModel.AgentDetails, MainViewModel.SessionDetails);
                PowerOptionDetails = new PowerOptionDetails(MainViewModel.LicenseManager, MainViewModel.AgentDetails);
                QuickLaunchDetails = new QuickLaunchDetails(MainViewModel.AgentDetails, MainViewModel.ProtocolHandler);
                RemoteAudioDetails = new RemoteAudioDetails(MainViewModel.SessionDetails, MainViewModel.ProxyDetector, MainViewModel.AgentDetails, MainViewModel.ProtocolHandler, MainViewModel.ProcessService);
                RemoteControlDetails = new RemoteControlDetails(MainViewModel.SessionDetails, MainViewModel.ProtocolHandler, MainViewModel.LicenseManager);
                RemoteCursorDetails = new RemoteCursorDetails(MainViewModel.RenderingEngineCommunicator, MainViewModel.ProtocolHandler);
                RemotePrintDetails = new RemotePrintDetails(MainViewModel.SessionDetails, MainViewModel.AgentDetails, MainViewModel.LicenseManager, MainViewModel.ProtocolHandler);
                ScreenshotDetails = new ScreenshotDetails(MainViewModel.LicenseManager);
                // The only feature object built without any shared service.
                ScreenSizeDetails = new ScreenSizeDetails();
                SendCADDetails = new SendCADDetails(MainViewModel.LicenseManager, MainViewModel.AgentDetails);
                SendClipboardKeystrokesDetails = new SendClipboardKeystrokesDetails(MainViewModel.LicenseManager, MainViewModel.ServerProperties, MainViewModel.ProtocolHandler);
                SessionNotesDetails = new SessionNotesDetails(MainViewModel.LicenseManager);
                SessionRecordingDetails = new SessionRecordingDetails(MainViewModel.ProtocolHandler, MainViewModel.HttpClientService);
                SetupUnattendedAccessDetails = new SetupUnattendedAccessDetails(MainViewModel.SessionDetails, MainViewModel.LicenseManager, MainViewModel.ProtocolHandler);
                ShareMyScreenDetails = new ShareMyScreenDetails(MainViewModel.LicenseManager, MainViewModel.ProtocolHandler, MainViewModel.SessionDetails);
                NetworkStatisticsDetails = new NetworkStatisticsDetails(MainViewModel.ProtocolHandler, MainViewModel.SessionDetails, MainViewModel.AgentDetails);
                ExecuteScriptDetails = new ExecuteScriptDetails(MainViewModel.AgentDetails, MainViewModel.LicenseManager);
                VirtualMonitorDetails = new VirtualMonitorDetails(MainViewModel.AgentDetails, MainViewModel.LicenseManager, MainViewModel.ProtocolHandler, MainViewModel.SessionDetails);
            }
            catch (System.Exception E)
            {
                // The exception goes to the crash handler when one exists and is otherwise
                // dropped, so the caller gets a partly filled helper instead of an exception.
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }
    }
}
