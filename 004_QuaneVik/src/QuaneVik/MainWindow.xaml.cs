using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using CSharpUtils.ClipboardUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using QuaneVik.Resources;
using QuaneVik.Services.NativeMethods;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels;

namespace QuaneVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// SessionDetailsPopup (custom popup) does not support the IsOpen state, which leads to the opening and closing of the popup.
        /// To address this, we are handling this behavior manually with the help IsPopupVisible variable & SessionDetailsIcon Click event/method
        /// </summary>
        bool IsSessionDetailsPopupVisible = false;

        /// <summary>
        /// Holds the handle of the next window in the clipboard viewer chain
        /// </summary>
        private IntPtr NextClipboardViewer = IntPtr.Zero;

        /// <summary>
        /// Holds the reference of the MainViewModel
        /// </summary>
        private MainViewModel MainViewModel { get; set; }

        public MainWindow()
        {
            try
            {
                InitializeComponent();

                // Handlers are attached on Loaded rather than here because App assigns DataContext
                // in an object initializer, which runs after this constructor returns.
                this.Loaded += MainWindow_Loaded;
                this.Unloaded += MainWindow_Unloaded;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        /// <summary>
        /// Will be called only once during this instance creation
        /// This method hooks more than one instance, so remember to remove hooks.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, EventArgs e)
        {
            try
            {
                // When DataContext is not a MainViewModel, the view-model events are not hooked.
                MainViewModel? MainViewModel = this.DataContext as MainViewModel;
                if (MainViewModel != null)
                {
                    this.MainViewModel = MainViewModel;
                    this.MainViewModel.StartSessionDurationTimer += MainViewModel_StartSessionDurationTimer;
                    this.MainViewModel.StopSessionDurationTimer += MainViewModel_StopSessionDurationTimer;
                    this.MainViewModel.PopulateSessionSummaryDetailsEvent += MainViewModel_PopulateSessionSummaryDetailsEvent;
                    this.MainViewModel.UnsubscribeAllEvents += MainViewModel_UnsubscribeAllEvents;
                }

                if (this.WindowState is WindowState.Maximized)
                {
                    // The maximized border width matches the one set in
                    // MainWindowStateChangedEventRaised. It is repeated here for a window that
                    // starts maximized.
                    MainWindowBorder.BorderThickness = new Thickness(8);
                }

                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += DisplaySettingsChangedEventRaised;
                this.StateChanged += MainWindowStateChangedEventRaised;
                this.Closing += CloseWindowEventRaised;

                this.Title = "QuaneVik" + this.MainViewModel.SessionDetails.SessionID;

                var windowInteropHelper = new WindowInteropHelper(this);
                var hwnd = windowInteropHelper.Handle;
                // SetClipboardViewer returns the window that was previously first in the clipboard
                // viewer chain. It is kept so WndProc can forward chain messages to it. The window
                // handle only exists once the window is loaded.
                this.NextClipboardViewer = NativeMethods.SetClipboardViewer(hwnd);
                var hs = HwndSource.FromHwnd(hwnd);
                hs.AddHook(WndProc);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        /// <summary>
        /// Will be called once during instance destruction.
        /// Used to UnHook the hooked instance methods.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.MainViewModel != null)
                {
                    this.MainViewModel.StartSessionDurationTimer -= MainViewModel_StartSessionDurationTimer;
                    this.MainViewModel.StopSessionDurationTimer -= MainViewModel_StopSessionDurationTimer;
                    this.MainViewModel.PopulateSessionSummaryDetailsEvent -= MainViewModel_PopulateSessionSummaryDetailsEvent;
                    this.MainViewModel.UnsubscribeAllEvents -= MainViewModel_UnsubscribeAllEvents;
                }

                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= DisplaySettingsChangedEventRaised;
                this.StateChanged -= MainWindowStateChangedEventRaised;
                this.Closing -= CloseWindowEventRaised;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        #region MainViewModel - Events

        /// <summary>
        /// This method unsubscribes a few events to stop the memory leak from MainViewModel to MainWindow instance
        /// This method is called only once, when session data is sent to server.
        /// </summary>
        private void MainViewModel_UnsubscribeAllEvents()
        {
            try
            {
                // This also detaches Loaded, so a later Loaded cannot subscribe the view-model
                // events a second time.
                this.MainViewModel.UnsubscribeAllEvents -= MainViewModel_UnsubscribeAllEvents;
                this.Loaded -= MainWindow_Loaded;
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message);
            }
        }

        /// <summary>
        /// Stops the Session Duartion Timer one time. This method runs only once.
        /// MainViewModel.StopSessionDurationTimer event gets raised when we don't need session time ever again.
        /// </summary>
        private void MainViewModel_StopSessionDurationTimer()
        {
            try
            {
                // This handler removes itself after stopping the timer, so the timer and icon are
                // hidden only once.
                this.SessionDurationTimer.StopTimer();
                this.MainViewModel.StopSessionDurationTimer -= MainViewModel_StopSessionDurationTimer;
                DelegateThread.PerformAsUIThread(() =>
                {
                    this.SessionDurationTimer.Visibility = Visibility.Collapsed;
                    this.SessionDetailsIcon.Visibility = Visibility.Collapsed;
                });
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        /// <summary>
        /// Invokes the MainVieModel think that will populate Session Summary Details.
        /// We call this method before we send the session data to the server
        /// </summary>
        private void MainViewModel_PopulateSessionSummaryDetailsEvent()
        {
            try
            {
                // This is a one-shot handler. The session time is read from the timer control on
                // the UI thread.
                this.MainViewModel.PopulateSessionSummaryDetailsEvent -= MainViewModel_PopulateSessionSummaryDetailsEvent;
                DelegateThread.PerformAsUIThread(() =>
                {
                    this.MainViewModel.PopulateSessionSummaryDetails(this.SessionDurationTimer.GetSessionTime());
                });
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        /// <summary>
        /// Launches the session duration DispatcherTimer with SharingStartedTime and SessionAlertTime
        /// </summary>
        /// <param name="SharingStartedTime"></param>
        private void MainViewModel_StartSessionDurationTimer(DateTime SharingStartedTime, TimeSpan SessionDuration)
        {
            try
            {
                // The handler detaches only after it actually starts the timer. A raise while the
                // timer is already running leaves the subscription in place.
                if (!this.SessionDurationTimer.IsTimerRunning())
                {
                    this.SessionDurationTimer.StartTimer(SharingStartedTime, SessionDuration);
                    this.MainViewModel.StartSessionDurationTimer -= MainViewModel_StartSessionDurationTimer;
                    DelegateThread.PerformAsUIThread(() =>
                    {
                        this.SessionDurationTimer.Visibility = Visibility.Visible;
                        this.SessionDetailsIcon.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        #endregion MainViewModel - Events

        /// <summary>
        /// MainWindow Windows Message events handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DisplaySettingsChangedEventRaised(object sender, EventArgs e)
        {
            try
            {
                /// Adding 0ms delay to find out the below.
                /// When the Session Duration time expires and we are updating the icons, the brushes, _some_ time the below event fires.
                /// All are fixed except this scenario. So just adding minimum delay to fire this event after finishing the UI Thread and try.
                /// PS: If you wish you can put some Logger inside this event & play around it a bit.
                await Task.Delay(0);

                Logger.Instance?.Info("Display Settings Changed event received");
                this.MainViewModel.HandleSystemDisplaySettingsChangedEvent();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        /// <summary>
        /// MainWindow windows Close event
        /// This event gets raised when user trying to close the MainWindow.
        /// We will handle this event and when cancel event passed, will just cancel the close operation. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseWindowEventRaised(object? sender, CancelEventArgs e)
        {
            try
            {
                Logger.Instance?.Info("Closing main window initiated");
                // A true result from HandleCloseQuaneVik keeps the window open.
                if (this.MainViewModel.HandleCloseQuaneVik())
                {
                    e.Cancel = true;
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        /// <summary>
        /// Some characters in a URI are reserved for use as delimiters or as special characters in specific contexts, 
        /// such as the space character (" "), which is reserved in HTTP as a delimiter between the request line elements.
        /// To deal with such issues, the Escape Method converts a string to its escaped representation.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>
        /// Returns string. Returns the escaped representation of a string.
        /// </returns>
        private string GetUriEncodedData(string data)
        {
            try
            {
                // For long input, the loop escapes each 65500-character slice separately and
                // concatenates the results. Example: 140000 characters become slices of 65500,
                // 65500 and 9000.
                if (string.IsNullOrEmpty(data)) // Returning an empty string as there is noting to send further.
                {
                    return string.Empty;
                }

                // The actual limit is 65520 for .NET Framework 4.0 throughout 4.8 versions. (This is due to a bug in the .NET Framework) But the issue is fixed in .NET Core 3.1 and later.
                // So, we are setting a lower limit of 65500, 20 less than the maximum, leaving some safe buffer to ensure that this length will never be problematic.

                // If the data is not too long set it without chunking it.
                if (data.Length <= 65500)
                {
                    return Uri.EscapeDataString(data);
                }

                // If the data is too long, split it into chunks.
                StringBuilder escapedData = new StringBuilder();
                int offset = 0;

                // Splitting the large string into multiple chunks to encode.
                while (offset < data.Length)
                {
                    int chunkSize = Math.Min(65500, data.Length - offset);
                    string chunk = data.Substring(offset, chunkSize);
                    escapedData.Append(Uri.EscapeDataString(chunk));
                    offset += chunkSize;
                }

                return escapedData.ToString();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }

            return string.Empty;
        }

        /// <summary>
        /// This API is used to build the protocol and send it to the server
        /// </summary>
        /// <param name="ClipboardData"></param>
        private void SendClipboardZbProtocol(string ClipboardData)
        {
            try
            {
                string encodedClipboardData = GetUriEncodedData(ClipboardData);
                // The length is taken from the escaped text, not the raw clipboard text. The same
                // value appears twice in the header.
                int clipboardDataLen = encodedClipboardData.Length;
                int index = 1;

                // The message is a header line, a newline, then the escaped data immediately
                // followed by the end marker. The end marker repeats the same index as the header.
                ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.CMD_ZB} {clipboardDataLen} {ProtocolDefinitions.ZB_CLIPBOARD} TXT {index} 1 1 0 {clipboardDataLen} 1" + "\n" +
                                                      $"{encodedClipboardData}{ProtocolDefinitions.ZB_END} {index} 1");

                // After sending the clipboard data to the agent, we are updating the clipboard data in the FeatureDetailsHelper to avoid a loop between remote and our local.
                this.MainViewModel.FeatureDetailsHelper.ClipboardSyncDetails.LastClipboardTextToAgent = ClipboardData;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        /// <summary>
        /// MainWindow Windows Message (WndProc) Handler method
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == NativeMethods.WM_ENTERSIZEMOVE)
                {
                    Logger.Instance?.Info("MainWindow size changed started event received");
                    // WM_ENTERSIZEMOVE is only logged. The view model is notified once at
                    // WM_EXITSIZEMOVE instead of at each intermediate size.
                    handled = true;
                }

                else if (msg == NativeMethods.WM_EXITSIZEMOVE)
                {
                    Logger.Instance?.Info("MainWindow size change ended event received");
                    this.MainViewModel.HandleAppSizeChangedEndedEvent();
                    handled = true;
                }

                // Clipboard Share
                else if (msg == NativeMethods.WM_CHANGECBCHAIN)
                {
                    // For WM_CHANGECBCHAIN, wParam is the window leaving the chain and lParam is
                    // the window after it. If our next viewer is leaving, we link to its
                    // successor; otherwise the message is passed down the chain.
                    if (wParam == this.NextClipboardViewer)
                    {
                        this.NextClipboardViewer = lParam;
                    }
                    else if (this.NextClipboardViewer != IntPtr.Zero)
                    {
                        NativeMethods.SendMessage(this.NextClipboardViewer, msg, wParam, lParam);
                    }
                    handled = true;
                }

                else if (msg == NativeMethods.WM_DRAWCLIPBOARD)
                {
                    // WM_DRAWCLIPBOARD is forwarded before this window reacts, so later viewers in
                    // the chain are still notified. Unlike the other cases, handled is not set
                    // here.
                    if (this.NextClipboardViewer != IntPtr.Zero)
                    {
                        NativeMethods.SendMessage(this.NextClipboardViewer, msg, wParam, lParam);
                    }

                    if (this.MainViewModel.FeatureDetailsHelper.ClipboardSyncDetails.CanIShowThisFeature &&
                        this.MainViewModel.FeatureDetailsHelper.ClipboardSyncDetails.IsClipboardSyncActive)
                    {
                        // The clipboard is read on the UI thread, and the text is returned from
                        // PerformAsUIThread.
                        string ClipboardText = DelegateThread.PerformAsUIThread(() => { return ClipboardService.GetTextFromClipboard(); });
                        // Empty text is not sent. Text equal to the last text received from the
                        // agent is also not sent, so it does not echo back.
                        if (!string.IsNullOrEmpty(ClipboardText) && !ClipboardText.Equals(this.MainViewModel.FeatureDetailsHelper.ClipboardSyncDetails.LastClipboardTextFromAgent))
                        {
                            SendClipboardZbProtocol(ClipboardText);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }

            // Zero is returned for every message, whether or not it was handled.
            return IntPtr.Zero;
        }

        /// <summary>
        /// This event gets raised for every state changes of this MainWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindowStateChangedEventRaised(object sender, EventArgs e)
        {
            try
            {
                // Every state change hides all Notification windows and the ExecuteScriptDialog
                // before the border is adjusted.
                if (Application.Current.Windows.OfType<Dialogs.Notification>().Any())
                {
                    foreach (Dialogs.Notification notificationWindow in Application.Current.Windows.OfType<Dialogs.Notification>())
                    {
                        notificationWindow.Hide();
                    }
                }

                Dialogs.ExecuteScriptDialog? executeScriptDialog = Application.Current.Windows.OfType<Dialogs.ExecuteScriptDialog>().FirstOrDefault();
                if (executeScriptDialog != null)
                {
                    executeScriptDialog.Hide();
                }
                if (WindowState is WindowState.Minimized)
                {
                    Logger.Instance?.Info("MainWindow State Changed to Minimized");
                }
                else if (this.WindowState is WindowState.Maximized)
                {
                    Logger.Instance?.Info("MainWindow State Change to Maximized");
                    // The border is 8 when maximized and 1 when normal. Minimizing leaves the
                    // current thickness unchanged.
                    MainWindowBorder.BorderThickness = new Thickness(8);
                }
                else if (this.WindowState is WindowState.Normal)
                {
                    Logger.Instance?.Info("MainWindow State Changed to Normal");
                    MainWindowBorder.BorderThickness = new Thickness(1);
                }

                this.MainViewModel?.HandleAppStateChangedEvent();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        #region SessionDetailsPopup - Events

        /// <summary>
        /// This event gets raised when SessionDetailsPopup has been opened and visible to end user.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SessionDetailsPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                IsSessionDetailsPopupVisible = true;
                // Each time the popup opens, it runs GetDeviceDetailsCommand to fetch device
                // details.
                this.MainViewModel?.MenuItemsCommandsHelper.GetDeviceDetailsCommand.Execute(null);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        /// <summary>
        /// This event gets raised when SessionDetailsPopup has been closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SessionDetailsPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                // The flag stays true for 500 ms after the popup closes, so an icon click that
                // arrives in that window does not reopen it.
                await Task.Delay(500);

                IsSessionDetailsPopupVisible = false;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        /// <summary>
        /// IconOnlyButton Click event handler method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SessionDetailsIcon_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.IsSessionDetailsPopupVisible)
                {
                    // The click handler only opens the popup. Closing it is left to the popup
                    // itself.
                    this.SessionDetailsPopup.IsOpen = true;
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }

        #endregion SessionDetailsPopup - Events
    }
}
