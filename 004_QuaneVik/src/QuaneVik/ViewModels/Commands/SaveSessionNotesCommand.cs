/*
 * Saves the session notes text to the server as a JSON PUT request and reports the outcome as a
 * notification. Execute takes the notes from the command parameter. It raises UpdateSessionTitle
 * before SessionDetails.SessionTitle is read into the request. It then starts a new thread running
 * SaveSessionNotesRoutine, so the HTTP call does not run on the caller's thread.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Notifications;

namespace QuaneVik.ViewModels.Commands
{
    #region SaveSessionNotes Command
    public class SaveSessionNotesCommand : CommandBase
    {
        public event Action UpdateSessionTitle;

        public readonly HttpClientService HttpClientService;
        private readonly SessionDetails SessionDetails;

        public SaveSessionNotesCommand(HttpClientService HttpClientService, SessionDetails SessionDetails)
        {
            try
            {
                this.HttpClientService = HttpClientService;
                this.SessionDetails = SessionDetails;
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// This runs on the worker thread started by Execute. Task.Delay(0) has already completed,
        /// so everything after the await stays on that thread.
        /// </summary>
        private async void SaveSessionNotesRoutine(string SessionNotesComment)
        {
            try
            {
                await Task.Delay(0);
                TrackFeatureEvent(string.Empty);
                Logger.Instance?.Info("Saving session notes clicked");
                // The body bundles the session ID, the notes digest, the notes text, the title and
                // the client ID, serialised without indentation.
                string strContent = JsonConvert.SerializeObject(new JObject()
                {
                    { "id"        , SessionDetails.SessionID},
                    { "digest"    , SessionDetails.SessionNotesDigest },
                    { "notes"     , SessionNotesComment },
                    { "title"     , SessionDetails.SessionTitle },
                    { "client_id" , SessionDetails.ClientID},
                }, Formatting.None);

                // Only status 200 counts as success. Any other code, including other 2xx codes,
                // shows the failure notification, which receives this command as its last
                // argument; the success notification receives null there.
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.SendSessionNotes, null, strContent, ContentType.Json, HttpMethodType.Put, out int HttpResponseCode, out string ResponseString);
                if (HttpResponseCode != 200)
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["CouldNotSaveSessionNotes"].ToString(), Application.Current.Resources["TryAgain"].ToString(), this);
                else
                    NotificationService.ShowNewNotification(NotificationSeverity.Success, Application.Current.Resources["SessionNotesSavedSuccessfully"].ToString(), string.Empty, null);
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                // The as cast yields null instead of throwing when the parameter is not a string.
                string SessionNotesComment = parameter as string;
                UpdateSessionTitle?.Invoke();
                // A plain thread is used, so Execute returns as soon as the thread starts. The
                // routine's own try/catch handles errors raised on that thread.
                new System.Threading.Thread(() => SaveSessionNotesRoutine(SessionNotesComment)).Start();
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
    #endregion
}
