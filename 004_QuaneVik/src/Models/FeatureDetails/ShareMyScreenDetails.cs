using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Reflection;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    /// <summary>
    /// Tracks whether the share-my-screen option is shown, as the license allows, and answers
    /// role-change requests arriving through the protocol handler.
    /// </summary>
    public class ShareMyScreenDetails : ViewModelBase, IProtocolConsumer
    {
        /// <summary>
        /// License Management for the customer is done here
        /// </summary>
        private LicenseManager LicenseManager { get; }
        readonly ProtocolHandler ProtocolHandler;
        readonly SessionDetails.SessionDetails SessionDetails;
        private bool _CanIShowThisFeature;
        
        /// <summary>
        /// Flag to represent whether the SwapScreen should be shown or not
        /// </summary>
        public bool CanIShowThisFeature
        {
            get
            {
                return _CanIShowThisFeature;
            }
            set
            {
                if (_CanIShowThisFeature != value)
                {
                    _CanIShowThisFeature = value;
                    OnPropertyChanged(nameof(CanIShowThisFeature));
                }
            }
        }

        /// <summary>
        /// Constructor of ShareMyScreenDetails
        /// </summary>
        /// <param name="LicenseManager">License Manager of the session tracking the features based on the license</param>
        public ShareMyScreenDetails(LicenseManager LicenseManager, ProtocolHandler ProtocolHandler, SessionDetails.SessionDetails SessionDetails)
        {
            try
            {
                // This option starts visible, unlike the other features; the license callback can
                // later set it either way.
                CanIShowThisFeature = true;
                this.LicenseManager = LicenseManager;
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.SwapScreen] += LicenseManager_UpdateCanIShowShareMyScreen;
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
                this.SessionDetails = SessionDetails;
                Logger.Instance?.Debug("Share my screen details initialized successfully", MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Updates the Show Swap Screen Feature
        /// </summary>
        /// <param name="CanIShowThisFeature">Whether the license allows this feature</param>
        private void LicenseManager_UpdateCanIShowShareMyScreen(bool CanIShowThisFeature)
        {
            try
            {
                // The license value is passed through as is, so the license can both hide and
                // re-show the option.
                this.CanIShowThisFeature = CanIShowThisFeature;
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Register the Handlers to protocol
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(Resources.ProtocolDefinitions.ACT_ROLE_CHANGE, this);
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Implementation of IProtocol Consumer
        /// </summary>
        /// <param name="Protocol"> The Protocol that is received from Protcol handler </param>
        /// <param name="RemainingProtocolToBeProcessed">In case there are multiple protcols appended to each other, the remaining protocol to be
        /// processed will be split and the first protocol will be processed and this variable is used to send the remaining protocols to be processed
        /// </param>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                string[] ProtocolInTokens = Protocol.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // The third token must equal CMD_REQUEST; other role-change messages fall through
                // to the log. The && means the index is read only after the prefix matches. A
                // matching message with fewer than three tokens throws and reaches the crash
                // handler. The reply is ACT_ROLE_CHANGE, then REJECTED USER_DONOT_SUPPORT, then
                // this client's ID.
                if (Protocol.StartsWith(Resources.ProtocolDefinitions.ACT_ROLE_CHANGE) && ProtocolInTokens[2].Equals(Resources.ProtocolDefinitions.CMD_REQUEST))
                {
                    //Share my screen requests are always rejected as not supported
                    ProtocolHandler.SendProtocolToGateway(Resources.ProtocolDefinitions.ACT_ROLE_CHANGE + " REJECTED USER_DONOT_SUPPORT " + (SessionDetails.ClientID));
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n", MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception E)
            {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }
    }
}
