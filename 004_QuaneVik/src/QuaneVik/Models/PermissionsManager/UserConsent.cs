/*
 * Tracks one feature's consent state for a remote client and decides whether that feature's action
 * may run. RequestConsent sends a request to the gateway, and the reply arrives later through
 * UpdateConsent. UpdateConsent records the answer, shows a notification and, on acceptance, runs
 * ExecutableAction. CanExecuteAction reads the same flags, treating a one-time acceptance as
 * single use and a session-wide answer as fixed.
 */
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;

namespace QuaneVik.Models.PermissionsManager {
    public class UserConsent {
        public readonly string FeatureId;
        public readonly string FeatureName;
        private readonly string ClientId;
        /// <summary>
        /// Starts true; when false, CanExecuteAction allows the action without any recorded
        /// acceptance.
        /// </summary>
        public bool IsUserPermissionRequired { get; set; }
        private bool IsPermissionApplicableForSession { get; set; }
        private bool UserAccepted { get; set; }

        /// <summary>
        /// Run by UpdateConsent right after an acceptance; if never set, an acceptance only shows
        /// the notification.
        /// </summary>
        public Action? ExecutableAction { private get; set; }

        public UserConsent(string FeatureId, string FeatureName, string ClientId, IProtocolHandler _) {
            this.FeatureId = FeatureId;
            this.FeatureName = FeatureName;
            this.ClientId = ClientId;
            this.IsUserPermissionRequired = true;
            this.IsPermissionApplicableForSession = false;
            this.UserAccepted = false;
        }

        public bool CanExecuteAction()
        {
            if (!IsUserPermissionRequired) return true;
            return CheckAcceptanceAndReset();
        }

        /// <summary>
        /// A one-time acceptance is used up here: the first call returns true and clears
        /// UserAccepted, so the next call returns false until a new acceptance arrives. A
        /// session-wide acceptance is never cleared, so every later call returns true.
        /// </summary>
        private bool CheckAcceptanceAndReset()
        {
            if (!UserAccepted) return false;
            if (!IsPermissionApplicableForSession)
                UserAccepted = false;
            return true;
        }

        /// <summary>
        /// Sends a compact JSON object with the client id and the id passed in (RequestConsent
        /// passes FeatureId) after the FWD_CONCERN_REQUEST prefix; the answer comes back
        /// asynchronously, not as a return value.
        /// </summary>
        private void RequestUserComfirmation(string FeatureName, string ClientId) {
            var Parameters = new JObject
            {
                {"client_id", ClientId},
                {"feature_id", FeatureName}
            };
            string JsonString = Parameters.ToString(Formatting.None);
            ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_CONCERN_REQUEST} {JsonString}");            
        }

        public void RequestConsent() {
            try {
                // Nothing is sent when consent isn't required or the feature is denied for the
                // session; both cases only log an error.
                if (IsUserPermissionRequired && !IsDeniedForSession())
                    RequestUserComfirmation(FeatureId, ClientId);
                else
                    Logger.Instance?.Error("Cannot send user consent.");
            }
            catch (Exception ex)
            {
                CSharpUtils.CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private bool IsDeniedForSession() {
            return IsPermissionApplicableForSession && !UserAccepted;
        }

        public void UpdateConsent(bool ApplicableForSession, bool AcceptedOnce) {
            // After any session-wide answer, later responses are ignored, so a session accept and
            // a session deny both last for the rest of this object's life.
            if (IsPermissionApplicableForSession) return;
            IsPermissionApplicableForSession = ApplicableForSession;
            UserAccepted = AcceptedOnce;
            if (ApplicableForSession && !AcceptedOnce) {
                Logger.Instance?.Info("User rejected consent for entire session : " + FeatureName + ".");
                string NotifyMessage = string.Format("{0} {1}.",
                    Application.Current.Resources["UserConsent.RejectedPermanently"], FeatureName);
                NotificationService.ShowNewNotification(NotificationSeverity.Failure, NotifyMessage, string.Empty);
            }
            else if (AcceptedOnce) {
                string NotifyMessage = string.Format("{0} {1}.",
                    Application.Current.Resources["UserConsent.Accepted"], FeatureName);
                NotificationService.ShowNewNotification(NotificationSeverity.Success, NotifyMessage, string.Empty);
                ExecutableAction?.Invoke();
            }
            else {
                Logger.Instance?.Info("User rejected for consent : " + FeatureName + ".");

                string NotifyMessage = string.Format("{0} {1}.",
                    Application.Current.Resources["UserConsent.Rejected"], FeatureName);
                NotificationService.ShowNewNotification(NotificationSeverity.Failure, NotifyMessage, string.Empty);
            }
        }
    }
}
