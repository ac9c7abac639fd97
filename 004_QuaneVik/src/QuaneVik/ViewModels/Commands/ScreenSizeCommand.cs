/*
 * Toggles a shared screen-size setting between actual size and fit-to-screen. Execute reads the
 * current mode from the injected ScreenSizeDetails, records a feature event and a log entry, then
 * calls FitToScreen or ActualSize. Those set both flags and raise ScreenSizeChanged. Exceptions in
 * each method go to the crash handler rather than propagating.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Services.Communication;
using System;
using System.ComponentModel.Design;
using System.Threading.Tasks;

namespace QuaneVik.ViewModels.Commands
{
    public class ScreenSizeCommand : CommandBase
    {
        private ScreenSizeDetails ScreenSizeDetails { get; set; }
        private RenderingEngineCommunicator RenderingEngineCommunicator { get; set; }
        /// <summary>
        /// Raised after both flags have been updated; with no subscribers the null-conditional
        /// invoke does nothing.
        /// </summary>
        public event Action ScreenSizeChanged;
        public ScreenSizeCommand(ScreenSizeDetails ScreenSizeDetails,RenderingEngineCommunicator RenderingEngineCommunicator)
        {
            try
            {
                this.ScreenSizeDetails = ScreenSizeDetails;
                this.RenderingEngineCommunicator = RenderingEngineCommunicator;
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
                // Task.Delay(0) completes at once, so the rest of the method runs synchronously on
                // the calling thread.
                await Task.Delay(0);
                // When IsActualSizeActive is true, a click switches to fit-to-screen. Otherwise it
                // switches to actual size, even if neither flag was set before.
                if (ScreenSizeDetails.IsActualSizeActive)
                {
                    TrackFeatureEvent("FitToScreen");
                    Logger.Instance?.Info("Fit to screen clicked");
                    FitToScreen();
                }
                else
                {
                    TrackFeatureEvent("ActualSize");
                    Logger.Instance?.Info("Actual size clicked");
                    ActualSize();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        public void FitToScreen()
        {
            try
            {
                // Both flags are set before notifying, so subscribers see one consistent mode.
                ScreenSizeDetails.IsActualSizeActive = false;
                ScreenSizeDetails.IsFitToScreenActive = true;
                this.ScreenSizeChanged?.Invoke(); ;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        public void ActualSize()
        {
            try
            {
                ScreenSizeDetails.IsActualSizeActive = true;
                ScreenSizeDetails.IsFitToScreenActive = false;
                this.ScreenSizeChanged?.Invoke(); ;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
