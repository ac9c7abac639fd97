using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using CSharpUtils.CrashHandlerUtil;

using QuaneVik.Dialogs;
using QuaneVik.ViewModels;

namespace QuaneVik.Views
{
    /// <summary>
    /// The View part of the CustomerRebootingViewModel which has a timer that runs for the rebooting duration of the customer,
    /// has the tool-tips opened up that are relevant for the context of this screen 
    /// </summary>
    public partial class CustomerRebootingView : UserControl
    {
        private const string ProcessNotInitiatedStatusDrawingImage = "ProcessNotInitiatedStatusDrawingImage";
        private const string ProcessInProgressStatusDrawingImage = "ProcessInProgressStatusDrawingImage";
        private const string SuccessNotificationDrawingImage = "SuccessNotificationDrawingImage";

        /// <summary>
        /// Cached on Loaded so Unloaded detaches from the same view model. It also supplies
        /// EndSessionCommand for the end-session dialog.
        /// </summary>
        private CustomerRebootingViewModel CustomerRebootingViewModel { get; set; }

        /// <summary>
        /// Null until the first Loaded, which creates a new timer each time it runs.
        /// </summary>
        private DispatcherTimer DispatcherTimer { get; set; }
        /// <summary>
        /// Counts down from 3 minutes in one-second steps and drives the mm:ss display.
        /// </summary>
        private TimeSpan TimeRemaining { get; set; }

