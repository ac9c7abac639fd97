/*
 * Code-behind for the session-disconnected control. It only builds its XAML content and hands any
 * construction exception to the crash handler when an instance exists.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Windows.Controls;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for SessionDisconnectedView.xaml
    /// </summary>
    public partial class SessionDisconnectedView : UserControl
    {
        public SessionDisconnectedView()
        {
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
