/*
 * Holds UI state flags shared across views. Only FullScreenModeActive raises PropertyChanged, so
 * only that flag updates bindings. The focus flags and InSessionInitializationView are plain
 * properties. The constructor starts every flag false except InSessionInitializationView, which
 * starts true.
 */
using CSharpUtils.Logger;
using System;
using QuaneVik.ViewModels;

namespace QuaneVik.Models
{
    public class QuaneVikStates : ViewModelBase
    {
        private bool _FullScreenModeActive;
        public bool FullScreenModeActive
        {
            get { return _FullScreenModeActive; }
            set
            {
                if (_FullScreenModeActive != value)
                {
                    _FullScreenModeActive = value;
                    OnPropertyChanged("FullScreenModeActive");
                }
            }
        }

        /// <summary>
        /// Plain properties: changing them notifies no binding.
        /// </summary>
        public bool IsSearchBoxFocused { get; set; }
        public bool IsChatBoxFocused { get; set; }

        /// <summary>
        /// True while the session is being set up (loading splash, customer invite): notifications move the user to the streamer.
        /// </summary>
        public bool InSessionInitializationView { get; set; }

        public QuaneVikStates()
        {
            try
            {
                FullScreenModeActive = false;
                IsSearchBoxFocused = false;
                IsChatBoxFocused = false;
                InSessionInitializationView = true;
                Logger.Instance?.Debug("QuaneVikStates initialized successfully");
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
            }
        }
    }
}
