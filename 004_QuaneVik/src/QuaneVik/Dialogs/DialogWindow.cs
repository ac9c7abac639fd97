using System;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.Dialogs.DialogConstraints;
using QuaneVik.Dialogs.UserControls;

namespace QuaneVik.Dialogs
{
    /// <summary>
    /// Base of the app's dialog windows: a borderless window showing its content in the DialogsSkeleton
    /// (title bar, close button), moved by its title bar and kept inside its owner by WindowLocationConstraint.
    /// </summary>
    public class DialogWindow : Window
    {
        /// <summary>The close button only hides the dialog, so that the caller can show it again as it was.</summary>
        protected bool HideOnClose { get; set; }

        protected void SetDialogContent(string DialogTitle, UIElement DialogContent)
        {
            try
            {
                DialogsSkeleton DialogsSkeleton = new DialogsSkeleton();
                DialogsSkeleton.DialogTitle.Text = DialogTitle;
                DialogsSkeleton.DialogContent.Content = DialogContent;
                DialogsSkeleton.CloseDialog.Click += (sender, e) => { if (HideOnClose) Hide(); else Close(); };
                DialogsSkeleton.Titlebar.MouseLeftButtonDown += (sender, e) => DragMove();

                Title = DialogTitle;
                Content = DialogsSkeleton;
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                SizeToContent = SizeToContent.WidthAndHeight;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ShowInTaskbar = false;
                WindowLocationConstraint.SetConstrainLocation(this, true);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>Centers the dialog on its owner.</summary>
        public void PositionDialog()
        {
            try
            {
                if (Owner is null)
                {
                    return;
                }
                Left = Owner.Left + (Owner.ActualWidth - ActualWidth) / 2;
                Top = Owner.Top + (Owner.ActualHeight - ActualHeight) / 2;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
