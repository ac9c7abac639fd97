/*
 * Empty view model with no state or commands of its own.
 */
namespace QuaneVik.ViewModels
{
    public class WaitingForConfirmationViewModel : ViewModelBase
    {
        public WaitingForConfirmationViewModel()
        {
        }
    }
}
