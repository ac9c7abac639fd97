/*
 * Fetches credentials from a credential manager through the HTTP client service and passes the raw
 * response to subscribers. Execute checks that remote control is available, records the feature
 * event, and starts GetCredentials on a new thread so the HTTP call runs off the caller's thread.
 * GetCredentials raises ParseCredentialDetails on the UI thread only after a 200 status. Any other
 * status shows a failure notification instead.
 */
using CSharpUtils.Logger;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.Communication;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using CrashHandlerUtil = CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels.Commands
{
	public class ChooseCredentialsFromCredentialManagerCommand : CommandBase
	{
		#region Properties

		public HttpClientService HttpClientService { get; }

		private SessionDetails SessionDetails { get; }
		private RemoteControlDetails RemoteControlDetails { get; }

		#endregion

		#region Event

		/// <summary>
		/// Raised on the UI thread with the response body of a successful request, and subscribers
		/// do the parsing.
		/// </summary>
		public event EventHandler<string> ParseCredentialDetails;

		#endregion

		#region Contructor

		public ChooseCredentialsFromCredentialManagerCommand(HttpClientService HttpClientService, SessionDetails SessionDetails, RemoteControlDetails RemoteControlDetails)
		{
			try
			{
				this.HttpClientService = HttpClientService;
				this.SessionDetails = SessionDetails;
				this.RemoteControlDetails = RemoteControlDetails;
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		#endregion

		#region Methods

		private async void GetCredentials()
		{
			try
			{
				await Task.Delay(0);
				// The request body carries only the session's auto-logon public key, under the
				// "public_key" field.
				var PublicKey = new JObject() { { "public_key", SessionDetails.AutoLogonPublicKey } };
				HttpClientService.MakeHttpRequestForNonFileContentType(APIType.GetCredentialsFromCredentialManager, PublicKey, null, ContentType.Json, HttpMethodType.Get,
					out int StatusCode, out var GetCredentialsFromCredentialManagerAPIResponse);
				// Only status 200 counts as success. Any other code shows a notification, returns
				// early and never raises ParseCredentialDetails.
				if (StatusCode != 200)
				{
					NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["UnableToGetCredentialsFromCredentialManager"].ToString(),
						Application.Current.Resources["TryAgain"].ToString(), this);
					return;
				}
				DelegateThread.PerformAsUIThread(() =>
				{
					ParseCredentialDetails?.Invoke(this, GetCredentialsFromCredentialManagerAPIResponse);
				});
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		#region Override Methods

		public async override void Execute(object parameter)
		{
			try
			{
				await Task.Delay(0);
				if (RemoteControlDetails.CheckIfControlAvailable(true))
				{
					TrackFeatureEvent("");
					Logger.Instance?.Info("Choose credentials from credential manager clicked");
					// A dedicated thread keeps the HTTP request, which hands back its status and
					// body through out parameters, from blocking the caller.
					new Thread(GetCredentials).Start();
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}
		#endregion

		#endregion
	}
}
