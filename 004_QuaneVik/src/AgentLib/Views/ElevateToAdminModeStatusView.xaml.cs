using System;
using System.Windows;
using System.Windows.Controls;

using CSharpUtils.CrashHandlerUtil;

using QuaneVik.ViewModels;

namespace QuaneVik.Views
{
    /// <summary>
    /// The View part of the ElevateToAdminModeStatusViewModel 
    /// </summary>
    public partial class ElevateToAdminModeStatusView : UserControl
    {
        /// <summary>
        /// Cached on Loaded so Unloaded unsubscribes from the same instance.
        /// </summary>
        private ElevateToAdminModeStatusViewModel ElevateToAdminModeStatusViewModel { get; set; } 
        
        public ElevateToAdminModeStatusView()
        {
            try
            {
                InitializeComponent();
                // Subscriptions wait for Loaded because DataContext may not be set in the
                // constructor. Unloaded removes them.
                Loaded += ElevateToAdminModeStatusView_Loaded;
                Unloaded += ElevateToAdminModeStatusView_Unloaded;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Subscribes to the following events published by the <see cref="ElevateToAdminModeStatusViewModel"/>
        /// related to <see cref="ElevateToAdminModeStatusViewModel.ServiceConfirm"/>
        ///     <see cref="ElevateToAdminModeStatusViewModel.ServiceConfirmSuccess"/>
        ///     <see cref="ElevateToAdminModeStatusViewModel.ServiceConfirmFailure"/>
        /// related to <see cref="ElevateToAdminModeStatusViewModel.ServiceAgentInstallation"/>
        ///     <see cref="ElevateToAdminModeStatusViewModel.ServiceAgentInstallationSuccess"/>
        ///     <see cref="ElevateToAdminModeStatusViewModel.ServiceAgentInstallationFailure"/>
        /// </summary>
        /// <param name="sender"><see cref="Window"/> - the sender</param>
        /// <param name="e"><see cref="RoutedEventArgs"/> - the sender</param>
        private void ElevateToAdminModeStatusView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // No events are subscribed if DataContext is another type, and the icons keep
                // their initial state.
                if (DataContext is ElevateToAdminModeStatusViewModel elevateToAdminModeStatusViewModel)
                {
                    ElevateToAdminModeStatusViewModel = elevateToAdminModeStatusViewModel;
                    // The confirmation step and the installation step each have a spinner and a
                    // static icon, and these four events switch between them independently.
                    ElevateToAdminModeStatusViewModel.ServiceConfirmSuccess += ElevateToAdminModeStatusViewModel_ServiceConfirmSuccess;
                    ElevateToAdminModeStatusViewModel.ServiceConfirmFailure += ElevateToAdminModeStatusViewModel_ServiceConfirmFailure;
                    ElevateToAdminModeStatusViewModel.ServiceAgentInstallationSuccess += ElevateToAdminModeStatusViewModel_ServiceAgentInstallationSuccess;
                    ElevateToAdminModeStatusViewModel.ServiceAgentInstallationFailure += ElevateToAdminModeStatusViewModel_ServiceAgentInstallationFailure;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Unsubscribes to the following events published by the <see cref="ElevateToAdminModeStatusViewModel"/> so that there are no mem leak
        /// related to <see cref="ElevateToAdminModeStatusViewModel.ServiceConfirm"/>
        ///     <see cref="ElevateToAdminModeStatusViewModel.ServiceConfirmSuccess"/>
        ///     <see cref="ElevateToAdminModeStatusViewModel.ServiceConfirmFailure"/>
        /// related to <see cref="ElevateToAdminModeStatusViewModel.ServiceAgentInstallation"/>
        ///     <see cref="ElevateToAdminModeStatusViewModel.ServiceAgentInstallationSuccess"/>
        ///     <see cref="ElevateToAdminModeStatusViewModel.ServiceAgentInstallationFailure"/>
        /// </summary>
        /// <param name="sender"><see cref="Window"/> - the sender</param>
        /// <param name="e"><see cref="RoutedEventArgs"/> - the sender</param>
        private void ElevateToAdminModeStatusView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Null when Loaded found no ElevateToAdminModeStatusViewModel.
                if (ElevateToAdminModeStatusViewModel != null)
                {
                    ElevateToAdminModeStatusViewModel.ServiceConfirmSuccess -= ElevateToAdminModeStatusViewModel_ServiceConfirmSuccess;
                    ElevateToAdminModeStatusViewModel.ServiceConfirmFailure -= ElevateToAdminModeStatusViewModel_ServiceConfirmFailure;
                    ElevateToAdminModeStatusViewModel.ServiceAgentInstallationSuccess -= ElevateToAdminModeStatusViewModel_ServiceAgentInstallationSuccess;
                    ElevateToAdminModeStatusViewModel.ServiceAgentInstallationFailure -= ElevateToAdminModeStatusViewModel_ServiceAgentInstallationFailure;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Service confirm is a success, so then the service confirm icon and the service agent installation rotation icon is set accordingly
        /// </summary>
        private void ElevateToAdminModeStatusViewModel_ServiceConfirmSuccess()
        {
            try
            {
                // Success keeps the static icon's existing source. Only the failure handler
                // replaces it.
                ServiceConfirmStatusRotationIcon.Visibility = Visibility.Collapsed;
                ServiceConfirmStatusIcon.Visibility = Visibility.Visible;
                // Only a successful confirmation marks installation as in progress. After a
                // failure the installation icons are left unchanged.
                ServiceAgentInstallationStatusRotationIcon.Source = Application.Current.Resources["ProcessInProgressStatusDrawingImage"] as System.Windows.Media.DrawingImage;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Service confirm is a failure, so then the service confirm icon is set accordingly
        /// </summary>
        private void ElevateToAdminModeStatusViewModel_ServiceConfirmFailure()
        {
            try
            {
                ServiceConfirmStatusRotationIcon.Visibility = Visibility.Collapsed;
                ServiceConfirmStatusIcon.Visibility = Visibility.Visible;
                // A missing key, or a resource that is not a DrawingImage, gives null and leaves
                // the icon blank.
                ServiceConfirmStatusIcon.Source = Application.Current.Resources["FailureNotificationDrawingImage"] as System.Windows.Media.DrawingImage;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Service agent install is a success, so then the service agent installation icon is set accordingly
        /// </summary>
        public void ElevateToAdminModeStatusViewModel_ServiceAgentInstallationSuccess()
        {
            try
            {
                // Same pattern as confirmation: spinner hidden, static icon shown with its
                // existing source.
                ServiceAgentInstallationStatusRotationIcon.Visibility = Visibility.Collapsed;
                ServiceAgentInstallationStatusIcon.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Service agent install is a failure, so then the service agent installation icon is set accordingly
        /// </summary>
        private void ElevateToAdminModeStatusViewModel_ServiceAgentInstallationFailure()
        {
            try
            {
                ServiceAgentInstallationStatusRotationIcon.Visibility = Visibility.Collapsed;
                ServiceAgentInstallationStatusIcon.Visibility = Visibility.Visible;
                // Failure swaps in the failure image. Success leaves the source as it is.
                ServiceAgentInstallationStatusIcon.Source = Application.Current.Resources["FailureNotificationDrawingImage"] as System.Windows.Media.DrawingImage;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        /// <summary>
        /// Loop the rotating gif
        /// </summary>
        /// <param name="sender"><see cref="object"/> - the full object</param>
        /// <param name="e"><see cref="RoutedEventArgs"/> - the original args</param>
        private void GifLoop(object sender, RoutedEventArgs e)
        {
            (sender as MediaElement).Position = new TimeSpan(0, 0, 1);
            (sender as MediaElement).Play();
        }
    }
}
