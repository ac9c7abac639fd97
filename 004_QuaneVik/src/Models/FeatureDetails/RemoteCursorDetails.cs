using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Reflection;
using System.Threading.Tasks;
using QuaneVik.Resources;
using QuaneVik.Services.Communication;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Details about remote cursor
    /// </summary>
    public class RemoteCursorDetails : ViewModelBase, IProtocolConsumer
    {
        /// <summary>
        /// Shows whether remote cursor feature is enabled or not from the agent.
        /// </summary>
        private bool _IsShowRemoteCursorActive;
        /// <summary>
        /// Renderer for remote cursor.
        /// </summary>
        private readonly RenderingEngineCommunicator RenderingEngineCommunicator;

        /// <summary>
        /// Protocol handler instance.
        /// </summary>
        private readonly IProtocolHandler ProtocolHandler;

        #region events
        /// <summary>
        /// Event Handle for AgentDetailsParsed.
        /// </summary>
        public event Action AgentDetailsParsed;
        #endregion

        /// <summary>
        /// Flag that represents whether Remote cursor is active.
        /// </summary>
        public bool IsShowRemoteCursorActive
        {
            get
            {
                return _IsShowRemoteCursorActive;
            }
            set
            {
                if (_IsShowRemoteCursorActive != value)
                {
                    _IsShowRemoteCursorActive = value;
                    OnPropertyChanged(nameof(IsShowRemoteCursorActive));
                }
            }
        }

        /// <summary>
        /// Constructor for remote cursor details.
        /// </summary>
        /// <param name="RenderingEngineCommunicator">Rendering engine instance.</param>
        /// <param name="ProtocolHandler">Protocol handler instance</param>
        public RemoteCursorDetails(RenderingEngineCommunicator RenderingEngineCommunicator,
            IProtocolHandler ProtocolHandler)
        {
            try
            {
                // The backing field already starts false, so this raises no PropertyChanged; it
                // only fixes the starting state before any agent settings arrive.
                IsShowRemoteCursorActive = false;
                this.RenderingEngineCommunicator = RenderingEngineCommunicator;
                this.ProtocolHandler = ProtocolHandler;
                // Registration comes after both fields are set, because HandleProtocol reads
                // RenderingEngineCommunicator as soon as a protocol is routed here.
                RegisterHandlers();
                Logger.Instance?.Debug("Remote cursor details initialized successfully", MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Function to register to protocols.
        /// </summary>
        public void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.CMD_CURSOR, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_AGENT_SETTINGS, this);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Implementation of IProtocol Consumer
        /// </summary>
        /// <param name="Protocol"> The Protocol that is received from Protcol handler </param>
        /// <param name="RemainingProtocolToBeProcessed">In case there are multiple protcols appended to each other, the remaining protocol to be
        /// processed will be split and the first protocol will be processed and this variable is used to send the remaining protocols to be processed
        /// </param>
        public async void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                // Task.Delay(0) returns an already completed task, so the rest of this method
                // still runs synchronously on the caller's thread.
                await Task.Delay(0);
                if (Protocol.StartsWith(ProtocolDefinitions.CMD_CURSOR))
                {
                    // Just pass it to RenderingEngine
                    RenderingEngineCommunicator.SendMessage(Protocol);
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_AGENT_SETTINGS))
                {
                    // For agent settings the JSON body travels in RemainingProtocolToBeProcessed.
                    // Protocol only carries the prefix used to pick this branch.
                    ParseAgentSettings(RemainingProtocolToBeProcessed);
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n", nameof(HandleProtocol));
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message, nameof(HandleProtocol));
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Parse the agent settings.
        /// </summary>
        /// <param name="AgentSettings">Agent settings json</param>
        public void ParseAgentSettings(string AgentSettings)
        {
            try
            {
                Newtonsoft.Json.Linq.JObject JsonData = Newtonsoft.Json.Linq.JObject.Parse(AgentSettings);
                IsShowRemoteCursorActive = JsonUtils.ReadJsonBoolValue(JsonData, "isCursorUpdateNeeded", IsShowRemoteCursorActive);
                // Listeners are told only after parsing and reading succeed. A malformed settings
                // string goes to the crash handler, and AgentDetailsParsed is not raised.
                AgentDetailsParsed?.Invoke();
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }
    }
}
