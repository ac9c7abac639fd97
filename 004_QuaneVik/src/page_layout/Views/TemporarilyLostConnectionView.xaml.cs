/*
 * Code-behind for a lost-connection view that counts down three minutes. When the countdown runs
 * out, it swaps the countdown for a longer-than-expected message and an end-session button. Each
 * Loaded resets the time to 03:00 and builds a new one-second DispatcherTimer, and each tick
 * subtracts a second and rewrites the Timer text. Unloaded detaches the tick handler, so the view
 * no longer updates while it is out of the tree.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for TemporarilyLostConnectionView.xaml
    /// </summary>
    public partial class TemporarilyLostConnectionView : UserControl
    {
        /// <summary>
        /// Replaced with a fresh instance on every Loaded.
        /// </summary>
        private DispatcherTimer DispatcherTimer { get; set; }
        private TimeSpan TimeRemaining { get; set; }
        public TemporarilyLostConnectionView()
        {
            try
            {
                InitializeComponent();
                Loaded += TemporarilyLostConnectionView_Loaded;
                Unloaded += TemporarilyLostConnectionView_Unloaded;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #region Event Handlers
        private void TemporarilyLostConnectionView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //Configure Timer
                InitializeDispatcherTimer();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// The handler is detached but the timer is not stopped here.
        /// </summary>
        private void TemporarilyLostConnectionView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DispatcherTimer.Tick -= DispatcherTimer_Tick;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
        #region Helpers
        private void InitializeDispatcherTimer()
        {
            try
            {
                // The display is written before the timer starts, so the view shows 03:00 at once
                // instead of waiting a second.
                this.TimeRemaining = TimeSpan.FromMinutes(3);
                UpdateTimerDisplay();
                DispatcherTimer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromSeconds(1),
                };
                DispatcherTimer.Tick += DispatcherTimer_Tick;
                DispatcherTimer.Start();
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                TimeRemaining = TimeRemaining.Subtract(TimeSpan.FromSeconds(1));
                UpdateTimerDisplay();
                // Starting from three minutes, the 180th tick reaches zero. 00:00 is displayed
                // first, and then the run-out layout replaces it.
                if (TimeRemaining.TotalSeconds <= 0)
                { 
                    HandleTimerRanOut();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        private void UpdateTimerDisplay()
        {
            try
            {
                // This is a custom TimeSpan format with the colon quoted as a literal, so 2
                // minutes 59 seconds shows "02:59", and hours are not shown.
                Timer.Text = TimeRemaining.ToString("mm':'ss");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        private void HandleTimerRanOut()
        {
            try
            {
                // Stopping and unsubscribing here ensures no later tick decrements past zero or
                // runs this method again.
                DispatcherTimer.Stop();
                DispatcherTimer.Tick -= DispatcherTimer_Tick; 
                Timer.Visibility = Visibility.Collapsed;
                WaitBox.Visibility = Visibility.Collapsed;
                LongerThanExpecedTextBlock.Visibility = Visibility.Visible;
                EndSessionButton.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
    }
}
