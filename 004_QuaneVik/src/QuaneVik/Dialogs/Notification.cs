using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.Services.Notifications;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>
    /// Toast shown by <see cref="NotificationService"/> at the bottom of the main window: the message, an optional link
    /// that runs a command; it closes itself after a while.
    /// </summary>
    public class Notification : Window
    {
        private static readonly TimeSpan DisplayDuration = TimeSpan.FromSeconds(5);
        private const double NotificationSpacing = 10;
        private readonly DispatcherTimer CloseTimer;

        public Notification(NotificationSeverity NotificationSeverity, string NotificationMessage, string HyperlinkText, CommandBase HyperlinkCommand)
        {
            try
            {
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                ShowInTaskbar = false;
                ShowActivated = false;
                SizeToContent = SizeToContent.WidthAndHeight;
                MaxWidth = 420;
                if (Application.Current.MainWindow?.IsVisible == true)
                {
                    Owner = Application.Current.MainWindow;
                }
                else
                {
                    Topmost = true;
                }

                var NotificationContent = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(12) };
                string IconKey = NotificationSeverity == NotificationSeverity.Success ? "SuccessNotificationDrawingImage"
                               : NotificationSeverity == NotificationSeverity.Failure ? "FailureNotificationDrawingImage" : null;
                if (IconKey != null && TryFindResource(IconKey) is ImageSource Icon)
                {
                    NotificationContent.Children.Add(new Image { Source = Icon, Width = 16, Height = 16, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Top });
                }

                var MessageBlock = new TextBlock { Text = NotificationMessage, TextWrapping = TextWrapping.Wrap, MaxWidth = 380 };
                if (HyperlinkCommand != null && !string.IsNullOrEmpty(HyperlinkText))
                {
                    var Link = new Hyperlink(new Run(HyperlinkText)) { Command = HyperlinkCommand };
                    Link.Click += (sender, e) => Close();
                    MessageBlock.Inlines.Add(new Run(" "));
                    MessageBlock.Inlines.Add(Link);
                }
                NotificationContent.Children.Add(MessageBlock);
                Content = NotificationContent;

                Loaded += PositionWindow;
                CloseTimer = new DispatcherTimer { Interval = DisplayDuration };
                CloseTimer.Tick += (sender, e) => Close();
                Closed += (sender, e) => CloseTimer.Stop();
                CloseTimer.Start();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Places the notification at the bottom centre of the main window, above the notifications already shown.
        /// </summary>
        public void PositionWindow(object sender, EventArgs e)
        {
            try
            {
                Window MainWindow = Application.Current.MainWindow;
                int Index = Application.Current.Windows.OfType<Notification>().TakeWhile(NotificationWindow => NotificationWindow != this).Count();
                double Bottom = MainWindow?.IsVisible == true ? MainWindow.Top + MainWindow.ActualHeight : SystemParameters.WorkArea.Bottom;
                double Centre = MainWindow?.IsVisible == true ? MainWindow.Left + MainWindow.ActualWidth / 2 : SystemParameters.WorkArea.Width / 2;

                Left = Centre - ActualWidth / 2;
                Top = Bottom - (ActualHeight + NotificationSpacing) * (Index + 1);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
