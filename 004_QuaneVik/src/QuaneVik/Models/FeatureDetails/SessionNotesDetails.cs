/*
 * Exposes whether session notes should appear in the ribbon UI. The constructor subscribes to the
 * SessionNotes entry of the license manager's update table. Each callback copies the license
 * result into CanIShowThisFeature, which notifies bound views only on a real change.
 */
using CSharpUtils.Logger;
using System;
using QuaneVik.ViewModels;
using QuaneVik.Models.PermissionsManager;
using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.Models.FeatureDetails
{
    public class SessionNotesDetails : ViewModelBase
    {
        private LicenseManager LicenseManager { get; set; }
        private bool _CanIShowThisFeature = false;

        /// <summary>
        /// Represents whether to show this feature in the Ribbon UI or not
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

        public SessionNotesDetails(LicenseManager LicenseManager)
        {
            try
            {
                this.LicenseManager = LicenseManager;
                // Subscribes through the parameter, the same object stored in the property just
                // above. The feature stays hidden until the first callback, since the backing
                // field starts false.
                LicenseManager.UpdateCanIShowThisFeature[FeaturesList.SessionNotes] += LicenseManager_UpdateCanIShowSessionNotes;
                Logger.Instance?.Debug("Session Notes Details initialized successfully");
            }
            catch(Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void LicenseManager_UpdateCanIShowSessionNotes(bool CanIShowThisFeature)
        {
            try
            {
                // No platform or server condition applies, so the license result alone decides
                // visibility.
                this.CanIShowThisFeature = CanIShowThisFeature;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
