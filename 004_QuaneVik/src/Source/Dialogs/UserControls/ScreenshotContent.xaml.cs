/*
 * Shows a captured bitmap alongside copy-to-clipboard and save-as commands, and asks its host to
 * close once either command succeeds. While the control is loaded, it subscribes to CopySuccess
 * and SaveSuccess on the concrete command types. The first success removes both subscriptions and
 * raises CloseDialog, and Unloaded removes them as well. The casts require the commands to be a
 * CopyImageToClipboardCommand and a ScreenShotSaveAsCommand. With any other CommandBase, the cast
 * yields null and the resulting exception goes to the crash handler.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Windows;
using System.Windows.Controls;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs.UserControls
{
    public partial class ScreenshotContent : UserControl
    {
        public System.Drawing.Bitmap Image { get; set; }
        public CommandBase CopyImageToClipboard { get; set; }
        public CommandBase ScreenShotSaveAs { get; set; }

        /// <summary>
        /// Raised after a successful copy or save, which lets the host close the dialog.
        /// </summary>
        public event Action CloseDialog;

        public ScreenshotContent(System.Drawing.Bitmap Image, CommandBase CopyImageToClipboard, CommandBase ScreenShotSaveAs)
        {
            try
            {
                Logger.Instance?.Debug("Initializing Screenshot dialog");
                InitializeComponent();
                this.Image = Image;
                this.CopyImageToClipboard = CopyImageToClipboard;
                this.ScreenShotSaveAs = ScreenShotSaveAs;
                // Command events are hooked in Loaded and unhooked in Unloaded, so the commands
                // refer to this control's handlers only while it is on screen.
                Loaded += ScreenshotContent_Loaded;
                Unloaded += ScreenshotContent_Unloaded;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ScreenshotContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detached first so that loading the control again does not subscribe a second
                // time.
                Loaded -= ScreenshotContent_Loaded;
                (CopyImageToClipboard as ViewModels.Commands.CopyImageToClipboardCommand).CopySuccess += Screenshot_CopySuccess;
                (ScreenShotSaveAs as ViewModels.Commands.ScreenShotSaveAsCommand).SaveSuccess += Screenshot_SaveSuccess;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void ScreenshotContent_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removing handlers that a success callback has already removed is harmless,
                // because -= ignores a delegate that is not present.
                Unloaded -= ScreenshotContent_Unloaded;
                (CopyImageToClipboard as ViewModels.Commands.CopyImageToClipboardCommand).CopySuccess -= Screenshot_CopySuccess;
                (ScreenShotSaveAs as ViewModels.Commands.ScreenShotSaveAsCommand).SaveSuccess -= Screenshot_SaveSuccess;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Both subscriptions are removed before CloseDialog is raised, so a later success from
        /// either command cannot request the close a second time.
        /// </summary>
        private void Screenshot_CopySuccess()
        {
            try
            {
                (CopyImageToClipboard as ViewModels.Commands.CopyImageToClipboardCommand).CopySuccess -= Screenshot_CopySuccess;
                (ScreenShotSaveAs as ViewModels.Commands.ScreenShotSaveAsCommand).SaveSuccess -= Screenshot_SaveSuccess;
                CloseDialog?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Does the same as the copy handler, triggered by the save-as command.
        /// </summary>
        private void Screenshot_SaveSuccess()
        {
            try
            {
                (CopyImageToClipboard as ViewModels.Commands.CopyImageToClipboardCommand).CopySuccess -= Screenshot_CopySuccess;
                (ScreenShotSaveAs as ViewModels.Commands.ScreenShotSaveAsCommand).SaveSuccess -= Screenshot_SaveSuccess;
                CloseDialog?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
