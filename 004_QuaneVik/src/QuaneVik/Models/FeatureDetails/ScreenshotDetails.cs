/*
 * Exposes whether the screenshot feature should appear in the UI, driven only by the license
 * manager. The constructor subscribes to the TakeScreenShot entry of its update table. Each
 * callback copies the license result straight into CanIShowThisFeature, which notifies bound views
 * on a change.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using QuaneVik.ViewModels;
using QuaneVik.Models.PermissionsManager;

namespace QuaneVik.Models.FeatureDetails
{
    public class ScreenshotDetails : ViewModelBase
    {
        private bool _CanIShowThisFeature = false;
        private LicenseManager LicenseManager { get; set; }

        /// <summary>
        /// Represents whether to show this feature in the UI or not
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

        public ScreenshotDetails(LicenseManager LicenseManager)
        {
            try
            {
                this.LicenseManager = LicenseManager;
                // The backing field starts false, so the feature stays hidden until the first
                // license callback arrives.
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.TakeScreenShot] += LicenseManager_UpdateCanIShowScreenshot;
                Logger.Instance?.Debug("Screenshot Details initialized successfully");
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void LicenseManager_UpdateCanIShowScreenshot(bool CanIShowThisFeature)
        {
            try
            {
                // No platform or server check applies here, unlike the remote print and
                // Ctrl+Alt+Del classes, so the license result alone decides visibility.
                this.CanIShowThisFeature = CanIShowThisFeature;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
