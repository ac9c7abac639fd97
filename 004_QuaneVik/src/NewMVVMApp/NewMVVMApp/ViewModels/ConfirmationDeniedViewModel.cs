/*
 * View model with no members beyond what ViewModelBase supplies.
 */
namespace QuaneVik.ViewModels
{
    public class ConfirmationDeniedViewModel : ViewModelBase
    {
        public ConfirmationDeniedViewModel()
        {
        }
    }
}
