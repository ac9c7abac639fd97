using System;
using System.Threading.Tasks;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.Stores;
using QuaneVik.ViewModels;

namespace QuaneVik.Services.Navigation
{
    /// <summary>
    /// Shows a screen: builds its view model (on the UI thread) and makes it the NavigationStore's current view model.
    /// The streamer screen is built once and reused, since it hosts the rendering engine's window.
    /// </summary>
    public class NavigationService<TViewModel> where TViewModel : ViewModelBase
    {
        private readonly NavigationStore NavigationStore;
        private readonly Func<TViewModel> CreateViewModel;
        private TViewModel ReusedViewModel;

        public NavigationService(NavigationStore NavigationStore, Func<TViewModel> CreateViewModel)
        {
            this.NavigationStore = NavigationStore;
            this.CreateViewModel = CreateViewModel;
        }

        public Task Navigate()
        {
            try
            {
                if (Application.Current?.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(NavigateOnUIThread);
                }
                else
                {
                    NavigateOnUIThread();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return Task.CompletedTask;
        }

        private void NavigateOnUIThread()
        {
            TViewModel ViewModel = ReusedViewModel ?? CreateViewModel();
            if (ViewModel is StreamerViewModel)
            {
                ReusedViewModel = ViewModel;
            }
            NavigationStore.NavigateTo(ViewModel);
        }
    }
}
