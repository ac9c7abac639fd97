/*
 * Moves the application's main WPF window into and out of a borderless layout that covers the
 * monitor it is on. Execute casts its parameter to FullScreenCommands, and
 * ProcessFullScreenCommand picks the enter or exit routine; after that, the
 * FullScreenOrExitFullScreenTriggred callback runs. Entering saves the prior window state, plus
 * the bounds when the state was Normal, and exiting reads those values back. A meaningful restore
 * therefore needs an earlier enter. Both routines set QuaneVikStates.FullScreenModeActive.
 */
using System;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System.Windows;
using QuaneVik.Models;
using CSharpUtils.Logger;
using QuaneVik.Resources;
using CSharpUtils.CrashHandlerUtil;

using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Media;


namespace QuaneVik.ViewModels.Commands
{
    public class FullScreenCommand : CommandBase
    {
        private QuaneVikStates QuaneVikStates { get; }

        /// <summary>
        /// Device pixels per WPF unit on the window's current monitor, refreshed on each enter and
        /// exit. For example, the value is 1.5 at 150% display scaling.
        /// </summary>
        private double XScalingOfActiveScreen { get; set; }
        private double YScalingOfActiveScreen { get; set; }

        /// <summary>
        /// Saved only when entering from the Normal state. Entering from another state keeps the
        /// values left by an earlier enter, or 0 if there was none.
        /// </summary>
        private double HeightBeforeFullScreen { get; set; }
        private double WidthBeforeFullScreen { get; set; }
        private double LeftBeforeFullScreen { get; set; }
        private double TopBeforeFullScreen { get; set; }

        private WindowState WindowStateBeforeFullScreen { get; set; }

        /// <summary>
        /// Invoked after every Execute that reaches it, whichever branch ran, including the
        /// unhandled-value case.
        /// </summary>
        public Action FullScreenOrExitFullScreenTriggred { get; set; }

        public FullScreenCommand(QuaneVikStates QuaneVikStates)
        {
            try
            {
                this.QuaneVikStates = QuaneVikStates;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ProcessFullScreenCommand(FullScreenCommands FullSreenCommand)
        {
            try
            {
                Window MainWindow = Application.Current.MainWindow;
                // Screen.FromHandle picks the monitor that holds the largest part of the window;
                // its Bounds are in physical pixels.
                System.Windows.Forms.Screen ActiveScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(MainWindow).Handle);

                switch (FullSreenCommand)
                {
                    case FullScreenCommands.FullScreenMode:

                        EnterFullScreenMode(MainWindow, ActiveScreen);

                        break;
                    case FullScreenCommands.ExitFullScreenMode:

                        ExitFullScreenMode(MainWindow);

                        break;
                    default:

                        // Values other than the two handled ones only log an error; the callback
                        // in Execute still runs afterwards.
                        Logger.Instance?.Error(String.Format("Unhandled fullscreen mode command: {0}", FullSreenCommand));
                        break;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void CalculateScalingFactor()
        {
            try
            {
                // calculate scaling if width and heights are not set due to scaling differences between screens
                PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
                // M11 and M22 are the horizontal and vertical scales from WPF units to device
                // pixels. A null source throws into the crash handler and keeps the previous
                // factors.
                XScalingOfActiveScreen = (source).CompositionTarget.TransformToDevice.M11;
                YScalingOfActiveScreen = (source).CompositionTarget.TransformToDevice.M22;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void EnterFullScreenMode(Window MainWindow, System.Windows.Forms.Screen ActiveScreen)
        {
            try
            {
                TrackFeatureEvent("FullScreenMode");
                Logger.Instance?.Info("Full screen mode clicked");

                CalculateScalingFactor();

                // Captured before the state is forced to Normal below; otherwise exit would always
                // see Normal.
                WindowStateBeforeFullScreen = MainWindow.WindowState;
                MainWindow.WindowStyle = WindowStyle.None;

                // store restore sizing
                if (MainWindow.WindowState == WindowState.Normal)
                {
                    HeightBeforeFullScreen = MainWindow.Height;
                    WidthBeforeFullScreen = MainWindow.Width;
                    LeftBeforeFullScreen = MainWindow.Left;
                    TopBeforeFullScreen = MainWindow.Top;
                }

                // restore window if maximized otherwise set size does not work
                if (MainWindow.WindowState != WindowState.Normal)
                {
                    // After this step the window is always Normal, which the exit path relies on
                    // when it re-maximizes.
                    MainWindow.WindowState = WindowState.Normal;
                }

                // set location and size
                MainWindow.Left = ActiveScreen.Bounds.Left / XScalingOfActiveScreen;
                MainWindow.Top = ActiveScreen.Bounds.Top / YScalingOfActiveScreen;
                // Screen bounds are divided by the scale to get WPF units. A 1920 by 1080 monitor
                // at scale 1.5 gives a 1280 by 720 window, and a monitor starting at x 1920 gives
                // Left 1280.
                MainWindow.Width = ActiveScreen.Bounds.Width / XScalingOfActiveScreen;
                MainWindow.Height = ActiveScreen.Bounds.Height / YScalingOfActiveScreen;
                MainWindow.ResizeMode = ResizeMode.NoResize;

                // Set only after all layout steps succeed, so an earlier exception leaves the flag
                // unchanged.
                QuaneVikStates.FullScreenModeActive = true;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ExitFullScreenMode(Window MainWindow)
        {
            try
            {
                TrackFeatureEvent("ExitFullScreenMode");
                Logger.Instance?.Info("Exit full screen mode clicked");

                CalculateScalingFactor();

                MainWindow.ResizeMode = ResizeMode.CanResize;
                MainWindow.WindowStyle = WindowStyle.SingleBorderWindow;

                // restore layouts
                if (WindowStateBeforeFullScreen != WindowState.Maximized)
                {
                    // Any saved state other than Maximized, including Minimized, takes this branch
                    // and applies the stored bounds. Those bounds were refreshed only if the saved
                    // state was Normal.
                    MainWindow.Width = WidthBeforeFullScreen;
                    MainWindow.Height = HeightBeforeFullScreen;
                    MainWindow.Left = LeftBeforeFullScreen;
                    MainWindow.Top = TopBeforeFullScreen;
                }
                else
                {
                    // The window is Normal here because entering forced it, so this call maximizes
                    // it again.
                    MainWindow.WindowState = System.Windows.WindowState.Maximized;
                }

                QuaneVikStates.FullScreenModeActive = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);

                // A null or mistyped parameter throws on this cast, so neither the mode change nor
                // the callback happens.
                ProcessFullScreenCommand((FullScreenCommands)parameter);
                FullScreenOrExitFullScreenTriggred?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
