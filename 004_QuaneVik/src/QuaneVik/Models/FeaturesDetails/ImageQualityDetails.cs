using System;
using System.Collections.Generic;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Resources;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    public class ImageQualityDetails : ViewModelBase, IProtocolConsumer
    {
        private readonly IProtocolHandler ProtocolHandler;
        private readonly AgentDetails.AgentDetails AgentDetails;
        private readonly Dictionary<string, Action> GetImageQualityAction;
        private bool _IsImageQualityAutoSupported;
        private bool _AllowImageQualityAutoChange;
        private bool _IsImageQuality100Active;
        private bool _IsImageQuality75Active;
        private bool _IsImageQuality50Active;
        private bool _IsImageQuality25Active;
        private bool _IsImageQualityAutoActive;

        public bool IsImageQualityAutoSupported
        {
            get => _IsImageQualityAutoSupported;
            set
            {
                if(_IsImageQualityAutoSupported != value)
                {
                    _IsImageQualityAutoSupported = value;
                    OnPropertyChanged(nameof(IsImageQualityAutoSupported));
                }
            }
        }

        public bool AllowImageQualityAutoChange
        {
            get => _AllowImageQualityAutoChange;
            set
            {
                if(_AllowImageQualityAutoChange != value)
                {
                    _AllowImageQualityAutoChange = value;
                    OnPropertyChanged(nameof(AllowImageQualityAutoChange));
                }
            }
        }

        public bool IsImageQuality100Active
        {
            get => _IsImageQuality100Active;
            set
            {
                if(_IsImageQuality100Active != value)
                {
                    _IsImageQuality100Active = value;
                    OnPropertyChanged(nameof(IsImageQuality100Active));
                }
            }
        }

        public bool IsImageQuality75Active
        {
            get => _IsImageQuality75Active;
            set
            {
                if(_IsImageQuality75Active != value)
                {
                    _IsImageQuality75Active = value;
                    OnPropertyChanged(nameof(IsImageQuality75Active));
                }
            }
        }

        public bool IsImageQuality50Active
        {
            get => _IsImageQuality50Active;
            set
            {
                if(_IsImageQuality50Active != value)
                {
                    _IsImageQuality50Active = value;
                    OnPropertyChanged(nameof(IsImageQuality50Active));
                }
            }
        }

        public bool IsImageQuality25Active
        {
            get => _IsImageQuality25Active;
            set
            {
                if(_IsImageQuality25Active != value)
                {
                    _IsImageQuality25Active = value;
                    OnPropertyChanged(nameof(IsImageQuality25Active));
                }
            }
        }

        public bool IsImageQualityAutoActive
        {
            get => _IsImageQualityAutoActive;
            set
            {
                if(_IsImageQualityAutoActive != value)
                {
                    _IsImageQualityAutoActive = value;
                    OnPropertyChanged(nameof(IsImageQualityAutoActive));
                }
            }
        }

        public ImageQualityDetails(AgentDetails.AgentDetails AgentDetails, IProtocolHandler ProtocolHandler)
        {
            try
            {
                GetImageQualityAction = new Dictionary<string, Action>
                {
                    { ProtocolDefinitions.IMG_QUALITY_AUTO, () => HandleImageQualityAuto() },
                    { ProtocolDefinitions.IMG_QUALITY_100, () => HandleImageQuality100() },
                    { ProtocolDefinitions.IMG_QUALITY_75, () => HandleImageQuality75() },
                    { ProtocolDefinitions.IMG_QUALITY_50, () => HandleImageQuality50() },
                    { ProtocolDefinitions.IMG_QUALITY_25, () => HandleImageQuality25() },
                };
                IsImageQualityAutoSupported = true;
                AllowImageQualityAutoChange = false;
                IsImageQuality100Active = false;
                IsImageQuality75Active = false;
                IsImageQuality50Active = false;
                IsImageQuality25Active = false;
                IsImageQualityAutoActive = false;
                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
                Logger.Instance?.Debug("Image quality details initialized successfully");
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                IsImageQualityAutoSupported = AgentDetails.IsWindowsAgent;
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
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_IMAGE_QUALITY_DETAILS, this);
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
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_IMAGE_QUALITY_DETAILS))
                {
                    string[] Params = RemainingProtocolToBeProcessed.Split(new char[] { ' ' });
                    if(GetImageQualityAction.TryGetValue(key: Params[0], out var ImageQualityAction) && ImageQualityAction != null)
                    {
                        ImageQualityAction();
                    }

                    if (Params.Length >= 2)
                    {
                        AllowImageQualityAutoChange = int.Parse(Params[1]) != 0;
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

        private void HandleImageQualityAuto()
        {
            try
            {
                IsImageQuality100Active = false;
                IsImageQuality75Active = false;
                IsImageQuality50Active = false;
                IsImageQuality25Active = false;
                IsImageQualityAutoActive = true;
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleImageQuality25()
        {
            try
            {
                IsImageQuality100Active = false;
                IsImageQuality75Active = false;
                IsImageQuality50Active = false;
                IsImageQuality25Active = true;
                IsImageQualityAutoActive = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleImageQuality50()
        {
            try
            {
                IsImageQuality100Active = false;
                IsImageQuality75Active = false;
                IsImageQuality50Active = true;
                IsImageQuality25Active = false;
                IsImageQualityAutoActive = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleImageQuality75()
        {
            try
            {
                IsImageQuality100Active = false;
                IsImageQuality75Active = true;
                IsImageQuality50Active = false;
                IsImageQuality25Active = false;
                IsImageQualityAutoActive = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleImageQuality100()
        {
            try
            {
                IsImageQuality100Active = true;
                IsImageQuality75Active = false;
                IsImageQuality50Active = false;
                IsImageQuality25Active = false;
                IsImageQualityAutoActive = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
