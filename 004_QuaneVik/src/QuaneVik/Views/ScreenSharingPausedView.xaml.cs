/*
 * Code-behind for the paused-screen-sharing control. It only builds its XAML content and hands any
 * construction exception to the crash handler when an instance exists.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Windows.Controls;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for ScreenSharingPausedView.xaml
    /// </summary>
    public partial class ScreenSharingPausedView : UserControl
    {
        public ScreenSharingPausedView()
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
