/*
 * Passes the value of the LearnMoreLink.VirtualMonitor application resource to Process.Start. If
 * the resource value is null, ToString throws; that exception, like any Process.Start failure,
 * goes to the crash handler.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Diagnostics;
using System.Windows;

using System.Threading.Tasks;


namespace QuaneVik.ViewModels.Commands
{
    public class VirtualMonitorLearnMoreCommand : UserConfirmedYesCommand
    {
        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);

                TrackFeatureEvent("");

                Process.Start((Application.Current.Resources["LearnMoreLink.VirtualMonitor"]).ToString());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
