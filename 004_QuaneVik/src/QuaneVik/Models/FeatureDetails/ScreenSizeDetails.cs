/*
 * Holds two view-bound flags for how the remote screen is scaled, fit to screen or actual size.
 * Each flag raises a property change only when its value actually changes.
 */
using CSharpUtils.Logger;
using System;
using QuaneVik.ViewModels;
using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.Models.FeatureDetails
{
    public class ScreenSizeDetails : ViewModelBase
    {
        private bool _IsFitToScreenActive = false;
        private bool _IsActualSizeActive = false;

        public bool IsFitToScreenActive 
        { 
            get
            {
                return _IsFitToScreenActive;
            }
            set
            {
                // Comparing before assigning prevents repeated notifications when a view writes
                // back the same value.
                if (_IsFitToScreenActive != value)
                {
                    _IsFitToScreenActive = value;
                    OnPropertyChanged(nameof(IsFitToScreenActive));
                }
            }
        }

        public bool IsActualSizeActive
        {
            get
            {
                return _IsActualSizeActive;
            }
            set
            {
                if (_IsActualSizeActive != value)
                {
                    _IsActualSizeActive = value;
                    OnPropertyChanged(nameof(IsActualSizeActive));
                }
            }
        }

        public ScreenSizeDetails()
        {
            try
            {
                // Starts in fit-to-screen mode. The setters do not clear each other, so switching
                // modes takes setting both flags.
                IsFitToScreenActive = true;
                IsActualSizeActive = false;
                Logger.Instance?.Debug("Screen size details initialized successfully");
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
    }
}
