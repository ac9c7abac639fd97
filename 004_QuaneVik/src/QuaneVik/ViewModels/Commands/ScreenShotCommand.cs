/*
 * Captures the region of the screen covered by the remote rendering surface and shows it in a
 * Screenshot dialog that can copy or save the image. A click must pass the license and control
 * checks and the user's screenshot consent; then, on the UI thread, other visible windows are
 * hidden, the capture is taken, and those windows are shown again. The bitmap is kept in the Image
 * property so the dialog-opening methods can use it after the capture. On a non-primary monitor
 * the window rectangle is rescaled to that monitor's current display mode before copying.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Dialogs;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Resources;
using QuaneVik.Services.NativeMethods;
using QuaneVik.Services.Thread;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace QuaneVik.ViewModels.Commands
{
    public class ScreenShotCommand : CommandBase
    {
        #region private data members
        private CommandBase CopyImageToClipboard { get; }
        private CommandBase ScreenShotSaveAs { get; }
        private RemoteControlDetails RemoteControlDetails { get; }
        private LicenseManager LicenseManager { get; }
        private UserConsent UserConsent { get; }
        /// <summary>
        /// Holds the latest capture; it is replaced on each permitted click and read by
        /// TakeScreenshot.
        /// </summary>
        private System.Drawing.Bitmap Image { get; set; }
        #endregion

        #region constructor
        public ScreenShotCommand(CommandBase CopyImageToClipboard, CommandBase ScreenShotSaveAs,
                                RemoteControlDetails RemoteControlDetails, LicenseManager LicenseManager,
                                UserPermissionHandler UserPermissionHandler)
        {
            try
            {
                this.CopyImageToClipboard = CopyImageToClipboard;
                this.ScreenShotSaveAs = ScreenShotSaveAs;
                this.RemoteControlDetails = RemoteControlDetails;
                this.LicenseManager = LicenseManager;
                UserConsent = UserPermissionHandler.UserConsents["SCREEN_SHOT"];
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal("Fatal Error: "
                                                      + e.StackTrace + "\nErrorMessage: " + e.Message,
                                                        ".ctor");
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// operations if screenshot is taken successfully
        /// </summary>
        private void TakeScreenshot()
        {
            try
            {
                if (Application.Current.Windows.OfType<Screenshot>().Any())
                {
                    // When a Screenshot dialog is already open it is only activated, and the new
                    // capture in Image is not passed to it.
                    Application.Current.Windows.OfType<Screenshot>().First().Activate();
                }
                else
                {
                    ConstructScreenshotDialog(Image);
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// convert image captured into a bitmap image
        /// </summary>
        /// <returns></returns>
        private Bitmap GetCurrentImageBitmap()
        {
            try
            {
                Logger.Instance?.Info("Generating screenshot image", nameof(GetCurrentImageBitmap));
                // GetWindowRect gives the rendering surface's rectangle in screen coordinates;
                // e.g. left 100 and right 900 yield a width of 800.
                NativeMethods.GetWindowRect((System.Windows.Application.Current.MainWindow.DataContext as MainViewModel).RenderingEngineHandle, out NativeMethods.RECT viewerBound);
                System.Drawing.Point upperLeftSource = new System.Drawing.Point(viewerBound.m_left, viewerBound.m_top);
                int width = viewerBound.m_right - viewerBound.m_left;
                int height = viewerBound.m_bottom - viewerBound.m_top;

                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                if (!screen.Primary)
                {
                    NativeMethods.DEVMODE devMode = new NativeMethods.DEVMODE();
                    devMode.dmSize = (short)Marshal.SizeOf(typeof(NativeMethods.DEVMODE));
                    // -1 asks Win32 for the current display mode; dmSize has to be set first so
                    // the API knows the structure's size.
                    NativeMethods.EnumDisplaySettings(screen.DeviceName, -1, ref devMode);

                    // Ratio of the primary screen's pixel width to its WPF width, e.g. 2880 pixels
                    // over 1920 units gives 1.5.
                    var dpiScaleFactor = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth;
                    var actualMonitorWidth = (dpiScaleFactor / screen.Bounds.Width) * devMode.dmPelsWidth;
                    // The DPI factor cancels out, so every value is scaled by dmPelsWidth /
                    // screen.Bounds.Width; e.g. 3840 / 1920 = 2 turns X 2000 into 4000 and a width
                    // of 800 into 1600.
                    var updatedViewerX = upperLeftSource.X * (actualMonitorWidth / dpiScaleFactor);
                    // Y uses the same width-based ratio as X, not a height ratio.
                    var updatedViewerY = upperLeftSource.Y * (actualMonitorWidth / dpiScaleFactor);
                    // Casting to int drops any fraction, e.g. 1000.75 becomes 1000.
                    int upperLeftSourceX = (int)updatedViewerX;
                    int upperLeftSourceY = (int)updatedViewerY;

                    double updatedViewerWidth = width * (actualMonitorWidth / dpiScaleFactor);
                    double updatedViewerHeight = height * (actualMonitorWidth / dpiScaleFactor);
                    upperLeftSource = new System.Drawing.Point(upperLeftSourceX, upperLeftSourceY);
                    width = (int)updatedViewerWidth;
                    height = (int)updatedViewerHeight;
                }

                // A zero or negative width or height makes the Bitmap constructor throw, which
                // ends in the catch and a null return.
                Bitmap bmp = new Bitmap(width, height);
                // CopyFromScreen copies the screen area starting at upperLeftSource into the
                // bitmap starting at its top-left corner.
                System.Drawing.Graphics.FromImage(bmp)
                    .CopyFromScreen(upperLeftSource, new System.Drawing.Point(0, 0), new System.Drawing.Size(width, height));
                return bmp;
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal("Fatal Error: " 
                                                      + e.StackTrace + "\nErrorMessage: " + e.Message,
                                                        nameof(GetCurrentImageBitmap));
                // Null signals a failed capture; Execute checks it and then opens no dialog.
                return null;
            }
        }

        /// <summary>
        /// taking the screenshot in the application window
        /// </summary>
        /// <param name="Image">image object</param>
        private void ConstructScreenshotDialog(System.Drawing.Bitmap Image)
        {
            try
            {
                new Screenshot(Image, CopyImageToClipboard, ScreenShotSaveAs)
                {
                    Owner = Application.Current.MainWindow
                }.Show();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// clicked action on screenshot button
        /// </summary>
        /// <param name="parameter"></param>
        public override async void Execute(object parameter)
        {
            try
            {
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.TakeScreenShot) && RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    // Consent is checked before TrackFeatureEvent, so a click that only raises a
                    // consent request is neither tracked nor logged.
                    if (!UserConsent.CanExecuteAction())
                    {
                        UserConsent.RequestConsent();
                        return;
                    }
                    TrackFeatureEvent();
                    Logger.Instance?.Info("Screenshot clicked", nameof(Execute));

                    //add an artificial delay so that performance report (if open) gets closed before the screenshot is taken (otherwise screenshot icon overlaps with the performance report icon)
                    await System.Threading.Tasks.Task.Delay(150);
                    // The lambda hides, shows and inspects WPF windows, which have to be used from
                    // the UI thread that owns them.
                    DelegateThread.PerformAsUIThread(() =>
                    {
                        // Returns early when the application has no open windows at all, since the
                        // capture relies on the main window.
                        if (!Application.Current.Windows.OfType<Window>().Any())
                        {
                            return;
                        }
                        var windows = Application.Current.Windows.OfType<Window>();
                        var hiddenWindows = new System.Collections.Generic.List<Window>();

                        foreach (Window window in windows)
                        {
                            // Every visible window except the main one is hidden so it does not
                            // appear in the captured area, and remembered for restoring.
                            if (!(window is MainWindow) && window.IsVisible)
                            {
                                hiddenWindows.Add(window);
                                window.Hide();
                            }
                        }
                        Image = GetCurrentImageBitmap();
                        // Only the windows hidden above are shown again; windows that were already
                        // hidden stay hidden.
                        foreach (Window window in hiddenWindows)
                        {
                            window.Show();
                        }
                        if (Image != null)
                        {
                            TakeScreenshot();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        #endregion
    }
}
