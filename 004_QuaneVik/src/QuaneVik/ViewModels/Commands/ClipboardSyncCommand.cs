/*
 * Turns clipboard synchronisation on or off when the command runs, but only if the license
 * includes clipboard support and remote control is available. The command keeps no state of its
 * own. It flips IsClipboardSyncActive on the shared ClipboardSyncDetails object, and whatever
 * observes that object reacts to the change.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Threading.Tasks;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;

namespace QuaneVik.ViewModels.Commands
{
    #region ClipboardSync Command
    public class ClipboardSyncCommand : CommandBase
    {
        #region Properties
        private LicenseManager LicenseManager { get; }
        private RemoteControlDetails RemoteControlDetails { get; }
        private ClipboardSyncDetails ClipboardSyncDetails { get; }
        #endregion

        public ClipboardSyncCommand(LicenseManager LicenseManager, RemoteControlDetails RemoteControlDetails, ClipboardSyncDetails ClipboardSyncDetails)
        {
            try
            {
                this.LicenseManager = LicenseManager;
                this.RemoteControlDetails = RemoteControlDetails;
                this.ClipboardSyncDetails = ClipboardSyncDetails;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// Task.Delay(0) returns a task that has already completed, so the await does not yield and
        /// the body runs synchronously on the caller's thread. Any exception, such as one from a
        /// null dependency, goes to the crash handler instead of escaping the async void method.
        /// </summary>
        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                // Both checks must pass, and && skips the control check when the license check
                // fails. If either fails, the click is ignored silently, with no event tracked and
                // nothing logged.
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.ClipboardSupport) && RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    TrackFeatureEvent(string.Empty);
                    Logger.Instance?.Info("ClipboardSyncCommand clicked");
                    if (ClipboardSyncDetails.IsClipboardSyncActive)
                        ClipboardSyncDetails.IsClipboardSyncActive = false;
                    else
                        ClipboardSyncDetails.IsClipboardSyncActive = true;
                }
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
    #endregion
}
