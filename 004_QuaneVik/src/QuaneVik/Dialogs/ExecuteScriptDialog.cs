using System;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.Dialogs.UserControls;
using QuaneVik.Services.Dialogs;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Asks to confirm running the chosen script on the remote computer: UserConfirmed tells the answer.</summary>
    public class ExecuteScriptDialog : DialogWindow
    {
        public event EventHandler<bool> UserConfirmed;

        public ExecuteScriptDialog(string ScriptName, string ScriptSize)
        {
            try
            {
                UserConfirmedYesCommand Execute = new UserConfirmedYesCommand();
                UserConfirmedYesCommand Cancel = new UserConfirmedYesCommand();
                Execute.UserConfirmedYes += () => UserConfirmed?.Invoke(this, true);
                Cancel.UserConfirmedYes += () => UserConfirmed?.Invoke(this, false);
                GenericDialogContent GenericDialogContent = new GenericDialogContent(new DialogConfiguration
                {
                    Message = $"Run the script {ScriptName} ({ScriptSize}) on the remote computer?",
                    ShowRightButton = true,
                    RightButtonText = "Run",
                    RightButtonCommand = Execute,
                    ShowLeftButton = true,
                    LeftButtonText = "Cancel",
                    LeftButtonCommand = Cancel,
                });
                GenericDialogContent.CloseDialog += Close;
                SetDialogContent(Application.Current.Resources["Header.ExecuteScript"]?.ToString(), GenericDialogContent);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>Places the dialog again over its owner (after the owner's view was resized).</summary>
        public void PositionWindow(object sender, EventArgs e)
        {
            PositionDialog();
        }
    }
}
