/*
 * Sends the gateway the virtual-monitor open-display-settings message, using an empty string if
 * that definition is null. Then runs the inherited UserConfirmedYesCommand Execute with the same
 * parameter.
 */
using System;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Resources;

using System.Threading.Tasks;
using System.Windows;


namespace QuaneVik.ViewModels.Commands
{
    public class OpenDisplaySettingsCommand : UserConfirmedYesCommand
    {
        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);

                TrackFeatureEvent("");

                ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.ZP2_VIRTUAL_MONITOR_OPEN_DISPLAY_SETTINGS ?? "");

                // Reached only if the send did not throw.
                base.Execute(parameter);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
