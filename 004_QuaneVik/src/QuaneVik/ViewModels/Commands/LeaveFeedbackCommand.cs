/*
 * Shows the leave-feedback dialog and relays its success signal. Execute reuses an open
 * LeaveFeedback window or creates a new one around the submit command given to the constructor.
 * Either way it stores the window in the LeaveFeedback field, positions it and subscribes to its
 * FeedbackSentSuccessfully event. When that event fires, the handler unsubscribes from the stored
 * window and raises this command's own FeedbackSentSuccessfully.
 */
using System;
using System.Windows;
using QuaneVik.Services.Thread;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.HttpClient;
using QuaneVik.Dialogs;
using System.Linq;
using CSharpUtils.Logger;
using System.Threading.Tasks;
using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels.Commands
{
    public class LeaveFeedbackCommand : CommandBase
    {
        private readonly CommandBase SubmitFeedback;

        /// <summary>
        /// Holds the window most recently shown by Execute; the success handler unsubscribes from
        /// whichever window this field holds when it runs.
        /// </summary>
        private LeaveFeedback LeaveFeedback;

        public event Action FeedbackSentSuccessfully;

        public LeaveFeedbackCommand(CommandBase SubmitFeedback)
        {
            try
            {
                this.SubmitFeedback = SubmitFeedback;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                TrackFeatureEvent("");
                Logger.Instance.Info("Leave feedback clicked");
                if (Application.Current.Windows.OfType<LeaveFeedback>().Any())
                {
                    LeaveFeedback = Application.Current.Windows.OfType<LeaveFeedback>().First();
                    // Show comes before Activate so that an existing window that was hidden
                    // becomes visible again before it takes focus.
                    LeaveFeedback.Show();
                    LeaveFeedback.Activate();
                }
                else
                {
                    LeaveFeedback = new LeaveFeedback(SubmitFeedback)
                    {
                        Owner = Application.Current.MainWindow
                    };
                    LeaveFeedback.Show();
                }

                LeaveFeedback.PositionDialog();
                LeaveFeedback.FeedbackSentSuccessfully += LeaveFeedback_FeedbackSentSuccessfully;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void LeaveFeedback_FeedbackSentSuccessfully()
        {
            try
            {
                LeaveFeedback.FeedbackSentSuccessfully -= LeaveFeedback_FeedbackSentSuccessfully;
                FeedbackSentSuccessfully?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
