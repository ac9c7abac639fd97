/*
 * Collects a rating from one to five and a free-text comment, then submits them through the
 * command passed to the constructor. On the first Loaded the control subscribes to the command's
 * CloseLeaveFeedbackDialog and GetFeedbackDetails events. When the command raises
 * GetFeedbackDetails, the control reads the comment and calls the command's SendFeedback on a new
 * thread. When it raises CloseLeaveFeedbackDialog, the control drops both subscriptions and raises
 * CloseDialog for the host. Picking a rating raises RepositionDialog and reveals the comment box
 * and submit button.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CSharpUtils.CrashHandlerUtil;
using ViewerControlLibrary;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for LeaveFeedbackContent.xaml
    /// </summary>
    public partial class LeaveFeedbackContent : UserControl
    {
        /// <summary>
        /// Stays 0 until a rating button is clicked; the click handler sets a value from 1 to 5.
        /// </summary>
        int FeedbackRating { get; set; }
        string FeedbackComment { get; set; }
        /// <summary>
        /// The casts that reach the command's events and SendFeedback need it to be a
        /// SubmitFeedbackCommand.
        /// </summary>
        public CommandBase SubmitFeedback { get; private set; }

        public event Action CloseDialog;
        /// <summary>
        /// Raised on each rating click, before the explanation text, comment box and submit button
        /// are made visible.
        /// </summary>
        public event Action RepositionDialog;

        public LeaveFeedbackContent(CommandBase SubmitFeedback)
        {
            try
            {
                InitializeComponent();
                this.SubmitFeedback = SubmitFeedback;
                Loaded += LeaveFeedbackContent_Loaded;
                Unloaded += LeaveFeedbackContent_Unloaded;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        private void LeaveFeedbackContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detaching first limits the subscriptions below to the first load.
                Loaded -= LeaveFeedbackContent_Loaded;
                (SubmitFeedback as SubmitFeedbackCommand).CloseLeaveFeedbackDialog += LeaveFeedbackContent_CloseLeaveFeedbackDialog;
                (SubmitFeedback as SubmitFeedbackCommand).GetFeedbackDetails += LeaveFeedbackContent_GetFeedbackDetails;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        private void LeaveFeedbackContent_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Unloaded -= LeaveFeedbackContent_Unloaded;
                (SubmitFeedback as SubmitFeedbackCommand).CloseLeaveFeedbackDialog -= LeaveFeedbackContent_CloseLeaveFeedbackDialog;
                (SubmitFeedback as SubmitFeedbackCommand).GetFeedbackDetails -= LeaveFeedbackContent_GetFeedbackDetails;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        /// <summary>
        /// Unsubscribes before raising CloseDialog, so later events from the command no longer
        /// reach this control even before Unloaded runs. Unloaded then removes the same handlers
        /// again.
        /// </summary>
        private void LeaveFeedbackContent_CloseLeaveFeedbackDialog()
        {
            try
            {
                (SubmitFeedback as SubmitFeedbackCommand).CloseLeaveFeedbackDialog -= LeaveFeedbackContent_CloseLeaveFeedbackDialog;
                (SubmitFeedback as SubmitFeedbackCommand).GetFeedbackDetails -= LeaveFeedbackContent_GetFeedbackDetails;
                CloseDialog?.Invoke();
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        private async void LeaveFeedbackContent_GetFeedbackDetails()
        {
            try
            {
                await Task.Delay(0);
                // The comment box is read inside the delegate given to
                // DelegateThread.PerformAsUIThread, and its text is kept in FeedbackComment for
                // the send below.
                DelegateThread.PerformAsUIThread(() =>
                {
                    FeedbackComment = FeedbackBox.ActualText;
                });
                // SendFeedback runs on a new thread, so this handler returns without waiting for
                // it. The thread reads the rating and comment from the properties.
                Thread t = new Thread(() =>
                {
                    (SubmitFeedback as SubmitFeedbackCommand).SendFeedback(FeedbackRating, FeedbackComment);
                });
                t.Start();
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }

        /// <summary>
        /// The sender's button type picks the rating: Terrible 1, Poor 2, Okay 3, Good 4, Great 5.
        /// Only that button is marked active; for example, clicking Good sets FeedbackRating to 4
        /// and deactivates the other four. A sender of none of these types leaves the rating
        /// unchanged but still reveals the rest of the form.
        /// </summary>
        private void FeebackRating_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is FeedbackTerribleRatingButton)
                {
                    FeedbackRating = 1;
                    FeebackTerribleRating.IsActive = true;
                    FeebackPoorRating.IsActive = false;
                    FeebackOkayRating.IsActive = false;
                    FeebackGoodRating.IsActive = false;
                    FeebackGreatRating.IsActive = false;
                }
                else if (sender is FeedbackPoorRatingButton)
                {
                    FeedbackRating = 2;
                    FeebackTerribleRating.IsActive = false;
                    FeebackPoorRating.IsActive = true;
                    FeebackOkayRating.IsActive = false;
                    FeebackGoodRating.IsActive = false;
                    FeebackGreatRating.IsActive = false;
                }
                else if (sender is FeedbackOkayRatingButton)
                {
                    FeedbackRating = 3;
                    FeebackTerribleRating.IsActive = false;
                    FeebackPoorRating.IsActive = false;
                    FeebackOkayRating.IsActive = true;
                    FeebackGoodRating.IsActive = false;
                    FeebackGreatRating.IsActive = false;
                }
                else if (sender is FeedbackGoodRatingButton)
                {
                    FeedbackRating = 4;
                    FeebackTerribleRating.IsActive = false;
                    FeebackPoorRating.IsActive = false;
                    FeebackOkayRating.IsActive = false;
                    FeebackGoodRating.IsActive = true;
                    FeebackGreatRating.IsActive = false;
                }
                else if (sender is FeedbackGreatRatingButton)
                {
                    FeedbackRating = 5;
                    FeebackTerribleRating.IsActive = false;
                    FeebackPoorRating.IsActive = false;
                    FeebackOkayRating.IsActive = false;
                    FeebackGoodRating.IsActive = false;
                    FeebackGreatRating.IsActive = true;
                }
                RepositionDialog?.Invoke();
                ExplainFeedbackTextBlock.Visibility = Visibility.Visible;
                FeedbackBox.Visibility = Visibility.Visible;
                SubmitFeedbackButton.Visibility = Visibility.Visible;
            }
            catch (Exception ec) { CrashHandlerUtil.Instance?.HandleCrash(ec); }
        }
    }
}
