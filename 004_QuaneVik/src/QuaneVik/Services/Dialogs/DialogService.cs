/*
 * Shows a non-modal dialog on the UI thread. If an open dialog has a stored hash equal to the
 * given configuration's hash, that dialog is brought to the front; otherwise a new one is created
 * and owned by the main window. DialogConfiguration holds the dialog's texts, button commands and
 * hyperlink settings.
 */
using System;
using System.Linq;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.Dialogs;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Services.Dialogs {

  public class GenericDialogService {
    /// <summary>
    /// The private constructor leaves only the static member usable.
    /// </summary>
    private GenericDialogService() { }

    public static void ShowGenericDialog(DialogConfiguration Configuration) {
      DelegateThread.PerformAsUIThread(() => {
        try {
          // DialogConfiguration keeps object's default hash code, so passing the same
          // configuration instance again reuses its window.
          var _DialogWindow = Application.Current.Windows.OfType<GenericDialog>()
            .FirstOrDefault(Dialog => Configuration.GetHashCode() == Dialog.DialogConfigurationHashCode);
          if (_DialogWindow != null) {
            _DialogWindow.Activate();
          } else {
            _DialogWindow = new GenericDialog(Configuration) {
              Owner = Application.Current.MainWindow
            };
            _DialogWindow.Show();
          }
        } catch (Exception _Exception) {
          // When no crash handler instance exists, the exception is silently dropped.
          CrashHandlerUtil.Instance?.HandleCrash(_Exception, true);
        }
      });
    }

  }

  public class DialogConfiguration {
    bool _IsRightButtonRed = false;
    public string DialogTitle { get; set; }
    public string Message { get; set; } = string.Empty;
    public string RightButtonText { get; set; } = string.Empty;
    public bool ShowRightButton { get; set; } = default;
    public CommandBase RightButtonCommand { get; set; } = default;
    public object RightButtonCommandParams { get; set; } = default;
    /// <summary>
    /// A red right button is always primary. Setting red to true forces primary to true, and the
    /// primary setter ignores writes while red is set.
    /// </summary>
    public bool IsRightButtonRed {
      get { return _IsRightButtonRed; }
      set {
        if (value) {
          if (!_IsRightButtonPrimary) {
            _IsRightButtonPrimary = true;
          }
        }
        _IsRightButtonRed = value;
      }
    }
    bool _IsRightButtonPrimary = true;
    public bool IsRightButtonPrimary {
      get { return _IsRightButtonPrimary; }
      set {
        // For example, after setting red to true, setting this to false leaves it true.
        if (!_IsRightButtonRed) {
          _IsRightButtonPrimary = value;
        }
      }
    }
    public string LeftButtonText { get; set; } = string.Empty;
    public bool ShowLeftButton { get; set; } = default;
    public CommandBase LeftButtonCommand { get; set; } = default;
    public object LeftButtonCommandParams { get; set; } = default;
    public bool IsLeftButtonPrimary { get; set; } = default;

    public bool ShowHyperLink { get; set; } = false;
    public string HyperLinkText { get; set; } = string.Empty;
  }

}
