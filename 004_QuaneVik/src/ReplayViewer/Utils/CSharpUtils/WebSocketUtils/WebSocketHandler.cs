using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using CSharpUtils.Logger;

namespace CSharpUtils.WebSocketUtils.WebSocketHandler
{
    public class WebSocketHandler
    {
        /// <summary>
        /// Failures on the current gateway since the last switch; it is reset only when it passes
        /// MaximumRetriesForOneGateway, not on a successful connect.
        /// </summary>
        private int RetrySameGatewayConnectionCount;
        private int MaximumRetriesForOneGateway = 3;
        /// <summary>
        /// Counts every retry made after the network was available, across all gateways.
        /// </summary>
        public int TotalNumberOfRetries { get; set; }

        private CancellationTokenSource _CancellationTokenSource;
        /// <summary>
        /// Allows one send at a time, since a web socket accepts only one outstanding send.
        /// </summary>
        private readonly SemaphoreSlim _sendSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Token of _CancellationTokenSource, replaced on every EstablishConnection; connect,
        /// receive and WebSocketMessageReceiver use it, and CloseWebSocket cancels it.
        /// </summary>
        private CancellationToken CancelToken;
        private Uri SocketURL { get; set; }
        private ClientWebSocket ClientWebSocket { get; set; }
        public ClientWebSocket WebSocketClient => ClientWebSocket;
        private ProxySettings ProxySettings { get; set; }
        private int TimeDelayBetweenRetriesInMilliSeconds = 1000;
        public string GatewayName { get; set; }
        private string WebSocketPath { get; set; }

        public event Action WebSocketConnected; 
        public event Action<List<byte>, WebSocketMessageType> HandleWebSocketMessages;
        public event Action UpdateProxySettings;
        public event Action RetryWithAlternateGateway;

        public bool IsSessionActive { get; set; }
        public bool IsConnectionDown { get; set; }
        /// <summary>
        /// Starts set, so the network counts as up until IsNetworkAvailable is set false; the Wait
        /// in CheckAndRetryGatewayConnection blocks until it is set again.
        /// </summary>
        private readonly ManualResetEventSlim NetworkAvailableEvent = new ManualResetEventSlim(true);
        public bool IsNetworkAvailable
        {
            get => NetworkAvailableEvent.IsSet;
            set
            {
                if (value) NetworkAvailableEvent.Set();
                else NetworkAvailableEvent.Reset();
            }
        }

