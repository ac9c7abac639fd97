using QuaneVik.Dialogs.UserControls;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Asks the technician for the remote computer's admin credentials to elevate to admin mode.</summary>
    public class EnterAdminCredentials : DialogWindow
    {
        private EnterAdminCredentialsContent EnterAdminCredentialsContent { get; }

        public EnterAdminCredentials(bool CanShowChooseFromCredentialManager, CommandBase ChooseFromCredentialManagerCommand,
            CommandBase ApplyCredentialsCommand, CommandBase PromptAtCustomerEndCommand, ElevateToAdminModeDetails ElevateToAdminModeDetails)
        {
            EnterAdminCredentialsContent = new EnterAdminCredentialsContent(CanShowChooseFromCredentialManager, ChooseFromCredentialManagerCommand,
                ApplyCredentialsCommand, PromptAtCustomerEndCommand, ElevateToAdminModeDetails) { EnterAdminCredentials = this };
            EnterAdminCredentialsContent.CloseDialog += Close;
            SetDialogContent("Elevate to admin mode", EnterAdminCredentialsContent);
        }

        public void UpdateElevationFailureErrorMessage(string Message)
        {
            EnterAdminCredentialsContent.UpdateElevationFailureErrorMessage(Message);
        }
    }
}
