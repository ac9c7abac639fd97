using QuaneVik.Dialogs.UserControls;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Invites another technician to the session by e-mail.</summary>
    public class InviteTechnician : DialogWindow
    {
        public InviteTechnician(CommandBase InviteTechnicianSendInvite)
        {
            SetDialogContent("Invite technician", new InviteTechnicianContent(InviteTechnicianSendInvite));
        }
    }
}
