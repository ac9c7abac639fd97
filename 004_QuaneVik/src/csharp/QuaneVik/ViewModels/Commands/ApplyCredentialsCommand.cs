/*
 * Turns a typed credential into an admin logon request for the remote agent. The credential string
 * is split into user and domain, and the user name and password are posted with the session's
 * auto-logon public key to the EncryptCredentials API. The encrypted user name and password, plus
 * the returned public key, are then forwarded with the plain domain to the gateway. Execute checks
 * that remote control is available and runs ApplyCredentialsRoutine on a new thread, which first
 * raises ApplyingCredentials. UserName, DomainName and Password must be set, through
 * SetCredentialNameAndPassword or the public setters, before Execute or
 * SaveCredentialsToCredentialManager reads them. Each method passes any exception to the crash
 * handler instead of throwing.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;

namespace QuaneVik.ViewModels.Commands
{
    public class ApplyCredentialsCommand : CommandBase
    {
        #region Public Events
        /// <summary>
        /// Raised at the start of ApplyCredentialsRoutine, before the encryption request is made,
        /// so it fires whether or not the credentials are later sent.
        /// </summary>
        public event Action ApplyingCredentials;
        #endregion Public Events

        #region Private Properties
        RemoteControlDetails RemoteControlDetails { get; }
        HttpClientService HttpClientService { get; }
        SessionDetails SessionDetails { get; }
        #endregion Private Properties

        #region Public Properties
        /// <summary>
        /// Within this class only ParseUserNameAndDomainNameFromCredentialName reads it, to fill
        /// UserName and DomainName.
        /// </summary>
        public string CredentialName { get; set; }
        public string UserName { get; set; }
        public string DomainName { get; set; }
        /// <summary>
        /// Posted as given to both the EncryptCredentials and SaveCredentialsToCredentialManager
        /// APIs; only the encrypted form returned by EncryptCredentials reaches the gateway.
        /// </summary>
        public string Password { get; set; }
        #endregion Public Properties

        #region Constructor
        public ApplyCredentialsCommand(RemoteControlDetails RemoteControlDetails, HttpClientService HttpClientService,
            SessionDetails SessionDetails)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.HttpClientService = HttpClientService;
                this.SessionDetails = SessionDetails;
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
        #endregion Constructor

        #region Private Methods
        /// <summary>
        /// Parses username and domain name from credential name depending upon the format.
        /// Whenever we login using admin credentails, id is retrieved along with it. If we apply
        /// or save such credentails, this method helps to parse that id to username and domain name
        /// </summary>
        void ParseUserNameAndDomainNameFromCredentialName()
        {
            try
            {
                int IndexOfBackward, IndexOfForward;
                // A null CredentialName makes IndexOf throw; the catch below then leaves UserName
                // and DomainName unchanged. Both searches find the first occurrence only.
                IndexOfBackward = CredentialName.IndexOf('\\');
                IndexOfForward = CredentialName.IndexOf('@');
                // The backslash is checked first, so "CORP\alice" gives DomainName "CORP" and
                // UserName "alice", and "CORP\alice@x" gives DomainName "CORP" and UserName
                // "alice@x".
                if (IndexOfBackward >= 0)
                {
                    DomainName = CredentialName.Substring(0, IndexOfBackward);
                    UserName = CredentialName.Substring(IndexOfBackward + 1);
                }
                else if (IndexOfForward >= 0)
                {
                    UserName = CredentialName.Substring(0, IndexOfForward);
                    DomainName = CredentialName.Substring(IndexOfForward + 1);
                }
                else
                {
                    // With neither separator, the whole string becomes UserName and DomainName
                    // keeps whatever value it held before.
                    UserName = CredentialName;
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// Stores both values and derives UserName and DomainName straight away, so a later Execute
        /// or SaveCredentialsToCredentialManager sees matching fields.
        /// </summary>
        public void SetCredentialNameAndPassword(string CredentialName, string Password)
        {
            try
            {
                this.CredentialName = CredentialName;
                this.Password = Password;
                ParseUserNameAndDomainNameFromCredentialName();
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// Json.NET writes these property names exactly as declared, so they are the JSON keys sent
        /// to the gateway; renaming one changes the message format.
        /// </summary>
        class EnterAdminCredentialsRequest
        {
            public int requestCode { get; set; }
            public string requestMessage { get; set; }
            public EnterAdminCredentialsData requestData { get; set; }
        }

        /// <summary>
        /// Only domain_name is sent as entered; username, password and public_key are the values
        /// taken from the EncryptCredentials response.
        /// </summary>
        class EnterAdminCredentialsData
        {
            public string domain_name { get; set; }
            public string username { get; set; }
            public string password { get; set; }
            public string public_key { get; set; }
        }

        /// <summary>
        /// Reads representation.user_name, representation.password and representation.public_key
        /// from the API reply. Each missing key is logged and its output left as an empty string,
        /// so the caller can receive a partial result.
        /// </summary>
        void ParseEncryptCredentialsAPIResponse(string EncryptCredentialsAPIResponse,
            out string EncryptedUserName,
            out string EncryptedPassword,
            out string ViewerPublicKey)
        {
            try
            {
                EncryptedUserName = string.Empty;
                EncryptedPassword = string.Empty;
                ViewerPublicKey = string.Empty;
                // Malformed or null text throws here. The catch then resets all three outputs to
                // empty, which C# requires for out parameters on that path and which the caller
                // treats as a failed encryption.
                JObject JsonObject = JObject.Parse(EncryptCredentialsAPIResponse);
                if (JsonObject.ContainsKey("representation"))
                {
                    // If representation is not a JSON object, this conversion throws and takes the
                    // same catch path.
                    JObject Representation = JsonObject["representation"].ToObject<JObject>();
                    if (Representation.ContainsKey("user_name"))
                    {
                        EncryptedUserName = Representation["user_name"].ToObject<string>();
                    }
                    else
                    {
                        Logger.Instance?.Error("user_name key not available in representation of EncryptCredentialsAPIResponse");
                    }
                    if (Representation.ContainsKey("password"))
                    {
                        EncryptedPassword = Representation["password"].ToObject<string>();
                    }
                    else
                    {
                        Logger.Instance?.Error("password key not available in representation of EncryptCredentialsAPIResponse");
                    }
                    if (Representation.ContainsKey("public_key"))
                    {
                        ViewerPublicKey = Representation["public_key"].ToObject<string>();
                    }
                    else
                    {
                        Logger.Instance?.Error("public_key not available in representation of EncryptCredentialsAPIResponse");
                    }
                }
                else
                {
                    Logger.Instance?.Error("representation key not available in EncryptCredentialsAPIResponse");
                }
            }
            catch (Exception Exception)
            {
                EncryptedUserName = string.Empty;
                EncryptedPassword = string.Empty;
                ViewerPublicKey = string.Empty;
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
        /// <summary>
        /// only if the return status is success, then only we need to
        /// parse the encrypted credentials and send
        /// </summary>
        public void SendEncryptedCredentialsToAgent(string DomainName,
            string EncryptedUserName,
            string EncryptedPassword,
            string ViewerPublicKey)
        {
            try
            {
                string Request = JsonConvert.SerializeObject(new EnterAdminCredentialsRequest()
                {
                    requestCode = ProtocolDefinitions.SERVICEMODE_VIEWERCRED_REQUEST_CODE,
                    requestMessage = ProtocolDefinitions.SERVICEMODE_VIEWERCRED_REQUEST_MESSAGE,
                    requestData = new EnterAdminCredentialsData()
                    {
                        domain_name = DomainName,
                        username = EncryptedUserName,
                        password = EncryptedPassword,
                        public_key = ViewerPublicKey
                    }
                });
                // The message sent is the forward command, a single space, then the serialized
                // request JSON.
                ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_SERVICE_MODE_VIEWERCRED} {Request}");
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
        public async void ApplyCredentialsRoutine()
        {
            try
            {
                // Task.Delay(0) is already complete, so the await does not yield. Everything below
                // stays on the thread started by Execute, including the blocking HTTP call.
                await Task.Delay(0);
                DelegateThread.PerformAsUIThread(() => ApplyingCredentials?.Invoke());
                // Compact JSON with the current UserName, Password and
                // SessionDetails.AutoLogonPublicKey. DomainName is not encrypted and travels to
                // the gateway as is.
                string Request = JsonConvert.SerializeObject(new JObject()
                {
                    { "username", UserName },
                    { "password", Password },
                    { "public_key", SessionDetails.AutoLogonPublicKey }
                }, Formatting.None);
                // The body goes in as a pre-serialized string with the second argument null, the
                // reverse of the save call. Status and ResponseText come back as out parameters.
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.EncryptCredentials,
                    null,
                    Request, ContentType.Json,
                    HttpMethodType.Post,
                    out int Status, out string ResponseText);
                // Only exactly 200 counts as success; any other code, for example 201 or 500,
                // shows the same failure notice as an empty parse result.
                if (Status == 200)
                {
                    string EncryptedUserName = string.Empty;
                    string EncryptedPassword = string.Empty;
                    string ViewerPublicKey = string.Empty;
                    ParseEncryptCredentialsAPIResponse(ResponseText, out EncryptedUserName, out EncryptedPassword,
                        out ViewerPublicKey);
                    // The gateway send happens when at least one of the three values is non-empty.
                    // Only when all three are empty, as after any parse exception, is the failure
                    // notification shown.
                    if (EncryptedUserName.Length != 0 || EncryptedPassword.Length != 0 || ViewerPublicKey.Length != 0)
                    {
                        SendEncryptedCredentialsToAgent(DomainName, EncryptedUserName, EncryptedPassword, ViewerPublicKey);
                    }
                    else
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Failure,
                            Application.Current.Resources["UnableToEncryptAdminCredentials"].ToString(),
                            Application.Current.Resources["TryAgain"].ToString(), this);
                    }
                }
                else
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure,
                        Application.Current.Resources["UnableToEncryptAdminCredentials"].ToString(),
                        Application.Current.Resources["TryAgain"].ToString(), this);
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        public async override void Execute(object parameter)
        {
            try
            {
                // The await completes synchronously, so the availability check and the thread
                // start run on the caller's thread.
                await Task.Delay(0);
                // When this returns false, the method does nothing: no feature event, no log entry
                // and no thread.
                if (RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    TrackFeatureEvent();
                    // A Thread created this way is a foreground thread by default, so the process
                    // stays alive until the routine finishes.
                    Logger.Instance?.Info("Apply credentials clicked");

                    // Thread is needed so that UI thread is not blocked when encrypting credentials
                    new Thread(ApplyCredentialsRoutine).Start();
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }

        /// <summary>
        /// Reports the outcome only as a success or failure notification; the response text is not
        /// read.
        /// </summary>
        public async void SaveCredentialsToCredentialManager()
        {
            try
            {
                await Task.Delay(0);
                // credential_name is filled from UserName, so for "CORP\alice" the saved name is
                // "alice", and the domain goes separately in domain_name.
                JObject JsonObject = new JObject()
                {
                    { "username", UserName },
                    { "password", Password },
                    { "credential_name", UserName },
                    { "domain_name", DomainName }
                };
                // Here the JObject goes in the second argument and the string body is null, the
                // reverse of the encryption call.
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.SaveCredentialsToCredentialManager,
                    JsonObject, null, ContentType.Json,
                    HttpMethodType.Post, out int Status, out string ResponseText);
                // Any status other than 200 is reported as a failure.
                if (Status != 200)
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure,
                        Application.Current.Resources["UnableToSaveCredentialsToCredentialManager"].ToString());
                }
                else
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Success,
                        Application.Current.Resources["SuccessfullySavedCredentiaslsToCredentialManager"].ToString());
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
        #endregion Private Methods
    }
}