        public void ConfigureWebSocketHandler(string GatewayName, string WebSocketPath, int MaximumRetriesForOneGateway, ProxySettings ProxySettings)
        {
            try
            {
                this.GatewayName = GatewayName;
                this.WebSocketPath = WebSocketPath;
                this.MaximumRetriesForOneGateway = MaximumRetriesForOneGateway;
                this.ProxySettings = ProxySettings;

                ClientWebSocket = new ClientWebSocket();
                // Receive and send buffers of 64 KB, matching the receive array in
                // ReceiveMessagesFromWebSocket.
                ClientWebSocket.Options.SetBuffer(65536, 65536);

                if (!this.ProxySettings.IsDirectConnection)
                    ClientWebSocket.Options.Proxy = new WebProxy(this.ProxySettings.Host, this.ProxySettings.PortNumber);

                // Credentials are attached only when a proxy was set above, so protected settings
                // on a direct connection are ignored.
                if (this.ProxySettings.IsProxyProtected && ClientWebSocket.Options.Proxy != null)
                    ClientWebSocket.Options.Proxy.Credentials = new NetworkCredential(this.ProxySettings.Username, this.ProxySettings.Password);

                SocketURL = new Uri("wss://" + this.GatewayName + "/" + this.WebSocketPath);
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
        }

        /// <summary>
        /// Sends Message every IntervalInMilliseconds while the socket is open, and stops at the
        /// first check after the socket leaves Open. Because it is async void, its errors are only
        /// logged.
        /// </summary>
        private async void ConfigureEcho(string Message, int IntervalInMilliseconds)
        {
            try
            {
                while (ClientWebSocket.State == WebSocketState.Open)
                {
                    var Buffer = new ArraySegment<byte>(Encoding.ASCII.GetBytes(Message));
                    await ClientWebSocket.SendAsync(Buffer, WebSocketMessageType.Text, true, CancellationToken.None);
                    await Task.Delay(IntervalInMilliseconds);
                }
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
        }

        /// <summary>
        /// Rebuilds the socket with the stored path and ProxySettings but a possibly new gateway,
        /// then connects. It returns once EstablishConnection reaches its first await, so success
        /// or failure shows up later through events and further retries.
        /// </summary>
        public void RetryConnection(string GatewayName, int TimeDelayBetweenRetriesInMilliSeconds = 1000)
        {
            try
            {
                this.GatewayName = GatewayName;
                Logger.Logger.Instance?.Info("Retrying gateway connection: " + this.GatewayName);
                this.TimeDelayBetweenRetriesInMilliSeconds = TimeDelayBetweenRetriesInMilliSeconds;

                // Close existing socket
                CloseWebSocket();

                // Recreate new client socket after closing existing ones as they can only be used once
                ClientWebSocket = new ClientWebSocket();
                ClientWebSocket.Options.SetBuffer(65536, 65536);

                if (!ProxySettings.IsDirectConnection)
                    ClientWebSocket.Options.Proxy = new WebProxy(ProxySettings.Host, ProxySettings.PortNumber);

                if (ProxySettings.IsProxyProtected && ClientWebSocket.Options.Proxy != null)
                    ClientWebSocket.Options.Proxy.Credentials = new NetworkCredential(ProxySettings.Username, ProxySettings.Password);
                
                SocketURL = new Uri("wss://" + this.GatewayName + "/" + WebSocketPath);

                // Retry establishing connection
                EstablishConnection();
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
        }

        /// <summary>
        /// Blocks its thread with Wait or Thread.Sleep before retrying. With
        /// MaximumRetriesForOneGateway at 3, failures one to three each sleep and retry the same
        /// gateway. The fourth failure pushes the count to 4, resets it to 0 and raises
        /// RetryWithAlternateGateway without retrying here.
        /// </summary>
        private void CheckAndRetryGatewayConnection()
        {
            try
            {
                IsConnectionDown = true;

                // Wait for network to connect if not available
                if (!IsNetworkAvailable)
                {
                    Logger.Logger.Instance?.Info("Network not available. Waiting for network");

                    NetworkAvailableEvent.Wait();

                    Logger.Logger.Instance?.Info($"Network available. Proceeding with retrying gateway connection");

                    // update proxy and retry connection
                    UpdateProxySettings?.Invoke();
                    // After a network wait the retry happens at once, without sleeping or adding
                    // to either counter.
                    RetryConnection(GatewayName, TimeDelayBetweenRetriesInMilliSeconds);
                    return;
                }

                // Raised before each counted retry so subscribers can act before the socket is
                // rebuilt.
                UpdateProxySettings?.Invoke();
                TotalNumberOfRetries += 1;

                RetrySameGatewayConnectionCount += 1;
                if (RetrySameGatewayConnectionCount > MaximumRetriesForOneGateway)
                {
                    RetrySameGatewayConnectionCount = 0;
                    Logger.Logger.Instance?.Info("Socket closed without close handshake. Retrying with alternate gateway");
                    RetryWithAlternateGateway?.Invoke();
                }
                else
                {
                    Thread.Sleep((TimeDelayBetweenRetriesInMilliSeconds));
                    Logger.Logger.Instance?.Info("Socket closed without close handshake. Retrying with same gateway");
                    RetryConnection(GatewayName, TimeDelayBetweenRetriesInMilliSeconds);
                }
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions, and every failure ends in
        /// the catch blocks here. Because it awaits the receive loop, it keeps running for the life
        /// of the connection.
        /// </summary>
        public async void EstablishConnection()
        {
            try
            {
                // The old source is disposed and replaced so that a cancellation from an earlier
                // CloseWebSocket does not affect the new connect.
                _CancellationTokenSource?.Dispose();
                _CancellationTokenSource = new CancellationTokenSource();
                CancelToken = _CancellationTokenSource.Token;

                await ClientWebSocket.ConnectAsync(SocketURL, CancelToken);

                Logger.Logger.Instance?.Info("Gateway connection established");

                IsSessionActive = true;
                IsConnectionDown = false;
                WebSocketConnected?.Invoke();
                await ReceiveMessagesFromWebSocket(CancelToken);
            }
            catch (WebSocketException Ex)
            {
                // Both branches retry; matching the exact message text only decides whether the
                // error is logged.
                if (Ex.Message.Equals("Unable to connect to the remote server"))
                {
                    CheckAndRetryGatewayConnection();
                }
                else
                {
                    Logger.Logger.Instance?.Error($"WebSocketException: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
                    CheckAndRetryGatewayConnection();
                }
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
        }

        public async Task SendTextAsync(string Message, CancellationToken CancelToken)
        {
            // Awaited outside the try: if the caller's token cancels the wait, the
            // OperationCanceledException reaches the caller, and Release is not called because the
            // semaphore was never taken.
            await _sendSemaphore.WaitAsync(CancelToken);
            try
            {
                // When the socket is not open, the message is dropped without an error.
                // Encoding.ASCII turns characters outside ASCII into '?'.
                if (ClientWebSocket.State == WebSocketState.Open)
                    await ClientWebSocket.SendAsync(new ArraySegment<byte>(Encoding.ASCII.GetBytes(Message)), WebSocketMessageType.Text, true, CancelToken);
            }
            catch (OperationCanceledException) { }
            catch (WebSocketException e)
            {
                Logger.Logger.Instance?.Error($"WebSocketException: {e.StackTrace}\nErrorMessage: {e.Message}");
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
            finally
            {
                _sendSemaphore.Release();
            }
        }

        public async Task SendBinaryAsync(List<byte> Message, CancellationToken CancelToken)
        {
            await _sendSemaphore.WaitAsync(CancelToken);
            try
            {
                // The caller's token limits only the wait for the semaphore; the send itself uses
                // CancellationToken.None.
                if (ClientWebSocket.State == WebSocketState.Open)
                    await ClientWebSocket.SendAsync(new ArraySegment<byte>(Message.ToArray()), WebSocketMessageType.Binary, true, CancellationToken.None);
            }
            catch (OperationCanceledException) { }
            catch (WebSocketException e)
            {
                Logger.Logger.Instance?.Error($"WebSocketException: {e.StackTrace}\nErrorMessage: {e.Message}");
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
            finally
            {
                _sendSemaphore.Release();
            }
        }

        private async Task ReceiveMessagesFromWebSocket(CancellationToken CancelToken)
        {
            try
            {
                // Partial reads collect in ReceivedMessage until EndOfMessage. A 100,000-byte
                // message read as 65,536 and then 34,464 bytes is handed on once, as one list.
                ArraySegment<byte> ReceiveBuffer = new ArraySegment<byte>(new byte[65536]);
                List<byte> ReceivedMessage = new List<byte>();

                // The CloseSent and CloseReceived states keep the loop reading so the closing
                // handshake can finish.
                while (ClientWebSocket?.State == WebSocketState.Open || ClientWebSocket?.State == WebSocketState.CloseSent || ClientWebSocket?.State == WebSocketState.CloseReceived)
                {
                    WebSocketReceiveResult CurrentReceiveResult = await ClientWebSocket.ReceiveAsync(ReceiveBuffer, CancelToken);

                    if (CurrentReceiveResult.MessageType == WebSocketMessageType.Text || CurrentReceiveResult.MessageType == WebSocketMessageType.Binary)
                    {
                        byte[] Message = new byte[CurrentReceiveResult.Count];
                        Array.Copy(ReceiveBuffer.Array, 0, Message, 0, CurrentReceiveResult.Count);
                        ReceivedMessage.AddRange(Message);

                        if (CurrentReceiveResult.EndOfMessage)
                        {
                            // A copy is passed so the handler may keep it after ReceivedMessage is
                            // cleared for the next message.
                            HandleWebSocketMessages?.Invoke(new List<byte>(ReceivedMessage), CurrentReceiveResult.MessageType);
                            ReceivedMessage.Clear();
                        }
                    }
                    else if (CurrentReceiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        Logger.Logger.Instance?.Info("Close websocket received");
                        // A close from the server ends the loop with no retry, unlike the
                        // WebSocketException path below.
                        CloseWebSocket();
                        return;
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (WebSocketException Ex)
            {
                // If server closes the websocket without close handshake then it is assumed that server encountered some error and needs to be restarted.
                if(Ex.Message.Equals("The remote party closed the WebSocket connection without completing the close handshake."))
                    Logger.Logger.Instance?.Info("WebSocket connection closed without completing the close handshake.");
                else
                    Logger.Logger.Instance?.Error("Error Message: " + Ex.Message);

                // Retries only while IsSessionActive is true; an owner that sets it false stops
                // reconnection after a receive error.
                HandleSocketClosedWithoutCloseHandshake();
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
        }

        /// <summary>
        /// Receives messages on the given web socket (the handler's current one) until it closes.
        /// </summary>
        public async Task WebSocketMessageReceiver(ClientWebSocket WebSocketClient)
        {
            // Runs only for the current socket, with the token of the latest EstablishConnection;
            // any other socket returns at once.
            if (WebSocketClient == ClientWebSocket)
                await ReceiveMessagesFromWebSocket(CancelToken);
        }

        private void HandleSocketClosedWithoutCloseHandshake()
        {
            try
            {
                if (IsSessionActive)
                    CheckAndRetryGatewayConnection();
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
        }

        public void UnSubscribeEvents()
        {
            // Inside the class an event can be assigned null, which drops every subscriber.
            WebSocketConnected = null;
            HandleWebSocketMessages = null;
            UpdateProxySettings = null;
            RetryWithAlternateGateway = null;
        }

        public void CloseWebSocket()
        {
            try
            {
                // Cancelling first interrupts pending operations that use CancelToken. The receive
                // loop swallows OperationCanceledException, so no retry follows from it.
                _CancellationTokenSource?.Cancel();

                if (ClientWebSocket != null)
                {
                    // Abort currently running connection
                    if (ClientWebSocket.State == WebSocketState.Connecting)
                        ClientWebSocket.Abort();

                    if (ClientWebSocket.State == WebSocketState.Open || ClientWebSocket.State == WebSocketState.CloseSent || ClientWebSocket.State == WebSocketState.CloseReceived || ClientWebSocket.State == WebSocketState.Aborted)
                        ClientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing connection", CancellationToken.None);
                    
                    Logger.Logger.Instance?.Info($"Web socket connection (state:{ClientWebSocket.State}) closed");
                }
            }
            catch (WebSocketException Ex)
            {
                Logger.Logger.Instance?.Error($"WebSocketException: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
        }
    }
}
