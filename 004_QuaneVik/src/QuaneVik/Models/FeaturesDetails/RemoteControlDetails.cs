using System;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System.Windows;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Resources;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels;
using QuaneVik.ViewModels.Commands;
using QuaneVik.Models.SessionDetails;
using System.Windows.Controls;
using QuaneVik.Dialogs;
using System.Linq;
using QuaneVik.Services.Notifications;

namespace QuaneVik.Models.FeatureDetails
{
    public class RemoteControlDetails : ViewModelBase, IProtocolConsumer
    {
        private SessionDetails.SessionDetails SessionDetails { get; }
        private IProtocolHandler ProtocolHandler { get; }
        private bool _IsControlAvailable;
        private CommandBase RequestControlCommand { get; set; }

        public bool IsControlAvailable
        {
            get => _IsControlAvailable;
            set
            {
                if (_IsControlAvailable != value)
                {
                    _IsControlAvailable = value;
                    OnPropertyChanged(nameof(IsControlAvailable));
                }
            }
        }

        public bool IsApplicationControlAvailable { get; private set; }

        public RemoteControlDetails(SessionDetails.SessionDetails SessionDetails, IProtocolHandler ProtocolHandler,LicenseManager LicenseManager)
        {
            try
            {
                IsControlAvailable = false;
                IsApplicationControlAvailable = true;
                this.SessionDetails = SessionDetails;
                this.ProtocolHandler = ProtocolHandler;
                LicenseManager.UpdateIsViewOnlyAccess += LicenseManager_UpdateIsViewOnlyAccess;
                RegisterHandlers();
                Logger.Instance?.Debug("Remote Control Details initialized successfully");
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public void UpdateRequestControlCommand(CommandBase RequestControlCommand)
        {
            try
            {
                this.RequestControlCommand = RequestControlCommand;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void LicenseManager_UpdateIsViewOnlyAccess(bool IsViewOnlyAccess)
        {
            try
            {
                IsControlAvailable = !IsViewOnlyAccess;
            }
            catch(Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
            }
        }

        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_CTRL, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_WINDOW_FOCUS, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                string[] Params = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (Protocol.StartsWith(ProtocolDefinitions.CMD_CTRL) && Params.Length == 3 && Params[1].Equals(SessionDetails.ClientID))
                {
                    if (Params[2].Equals(ProtocolDefinitions.CMD_ACCEPT))
                    {
                        IsControlAvailable = true;
                        Logger.Instance?.Info("Control given");
                    }
                    else if (Params[2].Equals(ProtocolDefinitions.CMD_REJECT) ||
                            Params[2].Equals(ProtocolDefinitions.CMD_REVOKE))
                    {
                        IsControlAvailable = false;
                        Logger.Instance?.Info("Control revoked");
                    }
                }
                else if(Protocol.Equals(ProtocolDefinitions.FWD_REGAIN_FOCUS))
                {
                    IsApplicationControlAvailable = true;
                    NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["AppSharingRegainedFocus"].ToString(), String.Empty);
                }
                else if (Protocol.Equals(ProtocolDefinitions.FWD_LOST_FOCUS))
                {
                    IsApplicationControlAvailable = false;
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["AppSharingLostFocus"].ToString(), String.Empty);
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

        private void ShowControlRestrictionDialog()
        {
            try
            {
                bool alreadyOpen = Application.Current.Windows.OfType<ControlRestriction>().Any();
                if (alreadyOpen)
                {
                    Application.Current.Windows.OfType<ControlRestriction>().First().Activate();
                    return;
                }

                new ControlRestriction(RequestControlCommand) { Owner = Application.Current.MainWindow }.Show();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public bool CheckIfControlAvailable(bool showControlRestrictionDialog)
        {
            try
            {
                if (showControlRestrictionDialog && !IsControlAvailable)
                {
                    DelegateThread.PerformAsUIThread(() => {
                        ShowControlRestrictionDialog();
                    });
                }

                return IsControllable();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return false;
            }
        }

        private bool IsControllable()
        {
            return IsControlAvailable && IsApplicationControlAvailable;
        }
    }
}
