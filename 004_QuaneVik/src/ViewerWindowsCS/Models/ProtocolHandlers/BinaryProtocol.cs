using System.Collections.Generic;
using System.Net.WebSockets;

namespace CSharpUtils.WebSocketUtils.ProtocolHandlers
{
    /// <summary>
    /// A binary protocol (ZB header line followed by its data) to or from the gateway.
    /// </summary>
    public sealed class BinaryProtocol : BaseProtocol
    {
        public List<byte> Message { get; }

        public BinaryProtocol(List<byte> Message, WebSocketMessageType Type) : base(Type)
        {
            this.Message = Message;
        }
    }
}
