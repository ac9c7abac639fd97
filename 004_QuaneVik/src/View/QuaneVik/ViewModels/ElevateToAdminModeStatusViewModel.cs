/*
 * Watches three protocol messages about switching the session to service (admin) mode and turns
 * them into success and failure events for a toast view, plus an info notification. The
 * constructor stores the protocol handler and three shared detail models, then registers for the
 * three prefixes. HandleProtocol matches each message by prefix and hands the work to the UI
 * thread. The detail models are only read here, so the flags that decide which event fires are set
 * elsewhere. Exceptions are routed to the crash handler.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;

namespace QuaneVik.ViewModels
{
    /// <summary>
    /// This is setup to show TOAST message for elevate to admin mode status
    /// </summary>
    public class ElevateToAdminModeStatusViewModel : ViewModelBase, IProtocolConsumer
    {
        #region Public & Private Properties
        public IProtocolHandler ProtocolHandler { get; private set; }
        /// <summary>
        /// Its isElevateToAdminModeInProgress and IsAssistRunningAsService flags decide both the
        /// installation events and the standard-mode notice.
        /// </summary>
        public ElevateToAdminModeDetails ElevateToAdminModeDetails { get; }
        public RemoteControlDetails RemoteControlDetails { get; }
        public SessionDetails SessionDetails { get; }
        #endregion

        #region Constructor
        public ElevateToAdminModeStatusViewModel
        (
            IProtocolHandler ProtocolHandler,
            ElevateToAdminModeDetails ElevateToAdminModeDetails,
            RemoteControlDetails RemoteControlDetails,
            SessionDetails SessionDetails
        )
        {
            try
            {
                // All models are assigned before RegisterHandlers, so by the time this instance is
                // registered HandleProtocol has each of them to read.
                this.ProtocolHandler = ProtocolHandler;
                this.ElevateToAdminModeDetails = ElevateToAdminModeDetails;
                this.RemoteControlDetails = RemoteControlDetails;
                this.SessionDetails = SessionDetails;

                // Register to events
                RegisterHandlers();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #region Private Methods
        private void RegisterHandlers()
        {
            try
            {
                // Each registered prefix has a branch in HandleProtocol; any other message falls
                // through to the log line.
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_SERVICE_CONFIRM, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_AGENT_SERVICE_DETAILS, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_SERVICE_MODE_RESPONSE_CONTINUE, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        // Implementation is not run in async context using the Task.Factory.StartNew since, sometimes Model is Cleared
        // even before we are setting to false from some other place (we don't know why) and async Task.Factory is taking
        // Long time to run. If we use direct Task.Delay (Which  runs in separate thread pool) It works! So using same pattern
        // below
        #region Event Invokers
        public async void InvokeServiceConfirmSuccess()
        {
            try
            {
                // Raises the same ServiceConfirmSuccess event as HandleServiceConfirm, but only
                // after a 300 ms wait.
                await Task.Delay(300);

                ServiceConfirmSuccess?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #endregion

        #region Events For Listening
        /// <summary>
        /// Event to listener for service confirm reply
        /// </summary>
        public event Action ServiceConfirmSuccess;
        /// <summary>
        /// Raised either for a service-confirm message whose status token is zero or for a continue
        /// response containing error_code.
        /// </summary>
        public event Action ServiceConfirmFailure;
        
        /// <summary>
        /// Event to listener for agent service details
        /// </summary>
        public event Action ServiceAgentInstallationSuccess;
        /// <summary>
        /// Raised only while an elevation is in progress and the assist is not running as a
        /// service.
        /// </summary>
        public event Action ServiceAgentInstallationFailure;
        #endregion
        
        #region Private Methods to support public methods
        private void HandleServiceConfirm(Boolean isSuccess)
        {
            try
            {
                if(isSuccess)
                {
                    ServiceConfirmSuccess?.Invoke();
                }
                else
                {
                    ServiceConfirmFailure?.Invoke();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleAgentServiceDetails()
        {
            try
            {
                // When no elevation is in progress, the details message raises neither
                // installation event; HandleProtocol covers that case with the standard-mode
                // notice instead.
                if(ElevateToAdminModeDetails.isElevateToAdminModeInProgress)
                {
                    if(ElevateToAdminModeDetails.IsAssistRunningAsService)
                    {
                        ServiceAgentInstallationSuccess?.Invoke();
                    }
                    else
                    {
                        ServiceAgentInstallationFailure?.Invoke();
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void HandleServiceModeReponseContinue(String RemainingProtocolToBeProcessed)
        {
            try
            {
                // A plain substring test: error_code anywhere in the text, as key or value, counts
                // as failure, and text without it raises nothing. A null argument makes Contains
                // throw, which is caught here.
                if(RemainingProtocolToBeProcessed.Contains("error_code"))
                {
                    ServiceConfirmFailure?.Invoke();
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
                // Splitting on spaces with empty entries dropped keeps token positions stable when
                // spaces repeat.
                String[] ProtocolTokens = Protocol.Split(new char[] { ' '}, StringSplitOptions.RemoveEmptyEntries);
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_SERVICE_CONFIRM))
                {
                    DelegateThread.PerformAsUIThread(delegate ()
                    {
                        // The third token is the status: tokens A B 0 report failure and A B 2
                        // report success. Fewer than three tokens, or a non-numeric third token,
                        // makes the parse throw inside the delegate.
                        HandleServiceConfirm(Int32.Parse(ProtocolTokens[2])!=0);
                    });
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_AGENT_SERVICE_DETAILS))
                {
                    // HandleAgentServiceDetails checks the in-progress flag itself before raising
                    // an installation event.
                    DelegateThread.PerformAsUIThread(delegate ()
                    {
                        HandleAgentServiceDetails();
                    });
                    
                    // Runs on the calling thread right after the delegate above is queued. When no
                    // elevation is in progress, the assist is not a service, the session is
                    // neither URS nor demo, and control is available, the user gets an info notice
                    // that the session is in standard mode, linked to the elevate action.
                    if (!ElevateToAdminModeDetails.isElevateToAdminModeInProgress &&
                        !ElevateToAdminModeDetails.IsAssistRunningAsService &&
                        !SessionDetails.IsSessionURS &&
                        !SessionDetails.IsDemoOptionEnabled &&
                        RemoteControlDetails.IsControlAvailable)
                    {
                        DelegateThread.PerformAsUIThread(async delegate()
                        {
                            // The notice text goes through a null-conditional ToString, so if the
                            // resource lookup yields null, null text is passed rather than an
                            // exception thrown.
                            await (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Info, Application.Current.Resources["Notify.SessionInStandardMode"]?.ToString(), HyperlinkID.ElevateToAdminMode);
                        }
                        );
                    }
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_SERVICE_MODE_RESPONSE_CONTINUE))
                {
                    DelegateThread.PerformAsUIThread(delegate ()
                    {
                        HandleServiceModeReponseContinue(RemainingProtocolToBeProcessed);
                    });
                }
                else
                {
                    // Reached for messages matching none of the three registered prefixes.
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
