using QuaneVik.Dialogs.UserControls;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.HttpClient;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Shows and saves the session's title and notes.</summary>
    public class SessionNotes : DialogWindow
    {
        private SessionNotesContent SessionNotesContent { get; }

        public SessionNotes(SessionDetails SessionDetails, CommandBase SaveSessionNotesCommand, HttpClientService HttpClientService)
        {
            SessionNotesContent = new SessionNotesContent(SessionDetails, SaveSessionNotesCommand, HttpClientService);
            SetDialogContent("Session notes", SessionNotesContent);
        }

        public void GetSessionNotes()
        {
            SessionNotesContent.GetSessionNotesRoutine();
        }
    }
}
