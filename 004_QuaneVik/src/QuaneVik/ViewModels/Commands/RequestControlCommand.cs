/*
 * Sends either a control request or a give-up message to the gateway, depending on whether control
 * is currently available to this side. Each message is a text protocol line that carries the
 * session's client ID. After either message, the command raises CloseControlRestrictionDialog so
 * that any listener can dismiss its dialog.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Threading.Tasks;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.SessionDetails;

namespace QuaneVik.ViewModels.Commands
{
    #region RequestControl Command
    public class RequestControlCommand : CommandBase
    {
        #region Properties
        private SessionDetails SessionDetails { get; }
        private RemoteControlDetails RemoteControlDetails { get; }
        #endregion

        public event Action CloseControlRestrictionDialog;

        public RequestControlCommand(SessionDetails SessionDetails, RemoteControlDetails RemoteControlDetails)
        {
            try
            {
                this.SessionDetails = SessionDetails;
                this.RemoteControlDetails = RemoteControlDetails;
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                // When control is held, the give-up message is sent and IsControlAvailable is
                // cleared at once, without waiting for a reply. The request path does not touch
                // the flag here.
                if (RemoteControlDetails.CheckIfControlAvailable(false))
                {
                    TrackFeatureEvent("GiveUpControl");
                    Logger.Instance?.Info("Give up control clicked");
                    // For example, a ClientID of 42 produces the line "CTRL GIVEUP 42", and the
                    // request branch sends "CTRL ASK 42".
                    ProtocolHandler.SendProtocolToGateway("CTRL GIVEUP " + SessionDetails.ClientID);
                    RemoteControlDetails.IsControlAvailable = false;
                }
                else
                {
                    TrackFeatureEvent("RequestControl");
                    Logger.Instance?.Info("Request control clicked");
                    ProtocolHandler.SendProtocolToGateway("CTRL ASK " + SessionDetails.ClientID);
                }
                // This is raised on both paths. With no subscribers, the null-conditional call
                // does nothing.
                CloseControlRestrictionDialog?.Invoke();
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
    #endregion
}
