/*
 * Edits the notes and title for the current session. GetSessionNotesRoutine fetches existing notes
 * with a GET request through HttpClientService. On status 200, it reads the "representation"
 * object and, on the UI thread, fills the notes box from "notes" and the title box from
 * "context_title". Any other status shows a failure notification. On Loaded, the control shows the
 * stored title and subscribes to the save command's UpdateSessionTitle, which copies the edited
 * title back into SessionDetails. Unloaded drops that subscription. Saving passes only the notes
 * text to the command.
 */
using CSharpUtils.CrashHandlerUtil;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels.Commands;
using static QuaneVik.ViewModels.Commands.CommandBase;

namespace QuaneVik.Dialogs.UserControls
{
    public partial class SessionNotesContent : UserControl
    {
        private readonly HttpClientService HttpClientService;
        public CommandBase SaveSessionNotesCommand { get; private set; }
        public SessionDetails SessionDetails { get; set; }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its errors. Every exception
        /// is caught here and sent to the crash handler.
        /// </summary>
        public async void GetSessionNotesRoutine()
        {
            try
            {
                // Task.Delay(0) returns an already completed task, so the await does not yield and
                // the request below runs synchronously on the caller's thread.
                await Task.Delay(0);
                // A blocking call that returns the status code and body through out parameters. No
                // request body is sent.
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.SendSessionNotes, null, null, ContentType.PlainText, HttpMethodType.Get, out int HttpResponseCode, out string ResponsePayload);
                if (HttpResponseCode == 200)
                {
                    // JObject.Parse throws if the body is not a JSON object, which ends in the
                    // catch.
                    JObject SessionNotesResponse = JObject.Parse(ResponsePayload);
                    // A 200 response without "representation" leaves both boxes as they were.
                    if (SessionNotesResponse.ContainsKey("representation"))
                    {
                        JObject Representation = SessionNotesResponse["representation"].ToObject<JObject>();
                        // The controls are touched only through DelegateThread, so this routine
                        // also works when called off the UI thread.
                        DelegateThread.PerformAsUIThread(() =>
                        {
                            if (Representation.ContainsKey("notes"))
                            {
                                // For a body of {"representation":{"notes":"abc"}}, the notes box
                                // gets "abc" and receives focus.
                                SessionNotesBox.SetText(Representation["notes"].ToObject<string>());
                                SessionNotesBox.SetFocus();
                            }
                            else
                            {
                                // When "notes" is missing, the box is emptied so no earlier text
                                // stays in it.
                                SessionNotesBox.ClearText();
                            }
                        });
                        // The title is replaced only when "context_title" is present. Otherwise,
                        // the title set in Loaded remains.
                        if (Representation.ContainsKey("context_title"))
                        {
                            DelegateThread.PerformAsUIThread(() =>
                            {
                                SessionTitleBox.SetText(Representation["context_title"].ToObject<string>());
                            });
                        }
                    }
                }
                else
                {
                    // Any status other than 200 is reported as a failure notification. The body is
                    // not read.
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, (Application.Current.Resources["CouldNotFetchSessionNotes"]).ToString());
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public SessionNotesContent(SessionDetails SessionDetails, CommandBase SaveSessionNotesCommand, HttpClientService HttpClientService)
        {
            try
            {
                InitializeComponent();
                this.SessionDetails = SessionDetails;
                this.SaveSessionNotesCommand = SaveSessionNotesCommand;
                this.HttpClientService = HttpClientService;
                Loaded += SessionNotesContent_Loaded;
                Unloaded += SessionNotesContent_Unloaded;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void SessionNotesContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Loaded -= SessionNotesContent_Loaded;
                (SaveSessionNotesCommand as SaveSessionNotesCommand).UpdateSessionTitle += SessionNotesContent_UpdateSessionTitle;
                // Shows the stored title at once. GetSessionNotesRoutine may later replace it with
                // context_title.
                SessionTitleBox.SetText(SessionDetails.SessionTitle);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void SessionNotesContent_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Unloaded -= SessionNotesContent_Unloaded;
                (SaveSessionNotesCommand as SaveSessionNotesCommand).UpdateSessionTitle -= SessionNotesContent_UpdateSessionTitle;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Called back by the save command, so the title typed into the box is written into the
        /// shared SessionDetails when the command chooses.
        /// </summary>
        private void SessionNotesContent_UpdateSessionTitle()
        {
            try
            {
                SessionDetails.SessionTitle = SessionTitleBox.ActualText;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void EditSessionTitle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The title box becomes editable and widens to a fixed 450, and its text is
                // selected so that typing replaces it.
                SessionTitleBox.IsEnabled = true;
                SessionTitleBox.Width = 450;
                SessionTitleBox.SetFocus();
                SessionTitleBox.SelectAll();
                // The edit button is hidden after use, and this control does not show it again.
                EditSessionTitle.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void SaveSessionNotes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the notes text is passed. The title reaches SessionDetails through the
                // UpdateSessionTitle callback instead.
                SaveSessionNotesCommand.Execute(SessionNotesBox.ActualText);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
