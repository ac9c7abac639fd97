/*
 * Lets the user type an email address and send a customer invite through the command passed to the
 * constructor. Once the first error appears, the address is checked again as the user types. On
 * the first Loaded the control subscribes to the command's CustomerInviteInitiated and
 * InvalidEmail events, and it removes them on Unloaded. A started invite raises CloseDialog for
 * the host, and an invalid address puts the box into its error state. Each handler passes any
 * exception to CrashHandlerUtil.Instance instead of letting it propagate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.ViewModels.Commands;
using QuaneVik.Services.Thread;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for InviteCustomerViaEmailContent.xaml
    /// </summary>
    public partial class InviteCustomerViaEmailContent : UserControl
    {
        /// <summary>
        /// False until the first error, which is the command's InvalidEmail or Return on an empty
        /// box. Once true, every key-up rechecks the address and enables or disables the send
        /// button to match. Nothing here sets it back to false.
        /// </summary>
        bool ApplyEmailRegexActively;

        public CommandBase InviteCustomerViaEmailSendInvite { get; set; }

        /// <summary>
        /// Raised when the command reports a started invite, so the host can close the dialog.
        /// </summary>
        public event Action CloseDialog;

        /// <summary>
        /// Only stores the command, and event subscriptions wait for Loaded. The casts in Loaded,
        /// Unloaded and EmailBox_KeyUp reach the command's events only if it is an
        /// InviteCustomerViaEmailSendInviteCommand.
        /// </summary>
        public InviteCustomerViaEmailContent(CommandBase InviteCustomerViaEmailSendInvite)
        {
            try
            {
                InitializeComponent();
                ApplyEmailRegexActively = false;
                this.InviteCustomerViaEmailSendInvite = InviteCustomerViaEmailSendInvite;
                Loaded += InviteCustomerViaEmailContent_Loaded;
                Unloaded += InviteCustomerViaEmailContent_Unloaded;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        private void InviteCustomerViaEmailContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detaching first means the subscriptions below are made on the first load only.
                Loaded -= InviteCustomerViaEmailContent_Loaded;
                (InviteCustomerViaEmailSendInvite as InviteCustomerViaEmailSendInviteCommand).CustomerInviteInitiated += InviteCustomerViaEmailSendInvite_CustomerInviteInitiated;
                (InviteCustomerViaEmailSendInvite as InviteCustomerViaEmailSendInviteCommand).InvalidEmail += InviteCustomerViaEmailSendInvite_InvalidEmail;

                EmailBox.KeyUp += EmailBox_KeyUp;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        private void InviteCustomerViaEmailContent_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Unloaded -= InviteCustomerViaEmailContent_Unloaded;

                (InviteCustomerViaEmailSendInvite as InviteCustomerViaEmailSendInviteCommand).CustomerInviteInitiated -= InviteCustomerViaEmailSendInvite_CustomerInviteInitiated;
                (InviteCustomerViaEmailSendInvite as InviteCustomerViaEmailSendInviteCommand).InvalidEmail -= InviteCustomerViaEmailSendInvite_InvalidEmail;

                EmailBox.KeyUp -= EmailBox_KeyUp;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        private void InviteCustomerViaEmailSendInvite_CustomerInviteInitiated()
        {
            try
            {
                CloseDialog?.Invoke();
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        /// <summary>
        /// Shows the InvalidEmail text, disables sending and turns on live validation, so later
        /// key-ups can clear the error.
        /// </summary>
        private void InviteCustomerViaEmailSendInvite_InvalidEmail()
        {
            try
            {
                EmailBox.IsInvalidValue = true;
                InvalidEmailMessageBox.Text = Application.Current.Resources["InvalidEmail"].ToString();
                SendEmailInvite.IsEnabled = false;
                InvalidEmailMessageBox.Visibility = Visibility.Visible;
                ApplyEmailRegexActively = true;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        private void EmailBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Return sends only while the button is enabled. With live validation on and the
                // button disabled, Return on non-empty text skips both Return branches and only
                // rechecks the address in the last branch.
                if (e.Key == Key.Return && SendEmailInvite.IsEnabled && !string.IsNullOrWhiteSpace(EmailBox.ActualText))
                {
                    InviteCustomerViaEmailSendInvite.Execute(EmailBox.ActualText);
                    return;
                }
                else if (e.Key == Key.Return && string.IsNullOrWhiteSpace(EmailBox.ActualText))
                {
                    ApplyEmailRegexActively = true;
                    EmailBox.IsInvalidValue = true;
                    InvalidEmailMessageBox.Text = Application.Current.Resources["EmptyEmailBox"].ToString();
                    SendEmailInvite.IsEnabled = false;
                    InvalidEmailMessageBox.Visibility = Visibility.Visible;
                    return;
                }
                else if (string.IsNullOrWhiteSpace(EmailBox.ActualText)
                    && e.Key == Key.Back)
                {
                    // Backspace on an already empty box leaves any shown error as it is.
                    return;
                }
                else if (ApplyEmailRegexActively)
                {
                    // Example: after InvalidEmail for "a@b", typing ".com" makes each key-up call
                    // CheckEmailValidity. When it accepts the text, the error clears and the
                    // button is enabled again.
                    if ((InviteCustomerViaEmailSendInvite as InviteCustomerViaEmailSendInviteCommand).CheckEmailValidity(EmailBox.ActualText))
                    {
                        EmailBox.IsInvalidValue = false;
                        SendEmailInvite.IsEnabled = true;
                        // Collapsed removes the message from layout rather than keeping its space.
                        InvalidEmailMessageBox.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        EmailBox.IsInvalidValue = true;
                        InvalidEmailMessageBox.Text = Application.Current.Resources["InvalidEmail"].ToString();
                        SendEmailInvite.IsEnabled = false;
                        InvalidEmailMessageBox.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        /// <summary>
        /// Focuses an empty box and marks the mouse event handled, so it travels no further along
        /// its route. A non-empty box gets the default click handling.
        /// </summary>
        private void HandleEmailBoxClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(EmailBox.ActualText))
                {
                    EmailBox.SetFocus();
                    e.Handled = true;
                }
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        /// <summary>
        /// Sends the box's text without the key-up checks. A bad address comes back through the
        /// command's InvalidEmail event.
        /// </summary>
        private void SendEmailInvite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InviteCustomerViaEmailSendInvite?.Execute(EmailBox.ActualText);
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }        
    }
}
