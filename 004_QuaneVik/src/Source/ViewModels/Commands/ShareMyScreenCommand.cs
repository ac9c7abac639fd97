/*
 * Asks the session peer to swap roles so that the local screen is shared. Execute checks the
 * SwapScreen license and remote control availability, then shows a ShareMyScreen confirmation
 * dialog or brings an open one to the front. The dialog is non-modal, so Execute returns before
 * the user answers. The confirmation event handler unsubscribes itself, records and logs the
 * action, and sends the role-change request carrying this session's client ID. The AreYouSure
 * field links these steps, because the handler removes itself from whichever dialog the field
 * holds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Dialogs;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using CrashHandlerUtil = CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels.Commands
{
    public class ShareMyScreenCommand : CommandBase
    {
        /// <summary>
        /// Holds the dialog found or created most recently. The handler unsubscribes from this
        /// field, not from the event sender.
        /// </summary>
        private AreYouSure AreYouSure;

        private RemoteControlDetails RemoteControlDetails
        {
            get;
        }

        private LicenseManager LicenseManager
        {
            get;
        }

        private CommandBase UserConfirmedYes
        {
            get;
        }

        private SessionDetails SessionDetails
        {
            get;
        }

        public ShareMyScreenCommand(
            RemoteControlDetails RemoteControlDetails,
            LicenseManager LicenseManager,
            SessionDetails SessionDetails
        )
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.LicenseManager = LicenseManager;
                this.SessionDetails = SessionDetails;
                // This instance is passed to every dialog the command creates.
                UserConfirmedYes = new UserConfirmedYesCommand();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0).ConfigureAwait(true);
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.SwapScreen) && RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    HandleAreYouSureDialog();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleAreYouSureDialog()
        {
            try
            {
                // A null result from the lookup fails the pattern match, so a lookup that finds
                // nothing or throws leads to a new dialog.
                if (FindExistingAreYouSureDialog(AreYouSureDialogType.ShareMyScreen) is AreYouSure Dialog)
                {
                    // Reusing an open dialog adds no new subscription, so one Execute call never
                    // attaches a second handler to the same dialog.
                    AreYouSure = Dialog;
                    AreYouSure.Activate();
                }
                else
                {
                    CreateAndShowNewAreYouSureDialog();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private AreYouSure FindExistingAreYouSureDialog(AreYouSureDialogType AreYouSureDialogType)
        {
            try
            {
                // Searches every window of the application for the first AreYouSure of the
                // requested type; other dialog types are ignored.
                return Application.Current.Windows.OfType<AreYouSure>().FirstOrDefault(Dialog => Dialog.AreYouSureDialogType == AreYouSureDialogType);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return null;
        }

        private void CreateAndShowNewAreYouSureDialog()
        {
            try
            {
                AreYouSure = new AreYouSure(AreYouSureDialogType.ShareMyScreen, UserConfirmedYes);
                AreYouSure.Owner = Application.Current.MainWindow;
                // Show is non-modal and returns at once. The subscription on the next line is in
                // place before the UI thread can handle the user's click.
                AreYouSure.Show();
                AreYouSure.AreYouSureUserConfirmedYes += AreYouSure_AreYouSureUserConfirmedYes;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void AreYouSure_AreYouSureUserConfirmedYes(object sender, AreYouSureDialogType AreYouSureDialogType)
        {
            try
            {
                // Confirmations for other dialog types are ignored, and the handler stays
                // subscribed for them.
                if (AreYouSureDialogType != AreYouSureDialogType.ShareMyScreen)
                {
                    return;
                }

                // Unsubscribing first means one confirmation triggers one role-change request,
                // even if the event fires again.
                AreYouSure.AreYouSureUserConfirmedYes -= AreYouSure_AreYouSureUserConfirmedYes;
                TrackFeatureEvent("");
                CSharpUtils.Logger.Logger.Instance?.Info("Share my screen clicked");
                SendShareMyScreenCommand();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Builds "&lt;ACT_ROLE_CHANGE&gt; &lt;CMD_REQUEST&gt; &lt;ClientID&gt;" separated by
        /// single spaces and sends it without awaiting.
        /// </summary>
        private void SendShareMyScreenCommand()
        {
            try
            {
                // The role change request that ShareMyScreenDetails rejects when the other side sends it
                _ = ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.ACT_ROLE_CHANGE + " " + ProtocolDefinitions.CMD_REQUEST + " " + SessionDetails.ClientID);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
