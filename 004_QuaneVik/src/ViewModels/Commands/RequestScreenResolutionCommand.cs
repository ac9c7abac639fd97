/*
 * Two gateway commands live here. RequestScreenResolutionCommand reads width, height and monitor
 * from a JSON parameter and forwards a resolution request. AdministratorTasksCommand maps an enum
 * value to an admin-task protocol name and sends it once remote control is available. CleanupDisk
 * is handled differently: it opens an AreYouSure dialog, and the task is sent only when that
 * dialog's confirmation event fires. Every method routes its exceptions to the crash handler.
 */
using CSharpUtils.JsonUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Dialogs;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Resources;

namespace QuaneVik.ViewModels.Commands
{
	public class RequestScreenResolutionCommand : CommandBase
	{
		/// <summary>
		/// All three values must be non-null, so a null monitor blocks the request just as a null
		/// width does. Width 1920, height 1080 and monitor 2 append "1920 1080 2", while monitor 0
		/// appends only "1920 1080".
		/// </summary>
		private void RequestChangeResolutionProtocol(int? Width, int? Height, int? Monitor = 0)
		{
			try
			{
				if (Width != null && Height != null && Monitor != null)
				{
					if (Monitor > 0)
						ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_REQUEST_RESOLUTION} {Width} {Height} {Monitor}");
					else
						ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_REQUEST_RESOLUTION} {Width} {Height}");
				}
			}
			catch(Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}

		public async override void Execute(object parameter)
		{
			try
			{
				// The delay task is already complete, so the rest of the method continues
				// synchronously.
				await Task.Delay(0);
				TrackFeatureEvent("");
				Logger.Instance?.Info("Screen Resolution Change Command clicked");
				// When parsing fails nothing is sent, although the feature event and log entry
				// above are already recorded.
				if (JsonUtils.ParseJsonString(parameter, out object json))
				{
					RequestChangeResolutionProtocol(JsonUtils.GetInt(json, "width"), JsonUtils.GetInt(json, "height"), JsonUtils.GetInt(json, "monitor"));
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}
	}

	internal class AdministratorTasksCommand : CommandBase
	{
		/// <summary>
		/// This field holds the dialog last found or created, so the confirmation handler can
		/// unsubscribe from it.
		/// </summary>
		private AreYouSure AreYouSure;
		private RemoteControlDetails RemoteControlDetails { get; }
		private CommandBase UserConfirmedYes { get; }

		public AdministratorTasksCommand(RemoteControlDetails RemoteControlDetails)
		{
			try
			{
				this.RemoteControlDetails = RemoteControlDetails;
				UserConfirmedYes = new UserConfirmedYesCommand();
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}

		/// <summary>
		/// Returns true only when there is a task name to send. CleanupDisk returns false after
		/// opening the dialog, so Execute sends nothing at once.
		/// </summary>
		private bool GetAdministratorTaskCommand(AdministratorTasksCommands AdminTask, out string AdministratorTask)
		{
			AdministratorTask = string.Empty;
			try
			{
				switch (AdminTask)
				{
					case AdministratorTasksCommands.CleanupDisk:
						HandleAreYouSureDialog();
						return false;
					case AdministratorTasksCommands.ConfigureCleanup:
						AdministratorTask = ProtocolDefinitions.AT_ConfigureCleanup;
						return true;
					case AdministratorTasksCommands.TaskScheduler:
						AdministratorTask = ProtocolDefinitions.AT_TaskScheduler;
						return true;
					case AdministratorTasksCommands.UpdateGroupPolicy:
						AdministratorTask = ProtocolDefinitions.AT_UpdateGroupPolicy;
						return true;
					default:
						Logger.Instance?.Error("Unhandled Administrator Task Option");
						return false;
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
			Logger.Instance?.Info("GetAdministratorTaskCommand returned empty");
			return false;
		}

		public async override void Execute(object parameter)
		{
			try
			{
				await Task.Delay(0);
				// The control check runs first, so no dialog opens when control is unavailable; a
				// parameter that is not an AdministratorTasksCommands value fails the cast and
				// reaches the crash handler.
				if (RemoteControlDetails.CheckIfControlAvailable(true) && GetAdministratorTaskCommand((AdministratorTasksCommands)parameter, out string AdministratorTask))
				{
					TrackFeatureEvent(AdministratorTask);
					Logger.Instance?.Info($"{AdministratorTask} clicked");
					ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_ADMIN_TASK} {AdministratorTask}");
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}

		/// <summary>
		/// Only a CleanupDiskQuickLaunch confirmation sends the cleanup task, and it unsubscribes
		/// first so the task is sent once.
		/// </summary>
		private void AreYouSure_AreYouSureUserConfirmedYes(object sender, AreYouSureDialogType AreYouSureDialogType)
		{
			try
			{
				if (AreYouSureDialogType == AreYouSureDialogType.CleanupDiskQuickLaunch)
				{
					AreYouSure.AreYouSureUserConfirmedYes -= AreYouSure_AreYouSureUserConfirmedYes;
					TrackFeatureEvent(ProtocolDefinitions.AT_CleanupDisk);
					Logger.Instance?.Info($"{ProtocolDefinitions.AT_CleanupDisk} clicked");
					ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_ADMIN_TASK + " " + ProtocolDefinitions.AT_CleanupDisk);
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}

		private void HandleAreYouSureDialog()
		{
			try
			{
				AreYouSureDialogType AreYouSureDialog = AreYouSureDialogType.CleanupDiskQuickLaunch;
				// An already open dialog of this type is brought to the front instead of opening a
				// second one, and no handler is added in that case.
				AreYouSure = (from Dialog in Application.Current.Windows.OfType<AreYouSure>() where Dialog.AreYouSureDialogType == AreYouSureDialog select Dialog ).FirstOrDefault();
				if (AreYouSure != null)
				{
					AreYouSure.Activate();
					return;
				}
				
				AreYouSure = new AreYouSure(AreYouSureDialog, UserConfirmedYes) { Owner = Application.Current.MainWindow };

				AreYouSure.Show();
				AreYouSure.AreYouSureUserConfirmedYes += AreYouSure_AreYouSureUserConfirmedYes;
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}
	}
}
