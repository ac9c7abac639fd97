/*
 * Exposes a bindable flag that says whether the invite technician feature may be shown. The
 * license manager drives the flag: the constructor subscribes to that feature's license update,
 * and each update sets the flag. The flag raises PropertyChanged only when its value actually
 * changes.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Indicates the status & capability of Invite Technician feature.
    /// </summary>
    public class InviteTechnicianDetails : ViewModelBase
    {

        private bool _CanIShowThisFeature;

        /// <summary>
        /// To mark availability of InviteTechnician feature in UI.
        /// </summary>
        public bool CanIShowThisFeature
        {
            get => _CanIShowThisFeature;
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }


        private LicenseManager LicenseManager { get; }

        public InviteTechnicianDetails(LicenseManager LicenseManager)
        {
            try
            {
                this.LicenseManager = LicenseManager;
                // A null license manager throws here, and the catch sends it to the crash handler.
                // The flag then stays false, and no license updates will reach it.
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.InviteTechnician] +=
                    LicenseManager_UpdateCanIShowInviteTechnician;
                Logger.Instance?.Debug($"Invite Technician Details initialized successfully");
            }
            catch (System.Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        private void LicenseManager_UpdateCanIShowInviteTechnician(bool CanIShowThisFeature)
        {
            try
            {
                this.CanIShowThisFeature = CanIShowThisFeature;
            }
            catch (System.Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }
    }
}
