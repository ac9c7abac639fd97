/*
 * Asks the customer side for credentials by sending a service-mode forward protocol to the
 * gateway, then raises CloseDialog. Both happen only when RemoteControlDetails reports control
 * available, and the protocol variant depends on the agent and server settings.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Threading.Tasks;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.ServerProperties;
using QuaneVik.Resources;

namespace QuaneVik.ViewModels.Commands
{
    public class PromptAtCustomerEndCommand : CommandBase
    {
        public event Action CloseDialog;
        RemoteControlDetails RemoteControlDetails { get; }
        AgentDetails AgentDetails { get; }
        ServerProperties ServerProperties { get; }
        public PromptAtCustomerEndCommand(RemoteControlDetails RemoteControlDetails, AgentDetails AgentDetails,
            ServerProperties ServerProperties)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.AgentDetails = AgentDetails;
                this.ServerProperties = ServerProperties;
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
        public async override void Execute(object parameter)
        {
            try
            {
                // Task.Delay(0) is already complete, so the rest runs synchronously on the
                // caller's thread.
                await Task.Delay(0);
                if (RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    TrackFeatureEvent();
                    Logger.Instance?.Info("Prompt request credentials at customer end clicked");
                    // FWD_SERVICE_MODE_OLD is sent only for a Windows agent with
                    // IsOldUserAccountControlEnabled set. Any other combination, such as a
                    // non-Windows agent with the flag on, sends FWD_SERVICE_MODE.
                    if (AgentDetails.IsWindowsAgent && ServerProperties.IsOldUserAccountControlEnabled)
                    {
                        ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_SERVICE_MODE_OLD);
                    }
                    else
                    {
                        ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_SERVICE_MODE);
                    }
                    // Raised after the send and only inside the availability branch; when control
                    // is unavailable, CloseDialog is not raised.
                    CloseDialog?.Invoke();
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
    }
}
