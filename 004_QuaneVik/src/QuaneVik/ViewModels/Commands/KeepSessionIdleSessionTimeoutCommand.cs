/*
 * Handles the choice to keep the session when the idle-timeout prompt appears: it records and logs
 * the click, raises CloseIdleSessionTimeoutDialog so the prompt can be dismissed, then sends the
 * keep-session reply protocol to the gateway.
 */
using System;
using System.Windows;
using QuaneVik.Services.Thread;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Notifications;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Resources;
using System.Threading.Tasks;
using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels.Commands
{
    public class KeepSessionIdleSessionTimeoutCommand : CommandBase
    {
        public event Action CloseIdleSessionTimeoutDialog;

        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                TrackFeatureEvent("");
                Logger.Instance.Info("Keep session in idle session timeout clicked");
                // The close event is raised before the reply is sent, so the dialog's handlers
                // have run even if sending throws.
                CloseIdleSessionTimeoutDialog?.Invoke();
                ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.ZP2_IDLE_TIMEOUT_SESSION_END_CONFIRMATION_RESP_IDLE_KEEP_SESSION);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
