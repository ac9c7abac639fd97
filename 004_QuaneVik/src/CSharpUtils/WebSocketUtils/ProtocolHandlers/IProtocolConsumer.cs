/*
 * Consumer callback taking a protocol string and an optional remaining part, which defaults to
 * empty.
 */
namespace CSharpUtils.WebSocketUtils.ProtocolHandlers
{
    public interface IProtocolConsumer
    {
        void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "");
    }
}
