/*
 * Sends a remote-print configuration message to the gateway, but only when remote control is
 * available. The message lists this machine's installed printers and the printer passed in as the
 * command parameter. The constructor stores the session and remote-control details, and Execute
 * reads them on each run.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing.Printing;
using System.Threading.Tasks;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.SessionDetails;

namespace QuaneVik.ViewModels.Commands
{
	public class ConfigurePrinterCommand : CommandBase
	{
		public SessionDetails SessionDetails { get; }
		public RemoteControlDetails RemoteControlDetails { get; }

		public ConfigurePrinterCommand(SessionDetails SessionDetails, RemoteControlDetails RemoteControlDetails)
		{
			try
			{
				// Set the details
				this.SessionDetails = SessionDetails;
				this.RemoteControlDetails = RemoteControlDetails;
			}
			catch (Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
			}
		}

		public async override void Execute(object parameter)
		{
			try
			{
				// Awaiting a zero delay resumes at once, so the rest of the body runs
				// synchronously on the calling thread.
				await Task.Delay(0);

				// If remote control is available
				if (RemoteControlDetails.CheckIfControlAvailable(true))
				{
					// Track feature event
					TrackFeatureEvent();

					Logger.Instance?.Info("Configure printer clicked");

					// A parameter that is not a string leaves SelectedPrinter null in the message.
					string SelectedPrinter = parameter as string;

					JArray Printers = new JArray();
					// Printer names come from the local machine. With no printers installed, an
					// empty array is sent.
					foreach (string Printer in PrinterSettings.InstalledPrinters)
					{
						Printers.Add(Printer);
					};

					JObject Enable = new JObject
					{
						{ "EnableRemotePrint", true },
						{ "ClientID", SessionDetails.ClientID },
						{ "SelectedPrinter", SelectedPrinter },
						{ "Printers", Printers }
					};

					// Send the message to gateway
					ProtocolHandler.SendProtocolToGateway($"{QuaneVik.Resources.ProtocolDefinitions.FWD_REMOTE_PRINT_CONFIG} {Enable.ToString(Newtonsoft.Json.Formatting.None)}");
				}
			}
			catch (Exception Ex)
			{
				CrashHandlerUtil.Instance?.HandleCrash(Ex);
			}
		}
	}
}
