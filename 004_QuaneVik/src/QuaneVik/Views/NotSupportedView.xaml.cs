/*
 * Code-behind for a control shown when something is not supported. It builds its XAML content, and
 * a click on its learn-more link opens the address stored in application resources. Failures in
 * either place go to the crash handler.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for NotSupportedView.xaml
    /// </summary>
    public partial class NotSupportedView : UserControl
    {
        public NotSupportedView()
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

        private void LearnMore_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing resource key and a failed launch both end up in the catch below.
                Process.Start(
                    Application.Current.Resources["LearnMoreLink.WaylandSupport"].ToString());
            }
            catch (Exception ee)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ee, true);
            }
        }
    }
}
