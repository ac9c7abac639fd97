/*
 * Supplies the lost-connection view with an end-session command and a reason text taken from
 * application resources. The constructor stores the command, and PopulateReason maps a
 * LostConnectionReason value to a resource key and sets Reason. Any exception in either step goes
 * to the crash handler instead of reaching the caller.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Windows;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.ViewModels
{
    public class TemporarilyLostConnectionViewModel : ViewModelBase
    {

        public TemporarilyLostConnectionViewModel(CommandBase EndSessionCommand)
        {
            try
            {
                this.EndSessionCommand = EndSessionCommand;
            }
            catch (Exception ex)
            {
                // If CrashHandlerUtil.Instance is null, the exception is dropped without any
                // record.
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        #region Public Properties

        private string _Reason;
        public string Reason
        {
            get { return _Reason; }
            set
            {
                // Reason notifies only when the text actually changes.
                if (_Reason != value)
                {
                    _Reason = value;

                    OnPropertyChanged(nameof(Reason));
                }
            }
        }

        private CommandBase _EndSessionCommand;
        public CommandBase EndSessionCommand
        {
            get { return _EndSessionCommand; }
            set
            {
                // This setter notifies on every assignment, even of the same command.
                _EndSessionCommand = value;

                OnPropertyChanged(nameof(EndSessionCommand));
            }
        }

        #endregion Public Properties
        public void PopulateReason(LostConnectionReason LostConnectionReason)
        {
            try
            {
                // Each of the four named values reads its own key; for example, AgentReboot reads
                // the reboot reasoning text.
                switch (LostConnectionReason)
                {
                    case LostConnectionReason.ConnectionLostOnTechnicianSide:
                        Reason = Application.Current.Resources["LostConnectionAtYourEndReasoning"].ToString();
                        break;
                    case LostConnectionReason.ConnectionLostOnAgentSide:
                        Reason = Application.Current.Resources["TemporarilyLostConnectionAtCustomerEndReasoning"].ToString();
                        break;
                    case LostConnectionReason.AgentLoggedOff:
                        Reason = Application.Current.Resources["TemporarilyLostConnectionAtCustomerEndDueToLoggingOffReasoning"].ToString();
                        break;
                    case LostConnectionReason.AgentReboot:
                        Reason = Application.Current.Resources["TemporarilyLostConnectionAtCustomerEndDueToRebootReasoning"].ToString();
                        break;
                    // Any other value, including an integer cast to the enum, is logged as an
                    // error and gets the generic text, so Reason is still set.
                    default:
                        Logger.Instance?.Error($"Unhandled LostConnectionReason: {LostConnectionReason}");
                        Reason = Application.Current.Resources["TemporarilyLostConnectionReasoning"].ToString();
                        break;
                }
            }
            catch (Exception ex)
            {
                // A missing resource key makes ToString throw on null, which lands here and leaves
                // Reason unchanged.
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
