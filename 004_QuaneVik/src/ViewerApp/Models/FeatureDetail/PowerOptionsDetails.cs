/*
 * Works out whether power options are shown and whether the Windows-only power options apply, from
 * two independent event sources. A license event sets CanIShowThisFeature and the license flag, an
 * agent-details event sets the Windows-agent flag, and each one recomputes IsWindowsFeature as
 * both flags together. Because IsWindowsAgent starts true, a license grant that arrives before
 * agent details turns IsWindowsFeature on until the agent is reported as non-Windows.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    public class PowerOptionDetails : ViewModelBase
    {
        private readonly LicenseManager LicenseManager;
        private readonly AgentDetails.AgentDetails AgentDetails;

        private bool _CanIShowThisFeature;
        public bool CanIShowThisFeature
        {
            get { return _CanIShowThisFeature; }
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged("CanIShowThisFeature");
                }
            }
        }

        /// <summary>
        /// Assumed true until agent details say otherwise. This is what lets the license event
        /// alone switch the Windows feature on.
        /// </summary>
        private bool IsWindowsAgent { get; set; }
        private bool _IsWindowsFeature;
        public bool IsWindowsFeature
        {
            get { return _IsWindowsFeature; }
            set
            {
                if (_IsWindowsFeature != value)
                {
                    _IsWindowsFeature = value;
                    OnPropertyChanged("IsWindowsFeature");
                }
            }
        }

        /// <summary>
        /// False until the license event arrives, so IsWindowsFeature stays false before then
        /// whatever the agent type.
        /// </summary>
        private bool IsFeatureSupportedInLicense { get; set; }

        public PowerOptionDetails(LicenseManager LicenseManager, AgentDetails.AgentDetails AgentDetails)
        {
            try
            {

                IsWindowsAgent = true;
                IsWindowsFeature = false;

                this.LicenseManager = LicenseManager;
                // Subscribes to the entry for power options only in the license manager's
                // per-feature event table.
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.PowerOptions] += LicenseManager_UpdateCanIShowPowerOptions;

                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;

                Logger.Instance?.Debug("Power Option details initialized successfully");
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                // Copies the agent type and re-evaluates straight away, so the result does not
                // wait for the next license event.
                IsWindowsAgent = AgentDetails.IsWindowsAgent;
                UpdateWindowsPowerOptions();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        private void LicenseManager_UpdateCanIShowPowerOptions(bool CanIShowThisFeature)
        {
            try
            {
                IsFeatureSupportedInLicense = CanIShowThisFeature;
                // CanIShowThisFeature follows the license alone. The Windows check affects only
                // IsWindowsFeature.
                this.CanIShowThisFeature = IsFeatureSupportedInLicense;

                UpdateWindowsPowerOptions();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        private void UpdateWindowsPowerOptions()
        {
            try
            {
                // Both flags must be true. For example, a licensed feature on a non-Windows agent
                // gives false.
                if (IsFeatureSupportedInLicense && IsWindowsAgent)
                {
                    IsWindowsFeature = true;
                }
                else
                {
                    IsWindowsFeature = false;
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
}
