using CSharpUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Resources;
using System;
using System.Threading.Tasks;

namespace QuaneVik.ViewModels.Commands
{
    public class GetDeviceDetailsCommand : CommandBase
    {
        AgentDetails AgentDetails { get; }

        public GetDeviceDetailsCommand(AgentDetails AgentDetails)
        {
            try
            {
                this.AgentDetails = AgentDetails;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);

                if (!AgentDetails.IsDetailsUpdated)
                {
                    if (AgentDetails.IsWindowsAgent)
                    {
                        TrackFeatureEvent("");
                        Logger.Instance?.Info("Request Device Details Protocol is triggered");
                        ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_SEND_DEVICE_DETAILS);
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
