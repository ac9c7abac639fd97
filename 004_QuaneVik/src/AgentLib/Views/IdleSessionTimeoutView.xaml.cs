using System;
using System.Windows.Controls;

using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.Views
{
    /// <summary>
    /// The View part of the IdleSessionTimeoutViewModel which has the next steps and options for the agent when there is no movement from the agent and the connection has been idle
    /// </summary>
    public partial class IdleSessionTimeoutView : UserControl
    {
        public IdleSessionTimeoutView()
        {
            try
            {
                // A failure while building the XAML tree is reported to the crash handler instead
                // of thrown, so the view may be left only partly built.
                InitializeComponent();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }
    }
}
