using CSharpUtils.CrashHandlerUtil;
using System;
using System.Linq;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    public class ExecuteScriptDetails : ViewModelBase
    {
        readonly AgentDetails.AgentDetails AgentDetails;

        private bool _CanIShowThisFeature;
        public bool CanIShowThisFeature
        {
            get { return _CanIShowThisFeature; }
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }

        private string _ExecuteScriptInfoTooltip;
        public string ExecuteScriptInfoTooltip
        {
            get { return _ExecuteScriptInfoTooltip; }
            set
            {
                if (_ExecuteScriptInfoTooltip != value)
                {
                    _ExecuteScriptInfoTooltip = value;
                    OnPropertyChanged(nameof(ExecuteScriptInfoTooltip));
                }
            }
        }

        readonly LicenseManager LicenseManager;

        public ExecuteScriptDetails(AgentDetails.AgentDetails AgentDetails, LicenseManager LicenseManager)
        {
            try
            {
                CanIShowThisFeature = false;
                ExecuteScriptInfoTooltip = string.Empty;

                this.AgentDetails = AgentDetails;
                this.LicenseManager = LicenseManager;

                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.ExecuteScript] += LicenseManager_UpdateCanIShowRemoteScript;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                string SupportedScriptsCommaSeperatedString = "Powershell (.ps1), Visual Basic (.vbs), Bash (.sh), Batch (.bat)";

                if (AgentDetails.SupportedScripts.Count > 0)
                {
                    SupportedScriptsCommaSeperatedString = string.Join(", ", AgentDetails.SupportedScripts.Select(kvp => kvp.Key + " (" + kvp.Value + ")"));
                }

                ExecuteScriptInfoTooltip = string.Format(System.Windows.Application.Current.Resources["ExecuteScript.InfoTooltip"].ToString(), SupportedScriptsCommaSeperatedString);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void LicenseManager_UpdateCanIShowRemoteScript(bool CanIShowThisFeature)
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
    }
}
