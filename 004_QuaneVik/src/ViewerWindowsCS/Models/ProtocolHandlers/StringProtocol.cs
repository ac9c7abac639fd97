using System.Net.WebSockets;

namespace CSharpUtils.WebSocketUtils.ProtocolHandlers
{
    /// <summary>
    /// A text protocol line (or lines) to or from the gateway.
    /// </summary>
    public sealed class StringProtocol : BaseProtocol
    {
        public string Message { get; set; }

        public StringProtocol(string Message, WebSocketMessageType Type) : base(Type)
        {
            this.Message = Message;
        }
    }
}
