/*
 * Empty view model for the loading splash screen; it adds nothing to ViewModelBase.
 */
namespace QuaneVik.ViewModels
{
    public class LoadingSplashViewModel : ViewModelBase
    {
    }
}
