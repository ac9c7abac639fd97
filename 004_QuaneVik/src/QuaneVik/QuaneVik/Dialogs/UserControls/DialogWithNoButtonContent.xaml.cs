/*
 * Shows a text message in a dialog body that has no buttons. The constructor stores the message
 * and hooks Loaded. The Loaded handler unhooks itself and copies the message into the MessageBox
 * element, so the text is written once, after the XAML elements exist. Exceptions in either step
 * go to the crash handler.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;

using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for DialogWithNoButtonContent.xaml
    /// </summary>
    public partial class DialogWithNoButtonContent : UserControl
    {
        private string Message { get; set; }
        public DialogWithNoButtonContent(string Message)
        {
            try
            {
                this.InitializeComponent();
                this.Message = Message;
                this.Loaded += this.DialogWithNoButtonContent_Loaded;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void DialogWithNoButtonContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Loaded -= this.DialogWithNoButtonContent_Loaded;
                this.MessageBox.Text = this.Message;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
    }
}
