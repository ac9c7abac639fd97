using QuaneVik.Dialogs.UserControls;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Sends the session invitation to the customer's e-mail address; closes once the invite is sent.</summary>
    public class InviteCustomerViaEmail : DialogWindow
    {
        public InviteCustomerViaEmail(CommandBase InviteCustomerViaEmailSendInvite)
        {
            InviteCustomerViaEmailContent InviteCustomerViaEmailContent = new InviteCustomerViaEmailContent(InviteCustomerViaEmailSendInvite);
            InviteCustomerViaEmailContent.CloseDialog += Close;
            SetDialogContent("Invite customer", InviteCustomerViaEmailContent);
        }
    }
}
