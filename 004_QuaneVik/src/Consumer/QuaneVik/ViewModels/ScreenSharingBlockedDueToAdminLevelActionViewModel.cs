/*
 * Holds the end-session command for the view shown when screen sharing is blocked by an
 * admin-level action. The command is set once in the constructor and raises no PropertyChanged.
 */
using CSharpUtils.CrashHandlerUtil;
using System;

namespace QuaneVik.ViewModels
{
    public class ScreenSharingBlockedDueToAdminLevelActionViewModel : ViewModelBase
    {
        #region Constructor
        public ScreenSharingBlockedDueToAdminLevelActionViewModel
        (
            ViewModels.Commands.CommandBase EndSessionCommand
        )
        {
            try
            {
                this.EndSessionCommand = EndSessionCommand;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
        public Commands.CommandBase EndSessionCommand { get; private set; }
    }
}
