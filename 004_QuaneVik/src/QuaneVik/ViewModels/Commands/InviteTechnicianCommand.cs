/*
 * Opens the invite-technician dialog when that feature is licensed, keeping at most one such
 * dialog open at a time. The send-invite command passed to the constructor is not run here; it is
 * handed to the dialog, which decides when to invoke it.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Dialogs;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Services.Thread;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace QuaneVik.ViewModels.Commands
{
    public class InviteTechnicianCommand : CommandBase
    {
        /// <summary>
        /// Handed unchanged to every InviteTechnician window this command creates.
        /// </summary>
        private readonly CommandBase InviteTechnicianSendInvite;
        private readonly LicenseManager LicenseManager;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="LicenseManager"></param>
        /// <param name="InviteTechnicianSendInvite"></param>
        public InviteTechnicianCommand(LicenseManager LicenseManager, CommandBase InviteTechnicianSendInvite)
        {
            try
            {
                this.InviteTechnicianSendInvite = InviteTechnicianSendInvite;
                this.LicenseManager = LicenseManager;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        #region private methods
        /// <summary>
        /// shows the invite technician dialog 
        /// </summary>
        private void ShowInviteTechnicianDialog()
        {
            try
            {
                // Looks through the application's open windows so a second click brings the
                // existing dialog forward instead of opening a duplicate.
                if (Application.Current.Windows.OfType<InviteTechnician>().Any())
                {
                    Application.Current.Windows.OfType<InviteTechnician>().First().Activate();
                }
                else
                {
                    new InviteTechnician(InviteTechnicianSendInvite)
                    {
                        // Setting Owner keeps the dialog above the main window and closes it
                        // together with the main window.
                        Owner = Application.Current.MainWindow
                    }.Show();
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// invites technician command dialog
        /// </summary>
        /// <param name="parameter"></param>
        public override async void Execute(object parameter)
        {
            try
            {
                // The awaited task is already complete, so the license check and dialog handling
                // continue synchronously on the calling thread, which the WPF window calls need
                // when Execute is invoked from the UI.
                await Task.Delay(0);
                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.InviteTechnician))
                {
                    TrackFeatureEvent();
                    Logger.Instance?.Info("InviteTechnicianCommand clicked", nameof(Execute));
                    ShowInviteTechnicianDialog();
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        #endregion
    }
}
