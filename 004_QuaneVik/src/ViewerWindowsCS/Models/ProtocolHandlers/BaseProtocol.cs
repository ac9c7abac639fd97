using System.Net.WebSockets;

namespace CSharpUtils.WebSocketUtils.ProtocolHandlers
{
    /// <summary>
    /// A protocol message queued between the gateway web socket and its handlers.
    /// </summary>
    public abstract class BaseProtocol
    {
        public WebSocketMessageType Type { get; }

        protected BaseProtocol(WebSocketMessageType Type)
        {
            this.Type = Type;
        }
    }
}
