using System;
using System.Windows.Controls;

using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.Views
{
    /// <summary>
    /// The View part of the CustomerLeftViewModel which shows text with a confirmation to stay or to end the session when the customer leaves the session.  
    /// </summary>
    public partial class CustomerLeftView : UserControl
    {
        public CustomerLeftView()
        {
            // A failure while building the XAML tree is reported to the crash handler instead of
            // thrown, and the control may be left only partly initialised.
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }
    }
}
