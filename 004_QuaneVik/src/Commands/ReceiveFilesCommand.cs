/*
 * Handles the receive-files action by asking the gateway to open a send-file dialog on the remote
 * side for this session's client. When remote control is available it records a feature event,
 * logs the click and sends FWD_FT_OPEN_SEND_FILE followed by a space and the session's ClientID.
 * Exceptions in construction or execution go to the crash handler rather than being thrown.
 */
using CSharpUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Models.ZBHandlers;
using QuaneVik.Resources;
using System.Threading.Tasks;

namespace QuaneVik.ViewModels.Commands
{
    class ReceiveFilesCommand : CommandBase
    {
        #region Properties
        RemoteControlDetails RemoteControlDetails { get; set; }
        SessionDetails SessionDetails { get; set; }
        public FileTransferZBHandler FileTransferZBHandler { get; private set; }
        #endregion

        #region Ctor
        public ReceiveFilesCommand(RemoteControlDetails RemoteControlDetails, SessionDetails SessionDetails)
        {
            // Any failure here goes to the crash handler, so the command can exist with some
            // properties still unset.
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.SessionDetails = SessionDetails;
                FileTransferZBHandler = new FileTransferZBHandler();
            }
            catch (System.Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Awaiting Task.Delay(0) completes at once, so the rest runs on the caller's thread; being
        /// async void, anything thrown after that is only visible through this catch.
        /// </summary>
        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                // When control is not available, nothing is tracked, logged or sent from here.
                if (RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    TrackFeatureEvent("");
                    Logger.Instance?.Info($"Receive files clicked", "Execute");
                    ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_FT_OPEN_SEND_FILE + " " + SessionDetails.ClientID);
                }
            }
            catch (System.Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
    }
}
