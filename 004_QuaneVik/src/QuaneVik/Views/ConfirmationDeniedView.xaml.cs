/*
 * Code-behind for a view whose markup is loaded by InitializeComponent; a failure during loading
 * goes to the crash handler instead of escaping the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CSharpUtils.CrashHandlerUtil;
using ViewerControlLibrary;

namespace QuaneVik.Views
{
    /// <summary>
    /// Interaction logic for ConfirmationDeniedView.xaml
    /// </summary>
    public partial class ConfirmationDeniedView : UserControl
    {
        public ConfirmationDeniedView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex, true);
            }
        }
    }
}
