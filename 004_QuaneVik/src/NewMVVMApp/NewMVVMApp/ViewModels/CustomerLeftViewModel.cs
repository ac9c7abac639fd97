/*
 * Exposes a single end-session command for the customer-left view to bind to, and the command is
 * raised through property change notification.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.ViewModels
{
    public class CustomerLeftViewModel: ViewModelBase
    {
        #region Properties
        #region End Session Section
        private CommandBase _EndSessionCommand;
        public CommandBase EndSessionCommand
        {
            get { return _EndSessionCommand; }
            set
            {
                _EndSessionCommand = value;
                OnPropertyChanged("EndSessionCommand");
            }
        }
        #endregion
        #endregion
        #region Methods
        /// <summary>
        /// A failure while assigning the command is only logged as Fatal and is not passed to the
        /// crash handler, so construction still completes.
        /// </summary>
        public CustomerLeftViewModel(CommandBase EndSessionCommand)
        {
            try
            {
                this.EndSessionCommand = EndSessionCommand;
            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);

            }
        }
        #endregion
    }
}
