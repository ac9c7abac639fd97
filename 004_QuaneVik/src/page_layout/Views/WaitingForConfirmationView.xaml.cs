/*
 * Code-behind that only loads the view's XAML content. Any exception from InitializeComponent goes
 * to the crash handler instead of leaving the constructor.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Windows.Controls;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for WaitingForConfirmationView.xaml
    /// </summary>
    public partial class WaitingForConfirmationView : UserControl
    {
        public WaitingForConfirmationView()
        {
            try
            {
                InitializeComponent();
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
