/*
 * Toggles display of the remote cursor and keeps a shared RemoteCursorDetails flag, the gateway
 * and the rendering engine in step. Execute flips IsShowRemoteCursorActive, sends the gateway an
 * enable-remote-cursor message, and asks the rendering engine to show or hide the cursor. Whenever
 * RemoteCursorDetails raises AgentDetailsParsed, the handler resends only the rendering-engine
 * request, based on the current flag. That way the rendering engine follows a value set elsewhere
 * without a gateway message.
 */
using QuaneVik.Services.Communication;
using QuaneVik.Models.FeatureDetails;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Resources;
using CSharpUtils.Logger;
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Threading.Tasks;


namespace QuaneVik.ViewModels.Commands
{
    public class ShowRemoteCursorCommand : CommandBase
    {
        private RemoteCursorDetails RemoteCursorDetails { get; }
        private RenderingEngineCommunicator RenderingEngineCommunicator { get; }

        public ShowRemoteCursorCommand(RemoteCursorDetails RemoteCursorDetails, RenderingEngineCommunicator RenderingEngineCommunicator)
        {
            try
            {
                this.RemoteCursorDetails = RemoteCursorDetails;
                // The subscription is made before RenderingEngineCommunicator is assigned. If
                // RemoteCursorDetails is null, this line throws, the crash handler receives the
                // exception, and the communicator stays unset.
                this.RemoteCursorDetails.AgentDetailsParsed += RemoteCursorDetails_AgentDetailsParsed;
                this.RenderingEngineCommunicator = RenderingEngineCommunicator;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        public void RemoteCursorDetails_AgentDetailsParsed()
        {
            try
            {
                // Reads the flag as it stands when the event fires; nothing is toggled here.
                if (RemoteCursorDetails.IsShowRemoteCursorActive)
                {
                    RenderingEngineCommunicator.SendMessage(ProtocolDefinitions.RE_REQUEST_SHOW_REMOTE_CURSOR, null);
                }
                else
                {
                    RenderingEngineCommunicator.SendMessage(ProtocolDefinitions.RE_REQUEST_HIDE_REMOTE_CURSOR, null);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);

                // The flag is updated before either message is sent, so a handler reading it
                // afterwards sees the new value. The show branch passes 1 to the gateway format
                // and the hide branch passes 0.
                if (!RemoteCursorDetails.IsShowRemoteCursorActive)
                {
                    Logger.Instance?.Info("Show remote cursor clicked");
                    TrackFeatureEvent("ShowRemoteCursor");
                    RemoteCursorDetails.IsShowRemoteCursorActive = true;
                    ProtocolHandler.SendProtocolToGateway(String.Format(ProtocolDefinitions.FWD_ENABLE_REMOTE_CURSOR, 1));
                    RenderingEngineCommunicator.SendMessage(ProtocolDefinitions.RE_REQUEST_SHOW_REMOTE_CURSOR, null);
                }
                else
                {
                    Logger.Instance?.Info("Hide remote cursor clicked");
                    TrackFeatureEvent("HideRemoteCursor");
                    RemoteCursorDetails.IsShowRemoteCursorActive = false;
                    ProtocolHandler.SendProtocolToGateway(String.Format(ProtocolDefinitions.FWD_ENABLE_REMOTE_CURSOR, 0));
                    RenderingEngineCommunicator.SendMessage(ProtocolDefinitions.RE_REQUEST_HIDE_REMOTE_CURSOR, null);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        } 
    }
}
