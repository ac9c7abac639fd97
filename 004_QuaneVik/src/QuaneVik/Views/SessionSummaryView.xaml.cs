/*
 * Shows the session summary and reacts once when feedback is sent. Loaded takes the view model
 * from DataContext and subscribes to the FeedbackSentSuccessfully event of its
 * LeaveFeedbackCommand, and Unloaded removes that subscription. When the event fires, the handler
 * unsubscribes itself, then on the UI thread hides the feedback button and shows a thank-you
 * message. Unlike the other views, this one logs exceptions as fatal through Logger instead of
 * sending them to the crash handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ViewerControlLibrary;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels;
using QuaneVik.ViewModels.Commands;
using CSharpUtils.Logger;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for SessionSummaryView.xaml
    /// </summary>
    public partial class SessionSummaryView : UserControl
    {
        #region PROPERTIES
        private SessionSummaryViewModel SessionSummaryViewModel { get; set; }
        #endregion

        #region CONSTRUCTORS
        public SessionSummaryView()
        {
            try
            {
                InitializeComponent();

                this.Loaded += SessionSummaryView_Loaded;
                this.Unloaded += SessionSummaryView_Unloaded;
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\n" + "ErrorMessage: " + e.Message);
            }
        }
        #endregion

        #region EVENT HANDLERS
        private void SessionSummaryView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is SessionSummaryViewModel sessionSummaryViewModel)
                {
                    // The as cast gives null if the command has another type, and the catch then
                    // logs the resulting exception.
                    this.SessionSummaryViewModel = sessionSummaryViewModel;
                    (this.SessionSummaryViewModel.LeaveFeedbackCommand as LeaveFeedbackCommand).FeedbackSentSuccessfully += this.LeaveFeedbackCommand_FeedbackSentSuccessfully;
                }
            }
            catch (Exception ee)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ee.StackTrace + "\n" + "ErrorMessage: " + ee.Message);
            }
        }



        private void SessionSummaryView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This check covers the case where Loaded never found a view model. Removing a
                // handler that the feedback handler has already removed does no harm.
                if (this.SessionSummaryViewModel != null)
                {
                    (this.SessionSummaryViewModel.LeaveFeedbackCommand as LeaveFeedbackCommand).FeedbackSentSuccessfully -= this.LeaveFeedbackCommand_FeedbackSentSuccessfully;
                }
            }
            catch (Exception ee)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ee.StackTrace + "\n" + "ErrorMessage: " + ee.Message);
            }
        }


        private void LeaveFeedbackCommand_FeedbackSentSuccessfully()
        {
            // Because the handler unsubscribes first, it runs at most once per subscription.
            try
            {
                (this.SessionSummaryViewModel.LeaveFeedbackCommand as LeaveFeedbackCommand).FeedbackSentSuccessfully -= this.LeaveFeedbackCommand_FeedbackSentSuccessfully;

                // WPF controls may only be changed on their dispatcher thread, so the visibility
                // changes go through DelegateThread.PerformAsUIThread.
                DelegateThread.PerformAsUIThread(() =>
                {
                    try
                    {
                        this.LeaveFeedbackButton.Visibility = Visibility.Collapsed;
                        this.ThanksForFeedbackMessage.Visibility = Visibility.Visible;
                    }
                    catch (Exception ee)
                    {
                        Logger.Instance?.Fatal("Fatal Error: " + ee.StackTrace + "\n" + "ErrorMessage: " + ee.Message);
                    }
                });
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\n" + "ErrorMessage: " + e.Message);
            }
        }
        #endregion
    }
}
