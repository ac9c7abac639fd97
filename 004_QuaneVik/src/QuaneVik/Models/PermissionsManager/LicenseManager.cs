/*
 * Turns a subscription message received over the websocket protocol into a per-feature
 * availability state for the session, then pushes that state to the UI. The constructor seeds
 * every feature as NotAvailableInEdition and registers for INIT_FEATURES. HandleProtocol passes
 * the payload to ParseSubscriptionDetails, which parses the JSON once and fans it out to parallel
 * workers for license type, client details, client properties, and a chained
 * license-then-permissions step. That chain first decides from the permissions module whether the
 * session is URS, raises licensed features to RestrictedByAdmin, raises admin-permitted ones to
 * Available, and demotes admin-mode dependents. Afterwards every registered visibility callback is
 * invoked, and CheckIfFeatureAvailable later gates each use and shows a notice for blocked
 * features.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using System.Windows;

namespace QuaneVik.Models.PermissionsManager
{
    /// <summary>
    /// Keeps one FeatureAvailability value per FeaturesList member and answers visibility and
    /// usability queries from it; it receives its input as an IProtocolConsumer registered for
    /// INIT_FEATURES.
    /// </summary>
    public class LicenseManager : IProtocolConsumer
    {
        /// <summary>
        /// JSON keys read from the subscription message: "permissions" holds "module" and
        /// "features", and each license object holds "edition" and "features".
        /// </summary>
        private const string Permissions = "permissions";
        private const string Features = "features";
        private const string Module = "module";
        private const string Edition = "edition";
        private const string RemoteAccessLicense = "remote_access_license";
        private const string RemoteSupportLicense = "remote_support_license";

        /// <summary>
        /// Display names used in log lines and in notification text, looked up through
        /// GetFeatureName.
        /// </summary>
        public static Dictionary<FeaturesList, string> FeatureNames { get; } = new Dictionary<FeaturesList, string>()
        {
            { FeaturesList.InviteTechnician, "Invite Technician" },
            { FeaturesList.ElevateToAdminMode, "Elevate to Admin Mode" },
            { FeaturesList.CtrlAltDelSupport, "Ctrl+Alt+Del Support" },
            { FeaturesList.CredentialManager, "Credential Manager" },
            { FeaturesList.DisableInput, "Disable Input" },
            { FeaturesList.BlackenScreen, "Blacken Screen" },
            { FeaturesList.ClipboardSupport,"Clipboard Support" },
            { FeaturesList.TakeScreenShot,"ScreenShot" },
            { FeaturesList.RemotePrint, "Remote Print" },
            { FeaturesList.PowerOptions, "Power Options" },
            { FeaturesList.FileTransferFull, "File Transfer" },
            { FeaturesList.InstantChat,"Chat" },
            { FeaturesList.SessionNotes, "Session Notes" },
            { FeaturesList.MultiMonitor, "Multi Monitor" },
            { FeaturesList.SwapScreen, "Swap Screen" },
            { FeaturesList.Deployment, "Setup URS" },
            { FeaturesList.ExecuteScript, "Remote Script" },
            { FeaturesList.VirtualMonitor, "Virtual Monitor" },
        };
        /// <summary>
        /// Display names for the plan, looked up through GetEditionName; the Trial entry also
        /// serves as its fallback.
        /// </summary>
        public static Dictionary<EditionType, string> EditionNames { get; } = new Dictionary<EditionType, string>()
        {
            { EditionType.Trial, "Trial" },
            { EditionType.Free, "Free" },
            { EditionType.Standard, "Standard" },
            { EditionType.Professional, "Professional" },
            { EditionType.Enterprise, "Enterprise" },
        };
        /// <summary>
        /// Maps admin permission strings from permissions.features to features, used by
        /// ProcessStandardFeaturePermissions. It has no key for ExecuteScript or VirtualMonitor, so
        /// the license step alone sets those two.
        /// </summary>
        public static Dictionary<string, FeaturesList> PermissionToFeatureMap { get; } = new Dictionary<string, FeaturesList>()
        {
            {"INTERNAL_TECH_INVITE",FeaturesList.InviteTechnician },
            {"SHARE_MY_SCREEN",FeaturesList.SwapScreen },
            {"SERVICE_MODE",FeaturesList.ElevateToAdminMode },
            {"SEND_CTRL_ALT_DEL",FeaturesList.CtrlAltDelSupport },
            {"DISABLE_INPUT",FeaturesList.DisableInput },
            {"BLACKEN_SCREEN",FeaturesList.BlackenScreen },
            {"CLIPBOARD_SHARING",FeaturesList.ClipboardSupport },
            {"SCREENSHOT",FeaturesList.TakeScreenShot },
            {"REMOTE_PRINT",FeaturesList.RemotePrint },
            {"POWER_OPTIONS",FeaturesList.PowerOptions },
            {"FILE_TRANSFER",FeaturesList.FileTransferFull },
            {"SESSION_NOTES",FeaturesList.SessionNotes },
            {"CHAT",FeaturesList.InstantChat },
            {"MULTIPLE_MONITOR_NAVIGATION",FeaturesList.MultiMonitor },
            {"CREDENTIAL_MANAGER",FeaturesList.CredentialManager },
            {"DEPLOYMENT",FeaturesList.Deployment }
        };

        /// <summary>
        /// License feature strings for sessions where IsSessionURS is false, read from
        /// remote_support_license.
        /// </summary>
        public static Dictionary<string, FeaturesList> RemoteSupportLicenseToFeaturesMap { get; } = new Dictionary<string, FeaturesList>()
        {
            {"SESSION_TRANSFER_OR_INVITE_TECHNICIAN",FeaturesList.InviteTechnician },
            {"TWO_WAY_SCREEN_SHARING",FeaturesList.SwapScreen },
            {"SEND_CTRL_ALT_DEL",FeaturesList.CtrlAltDelSupport },
            {"CLIPBOARD_SHARING",FeaturesList.ClipboardSupport },
            {"CAPTURE_SCREEN_SHOT",FeaturesList.TakeScreenShot },
            {"REMOTE_PRINT",FeaturesList.RemotePrint },
            {"POWER_OPTIONS",FeaturesList.PowerOptions },
            {"FILE_TRANSFER",FeaturesList.FileTransferFull },
            {"INSTANT_CHAT",FeaturesList.InstantChat },
            {"SESSION_NOTES",FeaturesList.SessionNotes },
            {"MULTIPLE_MONITOR_NAVIGATION",FeaturesList.MultiMonitor },
            {"RESTRICT_USER_INTERACTION",FeaturesList.DisableInput },
            {"CREDENTIAL_MANAGER",FeaturesList.CredentialManager },
            {"DEPLOYMENT",FeaturesList.Deployment }, 
            {"REMOTE_SCRIPT", FeaturesList.ExecuteScript },
            {"VIRTUAL_MONITOR", FeaturesList.VirtualMonitor },
        };
        /// <summary>
        /// License feature strings for URS sessions, read from remote_access_license; many keys
        /// carry a URS_ prefix that the remote-support map lacks.
        /// </summary>
        public static Dictionary<string, FeaturesList> RemoteAccessLicenseToFeaturesMap { get; } = new Dictionary<string, FeaturesList>()
        {
            {"URS_SESSION_TRANSFER_OR_INVITE_TECHNICIAN",FeaturesList.InviteTechnician },
            {"TWO_WAY_SCREEN_SHARING",FeaturesList.SwapScreen },
            {"URS_SEND_CTRL_ALT_DEL",FeaturesList.CtrlAltDelSupport },
            {"CLIPBOARD_SHARING",FeaturesList.ClipboardSupport },
            {"URS_CAPTURE_SCREEN_SHOT",FeaturesList.TakeScreenShot },
            {"URS_REMOTE_PRINT",FeaturesList.RemotePrint },
            {"URS_POWER_OPTIONS",FeaturesList.PowerOptions },
            {"URS_FILE_TRANSFER",FeaturesList.FileTransferFull },
            {"INSTANT_CHAT",FeaturesList.InstantChat },
            {"URS_SESSION_NOTES",FeaturesList.SessionNotes },
            {"URS_MULTIPLE_MONITOR_NAVIGATION",FeaturesList.MultiMonitor },
            {"URS_RESTRICT_USER_INTERACTION",FeaturesList.DisableInput },
            {"CREDENTIAL_MANAGER",FeaturesList.CredentialManager },
            {"DEPLOYMENT",FeaturesList.Deployment },
            {"REMOTE_SCRIPT",FeaturesList.ExecuteScript },
            {"VIRTUAL_MONITOR",FeaturesList.VirtualMonitor },
        };
        /// <summary>
        /// Features that ProcessDependantFeatures demotes from Available to RestrictedByAdmin while
        /// ElevateToAdminMode is still RestrictedByAdmin.
        /// </summary>
        public static HashSet<FeaturesList> AdminModeDependentFeatures { get; } = new HashSet<FeaturesList>()
        {
            FeaturesList.PowerOptions,
            FeaturesList.BlackenScreen,
            FeaturesList.DisableInput,
            FeaturesList.RemotePrint,
        };

        private IProtocolHandler ProtocolHandler { get; }
        private SessionDetails.SessionDetails SessionDetails { get; }
        /// <summary>
        /// Current state of each feature. Every enum member gets a key at construction, so the
        /// indexer reads in this class find an entry for any FeaturesList value.
        /// </summary>
        private Dictionary<FeaturesList, FeatureAvailability> FeatureAvailabilityDictionary { get; }
        private LicenseType LicenseType { get; set; }
        private EditionType EditionType { get; set; }

        /// <summary>
        /// Visibility callback per feature. Every key is pre-added with null, so consumers assign
        /// an entry and UpdateUIBasedOnLicense skips those left null.
        /// </summary>
        public Dictionary<FeaturesList, Action<bool>> UpdateCanIShowThisFeature { get; }
        /// <summary>
        /// Raised with the VIEW_ONLY_ACCESS flag from client_properties; the value is passed on
        /// here and is not stored.
        /// </summary>
        public event Action<bool> UpdateIsViewOnlyAccess;
        public LicenseManager(SessionDetails.SessionDetails SessionDetails, IProtocolHandler ProtocolHandler)
        {
            try
            {
                // Both dictionaries are created and filled before the handler is registered, so an
                // INIT_FEATURES message handled straight after registration finds every key in
                // place.
                this.FeatureAvailabilityDictionary = new Dictionary<FeaturesList, FeatureAvailability>();
                this.UpdateCanIShowThisFeature = new Dictionary<FeaturesList, Action<bool>>();
                InitFeatureAvailabilityDictionary();

                this.SessionDetails = SessionDetails;
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
            }
            catch (Exception ex)
            {
                // Any failure here is passed to the crash handler and is not rethrown, so the
                // object can exist with a dictionary left unfilled or without protocol
                // registration.
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        private void InitFeatureAvailabilityDictionary()
        {
            try
            {
                // Enumerates the enum at run time, so a feature added to FeaturesList starts out
                // NotAvailableInEdition with no callback.
                foreach (FeaturesList feature in Enum.GetValues(typeof(FeaturesList)))
                {
                    this.FeatureAvailabilityDictionary.Add(feature, FeatureAvailability.NotAvailableInEdition);
                    this.UpdateCanIShowThisFeature.Add(feature, null);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        private void RegisterHandlers()
        {
            try
            {
                this.ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_FEATURES, this);
            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message, "RegisterHandlers");
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Matches by prefix: any protocol starting with INIT_FEATURES is treated as a subscription
        /// message, and RemainingProtocolToBeProcessed must carry its JSON body.
        /// </summary>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                if (Protocol.StartsWith(ProtocolDefinitions.INIT_FEATURES))
                {
                    ParseSubscriptionDetails(RemainingProtocolToBeProcessed);
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n", "HandleProtocol");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Applies the admin permission list after the license step has run; missing "permissions"
        /// or "features" only logs and leaves every feature as the license step left it.
        /// </summary>
        private void ProcessPermissions(JObject ParsedMessage)
        {
            try
            {
                if (!ParsedMessage.ContainsKey(LicenseManager.Permissions))
                {
                    Logger.Instance?.Error("Couldn't find permissions in SubscriptionDetails", "ProcessPermissions");
                    return;
                }
                JObject Permissions = ParsedMessage[LicenseManager.Permissions].ToObject<JObject>();
                if (Permissions.ContainsKey(LicenseManager.Features))
                {
                    // ToObject<string[]> throws if "features" is not an array of strings; the
                    // catch below absorbs it, so no permission is applied.
                    UpdateFeaturesAvailabilityBasedOnAdminPermissions(Permissions[LicenseManager.Features].ToObject<string[]>());
                }
                else
                {
                    Logger.Instance?.Error("Couldn't find features in permissions of SubscriptionDetails", "ProcessPermissions");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Sets IsSessionURS from permissions.module first, because the choice of license object
        /// below, and later the feature map and the elevation rule, depend on it.
        /// </summary>
        private void ParseLicenseEditionAndFeaturesByModule(JObject ParsedMessage)
        {
            try
            {
                // If permissions or module is missing, IsSessionURS keeps whatever value
                // SessionDetails already held, and that value picks the license object.
                if (!ParsedMessage.ContainsKey(LicenseManager.Permissions) ||
                    !ParsedMessage[LicenseManager.Permissions].ToObject<JObject>().ContainsKey(LicenseManager.Module))
                {
                    Logger.Instance?.Error("Couldn't find permissions or module in SubscriptionDetails", "ParseLicenseEditionAndFeaturesByModule");
                }
                else
                {
                    UpdateIfSessionURS(ParsedMessage[LicenseManager.Permissions][LicenseManager.Module].ToObject<string>());
                }

                // A URS session reads only remote_access_license and other sessions only
                // remote_support_license; if the matching object is absent, the features stay
                // NotAvailableInEdition and the edition keeps its prior value.
                if (this.SessionDetails.IsSessionURS && ParsedMessage.ContainsKey(RemoteAccessLicense))
                {
                    ProcessLicenseEditionAndFeatures(ParsedMessage[RemoteAccessLicense].ToObject<JObject>());
                }
                else if (!this.SessionDetails.IsSessionURS && ParsedMessage.ContainsKey(RemoteSupportLicense))
                {
                    ProcessLicenseEditionAndFeatures(ParsedMessage[RemoteSupportLicense].ToObject<JObject>());
                }
                else
                {
                    Logger.Instance?.Error("Couldn't find license details in SubscriptionDetails", "ParseLicenseEditionAndFeaturesByModule");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Edition and features are read independently, so a license object with only one of the
        /// two keys still applies that one.
        /// </summary>
        private void ProcessLicenseEditionAndFeatures(JObject LicenseEditionAndFeatures)
        {
            try
            {
                if (LicenseEditionAndFeatures.ContainsKey(LicenseManager.Edition))
                {
                    UpdateEditionType(LicenseEditionAndFeatures[LicenseManager.Edition].ToObject<string>());
                }
                else
                {
                    Logger.Instance?.Error("Couldn't find edition in LicenseEditionAndFeatures of SubscriptionDetails", "ProcessLicenseEditionAndFeatures");
                }
                if (LicenseEditionAndFeatures.ContainsKey(LicenseManager.Features))
                {
                    UpdateFeaturesAvailabilityBasedOnLicenseAndSessionType(LicenseEditionAndFeatures[LicenseManager.Features].ToObject<string[]>());
                }
                else
                {
                    Logger.Instance?.Error("Couldn't find features in LicenseEditionAndFeatures of SubscriptionDetails", "ProcessLicenseEditionAndFeatures");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Reads the top-level "license_type" string; an unknown value is logged and leaves
        /// LicenseType unchanged.
        /// </summary>
        private void ProcessLicenseType(JObject ParsedMessage)
        {
            try
            {
                if (ParsedMessage.ContainsKey("license_type"))
                {
                    UpdateLicenseType(ParsedMessage["license_type"].ToObject<string>());
                }
                else
                {
                    Logger.Instance?.Error("Couldn't find license_type in SubscriptionDetails", "ProcessLicenseType");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }
        /// <summary>
        /// Calls UpdateAction only when Key is present. A missing key or a failing setter is logged
        /// or caught here, so the caller's other keys are still processed.
        /// </summary>
        private void UpdateClientDetails(JObject ClientDetails, string Key, Action<string> UpdateAction)
        {
            try
            {
                if (ClientDetails.ContainsKey(Key))
                {
                    UpdateAction(ClientDetails[Key].ToObject<string>());
                }
                else
                {
                    Logger.Instance?.Error("Couldn't find " + Key + " in ClientDetails of SubscriptionDetails", "UpdateClientDetails");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }
        /// <summary>
        /// Copies four client_details strings onto SessionDetails one by one; each missing key
        /// leaves the matching property unchanged.
        /// </summary>
        private void ProcessClientDetails(JObject ParsedMessage)
        {
            try
            {
                if (!ParsedMessage.ContainsKey("client_details"))
                {
                    Logger.Instance?.Error("Couldn't find client_details in SubscriptionDetails", "ProcessClientDetails");
                    return;
                }
                JObject ClientDetails = ParsedMessage["client_details"].ToObject<JObject>();
                UpdateClientDetails(ClientDetails, "zsoid", (value) => this.SessionDetails.Zsoid = value);
                UpdateClientDetails(ClientDetails, "clientId", (value) => this.SessionDetails.ClientID = value);
                UpdateClientDetails(ClientDetails, "emailId", (value) => this.SessionDetails.TechnicianEmail = value);
                UpdateClientDetails(ClientDetails, "zuid", (value) => this.SessionDetails.Zuid = value);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }
        /// <summary>
        /// Raises UpdateIsViewOnlyAccess only when VIEW_ONLY_ACCESS exists; if the value cannot
        /// convert to bool, the exception is caught and no event fires.
        /// </summary>
        private void ProcessClientProperties(JObject ParsedMessage)
        {
            try
            {
                if (!ParsedMessage.ContainsKey("client_properties"))
                {
                    Logger.Instance?.Error("Couldn't find client_properties in SubscriptionDetails", "ProcessClientProperties");
                    return;
                }
                JObject ClientProperties = ParsedMessage["client_properties"].ToObject<JObject>();
                if (ClientProperties.ContainsKey("VIEW_ONLY_ACCESS"))
                {
                    this.UpdateIsViewOnlyAccess?.Invoke(ClientProperties["VIEW_ONLY_ACCESS"].ToObject<bool>());
                }
                else
                {
                    Logger.Instance?.Error("Couldn't find VIEW_ONLY_ACCESS in ClientProperties of SubscriptionDetails", "ProcessClientProperties");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Entry point for a subscription payload. It parses it, runs the section handlers and then
        /// refreshes the UI callbacks. A parse failure reaches the crash handler and skips the UI
        /// refresh.
        /// </summary>
        private void ParseSubscriptionDetails(string SubscriptionDetails)
        {
            try
            {
                // Strips every leading and trailing double-quote character, so a payload sent as a
                // quoted string becomes bare JSON before JObject.Parse.
                SubscriptionDetails = SubscriptionDetails.Trim('\"');
                JObject ParsedMessage = JObject.Parse(SubscriptionDetails);
                // The four sections run concurrently on thread-pool threads and write to different
                // state. The calling thread blocks until all finish, and each handler catches its
                // own exceptions.
                Task.WaitAll(new List<Task>()
                {
                    Task.Run(()=>ProcessLicenseType(ParsedMessage)),
                    Task.Run(()=>ProcessClientDetails(ParsedMessage)),
                    Task.Run(()=>ProcessClientProperties(ParsedMessage)),
                    Task.Run(()=>
                    {
                        // Order matters inside this task: the license step must run first to set
                        // IsSessionURS and RestrictedByAdmin, so the permission step can then
                        // raise features to Available and judge elevation dependents.
                        ParseLicenseEditionAndFeaturesByModule(ParsedMessage);
                        ProcessPermissions(ParsedMessage);
                    })
                }.ToArray());
                // Runs on the protocol-handling thread after all workers finish, so callbacks see
                // the final state of every feature.
                UpdateUIBasedOnLicense();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Maps "TRIAL" and "LICENSED" onto LicenseType; any other string, including null, is
        /// logged and the previous value stays.
        /// </summary>
        private void UpdateLicenseType(string value)
        {
            try
            {
                switch (value)
                {
                    case "TRIAL":
                        this.LicenseType = LicenseType.Trial;
                        break;
                    case "LICENSED":
                        this.LicenseType = LicenseType.Licensed;
                        break;
                    default:
                        Logger.Instance?.Error("Unhandled license type: " + value, "UpdateLicenseType");
                        break;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// "REMOTE_SUPPORT" clears and "UNATTENDED_ACCESS" sets IsSessionURS; any other module
        /// string is logged and leaves the flag as it was.
        /// </summary>
        private void UpdateIfSessionURS(string value)
        {
            try
            {
                switch (value)
                {
                    case "REMOTE_SUPPORT":
                        this.SessionDetails.IsSessionURS = false;
                        break;
                    case "UNATTENDED_ACCESS":
                        this.SessionDetails.IsSessionURS = true;
                        break;
                    default:
                        Logger.Instance?.Error("Unhandled license type: " + value, "UpdateIfSessionURS");
                        break;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Maps the five edition strings onto EditionType; an unknown string is logged and the
        /// previous edition stays, which GetEditionName then reports.
        /// </summary>
        private void UpdateEditionType(string value)
        {
            try
            {
                switch (value)
                {
                    case "TRIAL":
                        this.EditionType = EditionType.Trial;
                        break;
                    case "FREE":
                        this.EditionType = EditionType.Free;
                        break;
                    case "STANDARD":
                        this.EditionType = EditionType.Standard;
                        break;
                    case "PROFESSIONAL":
                        this.EditionType = EditionType.Professional;
                        break;
                    case "ENTERPRISE":
                        this.EditionType = EditionType.Enterprise;
                        break;
                    default:
                        Logger.Instance?.Error("Unhandled edition type: " + value, "UpdateEditionType");
                        break;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// First stage of the feature state: a feature named in the license moves from
        /// NotAvailableInEdition to RestrictedByAdmin, waiting for an admin permission to make it
        /// Available.
        /// </summary>
        private void UpdateFeaturesAvailabilityBasedOnLicenseAndSessionType(string[] FeaturesArray)
        {
            try
            {
                // Elevation is Admin restricted by default
                // As a result of dependency - Blacken Screen , Disable Input, Remote Print and Power Options would become Admin restricted
                this.FeatureAvailabilityDictionary[FeaturesList.ElevateToAdminMode] = FeatureAvailability.RestrictedByAdmin;

                // The map depends on IsSessionURS, so "URS_FILE_TRANSFER" counts only in URS
                // sessions and "FILE_TRANSFER" only in others; a key from the wrong map is logged
                // as unhandled.
                Dictionary<string, FeaturesList> LicenseToFeaturesMap = this.SessionDetails.IsSessionURS ?
                                                                  LicenseManager.RemoteAccessLicenseToFeaturesMap :
                                                                  LicenseManager.RemoteSupportLicenseToFeaturesMap;
                foreach (string Feature in FeaturesArray)
                {
                    // Checked before the map lookup, so one license entry restricts both
                    // DisableInput and BlackenScreen. BlackenScreen has no key in either license
                    // map.
                    if (Feature.Equals("RESTRICT_USER_INTERACTION") || Feature.Equals("URS_RESTRICT_USER_INTERACTION"))
                    {
                        this.FeatureAvailabilityDictionary[FeaturesList.DisableInput] = FeatureAvailability.RestrictedByAdmin;
                        this.FeatureAvailabilityDictionary[FeaturesList.BlackenScreen] = FeatureAvailability.RestrictedByAdmin;
                    }
                    else if (LicenseToFeaturesMap.TryGetValue(Feature, out FeaturesList featuresList))
                    {
                        // These two have no admin permission key in PermissionToFeatureMap, so the
                        // license alone makes them Available.
                        if(featuresList == FeaturesList.ExecuteScript || featuresList == FeaturesList.VirtualMonitor)       // Enable remote scripts or virtual monitor based on license
                        {
                            this.FeatureAvailabilityDictionary[featuresList] = FeatureAvailability.Available;
                        }
                        else
                        {
                            this.FeatureAvailabilityDictionary[featuresList] = FeatureAvailability.RestrictedByAdmin;
                        }
                    }
                    else
                    {
                        Logger.Instance?.Debug("Unhandled feature in license: " + Feature, "UpdateFeaturesAvailabilityBasedOnLicenseAndSessionType");
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }

        }
        private void UpdateFeaturesAvailabilityBasedOnAdminPermissions(string[] FeaturesArray)
        {
            try
            {
                // Permissions must be applied before dependents are checked, because
                // ProcessDependantFeatures only demotes features that are already Available.
                ProcessStandardFeaturePermissions(FeaturesArray);
                ProcessDependantFeatures();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Each known permission sets its feature to Available whatever state the license step
        /// left. Example: FILE_TRANSFER in both lists goes NotAvailableInEdition, then
        /// RestrictedByAdmin, then Available. Unknown strings are logged at debug level and
        /// skipped.
        /// </summary>
        private void ProcessStandardFeaturePermissions(string[] FeaturesArray)
        {
            try
            {
                foreach (string feature in FeaturesArray)
                {
                    if (LicenseManager.PermissionToFeatureMap.TryGetValue(feature, out FeaturesList featuresList))
                    {
                        this.FeatureAvailabilityDictionary[featuresList] = FeatureAvailability.Available;
                    }
                    else
                    {
                        Logger.Instance?.Debug("Unhandled feature permission: " + feature, "ProcessStandardFeaturePermissions");
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Applies the elevation dependency after permissions. URS sessions always get
        /// ElevateToAdminMode as Available.
        /// </summary>
        private void ProcessDependantFeatures()
        {
            try
            {
                if (this.SessionDetails.IsSessionURS)
                {
                    this.FeatureAvailabilityDictionary[FeaturesList.ElevateToAdminMode] = FeatureAvailability.Available;
                }
                // Example: a non-URS session has POWER_OPTIONS permitted but no SERVICE_MODE, so
                // elevation stays RestrictedByAdmin and PowerOptions is demoted from Available to
                // RestrictedByAdmin. If the license step never ran, elevation is not
                // RestrictedByAdmin and nothing is demoted.
                if (this.FeatureAvailabilityDictionary[FeaturesList.ElevateToAdminMode] == FeatureAvailability.RestrictedByAdmin)
                {
                    foreach (FeaturesList Feature in LicenseManager.AdminModeDependentFeatures)
                    {
                        if (this.FeatureAvailabilityDictionary[Feature] == FeatureAvailability.Available)
                        {
                            this.FeatureAvailabilityDictionary[Feature] = FeatureAvailability.RestrictedByAdmin;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Shows the reason a feature is blocked. An admin restriction goes through
        /// NotificationService; a plan restriction goes through the main window's MainViewModel
        /// with an UpgradePlan link. It needs a running WPF Application, and a missing resource key
        /// throws and is caught.
        /// </summary>
        public virtual void NotifyFeatureRestriction(FeaturesList Feature, bool IsFeatureRestrictedByAdmin)
        {
            try
            {
                string FeatureName = GetFeatureName(Feature);
                if (IsFeatureRestrictedByAdmin)
                {
                    Logger.Instance?.Info("Admin restricted feature accessed. Feature name: " + FeatureName, "NotifyFeatureRestriction");
                    // The resource string is used as a format template with the feature name as
                    // its first argument; the plan message also receives the edition name as the
                    // second.
                    string NotificationMessage = string.Format(System.Windows.Application.Current.Resources["FeatureRestrictionDueToAdminRestriction"].ToString(), FeatureName);
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, NotificationMessage, string.Empty, null);
                }
                else
                {
                    string CurrentEditionName = GetEditionName();
                    Logger.Instance?.Info("Feature not available in current plan. Feature name: " + FeatureName + ". Plan: " + CurrentEditionName, "NotifyFeatureRestriction");
                    string NotificationMessage = string.Format(System.Windows.Application.Current.Resources["FeatureRestrictionDueToSubscriptionPlan"].ToString(),
                                                                FeatureName, GetEditionName());
                    (Application.Current.MainWindow.DataContext as ViewModels.MainViewModel).NotifyUser(NotificationSeverity.Failure, NotificationMessage, HyperlinkID.UpgradePlan);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Returns true only for Available. Any other state, or an exception such as an unknown
        /// key, returns false. The two blocked states also trigger a notice through
        /// NotifyFeatureRestriction.
        /// </summary>
        public bool CheckIfFeatureAvailable(FeaturesList Feature)
        {
            try
            {
                if (this.FeatureAvailabilityDictionary[Feature] == FeatureAvailability.Available)
                {
                    return true;
                }
                else
                {
                    bool IsFeatureRestrictedByAdmin = this.FeatureAvailabilityDictionary[Feature] == FeatureAvailability.RestrictedByAdmin;
                    NotifyFeatureRestriction(Feature, IsFeatureRestrictedByAdmin);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return false;
        }
        /// <summary>
        /// Pushes the result of CanIShowThisFeature to each callback that has been assigned; it can
        /// be called again after callbacks are registered to replay the current state.
        /// </summary>
        public void UpdateUIBasedOnLicense()
        {
            try
            {
                foreach (FeaturesList item in Enum.GetValues(typeof(FeaturesList)))
                {
                    this.UpdateCanIShowThisFeature[item]?.Invoke(CanIShowThisFeature(item));
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Decides visibility rather than usability. Available and NotAvailableInEdition features
        /// are shown, RestrictedByAdmin ones are hidden, and URS sessions always hide SwapScreen
        /// and ElevateToAdminMode.
        /// </summary>
        public virtual bool CanIShowThisFeature(FeaturesList Feature)
        {
            try
            {
                // This check runs before the state check, so in a URS session ElevateToAdminMode
                // stays hidden even though ProcessDependantFeatures forced it to Available.
                if (this.SessionDetails.IsSessionURS)
                {
                    if (Feature == FeaturesList.SwapScreen || Feature == FeaturesList.ElevateToAdminMode)
                    {
                        return false;
                    }
                }
                if (this.FeatureAvailabilityDictionary[Feature] == FeatureAvailability.Available ||
                    this.FeatureAvailabilityDictionary[Feature] == FeatureAvailability.NotAvailableInEdition)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return false;
        }
        /// <summary>
        /// Returns the display name of the current EditionType. If the edition is not one of the
        /// five mapped values, it logs and returns the Trial name; it returns an empty string only
        /// after an exception.
        /// </summary>
        public string GetEditionName()
        {
            try
            {
                if (LicenseManager.EditionNames.TryGetValue(this.EditionType, out string editionName))
                {
                    return editionName;
                }
                Logger.Instance?.Error($"Unhandled edition type: {this.EditionType}", "GetEditionName");
                return LicenseManager.EditionNames[EditionType.Trial];
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the display name, or an empty string after logging when the feature has no entry
        /// in FeatureNames; that empty string then appears in the notification text.
        /// </summary>
        public string GetFeatureName(FeaturesList Feature)
        {
            try
            {
                if (LicenseManager.FeatureNames.TryGetValue(Feature, out string featureName))
                {
                    return featureName;
                }
                Logger.Instance?.Error($"Unhandled feature type: {Feature}", "GetFeatureName");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return string.Empty;
        }
    }
}
