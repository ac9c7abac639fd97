/*
 * Content for a control-restriction dialog that listens to a RequestControlCommand and relays that
 * command's close request as its own CloseDialog event, detaching after the first request.
 */
using System;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for ControlRestrictionContent.xaml
    /// </summary>
    public partial class ControlRestrictionContent
    {
        public CommandBase RequestControl { get; private set; }

        // Event that fires when the control request asks the dialog to close
        public event Action CloseDialog;


        /// <summary>
        /// The argument must be a RequestControlCommand: otherwise the as-cast yields null, the
        /// subscription throws, and the catch hands the exception to the crash handler.
        /// </summary>
        public ControlRestrictionContent(CommandBase RequestControl)
        {
            try
            {
                InitializeComponent();
                this.RequestControl = RequestControl;

                (this.RequestControl as RequestControlCommand).CloseControlRestrictionDialog += ControlRestrictionContent_CloseControlRestrictionDialog;
            }
            catch (Exception exc)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exc, true);
            }
        }

        /// <summary>
        /// Unsubscribing first makes this a one-shot relay and drops the command's reference to
        /// this control.
        /// </summary>
        private void ControlRestrictionContent_CloseControlRestrictionDialog()
        {
            try
            {
                (RequestControl as RequestControlCommand).CloseControlRestrictionDialog -= ControlRestrictionContent_CloseControlRestrictionDialog;

                // Close the dialog
                CloseDialog?.Invoke();
            }
            catch (Exception exc)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exc, true);
            }
        }
    }
}
