/*
 * Handles the end-session click: it records a feature event, logs the click, sends the stop-all
 * protocol to the gateway and then raises EndSession so listeners can react.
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
    public class EndSessionCommand : CommandBase
    {
        public event Action EndSession;

        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                TrackFeatureEvent("");
                Logger.Instance.Info("End session clicked");
                // The stop message goes out before EndSession fires, so subscribers run only after
                // the gateway has been told.
                ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.ATT_STOP_ALL);
                EndSession?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
