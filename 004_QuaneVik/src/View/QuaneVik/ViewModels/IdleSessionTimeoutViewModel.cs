/*
 * Gives the idle-timeout view the end-session command to bind to. The command comes in through the
 * constructor, and the setter raises PropertyChanged on every assignment, even of the same
 * instance.
 */
using CSharpUtils.Logger;
using System;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.ViewModels
{
    /// <summary>
    /// This is setup to show IDLE Timeout to consumers while waiting for resource and for target to start
    /// </summary>
    public class IdleSessionTimeoutViewModel : ViewModelBase
    {
        #region Properties
        private CommandBase _EndSessionCommand;
        public CommandBase EndSessionCommand
        {
            get => _EndSessionCommand;
            set { 
                _EndSessionCommand = value; 
                this.OnPropertyChanged("EndSessionCommand");
            }
        }
        #endregion

        #region Constructor
        public IdleSessionTimeoutViewModel(CommandBase EndSessionCommand)
        {
            try
            {
                this.EndSessionCommand = EndSessionCommand;
            }
            catch (Exception Ex)
            {
                // Unlike the crash-handler route used by most view models here, a constructor
                // failure is logged as fatal with its stack trace and message.
                Logger.Instance?.Fatal(String.Format("Fatal Error: {0}\nErrorMessage: {1}", Ex.StackTrace, Ex.Message), nameof(IdleSessionTimeoutViewModel));
            }
        }
        #endregion
    }
}
