/*
 * View model that declares nothing beyond ViewModelBase.
 */
namespace QuaneVik.ViewModels
{
    public class CustomerJoinDurationTimerExceededViewModel: ViewModelBase
    {
        public CustomerJoinDurationTimerExceededViewModel()
        {
        }
    }
}
