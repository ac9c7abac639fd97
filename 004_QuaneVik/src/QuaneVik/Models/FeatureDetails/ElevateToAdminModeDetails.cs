using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Dialogs;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using QuaneVik.Resources;
using QuaneVik.ViewModels;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Models.FeatureDetails
{
    public class ElevateToAdminModeDetails : ViewModelBase, IProtocolConsumer
    {
        public bool isElevateToAdminModeInProgress { get; set; }
        LicenseManager LicenseManager { get; }
        IProtocolHandler ProtocolHandler { get; }
        SessionDetails.SessionDetails SessionDetails { get; }

        private bool _CanIShowThisFeature;
        public bool CanIShowThisFeature
        {
            get
            {
                return _CanIShowThisFeature;
            }
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }

        private bool _IsAssistRunningAsService;
        public bool IsAssistRunningAsService
        {
            get
            {
                return _IsAssistRunningAsService;
            }
            set
            {
                if (_IsAssistRunningAsService != value)
                {
                    _IsAssistRunningAsService = value;
                    OnPropertyChanged(nameof(IsAssistRunningAsService));
                }
            }
        }

        private CommandBase ApplyCredentialsCommand { get; set; }
        private CommandBase ChooseFromCredentialManagerCommand { get; set; }
        private CommandBase PromptAtCustomerEndCommand { get; set; }

        private EnterAdminCredentials EnterAdminCredentials { get; set; }

        public event Action<bool> NotifyEnterAdminCredentialsResult;

        public event Action LogonSuccess;

        public event Action ServiceConfirmSuccess;

        public event Action ServiceConfirmFailure;

        public ElevateToAdminModeDetails(LicenseManager LicenseManager, IProtocolHandler ProtocolHandler, SessionDetails.SessionDetails SessionDetails)
        {
            try
            {
                CanIShowThisFeature = true;
                IsAssistRunningAsService = false;
                isElevateToAdminModeInProgress = false;

                this.LicenseManager = LicenseManager;
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.ElevateToAdminMode] += LicenseManager_UpdateCanIShowElevateToAdminMode;

                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();

                this.SessionDetails = SessionDetails;

                Logger.Instance?.Debug("Elevate To Admin Mode Details initialized successfully");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void LicenseManager_UpdateCanIShowElevateToAdminMode(bool CanIShowThisFeature)
        {
            try
            {
                this.CanIShowThisFeature = CanIShowThisFeature;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public void UnSubscribeEvents()
        {
            try
            {
                LicenseManager.UpdateCanIShowThisFeature[FeaturesList.ElevateToAdminMode] -= LicenseManager_UpdateCanIShowElevateToAdminMode;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_AGENT_SERVICE_DETAILS, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_SERVICE_MODE_RESPONSE, this);

                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_ALREADY_SERVICE_AGENT_RUNNING_IGNORING_SERVICEMODE_REQUEST, this);
                
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_RAS_VCRED, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_SERVICE_CONFIRM, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        //Enter Admin Credentials Dialog Commands
        public void UpdateEnterAdminCredentialsDialogCommands(CommandBase ApplyCredentialsCommand, CommandBase ChooseFromCredentialManagerCommand, CommandBase PromptAtCustomerEndCommand)
        {
            try
            {
                this.ApplyCredentialsCommand = ApplyCredentialsCommand;
                this.ChooseFromCredentialManagerCommand = ChooseFromCredentialManagerCommand;
                this.PromptAtCustomerEndCommand = PromptAtCustomerEndCommand;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        //Common Method to open Enter Admin Credentials Dialog
        private void OpenEnterAdminCredentialsDialog()
        {
            try
            {
                if (!string.IsNullOrEmpty(SessionDetails.AutoLogonPublicKey))
                {
                    if (Application.Current.Windows.OfType<EnterAdminCredentials>().Any())
                    {
                        EnterAdminCredentials = Application.Current.Windows.OfType<EnterAdminCredentials>().First();
                        EnterAdminCredentials.Activate();
                    }
                    else
                    {
                        EnterAdminCredentials = new EnterAdminCredentials(LicenseManager.CanIShowThisFeature(FeaturesList.CredentialManager), ChooseFromCredentialManagerCommand, ApplyCredentialsCommand, PromptAtCustomerEndCommand, this) { Owner = Application.Current.MainWindow };
                        EnterAdminCredentials.Show();
                    }
                }
                else
                {
                    SessionDetails.RequestAutoLogonPublicKey();
                    PromptAtCustomerEndCommand.Execute(this);
                    Logger.Instance?.Error("Empty auto logon public key");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        async void HandleServiceModeReponseContinue(string RemainingProtocolToBeProcessed)
        {
            try
            {
                OpenEnterAdminCredentialsDialog();

                if (RemainingProtocolToBeProcessed.Contains("error_code"))
                {
                    isElevateToAdminModeInProgress = false;
                    await Task.Delay(300);
                    ServiceConfirmFailure?.Invoke();

                    JObject ErrObject = JObject.Parse(RemainingProtocolToBeProcessed.Substring(RemainingProtocolToBeProcessed.IndexOf(ProtocolDefinitions.CMD_CONTINUE) + ProtocolDefinitions.CMD_CONTINUE.Length));

                    //Client User Declined Elevation
                    if (ErrObject.ContainsKey("error_code") && ErrObject["error_code"].ToObject<int>() == ProtocolDefinitions.FWD_SERVICE_MODE_RESPONSE_CONTINUE_ERROR_CODE)
                    {
                        NotifyEnterAdminCredentialsResult?.Invoke(false);
                        EnterAdminCredentials?.UpdateElevationFailureErrorMessage(Application.Current.Resources["UserDeclinedElevateToAdminModeGuide"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        void HandleElevateToAdminModeViewerCredentialResponse(string RemainingProtocolToBeProcessed)
        {
            try
            {
                JObject Credential_Response = JObject.Parse(RemainingProtocolToBeProcessed);

                if (Credential_Response.ContainsKey("responseMessage"))
                {
                    string ResponseMessage = Credential_Response["responseMessage"].ToObject<string>();
                    
                    if (ResponseMessage.StartsWith(ProtocolDefinitions.FWD_RAS_VCRED_LOGON_SUCCESS))
                    {
                        isElevateToAdminModeInProgress = true;
                        LogonSuccess?.Invoke();

                        (Application.Current.MainWindow.DataContext as MainViewModel).CloseAllIrrelevantDialogs();

                        NotifyEnterAdminCredentialsResult?.Invoke(true);
                    }
                    else if (ResponseMessage.StartsWith(ProtocolDefinitions.FWD_RAS_VCRED_LOGON_FAILURE))
                    {
                        NotifyEnterAdminCredentialsResult?.Invoke(false);
                        EnterAdminCredentials?.UpdateElevationFailureErrorMessage(ResponseMessage.Substring(ProtocolDefinitions.FWD_RAS_VCRED_LOGON_SUCCESS.Length + 1));
                    }
                }
                else
                {
                    Logger.Instance?.Error("There is no responseMessage in representation of ElevateToAdminModeViewerCredentialResponse");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        async Task HandleServiceConfirm(string[] ProtocolTokens)
        {
            try
            {
                if (int.Parse(ProtocolTokens[2]) == 1)
                {
                    isElevateToAdminModeInProgress = true;
                    ServiceConfirmSuccess?.Invoke();
                }
                else
                {
                    isElevateToAdminModeInProgress = false;
                    string Message = string.Join(" ", ProtocolTokens.Skip(3));

                    try
                    {
                        JObject MsgObj = JObject.Parse(Message);
                        if (MsgObj.ContainsKey("error_msg"))
                        {
                            Message = MsgObj["error_msg"].ToObject<string>();
                        }
                    }
                    catch (JsonReaderException)
                    {
                        Logger.Instance?.Error("Invalid Json structure : " + Message);
                        Message = Application.Current.Resources["FailedToElevateToAdminModeMessage"].ToString();
                    }

                    if (Application.Current.Windows.OfType<ElevateToAdminModeErrorBox>().Any())
                    {
                        ElevateToAdminModeErrorBox ElevateToAdminModeErrorBoxWindow = Application.Current.Windows.OfType<ElevateToAdminModeErrorBox>().First();
                        ElevateToAdminModeErrorBoxWindow.Activate();
                        ElevateToAdminModeErrorBoxWindow.UpdateErrorMsg(Message);
                    }
                    else
                    {
                        ElevateToAdminModeErrorBox ElevateToAdminModeErrorBoxWindow = new ElevateToAdminModeErrorBox(Message) { Owner = Application.Current.MainWindow };
                        ElevateToAdminModeErrorBoxWindow.Show();
                    }

                    await Task.Delay(1000);
                    ServiceConfirmFailure?.Invoke();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public async void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                string[] ProtocolTokens = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (Protocol.StartsWith(ProtocolDefinitions.FWD_SERVICE_MODE_RESPONSE_RETRY_LATER))
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["Notify.ServiceModeResponseRetryLater"].ToString());
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SERVICE_MODE_RESPONSE_SUCCESS_CURRENT_ADMIN))
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Success, Application.Current.Resources["Notify.ServiceModeResponseSuccessCurrentAdmin"].ToString());
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SERVICE_MODE_RESPONSE_CONTINUE))
                {
                    DelegateThread.PerformAsUIThread(() => { HandleServiceModeReponseContinue(RemainingProtocolToBeProcessed); });
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_ALREADY_SERVICE_AGENT_RUNNING_IGNORING_SERVICEMODE_REQUEST))
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["Notify.ServiceModeResponseAlreadyRunningAsService"].ToString());
                    IsAssistRunningAsService = true;
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_RAS_VCRED))
                {
                    DelegateThread.PerformAsUIThread(() => { HandleElevateToAdminModeViewerCredentialResponse(RemainingProtocolToBeProcessed); });
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SERVICE_CONFIRM))
                {
                    DelegateThread.PerformAsUIThread(() => { HandleServiceConfirm(ProtocolTokens); });
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_AGENT_SERVICE_DETAILS))
                {
                    IsAssistRunningAsService = (ProtocolTokens[2] == "1");

                    await Task.Delay(300);
                    isElevateToAdminModeInProgress = false;
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
