/*
 * Decides whether sending Ctrl+Alt+Del is offered by combining the license result for
 * CtrlAltDelSupport with the agent platform. Two events feed it. The license callback stores the
 * license flag and recomputes visibility, and the agent-details handler recomputes it from the
 * stored flag. Either arrival order therefore ends with the same value: licensed and not a Mac
 * agent.
 */
using CSharpUtils.Logger;
using CSharpUtils.CrashHandlerUtil;
using System;
using QuaneVik.ViewModels;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.PermissionsManager;

namespace QuaneVik.Models.FeatureDetails
{
    public class SendCADDetails : ViewModelBase
    {
        private readonly LicenseManager LicenseManager;
        private readonly AgentDetails.AgentDetails AgentDetails;
        private bool _CanIShowThisFeature = false;

        /// <summary>
        /// Indicating whether this feature can be shown in this session
        /// </summary>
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

        /// <summary>
        /// Last value reported by the license manager; false until the first callback, so an agent
        /// update arriving first hides the feature.
        /// </summary>
        private bool IsFeatureSupportedInLicense { get; set; } = false;

        public SendCADDetails(LicenseManager LicenseManager, AgentDetails.AgentDetails AgentDetails)
        {
            try
            {
                this.LicenseManager = LicenseManager;
                LicenseManager.UpdateCanIShowThisFeature[FeaturesList.CtrlAltDelSupport] += LicenseManager_UpdateCanIShowSendCtrlAltDelete;
                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;
                Logger.Instance?.Debug("Send Crlt+Alt+Del details initialized successfully");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Agent details has updated with platform type update
        /// </summary>
        private void AgentDetails_AgentDetailsUpdated()
        {
            try
            {
                // A Mac agent hides the feature whatever the license says; on any other platform
                // the stored license flag decides.
                if (AgentDetails.IsMacAgent)
                {
                    CanIShowThisFeature = false;
                }
                else
                {
                    CanIShowThisFeature = IsFeatureSupportedInLicense;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        #region License Manager Callbacks
        /// <summary>
        /// Update callback for Ctrl+Alt+Del feature.
        /// </summary>
        private void LicenseManager_UpdateCanIShowSendCtrlAltDelete(bool CanIShowThisFeature)
        {
            try
            {
                this.IsFeatureSupportedInLicense = CanIShowThisFeature;
                // Examples: license true with a Windows agent gives true, license true with a Mac
                // agent gives false, and license false gives false on any platform.
                this.CanIShowThisFeature = IsFeatureSupportedInLicense && !AgentDetails.IsMacAgent;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
    }
}
