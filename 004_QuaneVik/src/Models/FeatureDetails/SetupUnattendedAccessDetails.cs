using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using QuaneVik.Dialogs;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Decides whether the Setup Unattended Access option is shown, and turns forwarded setup
    /// status protocols into notifications or an information dialog.
    /// </summary>
    public class SetupUnattendedAccessDetails : ViewModelBase, IProtocolConsumer
    {
        /// <summary>
        /// License Management for the session is done here
        /// </summary>
        private LicenseManager LicenseManager { get; set; }
        /// <summary>
        /// Session Configs that are fetched from the server.
        /// </summary>
        private SessionDetails.SessionDetails SessionDetails { get; set; }
        readonly IProtocolHandler ProtocolHandler;
        private bool _CanIShowThisFeature;
        /// <summary>
        /// Flag to represent whether the SetupUnattended Access feature should be shown or not
        /// </summary>
        public bool CanIShowThisFeature
        {
            get
            {
                return _CanIShowThisFeature;
            }
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }

        /// <summary>
        /// Constructor of SetupUnattendedAccessDetails
        /// </summary>
        /// <param name="SessionDetails"> Session Configs fetched from the server</param>
        /// <param name="LicenseManager">License Manager of the session tracking the features based on the license</param>
        /// <param name="ProtocolHandler">ProtocolHandler Instance to register to protocols </param>
        public SetupUnattendedAccessDetails(SessionDetails.SessionDetails SessionDetails, LicenseManager LicenseManager, IProtocolHandler ProtocolHandler)
        {
            try
            {
                // The option starts hidden; only the license callback can turn it on.
                CanIShowThisFeature = false;
                this.SessionDetails = SessionDetails;
                this.LicenseManager = LicenseManager;
                // SessionDetails is assigned before this subscription because the handler reads
                // it.
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.Deployment] += LicenseManager_UpdateCanIShowSetupUnattendedAccess;
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
                Logger.Instance?.Debug("Setup Unattended details initialized successfully", MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Register the Handlers to FWD_SETUP_URS_STATUS protocol
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_SETUP_URS_STATUS, this);
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Updates the CanIShowSetupUnattended Access Feature
        /// </summary>
        /// <param name="CanIShowThisFeature">Whether the license allows this feature</param>
        private void LicenseManager_UpdateCanIShowSetupUnattendedAccess(bool CanIShowThisFeature)
        {
            try
            {
                // The flag is only ever raised here, never cleared. A later callback with false,
                // or a URS or demo session, leaves the current value as it is.
                if (CanIShowThisFeature && !SessionDetails.IsSessionURS && !SessionDetails.IsDemoOptionEnabled)
                {
                    //Hide the Setup Unattended Access option in the menu button when a URS session, Demo session is initiated
                    this.CanIShowThisFeature = true;
                }
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Show the dialog saying that the unattended access is already configured
        /// </summary>
        /// <param name="TechnicianMail">Mail of the admin who configured the unattended access</param>
        private void NotifyUnattendedAlreadyConfigured(string TechnicianMail)
        {
            try
            {
                // If a dialog with this title is already open, it is brought to the front instead
                // of opening a second one.
                if (Application.Current.Windows.OfType<DialogWithNoButton>().Any())
                {
                    foreach (DialogWithNoButton IndividualDialogInstance in Application.Current.Windows.OfType<DialogWithNoButton>())
                    {
                        if (IndividualDialogInstance.DialogTitle == Application.Current.Resources["SetupUnattendedAccess"].ToString())
                        {
                            IndividualDialogInstance.Activate();
                            return;
                        }
                    }
                }
                DialogWithNoButton DialogWithNoButtonInstance = new DialogWithNoButton(Application.Current.Resources["SetupUnattendedAccess"].ToString(),
                    string.Format(Application.Current.Resources["UnattendedAccessAlreadyConfigured"].ToString(), TechnicianMail))
                {
                    // The dialog is owned by the main window, so it stays above it.
                    Owner = Application.Current.MainWindow
                };
                DialogWithNoButtonInstance.Show();
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Implementation of IProtocol Consumer
        /// Parse the Forwarded protocol and update the status
        /// </summary>
        /// <param name="Protocol">Protocol that is forwarded</param>
        /// <param name="RemainingProtocolToBeProcessed"></param>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                // Tokens are split on single spaces with empty entries dropped, so repeated spaces
                // do not shift token positions.
                string[] ProtocolInTokens = Protocol.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // Branches are tried in order with StartsWith, so a definition that is a prefix of
                // a later one would take that later protocol too.
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_SETUP_URS_ACCEPTED))
                {
                    string NotificationMessage = string.Format("{0} {1}", Application.Current.Resources["UserConsent.Accepted"],
                        Application.Current.Resources["SetupUnattendedAccess"]);
                    NotificationService.ShowNewNotification(NotificationSeverity.Info, NotificationMessage, string.Empty);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SETUP_URS_DENIED))
                {
                    string NotificationMessage = string.Format("{0} {1}", Application.Current.Resources["UserConsent.Rejected"],
                        Application.Current.Resources["SetupUnattendedAccess"]);
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, NotificationMessage, string.Empty);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SETUP_URS_INSTALL_SUCCESS))
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Success,
                      Application.Current.Resources["UnattendedInstallSuccess"].ToString(), string.Empty);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SETUP_URS_INSTALL_FAILED))
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure,
                       Application.Current.Resources["UnattendedInstallFailed"].ToString(), string.Empty);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SETUP_URS_CONFIGURED))
                {
                    // The technician mail is taken as the fourth token. A message with fewer
                    // tokens throws IndexOutOfRangeException, which goes to the crash handler and
                    // shows no dialog.
                    string TechnicianMail = ProtocolInTokens[3];
                    // WPF windows must be created on the UI thread, so the dialog work is
                    // marshalled there. The mail is copied to a local first so the closure
                    // captures just that string.
                    DelegateThread.PerformAsUIThread(() => NotifyUnattendedAlreadyConfigured(TechnicianMail));
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n", MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }
    }
}
