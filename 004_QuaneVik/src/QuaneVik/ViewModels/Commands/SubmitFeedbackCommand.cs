/*
 * Submits session feedback to the HTTP API. Execute logs the click and starts a new thread that
 * raises GetFeedbackDetails. SendFeedback takes a rating and comment, builds a JSON body from the
 * session and agent details given to the constructor, and posts it synchronously. A status other
 * than 200 shows a failure notification, while 200 closes the feedback dialog on the UI thread and
 * shows a success notification.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;

namespace QuaneVik.ViewModels.Commands
{
    public class SubmitFeedbackCommand : CommandBase
    {
        private readonly HttpClientService HttpClientService;

        private readonly SessionDetails SessionDetails;

        private readonly AgentDetails AgentDetails;

        public event Action CloseLeaveFeedbackDialog;
        /// <summary>
        /// Raised from the background thread started by Execute, so its handlers do not run on the
        /// UI thread.
        /// </summary>
        public event Action GetFeedbackDetails;

        public SubmitFeedbackCommand(HttpClientService HttpClientService, SessionDetails SessionDetails, AgentDetails AgentDetails)
        {
            try
            {
                this.HttpClientService = HttpClientService;
                this.SessionDetails = SessionDetails;
                this.AgentDetails = AgentDetails;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public async void SendFeedback(int FeedbackRating, string FeedbackComment)
        {
            try
            {
                await Task.Delay(0);

                // For an unattended session with rating 4 the subject is "Unattended session
                // feedback - Session rating: 4/5"; otherwise it begins "On-demand session
                // feedback". The rating is not range-checked.
                string subject = SessionDetails.IsSessionURS ? "Unattended session feedback - Session rating: " + FeedbackRating.ToString() + "/5" : "On-demand session feedback - Session rating: " + FeedbackRating.ToString() + "/5";
                // additionalInfo is serialized to a compact JSON string first, so in the request
                // body it appears as a string value, not as a nested object.
                string additionalInfo = JsonConvert.SerializeObject(new JObject() { { "viewer_type", "ACTIVEX VIEWER" }, { "version", "2.0" }, { "agent_type", AgentDetails.AgentType } }, Formatting.None);

                var requestBody = new JObject() { { "subject", subject }, { "type", "feedback" }, { "comment", FeedbackComment }, { "clientType", "Viewer Type : ACTIVEX VIEWER 2.0" }, { "additionalInfo", additionalInfo } };
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.SendFeedback, requestBody, null, ContentType.PlainText, HttpMethodType.Post, out int HTTPStatusCode, out string Response);
                // Any status other than 200, including other 2xx codes, counts as failure; the
                // failure notice is also given this command.
                if (HTTPStatusCode != 200)
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["CouldNotSendFeedback"].ToString(), Application.Current.Resources["TryAgain"].ToString(), this);
                }
                else
                {
                    // WPF windows may only be touched on their own thread, so closing the dialog
                    // is handed to the UI thread.
                    DelegateThread.PerformAsUIThread(() => { CloseLeaveFeedbackDialog?.Invoke(); });
                    NotificationService.ShowNewNotification(NotificationSeverity.Success, Application.Current.Resources["FeedbackSentSuccessfully"].ToString(), string.Empty);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void StartSubmitFeedbackRoutine()
        {
            try
            {
                GetFeedbackDetails?.Invoke();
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
                Logger.Instance.Info("Submit feedback clicked");
                new Thread(StartSubmitFeedbackRoutine).Start();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
