/*
 * Holds the view model currently on display and raises CurrentViewModelChanged after every
 * replacement, so listeners can read CurrentViewModel and refresh.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using QuaneVik.ViewModels;

namespace QuaneVik.Stores
{
    public class NavigationStore
    {
        private ViewModelBase _currentViewModel;

        ///<summary>
        ///Current view to be displayed on the Main Windows
        ///</summary>
        public ViewModelBase CurrentViewModel
        {
            get 
            { 
                return _currentViewModel;
            }
            set
            {
                _currentViewModel = value;
                // Raised on every assignment, even when the same instance is set again.
                CurrentViewModelChanged?.Invoke();
            }
        }
        public event Action CurrentViewModelChanged;
        /// <summary>
        /// Goes through the property setter, so subscribers run inside this try, and anything they
        /// throw reaches the crash handler instead of the caller.
        /// </summary>
        internal void NavigateTo(ViewModelBase ViewModel)
        {
            try
            {
                CurrentViewModel = ViewModel;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
