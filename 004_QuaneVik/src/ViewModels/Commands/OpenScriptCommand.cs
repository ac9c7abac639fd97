/*
 * Lets the user pick a local script, checks it, asks for confirmation in a dialog, and sends it to
 * the gateway as Base64-encoded JSON. Execute runs only when the licence feature and remote
 * control are both available. It builds the file filter from the agent's supported extensions and
 * wraps the chosen file in ExecutableScript, which reads and encodes the file once when
 * constructed. A valid file opens the confirmation dialog, and the confirmation handler sends a
 * ZP1 frame carrying the encoded length and content, then requests user consent unless the session
 * is URS. The ExecutableScript field carries the picked file from Execute to that later callback.
 */
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using CSharpUtils.UnitsConvertingUtils;
using CSharpUtils.Logger;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Dialogs;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.Services.Notifications;

namespace QuaneVik.ViewModels.Commands
{
	public class OpenScriptCommand : CommandBase
	{
		private AgentDetails AgentDetails { get; set; }
		private SessionDetails SessionDetails { get; set; }
		private LicenseManager LicenseManager { get; set; }
		private RemoteControlDetails RemoteControlDetails { get; set; }
		private UserConsent UserConsent { get; set; }

		private ExecutableScript ExecutableScript { get; set; }

		public OpenScriptCommand(AgentDetails AgentDetails, QuaneVik.Models.PermissionsManager.LicenseManager LicenseManager, RemoteControlDetails RemoteControlDetails, UserPermissionHandler UserPermissionHandler, SessionDetails SessionDetails)
		{
			try
			{
				this.AgentDetails = AgentDetails;
				this.SessionDetails = SessionDetails;
				this.LicenseManager = LicenseManager;
				this.RemoteControlDetails = RemoteControlDetails;
				// The consent object used after a confirmed run is fetched once here by its key.
				UserConsent = UserPermissionHandler.UserConsents["TOOLS_EXECUTE_SCRIPT"];
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}

		public async override void Execute(object parameter)
		{
			try
			{
				if (LicenseManager.CheckIfFeatureAvailable(FeaturesList.ExecuteScript) && RemoteControlDetails.CheckIfControlAvailable(true))
				{
					OpenFileDialog OpenFileDialog = new OpenFileDialog();
					// Each value gets a "*" prefix and the results are joined with ";", so ".ps1"
					// and ".sh" give "*.ps1;*.sh"; an empty list gives an empty string, which
					// selects the fallback below.
					string supported_scripts = string.Join(";", AgentDetails.SupportedScripts.Select((KeyValuePair<string, string> kvp) => "*" + kvp.Value));
					if (string.IsNullOrEmpty(supported_scripts))
						supported_scripts = "*.ps1;*.vbs;*.sh;*.bat";
					OpenFileDialog.Filter = "Supported Scripts|" + supported_scripts;

					// ShowDialog returns a nullable bool, and cancelling yields false or null,
					// which ends here without touching ExecutableScript.
					if (OpenFileDialog.ShowDialog() != true)
						return;
					ExecutableScript = new ExecutableScript(OpenFileDialog.FileName);
					// Passing true adds the 2 MB limit and shows a notification when it is
					// exceeded; on failure any open confirmation dialog is closed and the field
					// cleared.
					if (!ExecutableScript.IsValidFile(true))
					{
						CloseExecuteScriptDialog();
						ExecutableScript = null;
					}
					else
						HandleExecuteScriptDialog();
					OpenFileDialog = null;
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}

		private void CloseExecuteScriptDialog()
		{
			try
			{
				Application.Current.Windows.OfType<ExecuteScriptDialog>().FirstOrDefault()?.Close();
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}

		private void HandleExecuteScriptDialog()
		{
			try
			{
				// Only one confirmation dialog is kept, so any earlier one is closed before the
				// new one opens.
				CloseExecuteScriptDialog();

				ExecuteScriptDialog ExecuteScriptDialog = new ExecuteScriptDialog(ExecutableScript.FileName, ExecutableScript.FileSizeInUnits) { Owner = Application.Current.MainWindow };
				ExecuteScriptDialog.Show();
				ExecuteScriptDialog.UserConfirmed += ExecuteScriptDialog_UserConfirmed;
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}

		private void ExecuteScriptDialog_UserConfirmed(object sender, bool Confirmation)
		{
			try
			{
				if (sender is ExecuteScriptDialog ExecuteScriptDialog)
				{
					// Unsubscribing means each dialog triggers this handler at most once.
					ExecuteScriptDialog.UserConfirmed -= ExecuteScriptDialog_UserConfirmed;
					if (Confirmation)
					{
						TrackFeatureEvent("");

						// The check runs without the size limit, so no notification is shown at
						// this point.
						if (ExecutableScript == null || !ExecutableScript.IsValidFile())
						{
							Logger.Instance?.Info("ExecutableScript was null or empty.");
							return;
						}

						Logger.Instance?.Info("Execute Script clicked");

						// The frame is the command, -1, the Base64 character count, the
						// TOOLS_SCRIPT tag, a newline, the payload and then the end marker; Base64
						// is ASCII, so its character count equals its byte count.
						ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.CMD_ZP1} -1 {ExecutableScript.Length} TOOLS_SCRIPT\n{ExecutableScript.EncodedContent}ZP1 END TOOLS_SCRIPT");
						if (!SessionDetails.IsSessionURS)
							UserConsent.RequestConsent();
					}
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(ex, true);
			}
		}
	}

	/// <summary>
	/// Reads and encodes the file once at construction. Any exception, such as a null path or an
	/// unreadable file, leaves FileInfo null and EncodedContent empty, so IsValidFile then returns
	/// false.
	/// </summary>
	public sealed class ExecutableScript
	{
		/// <summary>
		/// 2097152 = 2 × 1024 × 1024 bytes.
		/// </summary>
		private const long MAX_SCRIPT_FILE_SIZE = 2097152; // 2MB
		private string FilePath { get; set; }
		private FileInfo FileInfo { get; set; }
		public long FileSize { get { return FileInfo.Length; } }
		public string FileSizeInUnits { get { return UnitsConvertor.FormatBytes(FileSize); } }
		public string FileName { get { return FileInfo.Name; } }
		public readonly string EncodedContent;
		public long Length { get { return EncodedContent.Length; } }

		public ExecutableScript(string FilePath = null)
		{
			this.FilePath = FilePath;
			try
			{
				FileInfo = new FileInfo(this.FilePath);
				JObject obj = new JObject
				{
					{"script_name", Path.GetFileName(this.FilePath)},
					{"script", File.ReadAllText(this.FilePath)}
				};

				// Compact JSON is UTF-8 encoded and then Base64 encoded, which gives 4 × ceil(n/3)
				// characters, so 300 bytes of JSON become 400 characters.
				EncodedContent = Convert.ToBase64String(Encoding.UTF8.GetBytes(obj.ToString(Formatting.None)));
			}
			catch(Exception)
			{
				FileInfo = null;
				EncodedContent = string.Empty;
			}
		}

		public bool IsValidFile(bool SizeCheck = false)
		{
			try
			{
				// Exists is tested before Length is read, and an empty file counts as invalid.
				if ((FileInfo == null) || !FileInfo.Exists || ((FileInfo.Length) <= 0))
					return false;
				// The limit applies to the file on disk, not to the larger encoded payload.
				if (SizeCheck && (FileInfo.Length > MAX_SCRIPT_FILE_SIZE))
				{
					NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["Notify.ExecuteScriptSizeExceeded"].ToString());
					return false;
				}
				return true;
			}
			catch(Exception) { }
			return false;
		}
	}
}
