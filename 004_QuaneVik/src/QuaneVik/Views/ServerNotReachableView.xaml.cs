/*
 * Code-behind for the server-not-reachable control. It only builds its XAML content and hands any
 * construction exception to the crash handler when an instance exists.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Windows.Controls;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for ServerNotReachableView.xaml
    /// </summary>
    public partial class ServerNotReachableView : UserControl
    {
        public ServerNotReachableView()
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
