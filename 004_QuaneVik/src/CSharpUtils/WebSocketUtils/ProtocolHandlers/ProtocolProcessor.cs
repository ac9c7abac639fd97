/*
 * Builds a tree of protocol handlers keyed by the space-separated words of a protocol string, one
 * ProtocolProcessor per level. Registration peels off the first word and either binds the handler
 * to it in this level's dispatcher or hands the rest of the string down to a nested processor,
 * which is itself registered as the handler for that word. Incoming protocols are passed to the
 * dispatcher, and any exception is logged and reported to the crash handler.
 */
using System;
using System.Collections.Generic;
using CSharpUtils.Logger;
using CSharpUtils.CrashHandlerUtil;

namespace CSharpUtils.WebSocketUtils.ProtocolHandlers
{
    public class ProtocolProcessor : IProtocolHandler, IDisposable
    {
        protected bool HasDisposed;
        protected readonly ProtocolDispatcher ProtocolDispatcher = new ProtocolDispatcher();
        /// <summary>
        /// Keeps the nested processors this instance created so that Dispose can clear them.
        /// </summary>
        private readonly List<ProtocolProcessor> ProtocolProcessors = new List<ProtocolProcessor>();
        
        public ProtocolProcessor() { }
        
        public bool RegisterToProtocol(string Protocol, IProtocolConsumer Handler)
        {
            ProtocolProcessor protocolProcessor = null;
            try
            {
                if (string.IsNullOrWhiteSpace(Protocol))
                    return false;
                // Splits at most once, so "chat room join" gives the key "chat" and the rest "room
                // join", which recurses to "room" and then "join", where the handler is bound.
                var protocolParts = Protocol.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                var key = protocolParts[0];
                if (protocolParts.Length == 1)
                {
                    ProtocolDispatcher.RegisterKeyAndHandler(key, Handler);
                    return true;
                }
                if (protocolParts.Length > 1 && !string.IsNullOrWhiteSpace(protocolParts[1]))
                {
                    var remainingProtocol = protocolParts[1];
                    // A key that already has a nested processor reuses it, so registrations
                    // sharing a first word end up in the same subtree.
                    protocolProcessor = ProtocolDispatcher.GetProtocolProcessor(key);
                    if (protocolProcessor != null)
                    {
                        return protocolProcessor.RegisterToProtocol(remainingProtocol, Handler);
                    }
                    protocolProcessor = new ProtocolProcessor();
                    // A new nested processor is only kept and registered under the key if the rest
                    // of the protocol registered; otherwise it is disposed and false is returned.
                    if (!protocolProcessor.RegisterToProtocol(remainingProtocol, Handler))
                    {
                        protocolProcessor?.Dispose();
                        return false;
                    }
                    ProtocolProcessors.Add(protocolProcessor);
                    ProtocolDispatcher.RegisterKeyAndHandler(key, protocolProcessor);
                    return true;
                }
            }
            catch (Exception ex)
            {
                protocolProcessor?.Dispose();
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message, "RegisterToProtocol", 63);
            }
            return false;
        }
        
        public virtual void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                // The remaining, still unprocessed part of the protocol goes to the dispatcher
                // together with the protocol.
                ProtocolDispatcher.Dispatch(Protocol, RemainingProtocolToBeProcessed);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message, "HandleProtocol", 79);
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
        }
        
        protected virtual void Dispose(bool FreeManagedResources)
        {
            try
            {
                if (!HasDisposed)
                {
                    // The finalizer passes false, so the nested processor list is only cleared on
                    // an explicit Dispose.
                    if (FreeManagedResources)
                    {
                        ProtocolProcessors?.Clear();
                    }
                    HasDisposed = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message, "Dispose", 107);
            }
        }
        
        ~ProtocolProcessor()
        {
            Dispose(false);
        }
    }
}