        public CustomerRebootingView()
        {
            try
            {
                InitializeComponent();
                
                Loaded += CustomerRebootingView_Loaded;
                Unloaded += CustomerRebootingView_Unloaded;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Subscribe to the events published by the <see cref="CustomerRebootingViewModel"/> to know when the reboot step icons will be driven to next step
        /// and also to initialize the timer
        /// </summary>
        /// <param name="sender"><see cref="Window"/> - the sender</param>
        /// <param name="e"><see cref="RoutedEventArgs"/> - the sender</param>
        private void CustomerRebootingView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every load resets all four step icons: the first step in progress, the rest not
                // started.
                RebootInitiatedIcon.Source = Application.Current.Resources["ProcessInProgressStatusDrawingImage"] as DrawingImage;
                RebootUnderProcessIcon.Source = Application.Current.Resources["ProcessNotInitiatedStatusDrawingImage"] as DrawingImage;
                RebootDoneAndReconnectingIcon.Source = Application.Current.Resources["ProcessNotInitiatedStatusDrawingImage"] as DrawingImage;
                RebootReconnectedIcon.Source = Application.Current.Resources["ProcessNotInitiatedStatusDrawingImage"] as DrawingImage;

                if (DataContext is CustomerRebootingViewModel customerRebootingViewModel)
                {
                    CustomerRebootingViewModel = customerRebootingViewModel;
                    
                    // Each step handler redraws all four icons rather than only the one that
                    // changed. That keeps the display consistent even when an earlier step event
                    // is missed or events arrive out of order.
                    CustomerRebootingViewModel.RebootInitiated += CustomerRebootingViewModel_RebootInitiated;
                    CustomerRebootingViewModel.RebootUnderProcess += CustomerRebootingViewModel_RebootUnderProcess;
                    CustomerRebootingViewModel.RebootDoneAndReconnecting += CustomerRebootingViewModel_RebootDoneAndReconnecting;
                    CustomerRebootingViewModel.RebootReconnected += CustomerRebootingViewModel_RebootReconnected;
                }

                // The countdown starts after the icons and subscriptions are set, whether or not a
                // matching view model was found.
                InitializeDispatcherTimer();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Unsubscribe from the events published by the <see cref="CustomerRebootingViewModel"/> so that there are no mem leak
        /// </summary>
        /// <param name="sender"><see cref="Window"/> - the sender</param>
        /// <param name="e"><see cref="RoutedEventArgs"/> - the sender</param>
        private void CustomerRebootingView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Null when Loaded saw a DataContext of another type.
                if (CustomerRebootingViewModel != null)
                {
                    CustomerRebootingViewModel.RebootInitiated -= CustomerRebootingViewModel_RebootInitiated;
                    CustomerRebootingViewModel.RebootUnderProcess -= CustomerRebootingViewModel_RebootUnderProcess;
                    CustomerRebootingViewModel.RebootDoneAndReconnecting -= CustomerRebootingViewModel_RebootDoneAndReconnecting;
                    CustomerRebootingViewModel.RebootReconnected -= CustomerRebootingViewModel_RebootReconnected;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// The reboot icon is marked as completed and the reboot under process step is marked In progress
        /// (because the reboot under process takes signal from started application on customer machine, which may also miss but is usually started when reboot is underway)
        /// </summary>
        private void CustomerRebootingViewModel_RebootInitiated()
        {
            try
            {
                RebootInitiatedIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;
                RebootUnderProcessIcon.Source = Application.Current.Resources["ProcessInProgressStatusDrawingImage"] as DrawingImage;
                RebootDoneAndReconnectingIcon.Source = Application.Current.Resources["ProcessNotInitiatedStatusDrawingImage"] as DrawingImage;
                RebootReconnectedIcon.Source = Application.Current.Resources["ProcessNotInitiatedStatusDrawingImage"] as DrawingImage;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// The reboot icon and the reboot under progress icon is marked as completed and the reboot done and reconnecting step is marked In progress
        /// </summary>
        private void CustomerRebootingViewModel_RebootUnderProcess()
        {
            try
            {
                RebootInitiatedIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;
                RebootUnderProcessIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;
                RebootDoneAndReconnectingIcon.Source = Application.Current.Resources["ProcessInProgressStatusDrawingImage"] as DrawingImage;
                RebootReconnectedIcon.Source = Application.Current.Resources["ProcessNotInitiatedStatusDrawingImage"] as DrawingImage;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }


        /// <summary>
        /// The reboot icon, the reboot under progress icon, and the reboot under reconnecting icon is marked as completed and the reconnected step is marked In progress
        /// </summary>
        private void CustomerRebootingViewModel_RebootDoneAndReconnecting()
        {
            try
            {
                RebootInitiatedIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;
                RebootUnderProcessIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;
                RebootDoneAndReconnectingIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;
                RebootReconnectedIcon.Source = Application.Current.Resources["ProcessInProgressStatusDrawingImage"] as DrawingImage;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// The reboot icon, the reboot under progress icon, the reboot under reconnecting icon, and the reboot under reconnected icon is marked as completed
        /// Then unsubscribe from the dispatcher timer and the dispatcher timer is stopped as the agent does not care about counting down the reboot than, and is only concerned about when reconnection will eventually happen.
        /// </summary>
        private void CustomerRebootingViewModel_RebootReconnected()
        {
            try
            {
                RebootInitiatedIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;
                RebootUnderProcessIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;
                RebootDoneAndReconnectingIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;
                RebootReconnectedIcon.Source = Application.Current.Resources["SuccessNotificationDrawingImage"] as DrawingImage;

                // Tick is detached before Stop. HandleTimerRanOut does the same, and removing an
                // unattached handler or stopping a stopped timer has no effect, so reconnection
                // and expiry can arrive in either order.
                DispatcherTimer.Tick -= DispatcherTimer_Tick;
                DispatcherTimer.Stop();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Set the <see cref="TimeRemaining"/> to 3 minutes and build the dispatcher timer
        /// </summary>
        private void InitializeDispatcherTimer()
        {
            try
            {
                // 3 minutes is 180 one-second ticks before HandleTimerRanOut runs.
                TimeRemaining = TimeSpan.FromMinutes(3);
                // Shows "03:00" at once instead of leaving the text blank until the first tick a
                // second later.
                UpdateTimerDisplay();

                // A DispatcherTimer raises Tick on the dispatcher thread it was created on, here
                // the UI thread, so Tick can update controls directly.
                DispatcherTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(1)
                };
                DispatcherTimer.Tick += DispatcherTimer_Tick;
                DispatcherTimer.Start();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Every second update the display that shows the <see cref="TimeRemaining"/>, ex. "02:06"
        /// </summary>
        /// <param name="sender"><see cref="object"/> - the full object with which the timer was triggered</param>
        /// <param name="e"><see cref="EventArgs"/> - the original args</param>
        private void DispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The countdown follows ticks, not wall-clock time, so late ticks make it run
                // slower than real time.
                TimeRemaining = TimeRemaining.Subtract(TimeSpan.FromSeconds(1));
                UpdateTimerDisplay();

                // Uses <= rather than == so the countdown still ends if TimeRemaining ever passes
                // below zero. After 180 ticks the display reads "00:00" and this branch runs.
                if (TimeRemaining.TotalSeconds <= 0)
                {
                    HandleTimerRanOut();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
        
        /// <summary>
        /// Display the timer in the format mm:ss
        /// </summary>
        private void UpdateTimerDisplay()
        {
            try
            {
                // In this custom TimeSpan format, mm and ss are two-digit minutes and seconds and
                // ':' is a literal, so 2 min 6 s gives "02:06". Hours are not shown, which is fine
                // for a 3 minute span.
                Timer.Text = $"{TimeRemaining:mm':'ss}";
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }
        

        /// <summary>
        /// Unsubscribe the dispatcher timer and stop it.
        /// Hide away the timer when it expires without a reconnection message
        /// Show the longer than expected message and give closure to the agent that reconnection will eventually happen
        /// </summary>
        private void HandleTimerRanOut()
        {
            try
            {
                // Tick is detached before Stop so no further decrement or display update can
                // happen.
                DispatcherTimer.Tick -= DispatcherTimer_Tick;
                DispatcherTimer.Stop();
                // The countdown is replaced by the longer-than-expected message. The step icons
                // keep their current state.
                TimerGrid.Visibility = Visibility.Collapsed;
                LongerThanExpecedTextBlock.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Show an "Are You Sure" dialog with a close button that ends the console session, end session for Customer
        /// The <see cref="AreYouSureDialogType"/> is set to End Session
        /// </summary>
        /// <param name="sender"><see cref="object"/> - the full object with which the hyperlink was clicked</param>
        /// <param name="e"><see cref="RoutedEventArgs"/> - the original args</param>
        private void EndSessionHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An open End Session confirmation is brought to the front instead of opening a
                // second one. AreYouSure windows of other types do not prevent a new one.
                if (Application.Current.Windows.OfType<AreYouSure>().Any())
                {
                    foreach (AreYouSure areYouSure in Application.Current.Windows.OfType<AreYouSure>())
                    {
                        if (areYouSure.AreYouSureDialogType == AreYouSureDialogType.EndSession)
                        {
                            areYouSure.Activate();
                            return;
                        }
                    }
                }

                // Owned by the main window so it stays above it. Show is modeless, so this handler
                // returns at once.
                AreYouSure dialog  = new AreYouSure(AreYouSureDialogType.EndSession, CustomerRebootingViewModel.EndSessionCommand)
                                       { Owner = Application.Current.MainWindow };
                dialog.Show();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
