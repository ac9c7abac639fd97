/*
 * Starts remote printing: after license and control checks, it requires the session to run as a
 * service, then the user's remote-print consent, and only then refreshes the printer list and
 * shows the printer configuration dialog. Without service mode the user gets a failure
 * notification with an elevate-to-admin link; without consent a consent request is raised and no
 * dialog opens on that click. The consent object is looked up once in the constructor under the
 * REMOTE_PRINT key and reused on every click.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Dialogs;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;

namespace QuaneVik.ViewModels.Commands
{
    public class RemotePrintCommand : CommandBase
    {
        #region private data members
        private RemoteControlDetails RemoteControlDetails { get; }
        private ElevateToAdminModeDetails ElevateToAdminModeDetails { get; }
        private LicenseManager LicenseManager { get; }
        private RemotePrintDetails RemotePrintDetails { get; }
        /// <summary>
        /// Passed into the ConfigurePrinter dialog together with RemotePrintDetails; this class
        /// never runs it itself.
        /// </summary>
        private CommandBase ConfigurePrinterCommmand { get; }
        private UserConsent UserConsent { get; }
        #endregion

        #region constructor
        public RemotePrintCommand(RemoteControlDetails RemoteControlDetails, ElevateToAdminModeDetails ElevateToAdminModeDetails,
                                 LicenseManager LicenseManager, RemotePrintDetails RemotePrintDetails,
                                 CommandBase ConfigurePrinterCommmand,
                                 UserPermissionHandler UserPermissionHandler)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.ElevateToAdminModeDetails = ElevateToAdminModeDetails;
                this.LicenseManager = LicenseManager;
                this.RemotePrintDetails = RemotePrintDetails;
                this.ConfigurePrinterCommmand = ConfigurePrinterCommmand;
                // Resolved once here, so each Execute call reads the same consent object and sees
                // its current state.
                UserConsent = UserPermissionHandler.UserConsents["REMOTE_PRINT"];
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal("Fatal Error: "
                                                     + e.StackTrace + "\nErrorMessage: " + e.Message,
                                                       ".ctor");
            }

        }
        #endregion

        #region public methods
        /// <summary>
        /// command execution on clicking remote print
        /// </summary>
        /// <param name="parameter"></param>
        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.RemotePrint) && RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    TrackFeatureEvent();
                    Logger.Instance?.Info("Remote print clicked", nameof(Execute));

                    // The service-mode check comes before the consent check, so the user is not
                    // asked for consent while printing is blocked anyway.
                    if (!ElevateToAdminModeDetails.IsAssistRunningAsService)
                    {
                        NotifyElevateToAdminMode();
                        return;
                    }
                    if (UserConsent.CanExecuteAction())
                    {
                        // Refreshed on every granted click, even when the dialog is already open
                        // and only gets activated.
                        RemotePrintDetails.PopulatePrintersList();
                        ShowRemotePrintDialog();
                    }
                    else
                    {
                        // Nothing else happens on this click; a later click passes only if
                        // CanExecuteAction then returns true.
                        UserConsent.RequestConsent();
                    }
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// shows the configure printer dialog 
        /// </summary>
        private void ShowRemotePrintDialog()
        {
            try
            {
                // Only one ConfigurePrinter window is kept: an open one is brought forward,
                // otherwise a new one owned by the main window is shown.
                if (Application.Current.Windows.OfType<ConfigurePrinter>().Any())
                {
                    Application.Current.Windows.OfType<ConfigurePrinter>().First().Activate();
                }
                else
                {
                    new ConfigurePrinter(ConfigurePrinterCommmand, RemotePrintDetails)
                    {
                        Owner = Application.Current.MainWindow
                    }.Show();
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// make a request for elevate to admin mode from ui
        /// </summary>
        private void NotifyElevateToAdminMode()
        {
            try
            {
                // The resource text is a format string filled with the feature's display name as
                // argument 0 and the edition name as argument 1.
                string ElevateToAdminModeRequiredText = string.Format(System.Windows.Application.Current.Resources["Notify.ElevateToAdminModeRequired"].ToString(), LicenseManager.GetFeatureName(FeaturesList.RemotePrint),
                                                                                                LicenseManager.GetEditionName());
                (System.Windows.Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Failure, ElevateToAdminModeRequiredText, HyperlinkID.ElevateToAdminMode);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        #endregion

    }
}
