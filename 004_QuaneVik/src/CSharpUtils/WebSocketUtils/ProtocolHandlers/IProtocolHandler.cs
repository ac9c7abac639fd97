/*
 * Because a handler is also a consumer, handlers can be registered under other handlers and
 * nested.
 */
namespace CSharpUtils.WebSocketUtils.ProtocolHandlers
{
    public interface IProtocolHandler : IProtocolConsumer
    {
        bool RegisterToProtocol(string protocol, IProtocolConsumer handler);
    }
}
