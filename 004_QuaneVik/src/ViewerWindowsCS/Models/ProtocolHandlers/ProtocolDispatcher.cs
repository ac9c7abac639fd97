using System;
using System.Collections.Generic;
using System.Linq;

namespace CSharpUtils.WebSocketUtils.ProtocolHandlers
{
    /// <summary>
    /// Routes a protocol by its first token to the handlers registered for that token.
    /// </summary>
    public class ProtocolDispatcher
    {
        private readonly Dictionary<string, List<IProtocolConsumer>> KeyHandlers = new Dictionary<string, List<IProtocolConsumer>>();

        public void RegisterKeyAndHandler(string Key, IProtocolConsumer Handler)
        {
            try
            {
                lock (KeyHandlers)
                {
                    if (!KeyHandlers.TryGetValue(Key, out var Handlers))
                        KeyHandlers[Key] = Handlers = new List<IProtocolConsumer>();

                    if (!Handlers.Contains(Handler))
                        Handlers.Add(Handler);
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
            }
        }

        /// <summary>
        /// The processor that holds the registrations below this key (e.g. "SHARING_STATUS" below "FWD"), if any.
        /// </summary>
        public ProtocolProcessor GetProtocolProcessor(string Key)
        {
            lock (KeyHandlers)
            {
                if (KeyHandlers.TryGetValue(Key, out var Handlers))
                    return Handlers.OfType<ProtocolProcessor>().FirstOrDefault(Processor => Processor.GetType() == typeof(ProtocolProcessor));
            }

            return null;
        }

        /// <summary>
        /// Takes the key from the start of RemainingProtocolToBeProcessed and passes the rest on to its handlers.
        /// </summary>
        /// <returns>true if handlers were registered for the key</returns>
        public bool Dispatch(string Protocol, string RemainingProtocolToBeProcessed)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(RemainingProtocolToBeProcessed))
                    return false;

                var ProtocolParts = RemainingProtocolToBeProcessed.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                List<IProtocolConsumer> Handlers;
                lock (KeyHandlers)
                {
                    if (!KeyHandlers.TryGetValue(ProtocolParts[0], out var RegisteredHandlers))
                        return false;
                    Handlers = new List<IProtocolConsumer>(RegisteredHandlers);
                }

                string Remaining = ProtocolParts.Length > 1 ? ProtocolParts[1] : string.Empty;
                foreach (var Handler in Handlers)
                    Handler.HandleProtocol(Protocol, Remaining);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}");
            }

            return false;
        }
    }
}
