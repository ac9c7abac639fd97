/*
 * Hosts the network statistics dialog body. Its only behaviour is the Learn more click, which
 * passes the "LearnMoreLink.NetworkStats" application resource to Process.Start so the shell opens
 * it. Failures go to the crash handler.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace QuaneVik.Dialogs.UserControls
{
    public partial class NetworkStatisticsContent : UserControl
    {
        public NetworkStatisticsContent()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void LearnMore_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing resource or a failed launch ends in the catch below rather than
                // reaching the user.
                Process.Start((Application.Current.Resources["LearnMoreLink.NetworkStats"]).ToString());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
