/*
 * Links the UI to a separate rendering-engine process over two one-way named pipes whose names end
 * in the session ID. Gateway protocols (resolution, current monitor, clear cache) arrive through
 * HandleProtocol. They are checked against the current monitor, cached per monitor and forwarded
 * to the engine. Image frames from the view model are forwarded only when their header names the
 * current monitor. A background listener reads lines from the engine and turns them into events or
 * gateway messages. The out pipe exists only after ConnectNamedPipe has run, and
 * StopNamedPipeListener cancels the listener's token and disposes both pipes.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using QuaneVik.Models.SessionDetails;
using QuaneVik.Services.PerformanceTracker;
using QuaneVik.ViewModels;
using QuaneVik.Resources;

namespace QuaneVik.Services.Communication
{
    public class RenderingEngineCommunicator : IProtocolConsumer
    {
        /// <summary>
        /// Token of the current listener's source. SendMessage uses it when no token is passed, so
        /// once that source is cancelled, such sends are skipped without writing.
        /// </summary>
        private CancellationToken CancelToken;
        private CancellationTokenSource? _CancellationTokenSource { get; set; }
        private NamedPipeClientStream InPipeClient { get; set; }
        private NamedPipeClientStream OutPipeClient { get; set; }
        /// <summary>
        /// One slot, so only one writer at a time. Without it, the length prefix and body of two
        /// concurrent messages could interleave on the out pipe.
        /// </summary>
        private readonly SemaphoreSlim _sendSemaphore = new SemaphoreSlim(1, 1);
        public event Action<string> InPipeMessage;
        public event Action<string>? ResizeRenderingEngineControl;
        public event Action<string>? MouseEventCaptured;
        public event Action<string>? MouseScrollEventCaptured;
        public event Action<string>? ReportException;
        public event Action? ResReceived;
        public event Action? CurrentMonitorChanged;
        /// <summary>
        /// Prefixes only; the constructor appends the session ID, giving each session its own pipe
        /// pair. The RE-to-UI pipe is read and the UI-to-RE pipe is written.
        /// </summary>
        private string REToUIPipeName { get; set; } = "REToUIPipe_";
        private string UIToREPipeName { get; set; } = "UIToREPipe_";
        /// <summary>
        /// Monitor key as a string, starting at "0". It is compared by string equality with tokens
        /// from image headers and protocols, so "0" and "00" differ.
        /// </summary>
        private string CurrentMonitor { get; set; }
        /// <summary>
        /// These four return 0 until a RES for the current monitor has been stored, and again after
        /// HandleRenderingEngineRelaunched clears the map.
        /// </summary>
        public int CurrentImageWidth => ResProtocolMap.ContainsKey(CurrentMonitor) ? ResProtocolMap[CurrentMonitor].ImageWidth : 0;
        public int CurrentImageHeight => ResProtocolMap.ContainsKey(CurrentMonitor) ? ResProtocolMap[CurrentMonitor].ImageHeight : 0;
        public int CurrentMonitorWidth => ResProtocolMap.ContainsKey(CurrentMonitor) ? ResProtocolMap[CurrentMonitor].ActualWidth : 0;
        public int CurrentMonitorHeight => ResProtocolMap.ContainsKey(CurrentMonitor) ? ResProtocolMap[CurrentMonitor].ActualHeight : 0;
        /// <summary>
        /// Last accepted RES per monitor key, used to drop repeated resolutions before they reach
        /// the engine.
        /// </summary>
        private ConcurrentDictionary<string, ResProtocol> ResProtocolMap { get; set; }
        private PerformanceTracker.PerformanceTracker PerformanceTracker { get; set; }
        private ProtocolHandler ProtocolHandler { get; set; }

        /// <summary>
        /// If any step throws, the crash handler is called and the object is left partly set up.
        /// For example, the handlers may not be registered.
        /// </summary>
        public RenderingEngineCommunicator(PerformanceTracker.PerformanceTracker PerformanceTracker, SessionDetails SessionDetails, ProtocolHandler ProtocolHandler, MainViewModel MainViewModel)
        {
            try
            {
                CurrentMonitor = "0";
                REToUIPipeName += SessionDetails.SessionID;
                UIToREPipeName += SessionDetails.SessionID;
                ResProtocolMap = new ConcurrentDictionary<string, ResProtocol>();
                this.PerformanceTracker = PerformanceTracker;
                MainViewModel.HandleImageZB += MainViewModel_HandleImageZB;
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        #region del-conn-handlers
        /// <summary>
        /// Registers this instance for three protocol names, so the ProtocolHandler passes them to
        /// HandleProtocol.
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_RES, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_CUR_MONITOR, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_CLEAR_CACHE, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// A frame starts with an ASCII header that ends at the first byte 10 (newline). The header
        /// is split on single spaces, so a double space shifts every index. Token 10 must equal
        /// CurrentMonitor, or the frame is dropped with no IMAGETIME sent. Token 4 is echoed to the
        /// gateway. The whole frame, header included, is then sent to the engine, and the send is
        /// not awaited. A frame with no newline sends nothing, and a header with fewer than 11
        /// tokens throws into the crash handler.
        /// </summary>
        void MainViewModel_HandleImageZB(List<byte> ZBProtocol)
        {
            try
            {
                for (int i = 0; i < ZBProtocol.Count; i++)
                {
                    if (ZBProtocol[i] == 10)
                    {
                        string[] ZBProtocolToken = Encoding.ASCII.GetString(ZBProtocol.GetRange(0, i).ToArray()).Split(' ');
                        if (!CurrentMonitor.Equals(ZBProtocolToken[10]))
                        {
                            return;
                        }
                        ProtocolHandler.SendProtocolToGateway("IMAGETIME " + ZBProtocolToken[4] + " 0");
                        SendMessage(ZBProtocol);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Both Connect calls have no timeout, so this blocks until the engine has created both
        /// pipes.
        /// </summary>
        public void RenderingEngineLaunched()
        {
            try
            {
                //create a pipe for sending messages from UI to RE
                //create a pipe for reading messages from RE to UI
                ConnectNamedPipe();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// The dispatch handler is removed because ConnectNamedPipe adds it again. Without the
        /// removal, a reconnect would dispatch each engine line twice.
        /// </summary>
        public void RenderingEngineCrashed()
        {
            try
            {
                InPipeMessage -= RenderingEngineCommunicator_InPipeMessage;
                StopNamedPipeListener();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion del-conn-handlers

        #region proto-handlers
        /// <summary>
        /// Matching is by prefix in the order RES, clear cache, current monitor. A protocol whose
        /// name starts with an earlier one's name is handled by the earlier branch.
        /// </summary>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                // RemoveEmptyEntries means repeated spaces do not shift token indices here, unlike
                // the image-header parse.
                string[] ProtocolTokens = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (Protocol.StartsWith(ProtocolDefinitions.CMD_RES))
                {
                    HandleResProtocol(Protocol, ProtocolTokens);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_CLEAR_CACHE))
                {
                    SendMessage(Protocol);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_CUR_MONITOR))
                {
                    // Acts only on a real change: it forwards the line to the engine and raises
                    // CurrentMonitorChanged. Repeating the same monitor does nothing, and a line
                    // with no second token throws into the crash handler.
                    if (!CurrentMonitor.Equals(ProtocolTokens[1]))
                    {
                        CurrentMonitor = ProtocolTokens[1];
                        SendMessage(Protocol);
                        CurrentMonitorChanged?.Invoke();
                    }
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Reads token 7 as the monitor. A RES for any other monitor is ignored, and one equal in
        /// all six parsed fields to the stored RES is logged at debug and dropped. So the engine
        /// receives a RES only when something changed for the current monitor.
        /// </summary>
        private void HandleResProtocol(string Protocol, string[] ProtocolTokens)
        {
            try
            {
                // Built before the monitor check, so parse failures are handled inside ResProtocol
                // even for RES lines that will be ignored.
                ResProtocol ResProtocol = new(ProtocolTokens);
                if (!CurrentMonitor.Equals(ProtocolTokens[7]))
                {
                    return;
                }
                if (ResProtocolMap.ContainsKey(CurrentMonitor) && ResProtocolMap[CurrentMonitor].Equals(ResProtocol))
                {
                    Logger.Instance?.Debug("Res discarded since same res received: " + Protocol);
                    return;
                }
                Logger.Instance?.Info("New Res received: " + Protocol);
                // The map is updated before ResReceived is raised, so handlers that read the
                // Current* properties see the new sizes.
                ResProtocolMap[CurrentMonitor] = ResProtocol;
                ResReceived?.Invoke();
                SendMessage(Protocol);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion proto-handlers

        #region cmd-send-recv
        /// <summary>
        /// The out pipe is connected before the in pipe. A fresh token source is made for each
        /// connection, and the listener's finally cancels a source only if it is still this one.
        /// </summary>
        private void ConnectNamedPipe()
        {
            try
            {
                OutPipeClient = new NamedPipeClientStream(".", UIToREPipeName, PipeDirection.Out);
                OutPipeClient.Connect();
                InPipeClient = new NamedPipeClientStream(".", REToUIPipeName, PipeDirection.In); ;
                InPipeClient.Connect(); //Connect the pipe stream
                _CancellationTokenSource?.Dispose();
                _CancellationTokenSource = new CancellationTokenSource();
                CancelToken = _CancellationTokenSource.Token;
                // Runs on the thread pool and is not awaited; its errors are handled inside the
                // listener.
                Task.Run(() => StartNamedPipeListener(CancelToken));
                InPipeMessage += RenderingEngineCommunicator_InPipeMessage;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Clearing the cache makes the next RES for each monitor count as new, so it is forwarded
        /// to the new engine. The monitor line already ends in a newline, and SendMessage adds
        /// another, so the engine also receives an empty line.
        /// </summary>
        public void HandleRenderingEngineRelaunched()
        {
            try
            {
                ResProtocolMap.Clear();
                string CurMonProto = ProtocolDefinitions.CMD_CUR_MONITOR + " " + CurrentMonitor + "\n";
                SendMessage(CurMonProto);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Reads newline-delimited lines until the pipe disconnects or the token is cancelled.
        /// Cancellation is checked only between lines, because ReadLine blocks. On any other
        /// exception, it reconnects and then restarts itself recursively with the same token.
        /// </summary>
        private async Task StartNamedPipeListener(CancellationToken CancelToken)
        {
            try
            {
                // Disposing the reader at the end of the using block also disposes the pipe stream
                // it wraps.
                using (StreamReader sr = new(InPipeClient))
                {
                    while ((InPipeClient.IsConnected) && (!CancelToken.IsCancellationRequested))
                    {
                        string? receivedData = sr.ReadLine(); //Received message from RenderingEngine                                                       
                        if (!string.IsNullOrEmpty(receivedData))
                        {
                            InPipeMessage?.Invoke(receivedData.Trim('\n'));
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelation was requested, normally during shutdown.
                Logger.Instance?.Info("NamedPipeListener was requested to stop");
            }
            catch (Exception ex)
            {
                // Log it: this shouldn't ever happen
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);

                // Each attempt builds a new client stream. It waits 500 ms first, and another 500
                // ms after a failed Connect. Cancellation during the first delay ends the
                // listener. If the pipe still reports connected, the loop is skipped and the
                // listener restarts on it.
                while (!InPipeClient.IsConnected)
                {
                    try
                    {
                        await Task.Delay(500, CancelToken);
                        InPipeClient = new NamedPipeClientStream(".", REToUIPipeName, PipeDirection.In);
                        InPipeClient.Connect(); // attempt to reconnect
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch
                    {
                        await Task.Delay(500);  // Delay before retrying connection
                    }
                }
                await StartNamedPipeListener(CancelToken);
            }
            finally
            {
                // Cancels the source only if it still owns this listener's token. This way, an old
                // listener that ends after ConnectNamedPipe has made a new source leaves the new
                // one running.
                if (_CancellationTokenSource?.Token == CancelToken)
                {
                    _CancellationTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Frames each message as a 4-byte count from BitConverter (host byte order) followed by
        /// the bytes. For example, 5 bytes go out as 05 00 00 00 on a little-endian host, then the
        /// five bytes. The write is skipped if the pipe is not connected or the token is cancelled.
        /// The semaphore is taken before the try, so the finally releases only what was acquired.
        /// </summary>
        public async Task SendMessage(List<byte> Message, CancellationToken? Token = null)
        {
            await _sendSemaphore.WaitAsync();
            try
            {
                CancellationToken CancelTk = Token ?? CancelToken;
                if (OutPipeClient.IsConnected && !CancelTk.IsCancellationRequested)
                {
                    byte[] lengthPrefixBytes = BitConverter.GetBytes(Message.Count);
                    OutPipeClient.Write(lengthPrefixBytes, 0, lengthPrefixBytes.Length);
                    OutPipeClient.Write(Message.ToArray(), 0, Message.Count);
                    OutPipeClient.Flush();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelation was requested, normally during shutdown.
                Logger.Instance?.Info("NamedPipe SendMessage was requested to stop");
            }
            catch (Exception ex)
            {
                // Log it: this shouldn't ever happen
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
            }
            finally
            {
                _sendSemaphore.Release();
            }
        }

        /// <summary>
        /// Uses ASCII encoding, so characters outside ASCII are encoded as '?'. A newline is
        /// appended; for example, "abc" becomes 'a','b','c',10, framed with a count of 4.
        /// </summary>
        public async Task SendMessage(string Message, CancellationToken? Token = null)
        {
            try
            {
                await SendMessage(new List<byte>(Encoding.ASCII.GetBytes(Message + "\n")), Token);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Cancels first so the listener loop and token-less sends stop. Disposing then closes both
        /// pipes.
        /// </summary>
        public void StopNamedPipeListener()
        {
            try
            {
                _CancellationTokenSource?.Cancel();
                InPipeClient.Dispose();
                OutPipeClient.Dispose();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);

            }
        }

        /// <summary>
        /// Expects "REToUI Type rest", split into at most 3 parts so the rest keeps its spaces.
        /// ProtocolData is Type plus rest. For example, "REToUI Mouse Left Up 0,0" gives "Mouse
        /// Left Up 0,0" to MouseEventCaptured. Types not listed below are dropped without logging.
        /// </summary>
        private async void RenderingEngineCommunicator_InPipeMessage(string ReceivedData)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ReceivedData))
                {
                    await Task.Delay(0);
                    return;
                }

                string[] ProtocolTokens = ReceivedData.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries); //REToUIStartMouse Left Up 0,0
                if (ProtocolTokens.Length < 2)
                {
                    return;
                }

                if (!ProtocolTokens[0].Equals("REToUI"))
                {
                    Logger.Instance?.Info("Received incorrect protocol from RenderingEngine.");
                    return;
                }

                string Type = ProtocolTokens[1];
                string ProtocolData = string.Join(" ", ProtocolTokens.Skip(1)).Trim('\n');

                if (Type.Equals("VIEWER_RES"))
                {
                    ResizeRenderingEngineControl?.Invoke(ProtocolData);
                    return;
                }
                if (Type.Equals("Mouse"))
                {
                    MouseEventCaptured?.Invoke(ProtocolData);
                    return;
                }
                if (Type.Equals("ReportCrash"))
                {
                    // Passes only the rest, without the type word. A two-token ReportCrash line
                    // throws into the crash handler.
                    ReportException?.Invoke(ProtocolTokens[2]);
                    return;
                }
                if (Type.Equals("MS") || Type.Equals("MH"))
                {
                    MouseScrollEventCaptured?.Invoke(ProtocolData);
                    return;
                }
                // The data sent to the gateway still begins with the FWD or REFRESH word.
                if (Type.Equals(ProtocolDefinitions.CMD_FWD) || Type.Equals(ProtocolDefinitions.CMD_REFRESH))
                {
                    ProtocolHandler.SendProtocolToGateway(ProtocolData);
                    return;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// The session-ended message is awaited before teardown, so it is written before the pipes
        /// are disposed.
        /// </summary>
        public async void CloseRenderingEngine()
        {
            try
            {
                await SendMessage(ProtocolDefinitions.RE_SESSION_ENDED);
                InPipeMessage -= RenderingEngineCommunicator_InPipeMessage;
                StopNamedPipeListener();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion cmd-send-recv
        /// <summary>
        /// Snapshot of one parsed RES line with value equality over all six fields. This lets
        /// HandleResProtocol detect a repeat.
        /// </summary>
        internal class ResProtocol
        {
            public int ActualWidth { get; private set; }
            public int ActualHeight { get; private set; }
            public int ImageWidth { get; private set; }
            public int ImageHeight { get; private set; }
            private int Monitor { get; set; }
            private string ImageFormat { get; set; } = string.Empty;
            /// <summary>
            /// Token indices: 1–2 actual size, 4 format, 5–6 image size, 7 monitor. Parsing stops
            /// at the first bad token. For example, a non-numeric token 5 leaves the image sizes
            /// and monitor at 0 and the format empty, but the object is still used.
            /// </summary>
            internal ResProtocol(string[] ProtocolTokens)
            {
                try
                {
                    ActualWidth = int.Parse(ProtocolTokens[1]);
                    ActualHeight = int.Parse(ProtocolTokens[2]);
                    ImageWidth = int.Parse(ProtocolTokens[5]);
                    ImageHeight = int.Parse(ProtocolTokens[6]);
                    Monitor = int.Parse(ProtocolTokens[7]);
                    ImageFormat = ProtocolTokens[4];
                }
                catch (Exception ex)
                {
                    CrashHandlerUtil.Instance?.HandleCrash(ex);
                }
            }

            /// <summary>
            /// Requires the same runtime type and equality of all six fields, including the private
            /// monitor and format.
            /// </summary>
            public override bool Equals(object? obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                ResProtocol other = (ResProtocol)obj;

                return ActualWidth == other.ActualWidth &&
                       ActualHeight == other.ActualHeight &&
                       ImageWidth == other.ImageWidth &&
                       ImageHeight == other.ImageHeight &&
                       Monitor == other.Monitor &&
                       ImageFormat.Equals(other.ImageFormat);
            }

            /// <summary>
            /// Hashes the same fields Equals compares, so equal objects hash equally. Unchecked
            /// lets the multiply-add wrap on overflow instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = 17;
                    hash = hash * 23 + ActualWidth;
                    hash = hash * 23 + ActualHeight;
                    hash = hash * 23 + ImageWidth;
                    hash = hash * 23 + ImageHeight;
                    hash = hash * 23 + Monitor;
                    hash = hash * 23 + (ImageFormat != null ? ImageFormat.GetHashCode() : 0);
                    return hash;
                }
            }
        }
    }
}
