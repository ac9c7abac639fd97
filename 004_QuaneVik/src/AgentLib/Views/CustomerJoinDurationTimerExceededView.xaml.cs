using System.Windows.Controls;

namespace QuaneVik.Views
{
    /// <summary>
    /// The View part of the CustomerJoinDurationTimerExceededViewModel which apologises to the Agent that the join process took too long and thus the session ended before the customer could join
    /// </summary>
    public partial class CustomerJoinDurationTimerExceededView : UserControl
    {
        public CustomerJoinDurationTimerExceededView()
        {
            // Unlike the other views, a failure in InitializeComponent here is not caught and
            // reaches whoever creates the view.
            InitializeComponent();
        }
    }
}
