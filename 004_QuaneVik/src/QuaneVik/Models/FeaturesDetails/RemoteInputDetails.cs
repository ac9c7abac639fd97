using System;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.ServerProperties;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    public class RemoteInputDetails : ViewModelBase, IProtocolConsumer
    {
        private bool _CanIShowThisFeature;
        private bool _IsDisableRemoteInputActive;
        private LicenseManager LicenseManager { get; }
        private IProtocolHandler ProtocolHandler { get; }
        private ServerProperties.ServerProperties ServerProperties { get; }

        public bool CanIShowThisFeature
        {
            get => _CanIShowThisFeature;
            set
            {
                if(_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }

        public bool IsDisableRemoteInputActive
        {
            get => _IsDisableRemoteInputActive;
            set
            {
                if(_IsDisableRemoteInputActive != value)
                {
                    _IsDisableRemoteInputActive = value;
                    OnPropertyChanged(nameof(IsDisableRemoteInputActive));
                }
            }
        }

        public RemoteInputDetails(LicenseManager LicenseManager, IProtocolHandler ProtocolHandler, ServerProperties.ServerProperties ServerProperties)
        {
            try
            {
                IsDisableRemoteInputActive = false;
                this.LicenseManager = LicenseManager;
                LicenseManager.UpdateCanIShowThisFeature[FeaturesList.DisableInput] += LicenseManager_UpdateCanIShowDisableInput;
                this.ServerProperties = ServerProperties;
                this.ServerProperties.UpdatedServerProperties += ServerProperties_UpdatedServerProperties;
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
                Logger.Instance?.Debug("Remote input details initialized successfully");
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_BLOCK_INPUT, this);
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

                if (Protocol.StartsWith(ProtocolDefinitions.FWD_BLOCK_INPUT) && Params.Length >= 5)
                {
                    if (int.TryParse(Params[2], out var IsDisabled) == false) //status
                    {
                        return;
                    }

                    //Ignore if we already had this state
                    if (IsDisableRemoteInputActive == (IsDisabled == 1))
                    {
                        return;
                    }

                    IsDisableRemoteInputActive = IsDisabled == 1;
                    if (IsDisableRemoteInputActive)
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Success, Application.Current.Resources["Notify.BlockSuccess"].ToString(), String.Empty);
                    }
                    else if (Protocol.Contains(ProtocolDefinitions.FWD_UNBLOCK_DUE_TO_CAD) == false)
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Success, Application.Current.Resources["Notify.UnblockSuccess"].ToString(), String.Empty);
                    }

                    int.TryParse(Params[3], out var IsEnabled);
                    if(IsEnabled != 1 && Params[4].Equals(ProtocolDefinitions.CMD_ERROR_NOT_SUPPORTED))
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["Notify.BlockInputNotSupported"].ToString(), String.Empty);
                    }

                    if (Protocol.Contains(ProtocolDefinitions.FWD_UNBLOCK_DUE_TO_CAD))
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["Notify.UnblockedDueToCAD"].ToString(), String.Empty);
                    }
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

        private void LicenseManager_UpdateCanIShowDisableInput(bool CanIShowThisFeature)
        {
            try
            {
                this.CanIShowThisFeature = CanIShowThisFeature;
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ServerProperties_UpdatedServerProperties()
        {
            try
            {
                IsDisableRemoteInputActive = ServerProperties.IsRemoteKeyboardLocked;
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
