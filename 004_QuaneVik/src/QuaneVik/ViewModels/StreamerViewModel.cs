/*
 * View model for the streaming screen, which bridges the gateway, the rendering engine and the UI.
 * It takes its protocol handler, shared state and feature details from MainViewModel. Incoming
 * gateway chat and screen-resolution protocols arrive through HandleProtocol and are turned into
 * events. Mouse, scroll and resize messages from the rendering engine communicator are split into
 * space-separated tokens and sent to the gateway as protocol strings. Rendering engine launch,
 * crash and close events from MainViewModel create or dispose the hosted window, and bindable
 * properties raise PropertyChanged only when their value actually changes.
 */
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using QuaneVik.Models;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.RenderingEngineLauncher;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Communication;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels.Commands;
using ProtocolHandler = CSharpUtils.WebSocketUtils.ProtocolHandlers.ProtocolHandler;
using CrashHandlerUtil = CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels
{
	public class StreamerViewModel : ViewModelBase, IProtocolConsumer
	{
		#region Variables

		/// <summary>
		/// Hosts the rendering engine's window. A new one is created on each launch, and it is
		/// disposed on crash or close.
		/// </summary>
		private ImageWindowHost _HostedWindow;
		private bool _ShowNoConversationsYetPlaceholder;
		private bool _DoWeHaveAnUnreadMessage;

		#endregion

		#region Properties

		public ImageWindowHost HostedWindow
		{
			get { return _HostedWindow; }
			set
			{
				if (_HostedWindow != value)
				{
					_HostedWindow = value;
					OnPropertyChanged(nameof(HostedWindow));
				}
			}
		}

		/// <summary>
		/// Taken from MainViewModel and used both to register for incoming protocols and to send
		/// outgoing ones to the gateway.
		/// </summary>
		private ProtocolHandler ProtocolHandler { get; }

		public MainViewModel MainViewModel { get; }

		public AgentDetails AgentDetails { get; }

		public QuaneVikStates QuaneVikStates { get; }

		public MenuItemsCommandsHelper MenuItemsCommandsHelper { get; }

		public SessionDetails SessionDetails { get; }

		public ImageQualityDetails ImageQualityDetails { get; }

		public RemoteCursorDetails RemoteCursorDetails { get; }

		public ScreenSizeDetails ScreenSizeDetails { get; }

		public InviteTechnicianDetails InviteTechnicianDetails { get; }

		public ShareMyScreenDetails ShareMyScreenDetails { get; }

		public ElevateToAdminModeDetails ElevateToAdminModeDetails { get; }

		public RemoteAudioDetails RemoteAudioDetails { get; }

		public SendCADDetails SendCADDetails { get; }

		public RemoteInputDetails RemoteInputDetails { get; }

		public BlackenScreenDetails BlackenScreenDetails { get; }

		public SendClipboardKeystrokesDetails SendClipboardKeystrokesDetails { get; }

		public RemoteControlDetails RemoteControlDetails { get; }

		public ScreenshotDetails ScreenshotDetails { get; }

		public RemotePrintDetails RemotePrintDetails { get; }

		public FileTransferDetails FileTransferDetails { get; }

		public ChatDetails ChatDetails { get; }

		public SessionNotesDetails SessionNotesDetails { get; }

		public MonitorDetails MonitorDetails { get; }

		public SetupUnattendedAccessDetails SetupUnattendedAccessDetails { get; }

		public QuickLaunchDetails QuickLaunchDetails { get; }

		public AdministratorTaskDetails AdministratorTaskDetails { get; }

		public PowerOptionDetails PowerOptionDetails { get; }

		public SessionRecordingDetails SessionRecordingDetails { get; }

		public ClipboardSyncDetails ClipboardSyncDetails { get; }

		public NetworkStatisticsDetails NetworkStatisticsDetails { get; }

		public RenderingEngineCommunicator RenderingEngineCommunicator { get; }

		public ExecuteScriptDetails ExecuteScriptDetails { get; }

		public VirtualMonitorDetails VirtualMonitorDetails { get; }

		public bool ShowNoConversationsYetPlaceholder
		{
			get { return _ShowNoConversationsYetPlaceholder; }
			set
			{
				if (_ShowNoConversationsYetPlaceholder != value)
				{
					_ShowNoConversationsYetPlaceholder = value;
					OnPropertyChanged(nameof(ShowNoConversationsYetPlaceholder));
				}
			}
		}

		public bool DoWeHaveAnUnreadMessage
		{
			get { return _DoWeHaveAnUnreadMessage; }
			set
			{
				if (_DoWeHaveAnUnreadMessage != value)
				{
					_DoWeHaveAnUnreadMessage = value;
					OnPropertyChanged(nameof(DoWeHaveAnUnreadMessage));
				}
			}
		}

		/// <summary>
		/// Last viewer-resolution string sent, kept so an identical one is not sent twice. It
		/// starts empty, and a built string always contains spaces, so the first one is always
		/// sent.
		/// </summary>
		private string PreviousViewerRes { get; set; } = string.Empty;

		#endregion

		#region Events

		public event Action RenderingEngineCrashed;

		/// <summary>
		/// Carries the sender's attendee name and the unescaped message text.
		/// </summary>
		public event Action<string, string> ChatMessageReceived;

		public event Action MouseClickedIntoRenderingEngine;

		public event Action ScreenResolutionChanged;

		#endregion

		#region Constructor

		public StreamerViewModel(MainViewModel MainViewModel)
		{
			//Declare Delegate Event Handlers..
			try
			{
				Logger.Instance?.Debug($"Initializing {nameof(StreamerViewModel)}");
				ShowNoConversationsYetPlaceholder=true;
				DoWeHaveAnUnreadMessage = false;

				// Read from the parameter before RegisterHandlers runs, because registration needs
				// this property already set.
				ProtocolHandler = MainViewModel.ProtocolHandler;

				RegisterHandlers();

				this.MainViewModel = MainViewModel;
				// These lifecycle events drive the creation and disposal of HostedWindow.
				this.MainViewModel.RenderingEngineCrashed += MainViewModel_RenderingEngineCrashed;
				this.MainViewModel.RenderingEngineLaunched += MainViewModel_RenderingEngineLaunched;
				this.MainViewModel.RenderingEngineClosed += MainViewModel_RenderingEngineClosed;

				// Resize, mouse and scroll messages from the rendering engine reach the handlers
				// below as raw protocol strings.
				RenderingEngineCommunicator = this.MainViewModel.RenderingEngineCommunicator;
				RenderingEngineCommunicator.ResizeRenderingEngineControl += RenderingEngineCommunicator_ResizeRenderingEngineControl;
				RenderingEngineCommunicator.MouseEventCaptured += RenderingEngineCommunicator_MouseEventCaptured;
				RenderingEngineCommunicator.MouseScrollEventCaptured += RenderingEngineCommunicator_MouseScrollEventCaptured;

				// Feature details are read from MainViewModel and its FeatureDetailsHelper rather
				// than created here.
				AgentDetails = this.MainViewModel.AgentDetails;
				QuaneVikStates = this.MainViewModel.QuaneVikStates;
				MenuItemsCommandsHelper = this.MainViewModel.MenuItemsCommandsHelper;
				SessionDetails = this.MainViewModel.SessionDetails;
				RemoteCursorDetails = this.MainViewModel.FeatureDetailsHelper.RemoteCursorDetails;
				ImageQualityDetails = this.MainViewModel.FeatureDetailsHelper.ImageQualityDetails;
				ScreenSizeDetails = this.MainViewModel.FeatureDetailsHelper.ScreenSizeDetails;
				InviteTechnicianDetails = this.MainViewModel.FeatureDetailsHelper.InviteTechnicianDetails;
				ShareMyScreenDetails = this.MainViewModel.FeatureDetailsHelper.ShareMyScreenDetails;
				ElevateToAdminModeDetails = this.MainViewModel.FeatureDetailsHelper.ElevateToAdminModeDetails;
				RemoteAudioDetails = this.MainViewModel.FeatureDetailsHelper.RemoteAudioDetails;
				SendCADDetails = this.MainViewModel.FeatureDetailsHelper.SendCADDetails;
				RemoteInputDetails = this.MainViewModel.FeatureDetailsHelper.RemoteInputDetails;
				BlackenScreenDetails = this.MainViewModel.FeatureDetailsHelper.BlackenScreenDetails;
				SendClipboardKeystrokesDetails = this.MainViewModel.FeatureDetailsHelper.SendClipboardKeystrokesDetails;
				RemoteControlDetails = this.MainViewModel.FeatureDetailsHelper.RemoteControlDetails;
				ScreenshotDetails = this.MainViewModel.FeatureDetailsHelper.ScreenshotDetails;
				RemotePrintDetails = this.MainViewModel.FeatureDetailsHelper.RemotePrintDetails;
				FileTransferDetails = this.MainViewModel.FeatureDetailsHelper.FileTransferDetails;
				ChatDetails = this.MainViewModel.FeatureDetailsHelper.ChatDetails;
				SessionNotesDetails = this.MainViewModel.FeatureDetailsHelper.SessionNotesDetails;
				MonitorDetails = this.MainViewModel.FeatureDetailsHelper.MonitorDetails;
				QuickLaunchDetails = this.MainViewModel.FeatureDetailsHelper.QuickLaunchDetails;
				SetupUnattendedAccessDetails = this.MainViewModel.FeatureDetailsHelper.SetupUnattendedAccessDetails;
				AdministratorTaskDetails = this.MainViewModel.FeatureDetailsHelper.AdministratorTaskDetails;
				PowerOptionDetails = this.MainViewModel.FeatureDetailsHelper.PowerOptionDetails;
				SessionRecordingDetails = this.MainViewModel.FeatureDetailsHelper.SessionRecordingDetails;
				ClipboardSyncDetails = this.MainViewModel.FeatureDetailsHelper.ClipboardSyncDetails;
				NetworkStatisticsDetails = this.MainViewModel.FeatureDetailsHelper.NetworkStatisticsDetails;
				ExecuteScriptDetails = this.MainViewModel.FeatureDetailsHelper.ExecuteScriptDetails;
				VirtualMonitorDetails = this.MainViewModel.FeatureDetailsHelper.VirtualMonitorDetails;
			}
			catch (Exception ex)
			{
				// An exception part way through setup goes to the crash handler, and the
				// assignments after the failing step do not run.
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}
		 #region Register Handlers

		private void RegisterHandlers()
		{
			try
			{
				// Only these two protocols are registered here, so they are the ones
				// HandleProtocol acts on; anything else is only logged.
				ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_CHAT_MSG, this);
				ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_SCREEN_RES_CHANGED, this);
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}
		#endregion
		#endregion

		#region Methods


		private void HandleChatProtocol(string[] ProtocolTokens)
		{
			try
			{
				// Token 3 identifies the attendee whose Name is looked up, and token 4 is the
				// URL-escaped message, e.g. "Hello%20there" is shown as "Hello there".
				var AttendeeName = MainViewModel.GetAttendeeDetail(ProtocolTokens[3], "Name");
				// The event is raised on the UI thread so subscribers can update UI elements.
				DelegateThread.PerformAsUIThread(() =>
				{
					ChatMessageReceived?.Invoke(AttendeeName, Uri.UnescapeDataString(ProtocolTokens[4]));
				});
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		#region Handle Protocols

		public async void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
		{
			try
			{
				// Empty entries are removed, so repeated spaces do not shift token positions.
				var ProtocolTokens = Protocol.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

				// Matching is by prefix of the whole protocol string, tested in this order.
				if (Protocol.StartsWith(ProtocolDefinitions.CMD_CHAT_MSG))
				{
					HandleChatProtocol(ProtocolTokens);
				}
				else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SCREEN_RES_CHANGED))
				{
					ScreenResolutionChanged?.Invoke();
				}
				else
				{
					Logger.Instance?.Info($"Unhandled protocol: \n{Protocol}\n");
				}
				await Task.Delay(0);
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}
		#endregion

		#region Screen Resolution

		private void SendViewerResolutionProtocol(string ClientId, bool IsCanvasActualSize, int CanvasWidth = 0, int CanvasHeight = 0)
		{
			try
			{
				string ProtocolToSend = string.Empty;
				// Actual-size mode sends 0 0 instead of the canvas size. Otherwise width and
				// height are sent, e.g. 1280 and 720 give "<FWD_VIEWER_RES> 1280 720 <ClientId>".
				if (IsCanvasActualSize)
				{
					ProtocolToSend = ProtocolDefinitions.FWD_VIEWER_RES + " 0 0 " + ClientId;
				}
				else
				{
					ProtocolToSend = $"{ProtocolDefinitions.FWD_VIEWER_RES} {CanvasWidth} {CanvasHeight} {ClientId}";
				}
				// Repeated resize notifications with the same size and mode are dropped, so the
				// gateway never gets the same string twice in a row.
				if (ProtocolToSend.Equals(PreviousViewerRes))
				{
					return;
				}
				ProtocolHandler.SendProtocolToGateway(ProtocolToSend);
				Logger.Instance?.Info("Viewer res sent");
				// Stored only after a successful send, so if sending throws, the next identical
				// request is tried again.
				PreviousViewerRes = ProtocolToSend;
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		#endregion

		#region RenderingEngine Protocol

		private void RenderingEngineCommunicator_ResizeRenderingEngineControl(string RenderingEngineProtocol)
		{
			try
			{
				var tokens = RenderingEngineProtocol.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				// Resizes are forwarded only while the streamer view is the current view. Tokens 2
				// and 4 of the engine message are parsed as canvas width and height, and a
				// non-numeric token throws into the catch.
				if (MainViewModel.CurrentViewModel is StreamerViewModel)
				{
					SendViewerResolutionProtocol(SessionDetails.ClientID, ScreenSizeDetails.IsActualSizeActive, int.Parse(tokens[2]), int.Parse(tokens[4]));
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		private void MainViewModel_RenderingEngineCrashed(int ProcessID)
		{
			try
			{
				// Order of steps: the communicator is told first, then subscribers are notified,
				// then the hosted window is disposed, and finally a relaunch confirmation naming
				// the crashed process ID is sent.
				MainViewModel.RenderingEngineCommunicator.RenderingEngineCrashed();
				RenderingEngineCrashed?.Invoke();
				HostedWindow.Dispose();
				MainViewModel.SendRelaunchConfirm(ProcessID);
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		private void MainViewModel_RenderingEngineClosed()
		{
			try
			{
				// Unlike the crash handler, this dispatches disposal to the UI thread.
				DelegateThread.PerformAsUIThread(() => { HostedWindow.Dispose(); });
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		private void MainViewModel_RenderingEngineLaunched()
		{
			try
			{
				// The host window is created before the gateway connection is opened, and the
				// hosting time is stamped in Unix milliseconds for the performance tracker.
				HostedWindow = new ImageWindowHost(MainViewModel);
				MainViewModel.PerformanceTracker.RenderingEngineHostedTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				MainViewModel.RenderingEngineCommunicator.RenderingEngineLaunched();
				MainViewModel.ConnectToGateway();
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		#endregion

		#region Mouse Activities

		private void SendMouseScrollProtocol(int WheelDelta, bool VerticalOrientation = true)
		{
			try
			{
				// Scroll input is dropped while isEndSessionAreYouDialogActive is true.
				if (MainViewModel.isEndSessionAreYouDialogActive)
				{
					return;
				}
				var TimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
				// Converts the raw delta to steps of 120. For example, 240 gives 2 and 300 gives 2
				// by integer division, while a partial step such as 60 or -40 gives its sign, 1 or
				// -1, so a nonzero movement is never sent as 0.
				if (WheelDelta % 120 != 0)
				{
					WheelDelta = WheelDelta / 120 != 0 ? WheelDelta / 120 : Math.Sign(WheelDelta);
				}
				else
				{
					WheelDelta /= 120;
				}

				if (VerticalOrientation)
				{
					ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.CMD_SCROLL_VERTICAL} {WheelDelta} {TimeStamp}");
				}
				else
				{
					ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.CMD_SCROLL_HORIZONTAL} {WheelDelta} {TimeStamp}");
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		private void SendMouseProtocol(int PositionX, int PositionY, int MouseButtonMask, int ClickCount, int CurrentMonitor = 1)
		{
			try
			{
				if (MainViewModel.isEndSessionAreYouDialogActive)
				{
					return;
				}

				var TimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
				// Fields in order are position X and Y, button mask, timestamp, click count, a
				// fixed 0, and the monitor number, which defaults to 1.
				ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.CMD_MOUSE} {PositionX} {PositionY} {MouseButtonMask} {TimeStamp} {ClickCount} 0 {CurrentMonitor}");
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		private void RenderingEngineCommunicator_MouseScrollEventCaptured(string RenderingEngineProtocol)
		{
			try
			{
				// Scroll events are ignored unless remote control is currently available.
				if (!RemoteControlDetails.CheckIfControlAvailable(false))
				{
					return;
				}

				var tokens = RenderingEngineProtocol.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				// A kind token and a delta are both needed. "MH" scrolls horizontally, "MS"
				// scrolls vertically, and any other kind is ignored.
				if (tokens.Length < 2)
				{
					return;
				}
				var WheelDelta = int.Parse(tokens[1]);
				if (tokens[0].Equals("MH"))
				{
					SendMouseScrollProtocol(WheelDelta, false);
				}
				else if (tokens[0].Equals("MS"))
				{
					SendMouseScrollProtocol(WheelDelta);
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}

		private void RenderingEngineCommunicator_MouseEventCaptured(string RenderingEngineProtocol)
		{
			try
			{
				if (!RemoteControlDetails.CheckIfControlAvailable(false))
				{
					return;
				}
				var tokens = RenderingEngineProtocol.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				// A mouse message needs at least five tokens: "Mouse", X, Y, button mask and click
				// count.
				if (tokens.Length > 4)
				{
					if (tokens[0].Equals("Mouse"))
					{
						var PositionX = int.Parse(tokens[1]);
						var PositionY = int.Parse(tokens[2]);
						var MouseButtonMask = int.Parse(tokens[3]);
						var ClickCount = int.Parse(tokens[4]);
						// A click count above zero notifies subscribers before the position is
						// sent.
						if (ClickCount > 0)
						{
							MouseClickedIntoRenderingEngine.Invoke();
						}
						// The monitor number is read from MonitorDetails at the moment of sending.
						SendMouseProtocol(PositionX, PositionY, MouseButtonMask, ClickCount, MonitorDetails.CurrentMonitor);
					}
				}
			}
			catch (Exception ex)
			{
				CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
			}
		}
		#endregion
		#endregion
	}
}
