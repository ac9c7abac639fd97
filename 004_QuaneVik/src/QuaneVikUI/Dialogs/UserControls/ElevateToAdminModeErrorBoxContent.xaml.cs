/*
 * A user control that shows an elevation error message in its MessageBox element and offers a
 * troubleshooting link. The constructor keeps the message, and the first Loaded event copies it
 * into MessageBox; UpdateErrorMessage later replaces that text directly. Each handler passes any
 * exception to the crash handler, if one exists.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;


namespace QuaneVik.Dialogs.UserControls
{
    public partial class ElevateToAdminModeErrorBoxContent : UserControl
    {
        private string Message { get; set; }


        public ElevateToAdminModeErrorBoxContent(string Message)
        {
            try
            {
                this.InitializeComponent();
                // Kept until Loaded, when MessageBox gets its text.
                this.Message = Message;
                this.Loaded += this.ElevateToAdminModeErrorBoxContent_Loaded;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }

        private void ElevateToAdminModeErrorBoxContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unsubscribing first means that if the control is loaded again, the original text
                // does not overwrite a message set by UpdateErrorMessage.
                this.Loaded -= this.ElevateToAdminModeErrorBoxContent_Loaded;
                this.MessageBox.Text = this.Message;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void TroubleshootElevateToAdminMode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the resource key is missing, the lookup gives null and ToString throws; the
                // catch below handles it.
                Process.Start(Application.Current.Resources["TroubleshootLink.ElevateToAdminMode"].ToString());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        public void UpdateErrorMessage(string Message)
        {
            try
            {
                this.MessageBox.Text = Message;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e, true);
            }
        }
    }
}
