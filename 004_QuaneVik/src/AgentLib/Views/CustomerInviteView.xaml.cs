using System;
using System.Windows;
using System.Windows.Controls;

using CSharpUtils.CrashHandlerUtil;

using QuaneVik.ViewModels;

namespace QuaneVik.Views
{
    /// <summary>
    /// The View part of the CustomerInviteViewModel which has the join URL session expiry, and the tips
    /// </summary>
    public partial class CustomerInviteView : UserControl
    {
        /// <summary>
        /// Cached on Loaded so that Unloaded detaches from the same instance it attached to, even
        /// if DataContext has changed or been cleared by then.
        /// </summary>
        private CustomerInviteViewModel CustomerInviteViewModel { get; set; } 
        
        public CustomerInviteView()
        {
            try
            {
                InitializeComponent();

                // Subscribing to the view model waits for Loaded, because DataContext may not be
                // assigned yet while the constructor runs.
                Loaded += CustomerInviteView_Loaded;
                Unloaded += CustomerInviteView_Unloaded;
            }
            catch (Exception e)
            {
                // Failures go to the crash handler instead of being thrown. The ?. means nothing
                // is reported when no handler instance exists.
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Subscribes to the <see cref="CustomerInviteViewModel.SessionExpiryTimerAboutToExpire"/> to make the view show a little bit red that customer join might not be able to complete due to very few seconds left in the join URL
        /// </summary>
        /// <param name="sender"><see cref="Window"/> - the sender</param>
        /// <param name="e"><see cref="RoutedEventArgs"/> - the sender</param>
        private void CustomerInviteView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If DataContext is of any other type, nothing is subscribed and the cached
                // property stays null, so Unloaded does nothing.
                if (DataContext is CustomerInviteViewModel customerInviteViewModel)
                {
                    CustomerInviteViewModel = customerInviteViewModel;
                    // Covers a view that loads after the timer is already running: the expiry
                    // message and tip replace the wait message straight away.
                    if (CustomerInviteViewModel.DispatcherTimer.IsEnabled)
                    {
                        CustomerInviteViewModel_ShowSessionExpiryTimer();
                    }
                    CustomerInviteViewModel.SessionExpiryTimerAboutToExpire += this.CustomerInviteViewModel_SessionExpiryTimerAboutToExpire;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
        
        /// <summary>
        /// Unsubscribes from the <see cref="CustomerInviteViewModel.SessionExpiryTimerAboutToExpire"/> event so that there are no mem leak
        /// </summary>
        /// <param name="sender"><see cref="Window"/> - the sender</param>
        /// <param name="e"><see cref="RoutedEventArgs"/> - the sender</param>
        private void CustomerInviteView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Null when Loaded did not find a CustomerInviteViewModel.
                if (CustomerInviteViewModel != null)
                {
                    CustomerInviteViewModel.SessionExpiryTimerAboutToExpire -=
                        this.CustomerInviteViewModel_SessionExpiryTimerAboutToExpire;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// <see cref="Visibility.Visible"/> the customer invite view controls for when the join URL session timer starts
        /// </summary>
        private void CustomerInviteViewModel_ShowSessionExpiryTimer()
        {
            try
            {
                SessionExpiryMessage.Visibility = Visibility.Visible;
                SessionExpiryMessageTip.Visibility = Visibility.Visible;
                PleaseWaitUntilCustomerJoins.Visibility = Visibility.Collapsed;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// While the join URL session timer is running down and about to expire, the timer and the related tip message turns red indicating urgency then.
        /// Also the immediately afterwards general message about Please wait until customer joins is <see cref="Visibility.Collapsed"/>
        /// </summary>
        private void CustomerInviteViewModel_SessionExpiryTimerAboutToExpire()
        {
            // The handler detaches itself first, so the red styling is applied once per
            // subscription. It detaches through the current DataContext, not the cached property.
            try
            {
                (DataContext as CustomerInviteViewModel).SessionExpiryTimerAboutToExpire -=
                    this.CustomerInviteViewModel_SessionExpiryTimerAboutToExpire;

                // A missing key, or a resource that is not a SolidColorBrush, gives null here.
                Timer.Foreground =
                    Application.Current.Resources["TextForegroundRed"] as System.Windows.Media.SolidColorBrush;

                // Set again here so the tip also shows when the Loaded path never called
                // CustomerInviteViewModel_ShowSessionExpiryTimer.
                SessionExpiryMessageTip.Visibility = Visibility.Visible;
                PleaseWaitUntilCustomerJoins.Visibility = Visibility.Collapsed;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }
    }
}
