/*
 * Exposes the chat command to the view shown while screen sharing is paused. The command is
 * supplied through the constructor, and its setter notifies bindings on every assignment without
 * comparing values.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.ViewModels
{
    /// <summary>
    /// This is setup to UI to pause the Remmote control feature
    /// </summary>
    public class ScreenSharingPausedViewModel : ViewModelBase
    {
        #region Properties
        private CommandBase _ChatCommand;
        public CommandBase ChatCommand
        {
            get => _ChatCommand;
            set
            {
                _ChatCommand = value;
                this.OnPropertyChanged("ChatCommand");
            }
        }
        #endregion

        #region Constructor
        public ScreenSharingPausedViewModel(CommandBase ChatCommand)
        {
            try
            {
                // Going through the property rather than the field also raises PropertyChanged
                // during construction.
                this.ChatCommand = ChatCommand;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
    }
}
