using System;
using System.Collections.Concurrent;

namespace CSharpUtils.WebSocketUtils.ProtocolHandlers
{
    /// <summary>
    /// The queues between the gateway web socket and the protocol handler's tasks.
    /// </summary>
    public sealed class ProtocolQueues
    {
        public static ProtocolQueues Instance { get; } = new ProtocolQueues();

        // Protocols received from the gateway
        public BlockingCollection<BaseProtocol> ReceiverQueue { get; private set; }

        // Protocols to be sent to the gateway
        public BlockingCollection<BaseProtocol> DispatcherQueue { get; private set; }

        // Input events to be sent to the gateway
        public BlockingCollection<BaseProtocol> InputEventQueue { get; private set; }

        // Protocols meant for image processing
        public BlockingCollection<BaseProtocol> ImageProcessingQueue { get; private set; }

        public bool ReadyForOperation { get; private set; }

        private ProtocolQueues() { }

        /// <summary>
        /// Sets up fresh queues for a connection. Queues of an earlier connection are completed, so their consumers end.
        /// </summary>
        public void SetQueues()
        {
            try
            {
                StopQueues();

                ReceiverQueue = new BlockingCollection<BaseProtocol>();
                DispatcherQueue = new BlockingCollection<BaseProtocol>();
                InputEventQueue = new BlockingCollection<BaseProtocol>();
                ImageProcessingQueue = new BlockingCollection<BaseProtocol>();

                ReadyForOperation = true;
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
            }
        }

        /// <summary>
        /// No more protocols are accepted; consumers end once the queues are empty.
        /// </summary>
        public void StopQueues()
        {
            try
            {
                ReadyForOperation = false;

                ReceiverQueue?.CompleteAdding();
                DispatcherQueue?.CompleteAdding();
                InputEventQueue?.CompleteAdding();
                ImageProcessingQueue?.CompleteAdding();
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
            }
        }
    }
}
