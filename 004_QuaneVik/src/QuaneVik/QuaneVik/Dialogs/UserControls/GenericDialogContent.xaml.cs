/*
 * Body for a configurable dialog whose XAML binds to the DialogConfiguration set as its
 * DataContext. On load, each button command that is a UserConfirmedYesCommand is kept and its
 * UserConfirmedYes event is hooked. When that event fires, the control raises CloseDialog for its
 * host. Unload removes those hooks.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Windows;
using System.Windows.Controls;
using QuaneVik.Services.Dialogs;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for GenericDialogContent.xaml
    /// </summary>
    public partial class GenericDialogContent : UserControl
    {
        /// <summary>
        /// Raised after the user confirms. This control never closes anything itself, so the owner
        /// must subscribe to this event to close the dialog.
        /// </summary>
        public event Action CloseDialog;
        /// <summary>
        /// Set only when the configured command is a UserConfirmedYesCommand. Otherwise it stays
        /// null, and Unloaded skips it.
        /// </summary>
        public CommandBase RightButtonCommand { get; private set; }
        public CommandBase LeftButtonCommand { get; private set; }

        public GenericDialogContent(DialogConfiguration Configuration)
        {
            try
            {
                this.InitializeComponent();
                this.DataContext = Configuration;
                this.Loaded += this.GenericDialogContent_Loaded;
                this.Unloaded += this.GenericDialogContent_Unloaded;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void GenericDialogContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Loaded -= this.GenericDialogContent_Loaded;
                // The pattern check means that if DataContext is not a DialogConfiguration at load
                // time, no button events are hooked.
                if (this.DataContext is DialogConfiguration Configuration)
                {
                    if (Configuration.RightButtonCommand is UserConfirmedYesCommand RightYesCommand)
                    {
                        this.RightButtonCommand = RightYesCommand;
                        RightYesCommand.UserConfirmedYes += this.GenericDialogContent_UserConfirmedYes;
                    }
                    if (Configuration.LeftButtonCommand is UserConfirmedYesCommand LeftYesCommand)
                    {
                        this.LeftButtonCommand = LeftYesCommand;
                        LeftYesCommand.UserConfirmedYes += this.GenericDialogContent_UserConfirmedYes;
                    }
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void GenericDialogContent_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Unloaded -= this.GenericDialogContent_Unloaded;
                // Unhooks using the stored properties rather than DataContext, so the handlers are
                // removed from the same objects they were added to, even if DataContext changed
                // later.
                if (this.RightButtonCommand is UserConfirmedYesCommand RightYesCommand)
                {
                    RightYesCommand.UserConfirmedYes -= this.GenericDialogContent_UserConfirmedYes;
                }
                if (this.LeftButtonCommand is UserConfirmedYesCommand LeftYesCommand)
                {
                    LeftYesCommand.UserConfirmedYes -= this.GenericDialogContent_UserConfirmedYes;
                }
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// The same handler serves both buttons. With no subscriber to CloseDialog, nothing
        /// happens.
        /// </summary>
        private void GenericDialogContent_UserConfirmedYes()
        {
            try
            {
                this.CloseDialog?.Invoke();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        private void HyperLink_OnClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
