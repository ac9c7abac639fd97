/*
 * Drives the session screen: it sizes the hosted rendering-engine control inside its border, and
 * runs the chat panel, the auto-hiding toolbar in full screen, the monitor and screen-resolution
 * menus, and the search filter of the tools menu. All of it works through the StreamerViewModel
 * taken from DataContext when the control loads. The Loaded handler subscribes to control, command
 * and view-model events, and the Unloaded handler removes the same set. Visibility changes, window
 * resizes, full-screen toggles, monitor changes and resolution reports all lead to
 * ResizeRenderingEngineAndMaintainScreenSize, which resizes the control for the active size mode
 * and then sends the matching requests through RenderingEngineCommunicator. Menu items carry their
 * monitor number and resolution in their Name, and the click handlers parse these back out.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using QuaneVik.Dialogs;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for StreamerView.xaml
    /// </summary>
    public partial class StreamerView : UserControl
    {
        #region Properties
        /// <summary>
        /// Set only in OnStreamerViewLoaded, from DataContext. It stays null until then, so any
        /// handler that runs earlier fails on its first use and lands in the crash handler. It is
        /// not cleared on unload.
        /// </summary>
        private StreamerViewModel StreamerViewModel { get; set; }
        /// <summary>
        /// Null until ShowToolbar_Click first starts it. Each later click replaces it with a new
        /// 15-second timer, so Stop and Start calls always reach the most recent instance.
        /// </summary>
        private DispatcherTimer HideToolbarOnFullScreenTimer { get; set; }
        /// <summary>
        /// Sender of the last bubble added to MessageSpace. Each new bubble is compared with it to
        /// tell whether it continues a run from the same sender.
        /// </summary>
        private string PreviousChatSentBy { get; set; }
        private bool HasAgentScreenResChanged { get; set; }
        #endregion

        //This class handles the interactions in the ui of session screen
        //It handles the actions performed on rendering engine and menu items
        #region Constructors
        public StreamerView()
        {
            try
            {
                Logger.Instance?.Debug("Initializing StreamerViewModel");

                // Starting from an empty string, rather than null, lets the first
                // PreviousChatSentBy.Equals call in either chat handler run without a null check.
                PreviousChatSentBy = string.Empty;
                HasAgentScreenResChanged = false;

                // The named elements, RenderingEngine included, exist only after
                // InitializeComponent, so the Loaded subscription on RenderingEngine must come
                // after it.
                InitializeComponent();
                //Events that have to be handled
                Loaded += OnStreamerViewLoaded;
                Unloaded += StreamerView_Unloaded;
                RenderingEngine.Loaded += RenderingEngine_Loaded;
            }
            catch (Exception ex)
            {
                // Every method here uses this pattern: the exception, including one thrown inside
                // InitializeComponent, goes to the crash handler and is not rethrown, so the rest
                // of the method is skipped.
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #region Events
        private void OnStreamerViewLoaded(object sender, EventArgs e)
        {
            try
            {
                // Nothing is wired when DataContext is not a StreamerViewModel. StreamerViewModel
                // then stays null, and the Unloaded handler's null check skips unsubscribing.
                if (DataContext is StreamerViewModel Vm)
                {
                    StreamerViewModel = Vm;

                    Extras.IsVisibleChanged += Extras_IsVisibleChanged;
                    MessageBox.GotFocus += MessageBox_GotFocus;
                    MessageBox.LostFocus += MessageBox_LostFocus;

                    Toolbar.MouseMove += Toolbar_MouseMove;
                    Toolbar.IsVisibleChanged += Toolbar_IsVisibleChanged;
                    FullScreenMenuItem.Click += FullScreenMenuItem_Click;
                    ExitFullScreenMenuItem.Click += ExitFullScreenMenuItem_Click;

                    ToolsSearchBox.SearchTextUpdated += SearchBox_FeildUpdated;
                    ToolsSearchBox.GotKeyboardFocus += ToolsSearchBox_GotFocus;
                    ToolsSearchBox.LostKeyboardFocus += ToolsSearchBox_LostKeyboardFocus;

                    ((ChatCommand)StreamerViewModel.MainViewModel.MenuItemsCommandsHelper.ChatCommand).ChatClicked += ChatCommand_ChatClicked;
                    ((SendChatCommand)StreamerViewModel.MainViewModel.MenuItemsCommandsHelper.SendChatCommand).ClearMessageBox += SendChatCommand_ClearMessageBox;
                    ((ScreenSizeCommand)StreamerViewModel.MainViewModel.MenuItemsCommandsHelper.ScreenSizeCommand).ScreenSizeChanged += ResizeRenderingEngineAndMaintainScreenSize;

                    ((FullScreenCommand)StreamerViewModel.MainViewModel.MenuItemsCommandsHelper.FullScreenCommand).FullScreenOrExitFullScreenTriggred += FullScreenCommand_FullScreenOrExitFullScreenTriggred;

                    // The four command events above are reached by casting the helper's command
                    // properties to their concrete types; a different command type would throw
                    // InvalidCastException and abort the remaining subscriptions.
                    StreamerViewModel.ChatMessageReceived += StreamerViewModel_ChatMessageReceived;
                    StreamerViewModel.MouseClickedIntoRenderingEngine += StreamerViewModel_MouseClickedIntoRenderingEngine;
                    // Runs once per load, after the command and control subscriptions, so
                    // license-driven UI changes happen while the handlers are already attached.
                    StreamerViewModel.MainViewModel.LicenseManager.UpdateUIBasedOnLicense();
                    StreamerViewModel.RenderingEngineCrashed += StreamerViewModel_RenderingEngineCrashed;
                    StreamerViewModel.MainViewModel.UnloadRenderingEngineFromStreamerView += MainViewModel_UnloadRenderingEngineFromStreamerView;
                    StreamerViewModel.RenderingEngineCommunicator.ResReceived += RenderingEngineCommunicator_ResReceived;
                    StreamerViewModel.RenderingEngineCommunicator.CurrentMonitorChanged += RenderingEngineCommunicator_CurrentMonitorChanged;
                    StreamerViewModel.MainViewModel.MainWindowResized += MainViewModel_MainWindowResized;
                    StreamerViewModel.MonitorDetails.MonitorListUpdated += MonitorDetails_MonitorListUpdated;
                    StreamerViewModel.MonitorDetails.SwitchedMonitor += MonitorDetails_SwitchedMonitor;
                    StreamerViewModel.MonitorDetails.MonitorDetailsUpdated += MonitorDetails_MonitorDetailsUpdated;

                    // Both menu builders are run once by hand, because the monitor events may
                    // already have fired before this view subscribed; they fill the resolution and
                    // monitor menus from the current MonitorDetails state.
                    MonitorDetails_MonitorListUpdated();
                    MonitorDetails_MonitorDetailsUpdated();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void StreamerView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This mirrors the Loaded handler one subscription at a time, so a later Loaded,
                // which WPF raises again when the control re-enters the tree, does not attach the
                // handlers twice. Adding an event there without removing it here would double it.
                if (StreamerViewModel != null)
                {
                    Extras.IsVisibleChanged -= Extras_IsVisibleChanged;
                    MessageBox.GotFocus -= MessageBox_GotFocus;
                    MessageBox.LostFocus -= MessageBox_LostFocus;

                    Toolbar.MouseMove -= Toolbar_MouseMove;
                    Toolbar.IsVisibleChanged -= Toolbar_IsVisibleChanged;
                    FullScreenMenuItem.Click -= FullScreenMenuItem_Click;
                    ExitFullScreenMenuItem.Click -= ExitFullScreenMenuItem_Click;

                    ToolsSearchBox.SearchTextUpdated -= SearchBox_FeildUpdated;
                    ToolsSearchBox.GotKeyboardFocus -= ToolsSearchBox_GotFocus;
                    ToolsSearchBox.LostKeyboardFocus -= ToolsSearchBox_LostKeyboardFocus;

                    ((ChatCommand)StreamerViewModel.MainViewModel.MenuItemsCommandsHelper.ChatCommand).ChatClicked -= ChatCommand_ChatClicked;
                    ((SendChatCommand)StreamerViewModel.MainViewModel.MenuItemsCommandsHelper.SendChatCommand).ClearMessageBox -= SendChatCommand_ClearMessageBox;
                    ((ScreenSizeCommand)StreamerViewModel.MainViewModel.MenuItemsCommandsHelper.ScreenSizeCommand).ScreenSizeChanged -= ResizeRenderingEngineAndMaintainScreenSize;

                    ((FullScreenCommand)StreamerViewModel.MainViewModel.MenuItemsCommandsHelper.FullScreenCommand).FullScreenOrExitFullScreenTriggred -= FullScreenCommand_FullScreenOrExitFullScreenTriggred;

                    StreamerViewModel.ChatMessageReceived -= StreamerViewModel_ChatMessageReceived;
                    StreamerViewModel.MouseClickedIntoRenderingEngine -= StreamerViewModel_MouseClickedIntoRenderingEngine;
                    StreamerViewModel.RenderingEngineCrashed -= StreamerViewModel_RenderingEngineCrashed;
                    StreamerViewModel.MainViewModel.UnloadRenderingEngineFromStreamerView -= MainViewModel_UnloadRenderingEngineFromStreamerView;
                    StreamerViewModel.RenderingEngineCommunicator.ResReceived -= RenderingEngineCommunicator_ResReceived;
                    StreamerViewModel.RenderingEngineCommunicator.CurrentMonitorChanged -= RenderingEngineCommunicator_CurrentMonitorChanged;
                    StreamerViewModel.MainViewModel.MainWindowResized -= MainViewModel_MainWindowResized;
                    StreamerViewModel.MonitorDetails.MonitorListUpdated -= MonitorDetails_MonitorListUpdated;
                    StreamerViewModel.MonitorDetails.SwitchedMonitor -= MonitorDetails_SwitchedMonitor;
                    StreamerViewModel.MonitorDetails.MonitorDetailsUpdated -= MonitorDetails_MonitorDetailsUpdated;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void RenderingEngine_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Instance?.Info("Resizing rendering engine since RE hosted");

                // The control is sized first. After that the engine is told it is hosted and asked
                // for the viewer resolution, so the reply arrives after the control has its first
                // size.
                ResizeRenderingEngineAndMaintainScreenSize();
                StreamerViewModel.RenderingEngineCommunicator.SendMessage(ProtocolDefinitions.RE_HOSTED_SUCCESSFULLY);
                StreamerViewModel.RenderingEngineCommunicator.SendMessage(ProtocolDefinitions.RE_REQUEST_VIEWER_RES);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void RenderingEngineCommunicator_ResReceived()
        {
            try
            {
                Logger.Instance?.Info("Resizing rendering engine since res received");
                // Each resolution report from the engine re-runs the full resize. That covers a
                // reply to the request sent by RenderingEngine_Loaded, since the fit-to-screen
                // size depends on the reported image size.
                ResizeRenderingEngineAndMaintainScreenSize();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void RenderingEngineCommunicator_CurrentMonitorChanged()
        {
            try
            {
                Logger.Instance?.Info("Resizing rendering engine due to monitor change");
                // A monitor change alters CurrentMonitorWidth/Height and the image size that both
                // resize paths read, so the control is recomputed.
                ResizeRenderingEngineAndMaintainScreenSize();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ResizeRenderingEngineAndMaintainScreenSize()
        {
            try
            {
                // The local control size is set before the engine is told which mode to use.
                // ResizeRenderingEngineControl picks actual size or fit to screen from the same
                // IsActualSizeActive flag that chooses the message below, so the control and the
                // engine stay in one mode.
                ResizeRenderingEngineControl();
                if (StreamerViewModel.ScreenSizeDetails.IsActualSizeActive)
                {
                    StreamerViewModel.RenderingEngineCommunicator.SendMessage(ProtocolDefinitions.RE_REQUEST_ACTUAL_SIZE);
                }
                else
                {
                    StreamerViewModel.RenderingEngineCommunicator.SendMessage(ProtocolDefinitions.RE_REQUEST_FIT_TO_SCREEN);
                }
                // Asks again for the viewer resolution after every resize; the answer is raised
                // through ResReceived, which this view also handles.
                StreamerViewModel.RenderingEngineCommunicator.SendMessage(ProtocolDefinitions.RE_REQUEST_VIEWER_RES);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void FullScreenCommand_FullScreenOrExitFullScreenTriggred()
        {
            try
            {
                Logger.Instance?.Info("Resizing rendering engine since full screen mode toggle");
                // Toggling full screen changes the space around the border, so the control is
                // resized even though Toolbar_IsVisibleChanged may resize again when the toolbar
                // visibility flips.
                ResizeRenderingEngineAndMaintainScreenSize();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void Toolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The short wait lets the layout pass triggered by the visibility change finish
                // first, so RenderingEngineBorder.ActualWidth/ActualHeight, which the resize
                // reads, reflect the new layout. The await resumes on the UI thread.
                await Task.Delay(10);
                if (Toolbar.Visibility == Visibility.Collapsed)
                {
                    Logger.Instance?.Info("Resizing rendering engine since toolbar visibility collapsed");
                }
                else
                {
                    Logger.Instance?.Info("Resizing rendering engine since toolbar visibility expanded");
                }
                ResizeRenderingEngineAndMaintainScreenSize();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void Extras_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Same 10 ms wait as for the toolbar, for the chat panel showing or hiding beside
                // the rendering engine.
                await Task.Delay(10);
                if (Extras.Visibility == Visibility.Collapsed)
                {
                    Logger.Instance?.Info("Resizing rendering engine since extras visibility collapsed");
                }
                else
                {
                    Logger.Instance?.Info("Resizing rendering engine since extras visibility expanded");
                }
                ResizeRenderingEngineAndMaintainScreenSize();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void MainViewModel_MainWindowResized()
        {
            try
            {
                Logger.Instance?.Info("Resizing rendering engine since UI resized");

                // Raised by MainViewModel when the main window size changes; the border size the
                // resize reads changes with it.
                ResizeRenderingEngineAndMaintainScreenSize();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void MessageBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The placeholder comes back only for an empty box, so a draft message stays
                // visible without the hint over it.
                if (string.IsNullOrEmpty(MessageBox.Text))
                {
                    MessageBoxPlaceholder.Visibility = Visibility.Visible;
                }
                // The view model is told about chat focus so it can treat keyboard input
                // differently while the user types a message.
                StreamerViewModel.QuaneVikStates.IsChatBoxFocused = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void MessageBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                StreamerViewModel.QuaneVikStates.IsChatBoxFocused = true;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void StreamerViewModel_ChatMessageReceived(string Sender, string Message)
        {
            try
            {
                // The third argument is true when this sender also sent the previous bubble, so
                // consecutive messages from one sender can be drawn as a group. For example, two
                // messages in a row from the same sender give false, then true.
                ViewerControlLibrary.ReceivedChatBox NewChatBox = new(Sender, Message, PreviousChatSentBy.Equals(Sender));
                MessageSpace.Children.Add(NewChatBox);
                ChatScrollViewer.ScrollToBottom();
                PreviousChatSentBy = Sender;
                StreamerViewModel.ShowNoConversationsYetPlaceholder = false;
                // The unread flag is raised only while the chat panel is hidden.
                // ChatCommand_ChatClicked clears it when the panel is opened.
                if (Extras.Visibility != Visibility.Visible)
                {
                    StreamerViewModel.DoWeHaveAnUnreadMessage = true;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void StreamerViewModel_MouseClickedIntoRenderingEngine()
        {
            try
            {
                DelegateThread.PerformAsUIThread(() =>
                {
                    // Keyboard focus moves to the rendering engine only when the chat box holds
                    // it, so a click on the remote screen sends keys there and not into the
                    // message box. Focus elsewhere is left alone.
                    if (MessageBox.IsFocused)
                    {
                        Keyboard.Focus(RenderingEngine);
                    }
                });
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void SendChatCommand_ClearMessageBox(string Message)
        {
            try
            {
                // Sent bubbles are grouped by comparing the previous sender with the fixed name
                // that this handler records below. A sent message that follows another sent
                // message therefore passes true.
                ViewerControlLibrary.SentChatBox NewChatBox = new(Message, PreviousChatSentBy.Equals("ZATechnician"));
                MessageSpace.Children.Add(NewChatBox);
                // The command raises this event with the text that was sent, so the box is emptied
                // only after the bubble for that text has been added.
                MessageBox.Text = string.Empty;
                ChatScrollViewer.ScrollToBottom();
                PreviousChatSentBy = "ZATechnician";
                StreamerViewModel.ShowNoConversationsYetPlaceholder = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ChatCommand_ChatClicked()
        {
            try
            {
                // Toggles the chat panel. Opening it clears the unread flag and puts the caret in
                // the message box; closing it keeps both the flag and the draft as they are.
                if (Extras.Visibility == Visibility.Collapsed)
                {
                    Extras.Visibility = Visibility.Visible;
                    StreamerViewModel.DoWeHaveAnUnreadMessage = false;
                    MessageBox.Focus();
                }
                else
                {
                    Extras.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ExitFullScreenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Leaving full screen pins the toolbar visible, hides the reveal button and stops
                // any pending auto-hide. The ?. covers the case where ShowToolbar was never
                // clicked and no timer exists.
                Toolbar.Visibility = Visibility.Visible;
                ShowToolbar.Visibility = Visibility.Collapsed;
                HideToolbarOnFullScreenTimer?.Stop();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void FullScreenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Entering full screen starts with the toolbar hidden and only the ShowToolbar
                // button left to bring it back.
                Toolbar.Visibility = Visibility.Collapsed;
                ShowToolbar.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void StartHideToolbarOnFullScreenTimer()
        {
            try
            {
                // Builds a new 15-second timer each time the toolbar is revealed. Its first Tick
                // hides the toolbar again unless Toolbar_MouseMove restarts it.
                HideToolbarOnFullScreenTimer = new()
                {
                    Interval = TimeSpan.FromSeconds(15),
                };
                HideToolbarOnFullScreenTimer.Tick += HideToolbarOnFullScreenTimer_Tick;
                HideToolbarOnFullScreenTimer.Start();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HideToolbarOnFullScreenTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                Toolbar.Visibility = Visibility.Collapsed;
                ShowToolbar.Visibility = Visibility.Visible;
                // Stopping inside the tick makes the auto-hide a single shot; the timer runs again
                // only after ShowToolbar_Click or ResetTimer.
                HideToolbarOnFullScreenTimer.Stop();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ShowToolbar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowToolbar.Visibility = Visibility.Collapsed;
                Toolbar.Visibility = Visibility.Visible;
                // Revealing the toolbar in full screen arms the auto-hide; without this the
                // toolbar would stay until full screen is left.
                StartHideToolbarOnFullScreenTimer();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async Task<bool> ResetTimer()
        {
            try
            {
                // Stop followed by Start restarts the full 15-second interval from now, which is
                // how mouse movement over the toolbar postpones hiding it.
                HideToolbarOnFullScreenTimer.Stop();
                HideToolbarOnFullScreenTimer.Start();
                await Task.Delay(0);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

            return true;
        }

        private async void Toolbar_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // The timer is restarted only in full-screen mode; in windowed mode the toolbar
                // never auto-hides.
                if (StreamerViewModel.QuaneVikStates.FullScreenModeActive)
                {
                    await ResetTimer();
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one only writes the stack trace and message to
                // the log at Fatal level and does not call the crash handler.
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
            }
        }

        private void StreamerViewModel_RenderingEngineCrashed()
        {
            try
            {
                // After an engine crash, the old host control is taken out of the grid and a fresh
                // one bound to HostedWindow is added in its place.
                RemoveOldHostedWindow();
                AddNewHostedWindow();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void MainViewModel_UnloadRenderingEngineFromStreamerView()
        {
            try
            {
                // Only removes the host control; nothing here adds a replacement.
                RemoveOldHostedWindow();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void AddNewHostedWindow()
        {
            try
            {
                Logger.Instance?.Info("Adding new hosted window");

                ContentControl NewRenderingEngine = new()
                {
                    Name = "RenderingEngine",
                };
                // The binding has no explicit source, so it resolves HostedWindow against the
                // DataContext inherited from the grid, the same view model the original control
                // uses.
                NewRenderingEngine.SetBinding(ContentControl.ContentProperty, new Binding("HostedWindow"));

                // Column 1 of StreamerViewerUserControlGrid is where the new host is placed. The
                // RenderingEngine field is then pointed at it, so later resizes and focus calls
                // reach the new control.
                Grid.SetColumn(NewRenderingEngine, 1);
                StreamerViewerUserControlGrid.Children.Add(NewRenderingEngine);
                RenderingEngine = NewRenderingEngine;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void RemoveOldHostedWindow()
        {
            try
            {
                Logger.Instance?.Info("Removing old hosted window");

                // The current control is copied before the delegate runs. When a crash triggers
                // removal and then AddNewHostedWindow, the field may already point at the new
                // control when the delegate executes, and reading the field there would remove the
                // wrong one.
                ContentControl CurrentRenderingEngine = RenderingEngine;
                DelegateThread.PerformAsUIThread(() =>
                {
                    if (CurrentRenderingEngine != null)
                    {
                        StreamerViewerUserControlGrid.Children.Remove(CurrentRenderingEngine);
                    }
                });
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void PopulateScreenResolutionMenu(List<string> ScreenResolutionList, int CurrentMonitor)
        {
            try
            {
                // The menu is hidden while its items are cleared and rebuilt, then shown again
                // after the loop.
                ScreenResolutionMenuItem.Visibility = Visibility.Collapsed;
                ScreenResolutionMenuItem.Items.Clear();
                // The result is discarded; FindResource throws when the key cannot be found, which
                // sends control to the catch and leaves the menu hidden and empty.
                _ = FindResource("SelectionDrawingImage");
                foreach (string Resolution in ScreenResolutionList)
                {
                    // Each item's Name has the form _{monitor}_{resolution} with " x " collapsed
                    // to "x". For example, "1920 x 1080" on monitor 2 becomes "_2_1920x1080". The
                    // leading underscore and the removed spaces keep it a valid WPF element name,
                    // and ScreenResolutionMenu_Click parses it back.
                    ViewerControlLibrary.CheckedMenuItem ScreenResolutionMenuButton = new()
                    {
                        Header = Resolution,
                        Name = string.Format("_{0}_{1}", CurrentMonitor, Resolution).Replace(" x ", "x"),
                    };
                    ScreenResolutionMenuButton.Click += ScreenResolutionMenu_Click;
                    _ = ScreenResolutionMenuItem.Items.Add(ScreenResolutionMenuButton);
                }
                ScreenResolutionMenuItem.Visibility = Visibility.Visible;
                var MonitorsMap = StreamerViewModel.MonitorDetails.MonitorsMap;
                // When the monitor is in MonitorsMap, its resolution string is turned into the
                // same _{monitor}_{resolution} name so that the matching item can be checked and
                // its text shown as the menu tooltip.
                if (MonitorsMap.ContainsKey(CurrentMonitor))
                {
                    string CurrentAgentResolution = string.Format("_{0}_{1}", CurrentMonitor, MonitorsMap[CurrentMonitor].Resolution);
                    ChooseScreenResolutionMenu(CurrentAgentResolution, MonitorsMap[CurrentMonitor].Resolution);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ChooseScreenResolutionMenu(string MenuName, string Tooltip)
        {
            try
            {
                // Each item is cast to CheckedMenuItem in the loop header, which
                // PopulateScreenResolutionMenu is the only code here to fill. At most names are
                // unique per menu, so one item ends up checked; with no match every item is
                // unchecked and the tooltip keeps its old text.
                foreach (ViewerControlLibrary.CheckedMenuItem Screemenuitem in ScreenResolutionMenuItem.Items)
                {
                    Screemenuitem.IsChecked = Screemenuitem.Name == MenuName;
                    if (Screemenuitem.IsChecked)
                    {
                        ScreenResolutionMenuItem.ToolTip = Tooltip;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ScreenResolutionMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is ViewerControlLibrary.CheckedMenuItem ScreenResolutionMenuBtn)
                {
                    //_{MonitorNumber}_{Resolution}
                    var PressedResolution = ScreenResolutionMenuBtn.Name.ToString();
                    // Splitting "_2_1920x1080" on '_' gives "", "2" and "1920x1080". The monitor
                    // is "2", the width is the part before 'x' ("1920"), and the height is the
                    // part after the first 'x' in the whole name ("1080"). A non-numeric monitor
                    // part makes int.Parse throw into the crash handler.
                    var MonitorNumber = PressedResolution.Split('_')[1];
                    var Width = PressedResolution.Split('_')[2].Split('x')[0];
                    var Height = PressedResolution.Split('x')[1];
                    // Items built for another monitor are ignored, so a menu left over from before
                    // a monitor switch cannot request a resolution for the wrong screen.
                    if (int.Parse(MonitorNumber) != StreamerViewModel.MonitorDetails.CurrentMonitor)
                    {
                        Logger.Instance?.Error("Populated Menu is not of Current Monitor.");
                        return;
                    }
                    // With pop-out support the request names the current monitor; otherwise it
                    // always names monitor 0. For example, "_2_1280x720" gives
                    // {"height":720,"width":1280,"monitor":2} or
                    // {"height":720,"width":1280,"monitor":0}.
                    var RequestTable = StreamerViewModel.AgentDetails.isMonitorPopoutSupported ?
                                        $"{{\"height\":{Height},\"width\":{Width},\"monitor\":{StreamerViewModel.MonitorDetails.CurrentMonitor}}}" :
                                        $"{{\"height\":{Height},\"width\":{Width},\"monitor\":{0}}}";
                    StreamerViewModel.MenuItemsCommandsHelper.RequestScreenResolutionCommand.Execute(RequestTable);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void MonitorDetails_MonitorListUpdated()
        {
            try
            {
                var ResolutionList = StreamerViewModel.MonitorDetails.ResolutionList;
                var CurrentMonitor = StreamerViewModel.MonitorDetails.CurrentMonitor;
                // ResolutionList maps a monitor number to its list of resolution strings. With no
                // entry for the current monitor, the resolution menu is left exactly as it was.
                if (ResolutionList.ContainsKey(CurrentMonitor))
                {
                    DelegateThread.PerformAsUIThread(() =>
                    {
                        PopulateScreenResolutionMenu(ResolutionList[CurrentMonitor], CurrentMonitor);
                    });
                }
                else
                {
                    Logger.Instance?.Debug("Current Monitor is not in ResolutionList");
                    return;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ChooseMonitorMenu(int CurrentMonitor)
        {
            try
            {
                foreach (var monitormenuitem in MonitorsMenuItem.Items)
                {
                    // Stripping "Monitor" from an item's Name gives its number, for example
                    // "Monitor3" gives 3. Items whose remainder is not a number, such as the
                    // virtual-monitor commands, fail TryParse and keep their checked state.
                    if (monitormenuitem is ViewerControlLibrary.CheckedMenuItemWithoutIcon CheckMenuItem &&
                        int.TryParse(CheckMenuItem.Name.ToString().Replace("Monitor", ""), out var monitorNo))
                    {
                        CheckMenuItem.IsChecked = monitorNo == CurrentMonitor;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ResizeRenderingEngineForFitToScreen()
        {
            try
            {
                System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
                // TransformToDevice maps device-independent units to device pixels. M11 and M22
                // are the horizontal and vertical factors, for example 1.25 at 120 DPI, and are
                // used to convert between the engine's pixel sizes and WPF units. A main window
                // with no presentation source leaves source null and ends in the catch.
                double DpiXScale = source.CompositionTarget.TransformToDevice.M11; //Getting DPI along X axis
                double DpiYScale = source.CompositionTarget.TransformToDevice.M22; //Getting DPI along Y axis

                int ImageWidth = StreamerViewModel.MainViewModel.RenderingEngineCommunicator.CurrentImageWidth;
                int ImageHeight = StreamerViewModel.MainViewModel.RenderingEngineCommunicator.CurrentImageHeight;
                // Before any image size is known, the width or height is 0. The method then
                // returns and leaves the control at its previous size, which also avoids dividing
                // by zero in the ratio.
                if (ImageWidth == 0 || ImageHeight == 0) return;
                double ReImageWidth = ImageWidth / DpiXScale;
                double ReImageHeight = ImageHeight / DpiYScale;
                double ReWidthHeightRatio = ReImageWidth / ReImageHeight;

                double RenderingEngineHostWidth = RenderingEngineBorder.ActualWidth;
                double RenderingEngineHostHeight = RenderingEngineBorder.ActualHeight;
                double RenderingEngineHostRatio = RenderingEngineHostWidth / RenderingEngineHostHeight;

                double FinalWidth = 0;
                double FinalHeight = 0;
                // A host wider than the image's shape gets full height and a scaled width,
                // otherwise full width and a scaled height. For example, a 1920x1080 image at
                // scale 1.25 becomes 1536x864, ratio about 1.78; an 800x600 border has ratio about
                // 1.33, so the size is 800 by round(800/1.78) = 450.
                if (RenderingEngineHostRatio > ReWidthHeightRatio)
                {
                    FinalWidth = Math.Round(RenderingEngineHostHeight * ReWidthHeightRatio);
                    FinalHeight = RenderingEngineHostHeight;
                }
                else
                {
                    FinalWidth = RenderingEngineHostWidth;
                    FinalHeight = Math.Round(RenderingEngineHostWidth / ReWidthHeightRatio);
                }

                RenderingEngine.Width = FinalWidth;
                RenderingEngine.Height = FinalHeight;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ResizeRenderingEngineForActualSize()
        {
            try
            {
                System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
                double DpiXScale = source.CompositionTarget.TransformToDevice.M11; //Getting DPI along X axis
                double DpiYScale = source.CompositionTarget.TransformToDevice.M22; //Getting DPI along Y axis

                double ActualWidth = RenderingEngineBorder.ActualWidth * DpiXScale;
                double ActualHeight = RenderingEngineBorder.ActualHeight * DpiYScale;
                int CurrentScreenWidth = StreamerViewModel.MainViewModel.RenderingEngineCommunicator.CurrentMonitorWidth;
                int CurrentScreenHeight = StreamerViewModel.MainViewModel.RenderingEngineCommunicator.CurrentMonitorHeight;
                // These hold how much larger the border is than the remote monitor, in device
                // pixels. A positive value means that axis has room to show the monitor at 1:1.
                double IsCurrentScreenWidthSmaller = ActualWidth - CurrentScreenWidth;
                double IsCurrentScreenHeightSmaller = ActualHeight - CurrentScreenHeight;

                // Each axis with room gets the monitor size converted to WPF units, and each axis
                // without room is clamped to the border. For example, a 1400x900 border at scale
                // 1.5 is 2100x1350 pixels; a 1920x1080 monitor fits on both axes, so the size is
                // 1280x720.
                if ((IsCurrentScreenWidthSmaller > 0) &&
                    (IsCurrentScreenHeightSmaller > 0))
                {
                    RenderingEngine.Width = CurrentScreenWidth / DpiXScale;
                    RenderingEngine.Height = CurrentScreenHeight / DpiYScale;
                }
                else if ((IsCurrentScreenWidthSmaller <= 0) &&
                        (IsCurrentScreenHeightSmaller > 0))
                {
                    RenderingEngine.Width = RenderingEngineBorder.ActualWidth;
                    RenderingEngine.Height = CurrentScreenHeight / DpiYScale;
                }
                else if ((IsCurrentScreenWidthSmaller > 0) &&
                        (IsCurrentScreenHeightSmaller <= 0))
                {
                    RenderingEngine.Width = CurrentScreenWidth / DpiXScale;
                    RenderingEngine.Height = RenderingEngineBorder.ActualHeight;
                }
                else
                {
                    RenderingEngine.Width = RenderingEngineBorder.ActualWidth;
                    RenderingEngine.Height = RenderingEngineBorder.ActualHeight;
                }

                double targetWidth = RenderingEngine.Width * DpiXScale;
                double targetHeight = RenderingEngine.Height * DpiYScale;

                // The differences are recomputed from the size actually chosen, converted back to
                // pixels, to find the case where one axis was clamped to the border while the
                // other exactly matches the monitor.
                IsCurrentScreenWidthSmaller = targetWidth - CurrentScreenWidth;
                IsCurrentScreenHeightSmaller = targetHeight - CurrentScreenHeight;
                // There are times when the resizing is out by a pixel and this is to adjust RE to the correct size.

                if ((IsCurrentScreenWidthSmaller < 0) &&
                    (IsCurrentScreenHeightSmaller == 0))
                {
                    // With the width clamped below the monitor width and the height exactly
                    // matching, the height is grown by 21 device pixels converted to WPF units;
                    // the next branch does the same for the width.
                    RenderingEngine.Height = RenderingEngine.Height + (21 / DpiYScale);
                }

                if ((IsCurrentScreenWidthSmaller == 0) &&
                    (IsCurrentScreenHeightSmaller < 0))
                {
                    RenderingEngine.Width = RenderingEngine.Width + (21 / DpiXScale);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ResizeRenderingEngineControl()
        {
            try
            {
                DelegateThread.PerformAsUIThread(() =>
                {
                    // Resizes by IsActualSizeActive: a 1:1 size limited by the border, or the
                    // image fitted inside the border keeping its aspect ratio.
                    if (StreamerViewModel.ScreenSizeDetails.IsActualSizeActive)
                    {
                        ResizeRenderingEngineForActualSize();
                    }
                    else
                    {
                        ResizeRenderingEngineForFitToScreen();
                    }
                    //After resize we need to adjust popups
                    if (System.Windows.Application.Current.Windows.OfType<Notification>().Any())
                    {
                        // Every open Notification window is repositioned against this view, since
                        // its anchor may have moved with the resize.
                        foreach (Notification NotificationWindow in System.Windows.Application.Current.Windows.OfType<Notification>())
                        {
                            NotificationWindow.PositionWindow(this, EventArgs.Empty);
                            NotificationWindow.Show();
                        }
                    }

                    // Only the first open ExecuteScriptDialog, if any, is repositioned and shown
                    // again.
                    var ExecuteScriptDialog = System.Windows.Application.Current.Windows.OfType<ExecuteScriptDialog>().FirstOrDefault();
                    if (ExecuteScriptDialog is not null)
                    {
                        ExecuteScriptDialog.PositionWindow(this, EventArgs.Empty);
                        ExecuteScriptDialog.Show();
                    }
                });
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void NeedMoreFeatureInToolsMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The target comes from the application resource "NeedMoreLink.ToolsMenu". A
                // missing key makes ToString fail on null, which goes to the crash handler.
                _ = Process.Start(System.Windows.Application.Current.Resources["NeedMoreLink.ToolsMenu"].ToString());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void PopulateMonitorsMenu(int CurrentMonitor)
        {
            try
            {
                // These three XAML items are held in locals before Items.Clear removes them from
                // the menu, and are added back after the monitor entries so they always sit at the
                // bottom.
                System.Windows.Controls.Separator virtualMenuItemSeparator = VirtualMenuItemSeparator;
                ViewerControlLibrary.CheckedMenuItemWithoutIcon AddVirtualMenuItem = AddVirtualMonitorMenuItem;
                ViewerControlLibrary.CheckedMenuItemWithoutIcon RemoveVirtualMenuItem = RemoveVirtualMonitorMenuItem;

                MonitorsMenuItem.Items.Clear();
                // Add physical monitors
                foreach (var screen in StreamerViewModel.MonitorDetails.MonitorsMap)
                {
                    var monitorNumber = screen.Key;
                    // Virtual monitors are labelled without their number, physical ones with it;
                    // both show their resolution. The Name "Monitor{n}" is what ChooseMonitorMenu
                    // and ChooseMonitor_Click parse to get n back.
                    string header = screen.Value.IsVirtualMonitor ? $"Virtual Monitor ({screen.Value.Resolution})" : $"Monitor {monitorNumber}  ({screen.Value.Resolution})";
                    ViewerControlLibrary.CheckedMenuItemWithoutIcon NewMonitorMenuItem = new()
                    {
                        Header = header,
                        Name = $"Monitor{monitorNumber}",
                    };
                    NewMonitorMenuItem.Click += ChooseMonitor_Click;
                    _ = MonitorsMenuItem.Items.Add(NewMonitorMenuItem);
                }

                // The null checks skip any of the three items that does not exist, so the rest of
                // the menu is still built.
                if (virtualMenuItemSeparator != null)
                {
                    MonitorsMenuItem.Items.Add(virtualMenuItemSeparator);
                }
                if (AddVirtualMenuItem != null)
                {
                    MonitorsMenuItem.Items.Add(AddVirtualMenuItem);
                }
                if (RemoveVirtualMenuItem != null)
                {
                    MonitorsMenuItem.Items.Add(RemoveVirtualMenuItem);
                }

                // After the rebuild, the entry for the current monitor is checked again, because
                // the new items all start unchecked.
                ChooseMonitorMenu(CurrentMonitor);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ChooseMonitor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is ViewerControlLibrary.CheckedMenuItemWithoutIcon MenuOption)
                {
                    // Uses the same "Monitor{n}" naming as PopulateMonitorsMenu; an item whose
                    // name does not end in a number is logged and not executed.
                    if (int.TryParse(MenuOption.Name.ToString().Replace("Monitor", ""), out var monitorNo))
                    {
                        StreamerViewModel.MenuItemsCommandsHelper.ChooseMonitorCommand.Execute(monitorNo);
                    }
                    else
                    {
                        Logger.Instance?.Error($"Not able to parse number from {MenuOption.Header}");
                    }
                }
                else
                {
                    Logger.Instance?.Error($"Monitor Selected is null");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ResetToolsMenuItems()
        {
            try
            {
                // An empty search restores the default look: no empty-result notice, groups at
                // their 320 maximum height, and every item at 40 high. Expansions are closed.
                EmptySearch.Visibility = Visibility.Collapsed;
                PaddingSpace.Visibility = Visibility.Visible;

                foreach (var MainMenuGroup in ToolsMenuItem.Items)
                {
                    if (MainMenuGroup is ViewerControlLibrary.SubMenuItemWithExpansion SubMenuWithExpansion)
                    {
                        SubMenuWithExpansion.ShowExpansion = false;
                        SubMenuWithExpansion.MaxHeight = 320;
                        foreach (var SubMenuItem in SubMenuWithExpansion.Items)
                        {
                            if (SubMenuItem is ViewerControlLibrary.SubMenuItem MenuItem)
                            {
                                MenuItem.Height = 40;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private int CountVisibleToolsMenuItems()
        {
            // Counts the visible groups and closes their expansions, switching off sibling
            // auto-hide on each. This count is the starting point that
            // FilterAndExpandToolsMenuItems lowers.
            int SubMenuWithExpansionCount = 0;
            try
            {
                foreach (var MainMenuGroup in ToolsMenuItem.Items)
                {
                    if (MainMenuGroup is ViewerControlLibrary.SubMenuItemWithExpansion SubMenuWithExpansion &&
                       SubMenuWithExpansion.Visibility == Visibility.Visible)
                    {
                        SubMenuWithExpansion.ShowExpansion = false;
                        SubMenuWithExpansion.AutoHideSiblingExpansion = false;
                        SubMenuWithExpansionCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return SubMenuWithExpansionCount;
        }

        private bool FilterToolsMenuItemBySearchText(ViewerControlLibrary.SubMenuItemWithExpansion SubMenuWithExpansion, string SearchText)
        {
            bool HasMenuItemsWithAnyMatch = false;
            // The group's MaxHeight is restored to 320 before filtering, undoing a 0 set by an
            // earlier search with no match in this group.
            SubMenuWithExpansion.MaxHeight = 320;
            try
            {
                foreach (var SubMenuItem in SubMenuWithExpansion.Items)
                {
                    if (SubMenuItem is ViewerControlLibrary.SubMenuItem MenuItem)
                    {
                        // The match is a case-insensitive substring test on the header. Matching
                        // items get height 40 and others height 0, so they are hidden by size
                        // while keeping Visibility unchanged.
                        if (!MenuItem.Header.ToString().ToLower().Contains(SearchText.ToLower()))
                        {
                            MenuItem.Height = 0;
                        }
                        else
                        {
                            MenuItem.Height = 40;
                            HasMenuItemsWithAnyMatch = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return HasMenuItemsWithAnyMatch;
        }

        private void FilterAndExpandToolsMenuItems(string SearchText, ref int SubMenuWithExpansionCount)
        {
            try
            {
                foreach (var MainMenuGroup in ToolsMenuItem.Items)
                {
                    if (MainMenuGroup is ViewerControlLibrary.SubMenuItemWithExpansion SubMenuWithExpansion &&
                        SubMenuWithExpansion.Visibility == Visibility.Visible)
                    {
                        if (FilterToolsMenuItemBySearchText(SubMenuWithExpansion, SearchText))
                        {
                            SubMenuWithExpansion.ShowExpansion = true;
                        }
                        else
                        {
                            // A group with no matching item is collapsed to MaxHeight 0 and
                            // removed from the count. For example, three visible groups where only
                            // one matches leave the count at 1, with one group expanded and two
                            // collapsed.
                            SubMenuWithExpansion.MaxHeight = 0;
                            SubMenuWithExpansionCount--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void SearchBox_FeildUpdated()
        {
            try
            {
                var SearchText = ToolsSearchBox.MyText;

                // An empty or null search text resets the menu and skips all filtering.
                if (string.IsNullOrEmpty(SearchText) == true)
                {
                    ResetToolsMenuItems();
                    return;
                }

                // The count must be taken before filtering, since the filter only decrements it
                // and expects one unit per visible group.
                var SubMenuWithExpansionCount = CountVisibleToolsMenuItems();

                FilterAndExpandToolsMenuItems(SearchText, ref SubMenuWithExpansionCount);

                // A count of 0 means no visible group had a match, so the empty-result notice
                // replaces the padding.
                if (SubMenuWithExpansionCount == 0)
                {
                    EmptySearch.Visibility = Visibility.Visible;
                    PaddingSpace.Visibility = Visibility.Collapsed;
                }

                // Sibling auto-hide is turned back on for every group, visible or not. It was off
                // during filtering so that several matching groups could stay expanded together.
                foreach (var MainMenuGroup in ToolsMenuItem.Items)
                {
                    if (MainMenuGroup is ViewerControlLibrary.SubMenuItemWithExpansion SubMenuWithExpansion)
                    {
                        SubMenuWithExpansion.AutoHideSiblingExpansion = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ToolsSearchBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Clears the view-model flag that ToolsMenuItem_SubmenuOpened reads, and puts back
                // the normal border brush from application resources.
                StreamerViewModel.QuaneVikStates.IsSearchBoxFocused = false;
                SolidColorBrush BorderColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("CustomBorderBrushColor");
                ToolsSearchMenu.BorderBrush = BorderColor;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ToolsSearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                StreamerViewModel.QuaneVikStates.IsSearchBoxFocused = true;
                SolidColorBrush FocusedBorderColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("CustomOnFocusedBorderBrushColor");
                ToolsSearchMenu.BorderBrush = FocusedBorderColor;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ToolsMenuItem_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ToolsMenuItem.IsSubmenuOpen == false)
                {
                    // The search text is cleared only when the submenu is really closed, so a
                    // closed event while it is still open keeps the filter.
                    ToolsSearchBox.MyText = string.Empty;
                    SolidColorBrush BorderColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("CustomBorderBrushColor");
                    ToolsSearchMenu.BorderBrush = BorderColor;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ToolsMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is set by ToolsSearchBox_GotFocus and cleared on losing keyboard focus,
                // so focus moves to the main window only when the user was not already typing a
                // search.
                if (StreamerViewModel.QuaneVikStates.IsSearchBoxFocused == false)
                {
                    System.Windows.Application.Current.MainWindow.Focus(); //Applying arbitrary focus to prevent search box from receiving focus by default on menu open
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void MonitorDetails_SwitchedMonitor()
        {
            try
            {
                var CurrentMonitor = StreamerViewModel.MonitorDetails.CurrentMonitor;
                var MonitorCount = StreamerViewModel.MonitorDetails.MonitorCount;
                // A current monitor number above MonitorCount is treated as stale. Monitor 1 is
                // requested instead, and the menus are left for the switch that follows.
                if (CurrentMonitor > MonitorCount)
                {
                    StreamerViewModel.MenuItemsCommandsHelper.ChooseMonitorCommand?.Execute(1);
                    return;
                }
                DelegateThread.PerformAsUIThread(() =>
                {
                    ChooseMonitorMenu(CurrentMonitor);
                });
                // After checking the monitor entry, the resolution menu is rebuilt for the new
                // monitor, because each monitor has its own resolution list.
                MonitorDetails_MonitorListUpdated();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void MonitorDetails_MonitorDetailsUpdated()
        {
            try
            {
                var CurrentMonitor = StreamerViewModel.MonitorDetails.CurrentMonitor;
                var MonitorsMap = StreamerViewModel.MonitorDetails.MonitorsMap;
                // CurrentMonitor and MonitorsMap are read once here, and both delegates use these
                // values, so the monitor menu and the resolution check work from the same
                // snapshot.
                DelegateThread.PerformAsUIThread(() =>
                {
                    PopulateMonitorsMenu(CurrentMonitor);
                });
                if (MonitorsMap.ContainsKey(CurrentMonitor))
                {
                    string CurrentAgentResolution = string.Format("_{0}_{1}", CurrentMonitor, MonitorsMap[CurrentMonitor].Resolution);
                    DelegateThread.PerformAsUIThread(() =>
                    {
                        // MonitorsMap keeps resolutions without spaces around the x, which is the
                        // form used in the item names; the tooltip adds the spaces back. For
                        // example, "1920x1080" is shown as "1920 x 1080".
                        ChooseScreenResolutionMenu(CurrentAgentResolution, MonitorsMap[CurrentMonitor].Resolution.Replace("x", " x "));
                    });
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void CloseChat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing the chat also discards the draft and shows the placeholder again, so
                // reopening starts with an empty box.
                Extras.Visibility = Visibility.Collapsed;
                MessageBoxPlaceholder.Visibility = Visibility.Visible;
                MessageBox.Text = string.Empty;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void MessageBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The placeholder tracks the text on every change, which covers text cleared in
                // code as well as typing.
                if (string.IsNullOrEmpty(MessageBox.Text))
                {
                    MessageBoxPlaceholder.Visibility = Visibility.Visible;
                }
                else
                {
                    MessageBoxPlaceholder.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
    }

}
