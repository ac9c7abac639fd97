using System.Windows;
using QuaneVik.Dialogs.UserControls;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Shown when an action needs control of the remote computer; closes when control is requested.</summary>
    public class ControlRestriction : DialogWindow
    {
        public ControlRestriction(CommandBase RequestControl)
        {
            ControlRestrictionContent ControlRestrictionContent = new ControlRestrictionContent(RequestControl);
            ControlRestrictionContent.CloseDialog += Close;
            SetDialogContent(Application.Current.Resources["RequestControlHeader"]?.ToString(), ControlRestrictionContent);
        }
    }
}
