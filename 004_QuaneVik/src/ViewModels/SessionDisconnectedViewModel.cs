/*
 * Collects why a session connection ended and turns it into a localized Reason string for the
 * disconnected view. The constructor clears Reason, stores the protocol handler and registers for
 * seven prefixes. HandleProtocol maps each incoming message to a DisconnectedReason, and
 * PopulateReason picks the text and logs the cause. An expired-session text stays in place even
 * when an invalid-key message follows it. Exceptions at each level go to the crash handler.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Windows;
using QuaneVik.Resources;

namespace QuaneVik.ViewModels
{
    /// <summary>
    /// This is setup during Session Connection to handle the reason for disconnects from session.
    /// Good where invalid session or other reasons observed 
    /// </summary>
    public class SessionDisconnectedViewModel : ViewModelBase, IProtocolConsumer
    {
        #region Public & Private Properties
        /// <summary>
        /// Used only by RegisterHandlers, so it must be assigned before that call.
        /// </summary>
        private IProtocolHandler ProtocolHandler { get; }
        private String _Reason;
        /// <summary>
        /// Bound by the view; PropertyChanged fires only when the text changes.
        /// </summary>
        public String Reason
        {
            get => _Reason;
            set
            {
                if(_Reason!=value)
                {
                    _Reason = value;
                    this.OnPropertyChanged("Reason");
                }
            }
        }
        #endregion

        #region Public Methods
        public void PopulateReason(DisconnectedReason DisconnectedReason)
        {
            try
            {
                switch (DisconnectedReason)
                {
                    case DisconnectedReason.SessionExpired:
                        Logger.Instance?.Error("Session Key Expired.", nameof(PopulateReason));
                        Reason = Application.Current.Resources["SessionExpired"].ToString();
                        break;
                    case DisconnectedReason.InvalidSessionKey:
                        Logger.Instance?.Error("Invalid Session Key.", nameof(PopulateReason));
                        // If Reason already holds the SessionExpired text, an invalid-key message
                        // leaves it alone; otherwise the invalid-key text replaces it. Reason must
                        // be non-null here, which the constructor's empty initial value ensures.
                        if(!Reason.Equals(Application.Current.Resources["SessionExpired"].ToString()))
                        {
                            Reason = Application.Current.Resources["InvalidSessionKey"].ToString();
                        }
                        break;
                    case DisconnectedReason.InvalidBuildVersion:
                        Reason = Application.Current.Resources["ClientError"].ToString();
                        Logger.Instance?.Error("Invalid Build Version received by gateway.", nameof(PopulateReason));
                        break;
                    // Gateway exceptions and an unreachable app server show the same
                    // ServerNotReachable text; only the log line tells them apart.
                    case DisconnectedReason.ExceptionInGateway:
                        Logger.Instance?.Error("Gateway threw exception.", nameof(PopulateReason));
                        Reason = Application.Current.Resources["ServerNotReachable"].ToString();
                        break;
                    case DisconnectedReason.AppServerNotReachable:
                        Logger.Instance?.Error("App Server not reachable.", nameof(PopulateReason));
                        Reason = Application.Current.Resources["ServerNotReachable"].ToString();
                        break;
                    // Any other enum value is logged and shown with the invalid-key text.
                    default:
                        Logger.Instance?.Error(string.Format("Unhandled DisconnectedReason: {0}", DisconnectedReason), nameof(PopulateReason));
                        Reason = Application.Current.Resources["InvalidSessionKey"].ToString();
                        break;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
        #region IProtocolConsumer Implementation
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                String[] ProtocolTokens = Protocol.Split(new char[] { ' '}, StringSplitOptions.RemoveEmptyEntries);

                // The invalid-key prefix is compared against the message as received, while the
                // checks below compare the upper-cased message.
                if (Protocol.StartsWith(ProtocolDefinitions.INIT_INVALID_KEY))
                {
                    PopulateReason(DisconnectedReason.InvalidSessionKey);
                }
                else if (Protocol.ToUpper().StartsWith(ProtocolDefinitions.INIT_SESSION_EXPIRED))
                {
                    PopulateReason(DisconnectedReason.SessionExpired);
                }
                else if (Protocol.ToUpper().StartsWith(ProtocolDefinitions.CMD_INVALID_PROTOCOL))
                {
                    // An invalid-protocol message is only logged; Reason keeps its current text.
                    Logger.Instance?.Error("Invalid Protocol sent to gateway.", nameof(HandleProtocol));
                }
                else if (Protocol.ToUpper().StartsWith(ProtocolDefinitions.INIT_INVALID_VERSION))
                {
                    PopulateReason(DisconnectedReason.InvalidBuildVersion);
                }
                else if (Protocol.ToUpper().StartsWith(ProtocolDefinitions.INIT_DBPROXY) ||
                          Protocol.ToUpper().StartsWith(ProtocolDefinitions.INIT_RECONNECT_LATER))
                {
                    // Both the database-proxy and the reconnect-later prefixes are treated as an
                    // unreachable app server.
                    PopulateReason(DisconnectedReason.AppServerNotReachable);
                }
                else if (Protocol.ToUpper().StartsWith(ProtocolDefinitions.INIT_EXCEPTION))
                {
                    PopulateReason(DisconnectedReason.ExceptionInGateway);
                }
                else
                {
                    // Reached for messages matching none of the registered prefixes.
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n", nameof(HandleProtocol));
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #region Private methods
        private void RegisterHandlers()
        {
            try
            {
                // These seven prefixes correspond to the branches of HandleProtocol;
                // CMD_INVALID_PROTOCOL is registered too, but it only logs.
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_INVALID_KEY, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_DBPROXY, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_RECONNECT_LATER, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_INVALID_PROTOCOL, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_SESSION_EXPIRED, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_INVALID_VERSION, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_EXCEPTION, this);

            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
        #region Constructor
        public SessionDisconnectedViewModel(IProtocolHandler ProtocolHandler)
        {
            try
            {
                // Must come first: the InvalidSessionKey branch of PopulateReason calls
                // Reason.Equals, so Reason must not be null when a message arrives.
                Reason = String.Empty;
                this.ProtocolHandler = ProtocolHandler;
                // A null handler makes registration throw inside RegisterHandlers, where it is
                // caught, leaving this instance unregistered.
                RegisterHandlers();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
    }
}
