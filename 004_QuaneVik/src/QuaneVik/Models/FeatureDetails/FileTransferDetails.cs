/*
 * Tracks whether file transfer may be shown and starts a separate file transfer executable in one
 * of two roles. The license manager pushes visibility changes into a bindable flag. Launching the
 * app role starts the executable with an app switch and then sends an agent-init message to the
 * gateway. An incoming viewer-init protocol starts the same executable with an agent switch. Each
 * role keeps its process and ID, where zero means not running; exit handlers reset them, and each
 * launch first checks that the file exists and its signature matches.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.FileUtils;
using CSharpUtils.Logger;
using CSharpUtils.SignatureUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Diagnostics;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services;
using QuaneVik.Services.NativeMethods;
using QuaneVik.ViewModels;
using Resources = QuaneVik.Resources;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Indicates the status & capability of file transfer feature.
    /// </summary>
    public class FileTransferDetails : ViewModelBase, IProtocolConsumer
    {

        private bool _CanIShowThisFeature;

        /// <summary>
        /// To mark availability of file transfer feature in UI.
        /// </summary>
        public bool CanIShowThisFeature
        {
            get => _CanIShowThisFeature;
            set
            {
                // Only a real change raises PropertyChanged, so repeated license updates carrying
                // the same value cause no UI refresh.
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }
        
        /// <summary>
        /// Combined with the application's base directory, so the executable is expected to sit
        /// beside this program.
        /// </summary>
        private const string FileTransferEXEName = "ZAFileTransfer.exe";

        /// <summary>
        /// Zero means no process of that role is running. A nonzero value is the ID of a process
        /// started here, and the matching exit handler clears it.
        /// </summary>
        public int FileTransferAppProcessID { get; set; }
        public int FileTransferAgentProcessID { get; set; }

        private LicenseManager LicenseManager { get; }
        private QuaneVik.Models.SessionDetails.SessionDetails SessionDetails { get; }
        private IProtocolHandler ProtocolHandler { get; }
        private IProcessService ProcessService { get; }

        /// <summary>
        /// Kept next to the IDs so the running window can be brought forward and the Exited
        /// subscription stays tied to the started process.
        /// </summary>
        private Process FileTransferAppProcess { get; set; }
        private Process FileTransferAgentProcess { get; set; }

        public FileTransferDetails(LicenseManager LicenseManager, QuaneVik.Models.SessionDetails.SessionDetails SessionDetails, IProtocolHandler ProtocolHandler, IProcessService ProcessService)
        {
            try
            {
                FileTransferAppProcessID = 0; FileTransferAgentProcessID = 0;
                this.SessionDetails = SessionDetails;
                this.LicenseManager = LicenseManager;
                // Subscribes to the full file transfer license flag; each update sets
                // CanIShowThisFeature through the handler below.
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.FileTransferFull] +=
                    LicenseManager_UpdateCanIShowFileTransfer;
                this.ProtocolHandler = ProtocolHandler;
                // Registration calls ProtocolHandler, so it must come after that property is
                // assigned.
                RegisterHandlers();
                // A null service argument falls back to the shared process service instance.
                this.ProcessService = ProcessService ?? QuaneVik.Services.ProcessService.Instance;
                Logger.Instance?.Debug($"File Transfer Details initialized successfully");
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        private void LicenseManager_UpdateCanIShowFileTransfer(bool CanIShowThisFeature)
        {
            try
            {
                this.CanIShowThisFeature = CanIShowThisFeature;
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Starts the app role, or focuses it when it is already running. A failed file or
        /// signature check returns early and also skips the gateway message at the end.
        /// </summary>
        public void LaunchFileTransferApp()
        {
            try
            {
                // A nonzero ID means an earlier launch is still alive, so its window is brought to
                // the front instead of starting a second copy.
                if (FileTransferAppProcessID != 0)
                {
                    NativeMethods.SetForegroundWindow(FileTransferAppProcess.MainWindowHandle);
                    return;
                }
                string FileTransferEXEPath = AppDomain.CurrentDomain.BaseDirectory + FileTransferEXEName;
                if (!ValidateFileTransferExecutable(FileTransferEXEPath))
                {
                    return;
                }

                // The session's command line is passed through with a role switch appended, so the
                // child gets the same session arguments as this process; no shell or console
                // window is used.
                ProcessStartInfo Info = new ProcessStartInfo(FileTransferEXEPath)
                {
                    Arguments = SessionDetails.CommandLineArgs + " -FileTransferApp",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                Process FileTransferExe = ProcessService.Start(Info);               

                if (FileTransferExe != null)
                {
                    FileTransferAppProcess = FileTransferExe;
                    // Exited is raised only when EnableRaisingEvents is true. Without it the ID
                    // would never reset, and later launches would only try to focus a window.
                    FileTransferAppProcess.EnableRaisingEvents = true;
                    FileTransferAppProcess.Exited += FileTransferAppProcess_Exited;
                    FileTransferAppProcessID = FileTransferAppProcess.Id;
                    CrashHandlerUtil.Instance?.InitiateChildProcessMonitoring(FileTransferAppProcessID);
                }
                else
                {
                    Logger.Instance?.Error("ZAFileTransfer.exe couldn't be launched");
                }

                // The message is the agent-init command followed by the session's client ID and
                // file transfer gateway, separated by single spaces.
                CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler.SendProtocolToGateway(Resources.ProtocolDefinitions.FWD_INIT_FILETRANSFER_AGENT + " " + SessionDetails.ClientID + " " + SessionDetails.FileTransferGateway);
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        private void FileTransferAppProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                // Clearing both lets the next launch start a new process instead of focusing a
                // window that is gone.
                FileTransferAppProcessID = 0;
                FileTransferAppProcess = null;
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(Resources.ProtocolDefinitions.FWD_INIT_FILETRANSFER_VIEWER, this);
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// The protocol is matched by prefix, so a viewer-init message with trailing arguments
        /// still starts the agent. Anything else is only logged.
        /// </summary>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                string[] SplittedProtocol = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (Protocol.StartsWith(Resources.ProtocolDefinitions.FWD_INIT_FILETRANSFER_VIEWER))
                {
                    LaunchFileTransferAgent();
                }
                else
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n");
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        public void LaunchFileTransferAgent()
        {
            try
            {
                // An agent that is already running makes this call do nothing.
                if (FileTransferAgentProcessID != 0)
                    return;

                // While the app role is running, its window is focused and no agent is started.
                if (FileTransferAppProcessID != 0 && FileTransferAppProcess != null)
                {
                    NativeMethods.SetForegroundWindow(FileTransferAppProcess.MainWindowHandle);
                    return;
                }


                string FileTransferEXEPath = AppDomain.CurrentDomain.BaseDirectory + FileTransferEXEName;
                if (!ValidateFileTransferExecutable(FileTransferEXEPath))
                {
                    return;
                }

                ProcessStartInfo Info = new ProcessStartInfo(FileTransferEXEPath)
                {
                    Arguments = SessionDetails.CommandLineArgs + " -FileTransferAgent",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                Process FileTransferExe = ProcessService.Start(Info);

                if (FileTransferExe != null)
                {
                    FileTransferAgentProcess = FileTransferExe;
                    FileTransferAgentProcess.EnableRaisingEvents = true;
                    FileTransferAgentProcess.Exited += FileTransferAgentProcess_Exited;
                    FileTransferAgentProcessID = FileTransferAgentProcess.Id;
                    CrashHandlerUtil.Instance?.InitiateChildProcessMonitoring(FileTransferAgentProcessID);
                }
                else
                {
                    Logger.Instance?.Error("ZAFileTransfer.exe couldn't be launched");
                }
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        private void FileTransferAgentProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                FileTransferAgentProcessID = 0;
                FileTransferAgentProcess = null;
            }
            catch(Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Virtual so a subclass can replace the check. Returns true only when the file exists and
        /// its signature matches. Either failure is logged, and an exception goes to the crash
        /// handler and yields false.
        /// </summary>
        public virtual bool ValidateFileTransferExecutable(string FileTransferPath)
        {
            try
            {                
                if (!FileHandler.IfFileExists(FileTransferPath))
                {
                    Logger.Instance?.Info("ZAFileTransfer.exe or configuration does not exist at desired location.");
                    return false;
                }

                if (!SignatureUtils.IsSignatureMatch(FileTransferPath))
                {
                    Logger.Instance?.Info("Signature check failed for ZAFileTransfer.exe.");
                    return false;
                }
                return true;
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
            return false;
        }
    }
}
