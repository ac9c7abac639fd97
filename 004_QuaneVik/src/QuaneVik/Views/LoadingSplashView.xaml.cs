/*
 * Code-behind for the loading splash control. It only builds its XAML content and passes any
 * construction exception to the crash handler when an instance exists.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Windows.Controls;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for LoadingSplashView.xaml
    /// </summary>
    public partial class LoadingSplashView : UserControl
    {
        public LoadingSplashView()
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
