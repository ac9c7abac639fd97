/*
 * Checks an email address and, if it passes, asks the backend on a separate thread to invite that
 * customer. Execute validates the address through CheckEmailValidity and raises InvalidEmail if it
 * is rejected. Otherwise it starts a new thread that runs CustomerInviteRoutine. The routine posts
 * the address, shows a failure or success notification, and on success raises
 * CustomerInviteInitiated on the UI thread.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.MailUtils;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;

namespace QuaneVik.ViewModels.Commands
{
	public class InviteCustomerViaEmailSendInviteCommand : CommandBase
	{
		private readonly HttpClientService HttpClientService;

		public event Action CustomerInviteInitiated;
		public event Action InvalidEmail;

		private MailService MailService { get; set; }

		public InviteCustomerViaEmailSendInviteCommand(HttpClientService HttpClientService)
		{
			try
			{
				// Set the HttpClientService
				this.HttpClientService = HttpClientService;

				// Initializing the mail service
				MailService = new MailService();
			}
			catch (Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
			}
		}

		/// <summary>
		/// Returns false both for a rejected address and when validation throws, so callers treat
		/// an error as an invalid email.
		/// </summary>
		public bool CheckEmailValidity(string EmailID)
		{
			try
			{
				if(MailService.IsEmailValid(EmailID))
				{
					return true;
				}

				return false;
			}
			catch(Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
				return false;
			}
		}

		private async void CustomerInviteRoutine(string EmailID)
		{
			try
			{
				await Task.Delay(0);
				// Track feature event
				TrackFeatureEvent();

				// Create the request body
				JObject RequestBody = new JObject
				{
					{ "emailId", EmailID },
					{ "src", "activex" }
				};

				// Make the request (we do not expect a conversion of this to stream)
				HttpClientService.MakeHttpRequestForNonFileContentType
					(QuaneVik.Services.HttpClient.APIType.InviteCustomer, RequestBody, null, ContentType.PlainText, HttpMethodType.Post,
					out int ResponseCode, out string ResponseString);

				// If unsuccessful, notify user of the failure
				if (ResponseCode != 200)
				{
					NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["CustomerInviteFailed"].ToString(), string.Empty);
					return;
				}

				// Invoke CustomerInviteInitiated on success
				DelegateThread.PerformAsUIThread(() =>
				{
					CustomerInviteInitiated?.Invoke();
				});

				// Notify user on success
				NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["InviteCustomerInitiated"].ToString(), string.Empty);
			}
			catch(Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
			}
		}

		public async override void Execute(object parameter)
		{
			try
			{
				await Task.Delay(0);
				Logger.Instance?.Info("Invite customer via email send invite clicked");

				// If invalid email
				if (CheckEmailValidity(parameter as string) == false)
				{
					InvalidEmail?.Invoke();
					return;
				}

				// Execute the routine on a dedicated thread
				new Thread(() =>
				{
					CustomerInviteRoutine(parameter as string);
				}).Start();
			}
			catch (Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
			}
		}
	}
}
