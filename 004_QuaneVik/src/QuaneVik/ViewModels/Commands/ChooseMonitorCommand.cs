/*
 * Sends a monitor-share request to the gateway when the multi-monitor feature is licensed,
 * appending the command parameter to the protocol text. Failures in construction or execution go
 * to the crash handler instead of propagating.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Resources;
using QuaneVik.Services.Thread;
using System;
using System.Threading.Tasks;

namespace QuaneVik.ViewModels.Commands
{
    public class ChooseMonitorCommand : CommandBase
    {
        private readonly LicenseManager LicenseManager;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="LicenseManager"></param>
        public ChooseMonitorCommand(LicenseManager LicenseManager)
        {
            try
            {
                this.LicenseManager = LicenseManager;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        
        /// <summary>
        /// clicked action for monitor options
        /// </summary>
        /// <param name="parameter"></param>
        public override async void Execute(object parameter)
        {
            try
            {
                // Task.Delay(0) returns an already completed task, so the code after the await
                // runs at once on the calling thread.
                await Task.Delay(0);
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.MultiMonitor))
                {
                    TrackFeatureEvent();
                    Logger.Instance?.Info("Choose monitor clicked", nameof(Execute));

                    //Sending the protocol for monitor selection to viewer gateway
                    ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.CMD_SHARE_MONITOR + " " + parameter.ToString());
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
}
