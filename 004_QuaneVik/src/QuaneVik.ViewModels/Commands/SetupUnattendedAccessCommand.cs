using CSharpUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Dialogs;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Notifications;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace QuaneVik.ViewModels.Commands
{
    public class SetupUnattendedAccessCommand : CommandBase
    {
        private RemoteControlDetails RemoteControlDetails { get; }
        private LicenseManager LicenseManager { get; }
        private HttpClientService HttpClientService { get; }
        private ElevateToAdminModeDetails ElevateToAdminModeDetails { get; }
        private AgentDetails AgentDetails { get; }
        private CommandBase UserConfirmedYes { get; }
        private AreYouSure AreYouSure { get; set; }

        public SetupUnattendedAccessCommand(RemoteControlDetails RemoteControlDetails, LicenseManager LicenseManager, HttpClientService HttpClientService, ElevateToAdminModeDetails ElevateToAdminModeDetails, AgentDetails AgentDetails)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.HttpClientService = HttpClientService;
                this.LicenseManager = LicenseManager;
                this.ElevateToAdminModeDetails = ElevateToAdminModeDetails;
                this.AgentDetails = AgentDetails;
                UserConfirmedYes = new UserConfirmedYesCommand();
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

                if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.Deployment))
                {
                    if (RemoteControlDetails.CheckIfControlAvailable(true))
                    {
                        TrackFeatureEvent("");
                        Logger.Instance?.Info("Setup unattended access clicked");
                        if (ElevateToAdminModeDetails.IsAssistRunningAsService != false)
                        {
                            // If service mode is on, handle the click as usual
                            HandleAreYouSureDialog();
                        }
                        else
                        {
                            string Message = string.Format(Application.Current.Resources["Notify.ElevateToAdminModeRequired"].ToString(), LicenseManager.GetFeatureName(FeaturesList.Deployment), LicenseManager.GetEditionName());
                            (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Failure, Message, HyperlinkID.ElevateToAdminMode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleAreYouSureDialog()
        {
            try
            {
                AreYouSure FoundAreYouSureDialog = FindExistingAreYouSureDialog(AreYouSureDialogType.SetupUnattendedAccess);

                if (FoundAreYouSureDialog != null)
                {
                    AreYouSure = FoundAreYouSureDialog;
                    AreYouSure.Activate();
                }
                else
                {
                    CreateAndShowNewAreYouSureDialog();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /* Search for and return an already opened AreYouSure dialog window */
        private AreYouSure FindExistingAreYouSureDialog(AreYouSureDialogType AreYouSureDialogType)
        {
            try
            {
                return Application.Current.Windows.OfType<AreYouSure>().FirstOrDefault(Dialog => Dialog.AreYouSureDialogType == AreYouSureDialogType);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

            return null;
        }

        private void CreateAndShowNewAreYouSureDialog()
        {
            try
            {
                AreYouSure = new AreYouSure(AreYouSureDialogType.SetupUnattendedAccess, UserConfirmedYes)
                {
                    Owner = Application.Current.MainWindow
                };

                AreYouSure.Show();
                AreYouSure.AreYouSureUserConfirmedYes += AreYouSure_AreYouSureUserConfirmedYes;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void AreYouSure_AreYouSureUserConfirmedYes(object sender, AreYouSureDialogType AreYouSureDialogType)
        {
            try
            {
                if (AreYouSureDialogType == AreYouSureDialogType.SetupUnattendedAccess)
                {
                    AreYouSure.AreYouSureUserConfirmedYes -= AreYouSure_AreYouSureUserConfirmedYes;
                    if (ElevateToAdminModeDetails.IsAssistRunningAsService)
                    {
                        //Directly Send the post request at this point once the user confirms
                        NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["SetupUnattendedAccessWaiting"].ToString());
                        System.Threading.Thread SetupUnattendedAccessThread = new System.Threading.Thread(new System.Threading.ThreadStart(SendSetupUnattendedAccessRequest));
                        SetupUnattendedAccessThread.Start();
                    }
                    else
                    {
                        string Message = string.Format(Application.Current.Resources["Notify.ElevateToAdminModeRequired"].ToString(), LicenseManager.GetFeatureName(FeaturesList.Deployment), LicenseManager.GetEditionName());
                        (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Failure, Message, HyperlinkID.ElevateToAdminMode);
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void SendSetupUnattendedAccessRequest()
        {
            try
            {
                await Task.Delay(0);

                var jo = new JObject();

                if (AgentDetails.AgentOS == "linux" || AgentDetails.AgentOS == "linux-arm")
                {
                    if (AgentDetails.AgentOSArchitecture == "64")
                    {
                        jo.Add("agent_arch", "64bit");
                    }
                    else if (AgentDetails.AgentOSArchitecture == "32")
                    {
                        jo.Add("agent_arch", "32bit");
                    }
                    else
                    {
                        jo.Add("agent_arch", AgentDetails.AgentOSArchitecture);
                    }
                    jo.Add("isDebian", AgentDetails.IsDebian.ToString());
                    jo.Add("agent_os", "linux");
                }
                else
                {
                    jo.Add("agent_os", AgentDetails.AgentOS);
                }

                var jsonstring = JsonConvert.SerializeObject(jo, Newtonsoft.Json.Formatting.None);
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.SetupURS, null, jsonstring, ContentType.Json, HttpMethodType.Post, out int responseCode, out string responseData);
                if (responseCode != 200)
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["SetupUnattendedAccessFailed"].ToString());
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
