/*
 * Lets the chat action run only when the license allows the InstantChat feature. When the check
 * passes, Execute records a feature event, logs the click and raises ChatClicked for whoever opens
 * the chat window; when it fails, nothing happens.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Models.PermissionsManager;
using System;
using System.Threading.Tasks;
using QuaneVik.ViewModels;

namespace QuaneVik.ViewModels.Commands
{
    public class ChatCommand : CommandBase
    {
        private readonly LicenseManager LicenseManager;
        public event Action ChatClicked;
        public ChatCommand(LicenseManager LicenseManager)
        {
            try
            {
                this.LicenseManager = LicenseManager;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                // Task.Delay(0) completes at once, so this check runs synchronously. Any
                // exception, including one from a null LicenseManager, goes to the crash handler.
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.InstantChat))
                {
                    TrackFeatureEvent("");
                    Logger.Instance?.Info("ChatCommand clicked");
                    ChatClicked?.Invoke();
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }
    }
}
