/*
 * Drives a three-minute countdown for the screen-sharing-blocked view and offers an end-session
 * confirmation. Loaded takes the view model from DataContext and calls InitializeDispatcherTimer,
 * which sets TimeRemaining, shows it and starts a one-second DispatcherTimer. Each tick takes one
 * second off and refreshes the Timer text until HandleTimerRanOut stops the timer and replaces the
 * countdown with a longer-than-expected message. Unloaded detaches the tick handler. The
 * end-session link brings an open confirmation dialog to the front, or opens a new one bound to
 * the view model's command.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuaneVik.Dialogs;
using QuaneVik.ViewModels;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for ScreenSharingBlockedDueToAdminLevelActionView.xaml
    /// </summary>
    public partial class ScreenSharingBlockedDueToAdminLevelActionView : UserControl
    {
        #region PROPERTIES
        /// <summary>
        /// This is set only in Loaded, when DataContext has the matching type, and stays null
        /// otherwise. EndSessionHyperlink_Click relies on Loaded having found it.
        /// </summary>
        private ScreenSharingBlockedDueToAdminLevelActionViewModel ScreenSharingBlockedDueToAdminLevelActionViewModel { get; set; }
        /// <summary>
        /// Every call to InitializeDispatcherTimer creates a new timer here, and the property is
        /// null until the first Loaded.
        /// </summary>
        private DispatcherTimer DispatcherTimer { get; set; }
        /// <summary>
        /// Counts down from three minutes in one-second steps, and only its minutes and seconds are
        /// shown.
        /// </summary>
        private TimeSpan TimeRemaining { get; set; }
        #endregion

        #region CONSTRUCTORS
        public ScreenSharingBlockedDueToAdminLevelActionView()
        {
            try
            {
                InitializeComponent();

                // The countdown starts on Loaded rather than here, so it begins once the view is
                // placed in the visual tree.
                this.Loaded += ScreenSharingBlockedDueToAdminLevelActionView_Loaded;
                this.Unloaded += ScreenSharingBlockedDueToAdminLevelActionView_Unloaded;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }
        #endregion

        #region EVENT HANDLERS
        /// <summary>
        /// Fires when the view is Loaded.
        /// </summary>
        private void ScreenSharingBlockedDueToAdminLevelActionView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is ScreenSharingBlockedDueToAdminLevelActionViewModel screenSharingBlockedDueToAdminLevelActionViewModel)
                {
                    this.ScreenSharingBlockedDueToAdminLevelActionViewModel = screenSharingBlockedDueToAdminLevelActionViewModel;
                }

                // Each Loaded restarts a full three-minute countdown with a new timer.
                this.InitializeDispatcherTimer();
            }
            catch (Exception exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exception, true);
            }
        }


        /// <summary>
        /// Fires when the view is Unloaded.
        /// </summary>
        private void ScreenSharingBlockedDueToAdminLevelActionView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Once the handler is detached, later ticks no longer change TimeRemaining or the
                // Timer text.
                this.DispatcherTimer.Tick -= DispatcherTimer_Tick;
            }
            catch (Exception exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exception, true);
            }
        }


        /// <summary>
        /// Intialize the Dispatcher Timer.
        /// </summary>
        private void InitializeDispatcherTimer()
        {
            try
            {
                this.TimeRemaining = TimeSpan.FromMinutes(3);
                // Shows 03:00 at once instead of waiting one second for the first tick.
                this.UpdateTimerDisplay();

                this.DispatcherTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(1) // Timer ticks every 1 second
                };
                this.DispatcherTimer.Tick += DispatcherTimer_Tick;

                this.DispatcherTimer.Start();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }


        /// <summary>
        /// Fires when the Dispatcher Timer ticks.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.TimeRemaining = this.TimeRemaining.Subtract(TimeSpan.FromSeconds(1));
                this.UpdateTimerDisplay();

                // Starting at 3:00, the 180th tick brings TimeRemaining to zero and the display
                // reads 00:00, which ends the countdown. The <= check also covers a negative
                // value.
                if (this.TimeRemaining.TotalSeconds <= 0)
                    this.HandleTimerRanOut();
            }
            catch (Exception ee)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ee, true);
            }
        }


        /// <summary>
        /// Updates the timer display.
        /// </summary>
        private void UpdateTimerDisplay()
        {
            try
            {
                // The backslash escapes the colon, as custom TimeSpan formats require. Hours are
                // left out, which is fine because the value never exceeds three minutes.
                Timer.Text = this.TimeRemaining.ToString(@"mm\:ss");
            }
            catch (Exception exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exception, true);
            }
        }


        /// <summary>
        /// Handles the event when the timer run out.
        /// </summary>
        private void HandleTimerRanOut()
        {
            try
            {
                // The handler is detached and the timer stopped together, so no later tick can
                // subtract past zero or run this path again.
                this.DispatcherTimer.Tick -= DispatcherTimer_Tick;
                this.DispatcherTimer.Stop();

                this.TimerGrid.Visibility = Visibility.Collapsed;
                this.LongerThanExpecedTextBlock.Visibility = Visibility.Visible;
            }
            catch (Exception exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exception, true);
            }
        }


        /// <summary>
        /// Fires when the End Session Hyperlink is clicked.
        /// </summary>
        private void EndSessionHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an open EndSession dialog is reused, and confirmation dialogs of other
                // types don't stop a new one from opening.
                if (Application.Current.Windows.OfType<AreYouSure>().Any())
                {
                    foreach (AreYouSure window in Application.Current.Windows.OfType<AreYouSure>())
                    {
                        if (window.AreYouSureDialogType == AreYouSureDialogType.EndSession)
                        {
                            window.Activate();
                            return;
                        }
                    }
                }

                // Show is modeless, so the countdown keeps running while the dialog is open.
                // Because the main window owns the dialog, the dialog stays in front of it.
                new AreYouSure(AreYouSureDialogType.EndSession, this.ScreenSharingBlockedDueToAdminLevelActionViewModel.EndSessionCommand)
                {
                    Owner = Application.Current.MainWindow
                }
                    .Show();
            }
            catch (Exception ee)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ee, true);
            }
        }


        /// <summary>
        /// Fires when the Contact Support Hyperlink is clicked.
        /// </summary>
        private void ContactSupportHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // A click only writes an error-level log entry and does nothing else.
            Logger.Instance?.Error("Contact Support Hyperlink Clicked.");
        }
        #endregion
    }
}
