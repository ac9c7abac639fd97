using QuaneVik.Dialogs.UserControls;

namespace QuaneVik.Dialogs
{
    /// <summary>Tells why the elevation to admin mode failed, with a troubleshooting link.</summary>
    public class ElevateToAdminModeErrorBox : DialogWindow
    {
        private ElevateToAdminModeErrorBoxContent ElevateToAdminModeErrorBoxContent { get; }

        public ElevateToAdminModeErrorBox(string Message)
        {
            ElevateToAdminModeErrorBoxContent = new ElevateToAdminModeErrorBoxContent(Message);
            SetDialogContent("Elevate to admin mode", ElevateToAdminModeErrorBoxContent);
        }

        public void UpdateErrorMsg(string Message)
        {
            ElevateToAdminModeErrorBoxContent.UpdateErrorMessage(Message);
        }
    }
}
