/*
 * Countdown body for a dialog asking whether to keep an idle session. On load it subscribes to the
 * keep-session command's close request and starts a one-second DispatcherTimer counting down from
 * 89 seconds, shown as mm:ss. CloseDialog is raised when the command asks to close, when the
 * countdown reaches zero, or when KillDialog is called, and each path stops the timer first.
 * Unload stops the timer and removes both subscriptions.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for IdleSessionTimeoutConfirmationContent.xaml
    /// </summary>
    public partial class IdleSessionTimeoutConfirmationContent : UserControl
    {
        /// <summary>
        /// Created in InitializeDispatcherTimer during Loaded and null before then. Every close
        /// path and Unloaded call Stop on it.
        /// </summary>
        private DispatcherTimer DispatcherTimer { get; set; }
        /// <summary>
        /// Reduced by exactly one second on each tick.
        /// </summary>
        private TimeSpan TimeRemaining { get; set; }

        public CommandBase KeepSessionIdleSessionTimeoutCommand { get; set; }


        /// <summary>
        /// The host closes the dialog in response to this event. Three paths raise it.
        /// </summary>
        public event Action CloseDialog;

        public IdleSessionTimeoutConfirmationContent(CommandBase KeepSessionIdleSessionTimeoutCommand)
        {
            try
            {
                this.InitializeComponent();
                this.KeepSessionIdleSessionTimeoutCommand = KeepSessionIdleSessionTimeoutCommand;
                this.Loaded += this.IdleSessionTimeoutConfirmationContent_Loaded;
                this.Unloaded += this.IdleSessionTimeoutConfirmationContent_Unloaded;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void IdleSessionTimeoutConfirmationContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Loaded -= this.IdleSessionTimeoutConfirmationContent_Loaded;
                (this.KeepSessionIdleSessionTimeoutCommand as KeepSessionIdleSessionTimeoutCommand).CloseIdleSessionTimeoutDialog += this.IdleSessionTimeoutConfirmation_CloseIdleSessionTimeoutDialog;
                this.InitializeDispatcherTimer();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void IdleSessionTimeoutConfirmationContent_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Unloaded -= this.IdleSessionTimeoutConfirmationContent_Unloaded;
                // A started DispatcherTimer stays referenced by the dispatcher and keeps ticking,
                // so it is stopped here as well as in the close paths.
                this.DispatcherTimer.Stop();
                this.DispatcherTimer.Tick -= this.DispatcherTimer_Tick;
                (this.KeepSessionIdleSessionTimeoutCommand as KeepSessionIdleSessionTimeoutCommand).CloseIdleSessionTimeoutDialog -= this.IdleSessionTimeoutConfirmation_CloseIdleSessionTimeoutDialog;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Stopping before raising CloseDialog means no later tick can reach zero and raise it a
        /// second time.
        /// </summary>
        private void IdleSessionTimeoutConfirmation_CloseIdleSessionTimeoutDialog()
        {
            try
            {
                this.DispatcherTimer.Stop();
                this.CloseDialog?.Invoke();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
        private void InitializeDispatcherTimer()
        {
            try
            {
                // Showing the value at once puts "01:29" on screen before the first tick, which
                // comes one second later.
                this.TimeRemaining = TimeSpan.FromSeconds(89);
                this.UpdateTimerDisplay();
                this.DispatcherTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(1)
                };
                this.DispatcherTimer.Tick += this.DispatcherTimer_Tick;
                this.DispatcherTimer.Start();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Trace: after 89 ticks TimeRemaining is zero. The display updates to "00:00" first, then
        /// the time-out path closes the dialog. The &lt;= check also covers a negative value.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.TimeRemaining = this.TimeRemaining.Subtract(TimeSpan.FromSeconds(1));
                this.UpdateTimerDisplay();
                if (this.TimeRemaining.TotalSeconds <= 0)
                {
                    this.HandleTimerRanOut();
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void UpdateTimerDisplay()
        {
            try
            {
                // The colon is escaped because TimeSpan custom formats need literal characters
                // escaped. Only minutes and seconds are shown, which fits a span under one hour.
                this.Timer.Text = this.TimeRemaining.ToString(@"mm\:ss");
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void HandleTimerRanOut()
        {
            try
            {
                this.DispatcherTimer.Stop();
                this.CloseDialog?.Invoke();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Public entry for closing the dialog from outside, without user input. It logs, stops the
        /// countdown, then raises CloseDialog like the other paths.
        /// </summary>
        public void KillDialog()
        {
            try
            {
                Logger.Instance?.Info("Idle session timeout dialog killed");
                this.DispatcherTimer.Stop();
                this.CloseDialog?.Invoke();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
    }
}
