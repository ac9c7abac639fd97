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
using QuaneVik.Services.Thread;
using QuaneVik.Services.Notifications;

namespace QuaneVik.ViewModels.Commands
{
	/// <summary>
	/// Sends the technician invite request on a separate thread and maps known error responses to
	/// events raised on the UI thread.
	/// </summary>
	public class InviteTechnicianSendInviteCommand : CommandBase
	{
		private readonly HttpClientService HttpClientService;

		public event Action TechnicianInviteInitiated;
		public event Action InvalidEmail;
		public event Action<string> TechnicianInviteFailed;

		private MailService MailService { get; set; }

		public InviteTechnicianSendInviteCommand(HttpClientService HttpClientService)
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

		public bool CheckEmailValidity(string EmailID)
		{
			try
			{
				if (MailService.IsEmailValid(EmailID))
				{
					return true;
				}

				return false;
			}
			catch (Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
				return false;
			}
		}

		/// <summary>
		/// This is async void, so exceptions, including the one thrown for MEMBER_NOT_IN_ORG, end
		/// in the crash handler.
		/// </summary>
		private async void InviteTechnicianRoutine(string EmailID)
		{
			try
			{
				await Task.Delay(0);

				// Track feature event
				TrackFeatureEvent();

				// Create the request body
				JObject RequestBody = new JObject
				{
					{ "email", EmailID },
				};

				// Make the request (we do not expect a conversion of this to stream)
				HttpClientService.MakeHttpRequestForNonFileContentType
					(QuaneVik.Services.HttpClient.APIType.InviteTechnician, RequestBody, null, ContentType.PlainText, HttpMethodType.Post,
					out int ResponseCode, out string ResponseString);

				// If we got a success response
				if (ResponseCode == 200)
				{
					// Invoke TechnicianInviteInitiated on success
					DelegateThread.PerformAsUIThread(() =>
					{
						TechnicianInviteInitiated?.Invoke();
					});
				}

				// If we did not get a success response
				else
				{
					// Only a 200 status is a success. Any other status is parsed to choose which
					// event to raise.
					JsonUtils.ParseJsonString(ResponseString, out object ResponseJsonObject);

					// If we got an error response
					if (JsonUtils.TryGetObject(ResponseJsonObject, "error", out object ErrorObject) && JsonUtils.TryGetString(ErrorObject, "message", out string ErrorMessage) && !string.IsNullOrEmpty(ErrorMessage))
					{
						// Only a pattern failure on the email parameter maps to InvalidEmail. Any
						// other error message falls through to the generic failure.
						if (ErrorMessage.Equals("PATTERN_NOT_MATCHED") && JsonUtils.TryGetString(ErrorObject, "parameter_name", out string FailedParameter) && FailedParameter.Equals("email"))
						{
							// Show "Invalid email" to user on error
							DelegateThread.PerformAsUIThread(() =>
							{
								InvalidEmail?.Invoke();
							});
							return;
						}
					}
					// If we got an invalid representation
					else if (JsonUtils.TryGetObject(ResponseJsonObject, "representation", out object RepresentationObject) && JsonUtils.TryGetString(RepresentationObject, "msg", out string RepresentationMessage))
					{
						// The representation shape is checked only when there is no usable error
						// message.
						if (RepresentationMessage.Equals("TECHNICIAN_CANNOT_INVITE"))
						{
							// Show "Sending invites blocked, please ..." to user on error
							DelegateThread.PerformAsUIThread(() =>
							{
								TechnicianInviteFailed?.Invoke(Application.Current.Resources["ExternalTechnicianInviteBlocked"].ToString());
							});
							return;
						}
						else if (RepresentationMessage.Equals("MEMBER_NOT_IN_ORG"))
						{
							// Show generic failure to user on error
							DelegateThread.PerformAsUIThread(() =>
							{
								// The throw below skips the generic failure at the end, so
								// subscribers see this failure only once.
								TechnicianInviteFailed?.Invoke(string.Empty);
							});

							// Throwing this to FailFast UI so that user will be notified
							throw new UnauthorizedAccessException("API called from unknown client");
						}
					}

					// It is an unexpected error
					DelegateThread.PerformAsUIThread(() =>
					{
						// This is reached for any unmatched response, including a body that does
						// not parse.
						TechnicianInviteFailed?.Invoke(string.Empty);
					});
				}
			}
			catch (Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
			}
		}

		public async override void Execute(object parameter)
		{
			try
			{
				await Task.Delay(0);

				// If invalid email
				if (CheckEmailValidity(parameter as string) == false)
				{
					// Show "Invalid email" to user on error
					InvalidEmail?.Invoke();
					return;
				}

				// This is logged only after the email passes validation.
				Logger.Instance?.Info("Invite technician send invite clicked");
				// Execute the routine on a dedicated thread
				new Thread(() =>
				{
					InviteTechnicianRoutine(parameter as string);
				}).Start();
			}
			catch (Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
			}
		}
	}
}
