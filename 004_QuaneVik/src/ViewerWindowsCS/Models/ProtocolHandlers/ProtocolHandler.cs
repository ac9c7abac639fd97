using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.WebSocketHandler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Resources;
using System.Linq.Expressions;
using System.Threading;
using System.Collections.Concurrent;

namespace CSharpUtils.WebSocketUtils.ProtocolHandlers
{
    public sealed class ProtocolHandler : ProtocolProcessor
    {
        public WebSocketHandler.WebSocketHandler WebSocketHandler { get; }
        public event Action<List<byte>> HandleBinaryProtocol;
        public event Action<List<byte>> HandleFileZB;
        public event Action<List<byte>> HandleClipboardZB;
        public event Action ImageAccessGranted;
        public event Action GatewayInitResponseReceived;

        private CancellationTokenSource _CancellationTokenSource;
        private CancellationToken CancelToken;
        private ProtocolQueues ProtocolQueues { get; } = ProtocolQueues.Instance;

        private List<Task> RunningTasks { get; } = new List<Task>();
        public ProtocolHandler(WebSocketHandler.WebSocketHandler WebSocketHandler)
        {
            try
            {
                this.WebSocketHandler = WebSocketHandler;
                // Queues and their tasks start with every connection, before the connected handlers send on it
                this.WebSocketHandler.WebSocketConnected += StartProtocolHandler;

                RegisterHandlers();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void RegisterHandlers()
        {
            try
            {
                RegisterToProtocol(ProtocolDefinitions.ATT_STOP, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public void StartProtocolHandler()
        {
            try
            {
                WebSocketHandler.HandleWebSocketMessages -= WebSocketHandler_HandleWebSocketMessages;
                Task.WhenAll(RunningTasks);
                ProtocolQueues.SetQueues();
                _CancellationTokenSource?.Dispose();
                _CancellationTokenSource = new CancellationTokenSource();
                CancelToken = _CancellationTokenSource.Token;
                RunningTasks.Clear();

                Task ProcessingProtocolFromAgent = Task.Run(() => StartProcessingProtocolFromAgent(CancelToken));
                Task ProcessingOtherProtocolToAgent = Task.Run(() => StartProcessingProtocolToAgent(CancelToken));
                Task ProcessingInputEventsToAgent = Task.Run(() => StartProcessingInputEventsToAgent(CancelToken));

                RunningTasks.Add(ProcessingProtocolFromAgent);
                RunningTasks.Add(ProcessingOtherProtocolToAgent);
                RunningTasks.Add(ProcessingInputEventsToAgent);

                WebSocketHandler.HandleWebSocketMessages += WebSocketHandler_HandleWebSocketMessages;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async Task StartProcessingProtocolFromAgent(CancellationToken CancelToken)
        {
            try
            {
                foreach (var Protocol in ProtocolQueues.ReceiverQueue?.GetConsumingEnumerable(CancelToken))
                {
                    try
                    {
                        if (Protocol.Type == WebSocketMessageType.Text)
                        {
                            StringProtocol StringProtocol = ((StringProtocol)Protocol);

                            // Remove leading and trailing whitespace
                            StringProtocol.Message = StringProtocol.Message.Trim();

                            if (string.IsNullOrWhiteSpace(StringProtocol.Message))
                            {
                                Logger.Logger.Instance?.Error($"Received invalid command (or) protocol.");
                                continue;
                            }

                            if (StringProtocol.Message.StartsWith(ProtocolDefinitions.INIT_SUCCEEDED))
                            {
                                HandleProtocol(StringProtocol.Message, StringProtocol.Message);
                                Logger.Logger.Instance?.Info($"Initial Gateway response received.");
                                continue;
                            }
                            else if (StringProtocol.Message.StartsWith(ProtocolDefinitions.CMD_RES) ||
                                StringProtocol.Message.StartsWith(ProtocolDefinitions.FWD_CLEAR_CACHE) ||
                                StringProtocol.Message.StartsWith(ProtocolDefinitions.CMD_CUR_MONITOR))
                            {
                                if (ProtocolQueues.ReadyForOperation)
                                {
                                    if (StringProtocol.Message.StartsWith(ProtocolDefinitions.FWD_CLEAR_CACHE))
                                        Logger.Logger.Instance?.Info($"Clear cache received.");
                                    ProtocolQueues.ImageProcessingQueue.Add(Protocol);
                                }
                            }

                            _ = Task.Run(() => HandleProtocol(StringProtocol.Message, StringProtocol.Message));
                        }
                        else if (Protocol.Type == WebSocketMessageType.Binary)
                        {
                            var BinaryProtocol = (BinaryProtocol)Protocol;
                            HandleBinaryProtocol?.Invoke(BinaryProtocol.Message);
                        }

                        await Task.Delay(0, CancelToken);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        private async Task StartProcessingProtocolToAgent(CancellationToken CancelToken)
        {
            try
            {
                foreach (var Protocol in ProtocolQueues.DispatcherQueue.GetConsumingEnumerable(CancelToken))
                {
                    try
                    {
                        if (Protocol.Type == WebSocketMessageType.Text)
                        {
                            var StringProtocol = ((StringProtocol)Protocol);
                            await WebSocketHandler.SendTextAsync(StringProtocol.Message, CancelToken);
                            continue;
                        }

                        if (Protocol.Type == WebSocketMessageType.Binary)
                        {
                            var BinaryProtocol = ((BinaryProtocol)Protocol);
                            await WebSocketHandler.SendBinaryAsync(BinaryProtocol.Message, CancelToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        private async Task StartProcessingInputEventsToAgent(CancellationToken CancelToken)
        {
            try
            {
                foreach (var Protocol in ProtocolQueues.InputEventQueue.GetConsumingEnumerable(CancelToken))
                {
                    try
                    {
                        if (Protocol.Type == WebSocketMessageType.Text)
                        {
                            var StringProtocol = ((StringProtocol)Protocol);
                            await WebSocketHandler.SendTextAsync(StringProtocol.Message, CancelToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async void WebSocketHandler_HandleWebSocketMessages(List<byte> Protocol, WebSocketMessageType MessageType)
        {
            try
            {
                if (!ProtocolQueues.ReadyForOperation)
                    return;

                if (MessageType == WebSocketMessageType.Text)
                {
                    var TextMessage = System.Text.Encoding.UTF8.GetString(Protocol.ToArray());
                    ProtocolQueues.ReceiverQueue.Add(new StringProtocol(TextMessage, MessageType));
                }

                else if (MessageType == WebSocketMessageType.Binary)
                    ProtocolQueues.ReceiverQueue.Add(new BinaryProtocol(Protocol, MessageType));

                await Task.Delay(0);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private async Task ProcessZB(List<byte> ZBProtocol)
        {
            try
            {
                for (int ByteIndex = 0; ByteIndex < ZBProtocol.Count; ByteIndex++)
                {
                    if (ZBProtocol[ByteIndex] == '\n')
                    {
                        string AsciiData = System.Text.Encoding.ASCII.GetString(ZBProtocol.GetRange(0, ByteIndex).ToArray());
                        var HeaderFields = AsciiData.Split(' ');
                        if (HeaderFields[2].Equals(ProtocolDefinitions.ZB_STREAMING))
                        {
                            if (ProtocolQueues.ReadyForOperation)
                                ProtocolQueues.ImageProcessingQueue.Add(new BinaryProtocol(ZBProtocol, WebSocketMessageType.Binary));
                            ImageAccessGranted?.Invoke();
                        }
                        else if (HeaderFields[2].Equals(ProtocolDefinitions.ZB_CLIPBOARD))
                        {
                            HandleClipboardZB?.Invoke(ZBProtocol);
                        }
                        else if (HeaderFields[2].Equals(ProtocolDefinitions.ZB_FT))
                        {
                            HandleFileZB?.Invoke(ZBProtocol);
                        }
                        else
                        {
                            Logger.Logger.Instance?.Error($"Unhandled ZB header {AsciiData}");
                        }
                        break;
                    }
                }

                await Task.Delay(0);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public void StopProtocolHandler()
        {
            try
            {
                _CancellationTokenSource?.Cancel();

                WebSocketHandler.HandleWebSocketMessages -= WebSocketHandler_HandleWebSocketMessages;
                ProtocolQueues.StopQueues();
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
            }
        }

        private void ProcessInitSessionResponse(string Protocol)
        {
            try
            {
                var result = Protocol.Trim('\n').Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (int.TryParse(result[0].Split(' ')[1], out var cmdLines))
                {
                    cmdLines = result.Length - 1;

                    for (int index = cmdLines; index > 0; index--)
                    {
                        var splitStr = result[index].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (!string.IsNullOrWhiteSpace(splitStr[0]) && splitStr.Length > 1)
                        {
                            ProtocolDispatcher.Dispatch(result[index], result[index]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
            }
        }

        private bool ProcessRegisteredProtocol(string Protocol)
        {
            try
            {
                string[] InitParameters = Protocol.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (Protocol.StartsWith(ProtocolDefinitions.INIT_SUCCEEDED))
                {
                    GatewayInitResponseReceived?.Invoke();
                    ProcessInitSessionResponse(Protocol);
                }

                else if (Protocol.StartsWith(ProtocolDefinitions.INIT_DISCONNECTED))
                {
                    GatewayInitResponseReceived?.Invoke();
                    TerminateConnection();
                    ProcessInitSessionResponse(Protocol);
                }

                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_DIFFCONN) ||
                         Protocol.StartsWith(ProtocolDefinitions.CMD_SWITCHGW))
                {
                    WebSocketHandler.IsSessionActive = false;
                    StopProtocolHandler();
                    WebSocketHandler.RetryConnection(InitParameters[3], 1000); //remote_ip addr:port
                }

                else if (Protocol.StartsWith(ProtocolDefinitions.ATT_CHECK_GW))
                    SendProtocolToGateway(ProtocolDefinitions.ATT_RSP_OK);

                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_PINGGW))
                    SendProtocolToGateway(Protocol);

                else if (Protocol.Contains(ProtocolDefinitions.INIT_INVALID) && !Protocol.StartsWith(ProtocolDefinitions.CMD_INVALID_PROTOCOL))
                    WebSocketHandler.IsSessionActive = false;

                else if (Protocol.StartsWith(ProtocolDefinitions.ATT_STOP))
                {
                    if (!Protocol.Contains(ProtocolDefinitions.CMD_CLIENT_INACTIVE))
                    {
                        WebSocketHandler.IsSessionActive = false;
                    }
                }

                else return false;

                return true;
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

            return false;
        }

        public override void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                if (ProtocolDispatcher.Dispatch(Protocol, RemainingProtocolToBeProcessed))
                    return;

                if (Protocol == RemainingProtocolToBeProcessed)
                    return;

                if (!ProcessRegisteredProtocol(Protocol))
                    Logger.Logger.Instance?.Info($"Unhandled protocol: \n{Protocol}\n");
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Hands a whole line to the consumers registered for its own key.
        /// </summary>
        public void HandleProtocol(string Protocol) => HandleProtocol(Protocol, Protocol);

        protected override void Dispose(bool FreeManagedResources)
        {
            try
            {
                if (HasDisposed)
                    return;

                if (FreeManagedResources)
                    StopProtocolHandler();

                base.Dispose(FreeManagedResources);
                HasDisposed = true;
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
            }
        }

        ~ProtocolHandler()
        {
            Dispose(false);
        }

        public void TerminateConnection()
        {
            try
            {
                WebSocketHandler.IsSessionActive = false;

                StopProtocolHandler();
                WebSocketHandler.CloseWebSocket();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Queues a text protocol to be sent to the gateway (sent in order by the dispatcher task).
        /// </summary>
        public static async Task SendProtocolToGateway(string Protocol)
        {
            try
            {
                if (ProtocolQueues.Instance.ReadyForOperation)
                    ProtocolQueues.Instance.DispatcherQueue.Add(new StringProtocol(Protocol, WebSocketMessageType.Text));

                await Task.Delay(0);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
            }
        }

        /// <summary>
        /// Queues a binary protocol (ZB) to be sent to the gateway.
        /// </summary>
        public static async Task SendBinaryProtocolToGateway(List<byte> Protocol)
        {
            try
            {
                if (ProtocolQueues.Instance.ReadyForOperation)
                    ProtocolQueues.Instance.DispatcherQueue.Add(new BinaryProtocol(Protocol, WebSocketMessageType.Binary));

                await Task.Delay(0);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
            }
        }

        public void UnSubscribeEvents()
        {
            try
            {
                WebSocketHandler.WebSocketConnected -= StartProtocolHandler;
                WebSocketHandler.HandleWebSocketMessages -= WebSocketHandler_HandleWebSocketMessages;
                HandleBinaryProtocol = null;
                HandleFileZB = null;
                HandleClipboardZB = null;
                ImageAccessGranted = null;
                GatewayInitResponseReceived = null;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
