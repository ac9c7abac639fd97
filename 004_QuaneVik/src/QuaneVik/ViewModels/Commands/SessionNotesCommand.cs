/*
 * Opens the session notes window when the license includes the session notes feature, reusing a
 * window that is already open. Either way it ends by calling GetSessionNotes on the window, so
 * notes load on first open and again each time an existing window is brought back. The
 * SaveSessionNotes command and the HttpClientService are passed on only when a new window is
 * created.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Dialogs;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.HttpClient;

namespace QuaneVik.ViewModels.Commands
{
    #region SessionNotes Command
    public class SessionNotesCommand : CommandBase
    {
        private readonly SessionDetails SessionDetails;
        private readonly LicenseManager LicenseManager;
        private readonly CommandBase SaveSessionNotes;
        private readonly HttpClientService HttpClientService;

        public SessionNotesCommand(SessionDetails SessionDetails, LicenseManager LicenseManager, CommandBase SaveSessionNotes, HttpClientService HttpClientService)
        {
            try
            {
                this.SessionDetails = SessionDetails;
                this.LicenseManager = LicenseManager;
                this.SaveSessionNotes = SaveSessionNotes;
                this.HttpClientService = HttpClientService;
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
                // Without the feature, the click does nothing: nothing is tracked, logged or
                // opened.
                if(LicenseManager.CheckIfFeatureAvailable(FeaturesList.SessionNotes))
                {
                    TrackFeatureEvent(string.Empty);
                    Logger.Instance?.Info("Session notes clicked");
                    SessionNotes sessionNotes;

                    if (Application.Current.Windows.OfType<SessionNotes>().Any())
                    {
                        sessionNotes = Application.Current.Windows.OfType<SessionNotes>().First();
                        // Show comes before Activate so that a hidden window becomes visible again
                        // before it is brought to the front.
                        sessionNotes.Show();
                        sessionNotes.Activate();
                    }
                    else
                    {
                        sessionNotes = new SessionNotes(SessionDetails, SaveSessionNotes, HttpClientService)
                        {
                            Owner = Application.Current.MainWindow,
                        };

                        sessionNotes.Show();
                    }
                    // This runs on both branches, after the window has been shown.
                    sessionNotes.GetSessionNotes();
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
    #endregion
}
