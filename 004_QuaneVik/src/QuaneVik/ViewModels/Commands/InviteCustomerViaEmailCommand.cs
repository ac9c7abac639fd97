/*
 * Opens the dialog for inviting a customer by email and keeps at most one such window. An existing
 * InviteCustomerViaEmail window is brought to the front; otherwise a new one is created around the
 * send-invite command passed to the constructor, owned by the main window.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Dialogs;

namespace QuaneVik.ViewModels.Commands
{
    public class InviteCustomerViaEmailCommand : CommandBase
    {
        private readonly CommandBase InviteCustomerViaEmailSendInvite;

        public InviteCustomerViaEmailCommand(CommandBase InviteCustomerViaEmailSendInvite)
        {
            try
            {
                this.InviteCustomerViaEmailSendInvite = InviteCustomerViaEmailSendInvite;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public async override void Execute(object parameter)
        {
            try
            {
                // Task.Delay(0) is already complete, so the await resumes at once and the rest of
                // the method runs synchronously on the calling thread.
                await Task.Delay(0);
                TrackFeatureEvent("");
                Logger.Instance?.Info("Invite customer via email clicked");
                if (Application.Current.Windows.OfType<InviteCustomerViaEmail>().Any())
                {
                    Application.Current.Windows.OfType<InviteCustomerViaEmail>().First().Activate();
                }
                else
                {
                    // Setting Owner to the main window keeps the dialog above it and closes the
                    // dialog along with it.
                    InviteCustomerViaEmail inviteCustomerViaEmail = new InviteCustomerViaEmail(InviteCustomerViaEmailSendInvite)
                    {
                        Owner = Application.Current.MainWindow
                    };
                    inviteCustomerViaEmail.Show();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
