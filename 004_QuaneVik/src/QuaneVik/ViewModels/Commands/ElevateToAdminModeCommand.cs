/*
 * Asks the gateway to switch the remote session to service (admin) mode, picking one of three
 * protocol commands from agent and server properties. The click only proceeds when the feature is
 * licensed and RemoteControlDetails.CheckIfControlAvailable(true) passes. The four collaborators
 * are taken in the constructor and read on each click, so their values at click time decide the
 * request.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.ServerProperties;
using QuaneVik.Resources;
using QuaneVik.Services.Thread;
using System;
using System.Threading.Tasks;

namespace QuaneVik.ViewModels.Commands
{
    public class ElevateToAdminModeCommand : CommandBase
    {
        #region private data members
        private RemoteControlDetails RemoteControlDetails { get; }
        private LicenseManager LicenseManager { get; }
        private AgentDetails AgentDetails { get; }
        private ServerProperties ServerProperties { get; }
        #endregion

        #region constructor
        public ElevateToAdminModeCommand(RemoteControlDetails RemoteControlDetails, LicenseManager LicenseManager,
                                        AgentDetails AgentDetails, ServerProperties ServerProperties)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.LicenseManager = LicenseManager;
                this.AgentDetails = AgentDetails;
                this.ServerProperties = ServerProperties;
            }
            catch (Exception e)
            {
                // Construction errors are logged as fatal here rather than sent to the crash
                // handler as in Execute.
                Logger.Instance?.Fatal("Fatal Error: "
                                                     + e.StackTrace + "\nErrorMessage: " + e.Message,
                                                       ".ctor");
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// command execution on clicking elevate to admin mode
        /// </summary>
        /// <param name="parameter"></param>
        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.ElevateToAdminMode) && RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    TrackFeatureEvent();
                    Logger.Instance?.Info("ElevateToAdminModeCommand clicked", nameof(Execute));

                    // Checks run in order and each sends at most one command and returns: an agent
                    // with viewer-credentials support gets the request form regardless of platform
                    // or UAC setting.
                    if (AgentDetails.isViewerCredentialsForRunAsServiceSupported)
                    {
                        ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_SERVICE_MODE_REQUEST);
                        return;
                    }

                    // Only reached when the first check fails; the old form needs both a Windows
                    // agent and the old UAC server setting.
                    if (AgentDetails.IsWindowsAgent && ServerProperties.IsOldUserAccountControlEnabled)
                    {
                        ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_SERVICE_MODE_OLD);
                        return;
                    }

                    // Fallback for every other agent, such as a non-Windows one or a Windows one
                    // without the old UAC setting.
                    ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_SERVICE_MODE);
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        #endregion

    }
}
