using QuaneVik.Dialogs.UserControls;

namespace QuaneVik.Dialogs
{
    /// <summary>A dialog that only tells something; the user closes it with the title bar's close button.</summary>
    public class DialogWithNoButton : DialogWindow
    {
        public string DialogTitle { get; }

        public DialogWithNoButton(string DialogTitle, string Message)
        {
            this.DialogTitle = DialogTitle;
            SetDialogContent(DialogTitle, new DialogWithNoButtonContent(Message));
        }
    }
}
