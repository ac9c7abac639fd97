/*
 * Saves a bitmap, passed as the command parameter, to a JPEG or PNG file that the user picks in a
 * save dialog. A successful save raises SaveSuccess and shows a success notification. A cancelled
 * dialog is only logged. Any exception goes to the crash handler, and the user then sees a failure
 * notification.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Forms;
using QuaneVik.Services.Notifications;

namespace QuaneVik.ViewModels.Commands
{
	public class ScreenShotSaveAsCommand : CommandBase
	{
		public event Action SaveSuccess;

		/// <summary>
		/// Shows the message and also writes it to the log. It returns true even when showing the
		/// message throws.
		/// </summary>
		private bool ShowNotification(NotificationSeverity NotificationSeverity, string Message)
		{
			try
			{
				NotificationService.ShowNewNotification(NotificationSeverity, Message, String.Empty);
				Logger.Instance?.Info(Message);
			}
			catch (Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
			}
			return true;
		}
		public async override void Execute(object parameter)
		{
			try
			{
				await Task.Delay(0);

				// Track feature event
				TrackFeatureEvent();
				Logger.Instance?.Info("Saving screenshot");

				Bitmap bitmap = parameter as Bitmap;
				var dialog = new SaveFileDialog()
				{
					Filter = "JPEG Image|*.jpg|PNG Image|*.png"
				};
				// The time uses hyphens instead of colons, giving names that sort by time and are
				// valid on Windows.
				var FileName = "NorlaRo " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
				dialog.FileName = FileName;
				dialog.Title = "Save Screenshot - " + FileName;

				if (dialog.ShowDialog() == DialogResult.OK)
				{
					ImageFormat ScreenSHotFormat = ImageFormat.Jpeg;

					// FilterIndex is 1-based, so 2 selects the PNG entry. Any other index keeps
					// JPEG, whatever extension the user types.
					if (dialog.FilterIndex == 2)
					{
						ScreenSHotFormat = ImageFormat.Png;
					}
					bitmap.Save(dialog.FileName, ScreenSHotFormat);

					SaveSuccess?.Invoke();

					ShowNotification(NotificationSeverity.Success, "Screenshot saved successfully!");
				}
				else
				{
					Logger.Instance?.Info("Screenshot cancelled in SaveFileDialog");
				}
			}
			catch (Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
				ShowNotification(NotificationSeverity.Failure, "Screenshot save failed!");
			}
		}
	}
}
