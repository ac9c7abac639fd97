/*
 * Lets the user type an email address and invite a technician through the command passed to the
 * constructor, showing success, failure and validation results in place. On the first Loaded the
 * control subscribes to the command's TechnicianInviteInitiated, InvalidEmail and
 * TechnicianInviteFailed events, and it removes them on Unloaded. The send button is disabled when
 * clicked and turned back on by the success or failure event. An invalid address keeps the button
 * disabled and starts validation as the user types. Any key-up or click in the box resets the
 * button caption to Invite.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.ViewModels.Commands;
using QuaneVik.Services.Thread;
using CSharpUtils.Logger;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for InviteTechnicianContent.xaml
    /// </summary>
    public partial class InviteTechnicianContent : UserControl
    {
        /// <summary>
        /// False until the first error; while true, each key-up revalidates the box. A successful
        /// invite sets it back to false, so typing afterwards does not revalidate until another
        /// error occurs.
        /// </summary>
        bool ApplyEmailRegexActively;
        public CommandBase InviteTechnicianSendInvite { get; set; }

        /// <summary>
        /// Only stores the command; event subscriptions wait for Loaded.
        /// </summary>
        public InviteTechnicianContent(CommandBase InviteTechnicianSendInvite)
        {
            try
            {
                InitializeComponent();
                ApplyEmailRegexActively = false;
                this.InviteTechnicianSendInvite = InviteTechnicianSendInvite;
                Loaded += InviteTechnicianContent_Loaded;
                Unloaded += InviteTechnicianContent_Unloaded;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }
        private void InviteTechnicianContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detaching first limits the subscriptions below to the first load.
                Loaded -= InviteTechnicianContent_Loaded;
                (InviteTechnicianSendInvite as InviteTechnicianSendInviteCommand).TechnicianInviteInitiated += InviteTechnicianSendInvite_TechnicianInviteInitiated;
                (InviteTechnicianSendInvite as InviteTechnicianSendInviteCommand).InvalidEmail += InviteTechnicianSendInvite_InvalidEmail;
                (InviteTechnicianSendInvite as InviteTechnicianSendInviteCommand).TechnicianInviteFailed += InviteTechnicianSendInvite_TechnicianInviteFailed;

                EmailBox.KeyUp += EmailBox_KeyUp;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        /// <summary>
        /// Leaves the button enabled with the Invited caption, so another address can be invited.
        /// The caption returns to Invite on the next key-up or click in the box.
        /// </summary>
        private void InviteTechnicianSendInvite_TechnicianInviteInitiated()
        {
            try
            {
                ApplyEmailRegexActively = false;
                SendEmailInvite.IsEnabled = true;
                SendEmailInvite.Content = Application.Current.Resources["Invited"].ToString();
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        /// <summary>
        /// Disables sending and turns on live validation, so only a key-up that yields a valid
        /// address enables the button again.
        /// </summary>
        private void InviteTechnicianSendInvite_InvalidEmail()
        {
            try
            {
                EmailBox.IsInvalidValue = true;
                EmailNotificationMessageBox.Text = Application.Current.Resources["InvalidEmail"].ToString();
                EmailNotificationMessageBox.Visibility = Visibility.Visible;
                SendEmailInvite.IsEnabled = false;
                ApplyEmailRegexActively = true;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        /// <summary>
        /// Turns the button back on after SendEmailInvite_Click disabled it, so the user can retry.
        /// A null or empty ErrorMessage shows the generic TechnicianInviteFailed text; any other
        /// message is shown as given.
        /// </summary>
        private void InviteTechnicianSendInvite_TechnicianInviteFailed(string ErrorMessage = "")
        {
            try
            {
                SendEmailInvite.IsEnabled = true;
                if (string.IsNullOrEmpty(ErrorMessage))
                {
                    EmailNotificationMessageBox.Text = Application.Current.Resources["TechnicianInviteFailed"].ToString();
                }
                else
                {
                    EmailNotificationMessageBox.Text = ErrorMessage;
                }
                EmailNotificationMessageBox.Visibility = Visibility.Visible;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        private void EmailBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                SendEmailInvite.Content = Application.Current.Resources["Invite"].ToString();
                // Only the generic failure text is hidden here. A custom error message from the
                // command stays visible while typing unless live validation hides or replaces it.
                if (EmailNotificationMessageBox.Text == Application.Current.Resources["TechnicianInviteFailed"].ToString())
                {
                    EmailNotificationMessageBox.Visibility = Visibility.Hidden;
                }
                if (e.Key == Key.Return && SendEmailInvite.IsEnabled && !string.IsNullOrWhiteSpace(EmailBox.ActualText))
                {
                    InviteTechnicianSendInvite.Execute(EmailBox.ActualText);
                    return;
                }
                else if (e.Key == Key.Return && string.IsNullOrWhiteSpace(EmailBox.ActualText))
                {
                    ApplyEmailRegexActively = true;
                    EmailBox.IsInvalidValue = true;
                    SendEmailInvite.IsEnabled = false;
                    EmailNotificationMessageBox.Text = Application.Current.Resources["EmptyEmailBox"].ToString();
                    EmailNotificationMessageBox.Visibility = Visibility.Visible;
                    return;
                }
                else if (string.IsNullOrWhiteSpace(EmailBox.ActualText)
                    && e.Key == Key.Back)
                {
                    // Backspace on an empty box changes nothing beyond the caption reset and
                    // failure-text hiding above.
                    return;
                }
                else if (ApplyEmailRegexActively)
                {
                    if ((InviteTechnicianSendInvite as InviteTechnicianSendInviteCommand).CheckEmailValidity(EmailBox.ActualText))
                    {
                        EmailBox.IsInvalidValue = false;
                        SendEmailInvite.IsEnabled = true;
                        // Hidden keeps the message's layout space, so the surrounding layout does
                        // not move as it toggles.
                        EmailNotificationMessageBox.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        EmailBox.IsInvalidValue = true;
                        SendEmailInvite.IsEnabled = false;
                        EmailNotificationMessageBox.Text = Application.Current.Resources["InvalidEmail"].ToString();
                        EmailNotificationMessageBox.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex) { CrashHandlerUtil.Instance?.HandleCrash(ex); }
        }

        /// <summary>
        /// Does the same caption reset and failure-text hiding as a key-up. It then focuses an
        /// empty box and marks the click handled, so the click goes no further along its route.
        /// </summary>
        private void HandleEmailBoxClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SendEmailInvite.Content = Application.Current.Resources["Invite"].ToString();
                if (EmailNotificationMessageBox.Text == Application.Current.Resources["TechnicianInviteFailed"].ToString())
                {
                    EmailNotificationMessageBox.Visibility = Visibility.Hidden;
                }
                if (string.IsNullOrWhiteSpace(EmailBox.ActualText))
                {
                    EmailBox.SetFocus();
                    e.Handled = true;
                }
            }
            catch (Exception ex) { CrashHandlerUtil.Instance?.HandleCrash(ex); }
        }

        private void SendEmailInvite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling first blocks repeated clicks. Only the success or failure event turns
                // the button back on.
                SendEmailInvite.IsEnabled = false;
                InviteTechnicianSendInvite.Execute(EmailBox.ActualText);
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        /// <summary>
        /// Removes the three subscriptions made in Loaded. Failures here are written to Logger as
        /// fatal instead of going to the crash handler.
        /// </summary>
        private void InviteTechnicianContent_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Unloaded -= InviteTechnicianContent_Unloaded;

                (InviteTechnicianSendInvite as InviteTechnicianSendInviteCommand).TechnicianInviteInitiated -= InviteTechnicianSendInvite_TechnicianInviteInitiated;
                (InviteTechnicianSendInvite as InviteTechnicianSendInviteCommand).InvalidEmail -= InviteTechnicianSendInvite_InvalidEmail;
                (InviteTechnicianSendInvite as InviteTechnicianSendInviteCommand).TechnicianInviteFailed -= InviteTechnicianSendInvite_TechnicianInviteFailed;

                EmailBox.KeyUp -= EmailBox_KeyUp;
            }
            catch (Exception ec) { Logger.Instance?.Fatal("Fatal Error: " + ec.StackTrace + "\nErrorMessage: " + ec.Message, "InviteTechnicianContent_Unloaded", 240); }
        }
    }
}
