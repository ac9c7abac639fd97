/*
 * Turns reboot-related protocol messages from the protocol handler into four view events that the
 * customer view listens to. The constructor registers the instance for four protocol prefixes.
 * HandleProtocol then matches each incoming message by prefix and raises the matching event
 * through DelegateThread.PerformAsUIThread. Connection-lost messages count only while the
 * MainViewModel on the main window reports a reboot in progress, and the reboot-initiated event is
 * raised after a 300 ms delay. Failures at each step go to the crash handler instead of
 * propagating to the caller.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using QuaneVik.Resources;
using QuaneVik.Services.Thread;

namespace QuaneVik.ViewModels
{
    /// <summary>
    /// This is setup by Consumer VIEW to notify to user about the target machine reboot status
    /// </summary>
    public class CustomerRebootingViewModel : ViewModelBase, IProtocolConsumer
    {
        #region Public & Private Properties
        /// <summary>
        /// Set once in the constructor; RegisterHandlers reads it, so it has to be assigned before
        /// that call.
        /// </summary>
        private IProtocolHandler ProtocolHandler { get; }
        /// <summary>
        /// Passed in by the creator and exposed for the view to bind; this class never executes it.
        /// </summary>
        public Commands.CommandBase EndSessionCommand { get; private set; }
        #endregion

        #region Constructor
        public CustomerRebootingViewModel
        (
            IProtocolHandler ProtocolHandler,
            Commands.CommandBase EndSessionCommand

        )
        {
            try
            {
                // Must come before RegisterHandlers, which calls into this handler. A null handler
                // makes registration throw inside RegisterHandlers, where it is caught, so
                // construction still finishes.
                this.ProtocolHandler = ProtocolHandler;

                // Register to events
                RegisterHandlers();

                // Still reached when registration fails, because RegisterHandlers catches its own
                // exceptions.
                this.EndSessionCommand = EndSessionCommand;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #region Private Utility Methods
        private void RegisterHandlers()
        {
            try
            {
                // Each prefix registered here has a matching StartsWith branch in HandleProtocol,
                // so adding a prefix needs both.
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_REBOOT_STATUS_INITIATED , this);
                
                //Handle this OTHER_ZS lost event only for the reboot status...
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_ZS, this);
                // Server notifications are registered as a whole; HandleProtocol narrows them to
                // the reboot message id.
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_APPSERVER_NOTIFICATION, this);
                
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_REBOOT_STATUS_RECONNECTED, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        // Implementation is not run in async context using the Task.Factory.StartNew since, sometimes Model is Cleared
        // even before we are setting to false from some other place (we don't know why) and async Task.Factory is taking
        // Long time to run. If we use direct Task.Delay (Which  runs in separate thread pool) It works! So using same pattern
        // below
        #region Events Invokers
        private async void InvokeRebootInitiated()
        {
            try
            {
                // View handlers see RebootInitiated about 300 ms after the message was dispatched.
                await Task.Delay(300);

                // As an async void method it has no caller to receive a handler's exception, so
                // the catch sends it to the crash handler.
                RebootInitiated?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        #endregion
        
        #region Event For View
        /// <summary>
        /// Event for cutomer view to listen to reboot event triggers.
        /// </summary>
        public event Action RebootInitiated;
        /// <summary>
        /// Raised from HandleZSProtocol when a lost state for the agent role arrives during a
        /// reboot.
        /// </summary>
        public event Action RebootUnderProcess;
        /// <summary>
        /// Raised when a server notification carries the reboot message id.
        /// </summary>
        public event Action RebootDoneAndReconnecting;
        /// <summary>
        /// Raised for the reconnected status message, with no delay, unlike RebootInitiated.
        /// </summary>
        public event Action RebootReconnected;
        #endregion
        
        #region Private Methods to support public methods
        private void HandleZSProtocol(string RemainingProtocolToBeProcessed)
        {
            try
            {
                // Reads the shared reboot flag from the main window's view model. If the
                // DataContext is not a MainViewModel, the cast yields null and the resulting
                // exception goes to the crash handler.
                Boolean IsRebootInProgress = (System.Windows.Application.Current.MainWindow.DataContext as MainViewModel).IsRebootInProgress;
                if(!IsRebootInProgress)
                {
                    return;
                }

                // The remaining text must be a JSON object; a parse failure is caught below.
                JObject jObject = JObject.Parse(RemainingProtocolToBeProcessed);

                // Missing keys read as empty strings, so a message without state or c_role raises
                // nothing.
                string ProtocolState = JsonUtils.ReadJsonStringValue(jObject, "state", string.Empty);
                string ProtocolRole = JsonUtils.ReadJsonStringValue(jObject, "c_role", string.Empty);

                // Both conditions must hold: a lost state for any role other than the agent is
                // ignored.
                if (ProtocolState.Equals(ProtocolDefinitions.CMD_LOST) && ProtocolRole.Equals(ProtocolDefinitions.CMD_AGENT))
                {
                    RebootUnderProcess?.Invoke();
                }
                
                return;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
        
        #region IProtocolConsumer Implementation
        public async void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed="")
        {
            try
            {
                // The zero delay is already complete, so the dispatch below happens before
                // HandleProtocol returns.
                await Task.Delay(0);

                // Prefixes are tested in this order, and the first match wins.
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_REBOOT_STATUS_INITIATED))
                {
                    // Display the reboot initiated dialog
                    DelegateThread.PerformAsUIThread(InvokeRebootInitiated);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_ZS))
                {
                    // HandleZSProtocol touches Application.Current.MainWindow, which WPF allows
                    // only from the UI thread, hence the dispatch.
                    DelegateThread.PerformAsUIThread(delegate ()
                    {
                        HandleZSProtocol(RemainingProtocolToBeProcessed);
                    });
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.CMD_APPSERVER_NOTIFICATION))
                {
                    // Parsing and the msg_id check run on the calling thread, and only the event
                    // moves to the UI thread. A notification whose msg_id differs from the reboot
                    // id raises nothing.
                    JObject jObject = JObject.Parse(RemainingProtocolToBeProcessed);
                    string MsgId = JsonUtils.ReadJsonStringValue(jObject, "msg_id", string.Empty);
                    if (ProtocolDefinitions.CMD_APPSERVER_NOTIFICATION_REBOOT_MSG_ID.Equals(MsgId))
                    {
                        DelegateThread.PerformAsUIThread(delegate ()
                        {
                            RebootDoneAndReconnecting?.Invoke();
                        });
                    }
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_REBOOT_STATUS_RECONNECTED))
                {
                    DelegateThread.PerformAsUIThread(delegate ()
                    {
                        RebootReconnected?.Invoke();
                    });
                }
                else
                {
                    // Reached only for a message whose prefix matches none of the four registered
                    // ones.
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n", nameof(HandleProtocol));
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
    }
}
