/*
 * Controls whether the send-clipboard-as-keystrokes feature is offered and reports clipboard
 * failures to the user. Visibility depends on two sources. The license callback stores whether
 * clipboard sharing is licensed. When server properties update, the feature is shown only if that
 * flag is true and the server's clipboard setting allows two-way or viewer-to-agent copying. The
 * instance also registers for the clipboard-failed message and turns it into a failure
 * notification, with a separate message when the size was exceeded.
 */
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Windows;
using QuaneVik.ViewModels;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.ServerProperties;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.Models.FeatureDetails
{
    public class SendClipboardKeystrokesDetails : ViewModelBase, IProtocolConsumer
    {
        private readonly IProtocolHandler ProtocolHandler;
        private bool _CanIShowThisFeature = false;
        private LicenseManager LicenseManager { get; set; }
        private ServerProperties.ServerProperties ServerProperties { get; set; }
        /// <summary>
        /// Public and settable, and false until the license manager reports. It is read only when
        /// server properties update.
        /// </summary>
        public bool IsClipboardSharingAllowedByLicense { get; set; } = false;

        /// <summary>
        /// Indicating whether this feature can be shown in this session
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

        public SendClipboardKeystrokesDetails(LicenseManager LicenseManager, ServerProperties.ServerProperties ServerProperties, IProtocolHandler ProtocolHandler)
        {
            try
            {
                // Hidden from the start; only a server properties update can switch it on.
                this.CanIShowThisFeature = false;
                this.LicenseManager = LicenseManager;
                this.LicenseManager.UpdateCanIShowThisFeature[FeaturesList.ClipboardSupport] += LicenseManager_UpdateCanIShowClipboardSharingFeatures;
                this.ServerProperties = ServerProperties;
                // Visibility is recomputed only from this event, so a license change alone does
                // not alter it.
                this.ServerProperties.UpdatedServerProperties += ServerProperties_UpdatedServerProperties;
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
                Logger.Instance?.Debug("Send Clipboard Keystrokes Details initialized successfully");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Register the protocols that this view model needs to handle
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                // Only the clipboard-failed prefix is registered, so HandleProtocol receives no
                // other messages from this handler.
                this.ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_CLIP_FAILED, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        #region License Manager Callbacks
        /// <summary>
        /// Update callback to update the IsClipboardSharingAllowedByLicense variable indicating whether this platform and server version support the necessary details to run this feature.
        /// </summary>
        /// <param name="IsClipboardSharingAllowedByLicense">Whether the license allows clipboard sharing</param>
        private void LicenseManager_UpdateCanIShowClipboardSharingFeatures(bool IsClipboardSharingAllowedByLicense)
        {
            try
            {
                // Only stores the flag; CanIShowThisFeature is not recomputed until the next
                // server properties update.
                this.IsClipboardSharingAllowedByLicense = IsClipboardSharingAllowedByLicense;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        /// <summary>
        /// Server properties has updated
        /// </summary>
        private void ServerProperties_UpdatedServerProperties()
        {
            try
            {
                // Checked first, so an unlicensed session hides the feature regardless of the
                // server's clipboard setting.
                if (!IsClipboardSharingAllowedByLicense)
                {
                    this.CanIShowThisFeature = false;
                    return;
                }
                // Only these two settings permit copying toward the agent. Any other
                // ClipboardSettings value hides the feature.
                if (ServerProperties.ClipboardSetting == ClipboardSettings.AllowTwoWayClipboard || ServerProperties.ClipboardSetting == ClipboardSettings.AllowViewerToAgentClipboard)
                {
                    this.CanIShowThisFeature = true;
                }
                else
                {
                    this.CanIShowThisFeature = false;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        #region Handle Protocol
        /// <summary>
        /// Handle all the registered protocols
        /// </summary>
        /// <param name="Protocol">Command supposed to be executed</param>
        /// <param name="RemainingProtocolToBeProcessed">Remainig to be process to be parsed from the websocket protocol</param>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                // The whole protocol string is split on spaces with empty entries dropped, and the
                // third token decides the message. If it equals the size-exceeded command, the
                // size notification is shown; otherwise the generic copy-failed one. With fewer
                // than three tokens the index throws, and the crash handler runs instead of any
                // notification.
                string[] ProtocolComponents = Protocol.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_CLIP_FAILED))
                {
                    if (ProtocolComponents[2].Equals(ProtocolDefinitions.CMD_SIZE_EXCEEDED))
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["CopySizeExceeded"].ToString());
                    }
                    else
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["CopyFailed"].ToString());
                    }
                }
                else
                {
                    // Reached only for prefixes other than clipboard-failed, which are logged and
                    // ignored.
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n");
                    return;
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
