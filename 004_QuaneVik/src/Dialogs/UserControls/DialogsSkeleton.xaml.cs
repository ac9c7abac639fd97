/*
 * Code-behind for the shared dialog skeleton, whose only logic loads its XAML and reports any
 * exception from that to the crash handler instead of throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CSharpUtils.CrashHandlerUtil;
using ViewerControlLibrary;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for DialogsSkeleton.xaml
    /// </summary>
    public partial class DialogsSkeleton : UserControl
    {
        public DialogsSkeleton()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exc)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exc, true);
            }
        }
    }
}
