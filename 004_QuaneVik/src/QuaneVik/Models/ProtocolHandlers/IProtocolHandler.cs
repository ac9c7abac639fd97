/*
 * Defines one contract for handling a protocol string plus optional leftover text.
 */
namespace QuaneVik.Models.ProtocolHandlers
{
    public interface IProtocolHandler
    {
        /// <summary>
        /// Callers omitting the second argument pass an empty string.
        /// </summary>
        void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "");
    }
}
