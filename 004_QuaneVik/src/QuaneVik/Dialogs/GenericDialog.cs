using QuaneVik.Dialogs.UserControls;
using QuaneVik.Services.Dialogs;

namespace QuaneVik.Dialogs
{
    /// <summary>The dialog GenericDialogService shows for a DialogConfiguration (one window per configuration).</summary>
    public class GenericDialog : DialogWindow
    {
        public int DialogConfigurationHashCode { get; }

        public GenericDialog(DialogConfiguration Configuration)
        {
            DialogConfigurationHashCode = Configuration.GetHashCode();
            GenericDialogContent GenericDialogContent = new GenericDialogContent(Configuration);
            GenericDialogContent.CloseDialog += Close;
            SetDialogContent(Configuration.DialogTitle, GenericDialogContent);
        }
    }
}
