/*
 * Handles the upgrade-plan click by passing the UpgradeLink.PlanDetails resource string to
 * Process.Start, which asks the shell to open it.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace QuaneVik.ViewModels.Commands
{
    public class UpgradePlanCommand : CommandBase
    {
        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                TrackFeatureEvent("");
                Logger.Instance.Info("Upgrade plan clicked");
                // If the key is absent the lookup yields null and ToString throws, which the catch
                // passes to the crash handler.
                string link = Application.Current.Resources["UpgradeLink.PlanDetails"].ToString();
                Process.Start(link);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
