using System.Collections.Generic;
using System.Runtime.Serialization;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Models.PermissionsManager;
using QuaneVik.Models.SessionDetails;
using Xunit;

namespace Evdeza.Tests
{
    /// <summary>LicenseManager reading the gateway's FEATURES line: licence, admin grants and the elevation rule.</summary>
    public class LicenseManagerTests
    {
        private class NoGateway : IProtocolHandler
        {
            public bool RegisterToProtocol(string protocol, IProtocolConsumer handler) => true;
            public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "") { }
        }

        // The notice itself is a WPF toast: record what would be shown.
        private class RecordingLicenseManager : LicenseManager
        {
            public readonly List<(FeaturesList Feature, bool ByAdmin)> Notified = new List<(FeaturesList, bool)>();
            public RecordingLicenseManager(SessionDetails SessionDetails) : base(SessionDetails, new NoGateway()) { }
            public override void NotifyFeatureRestriction(FeaturesList Feature, bool IsFeatureRestrictedByAdmin) => Notified.Add((Feature, IsFeatureRestrictedByAdmin));
        }

        private static RecordingLicenseManager Receive(string Module, string License, string LicenseFeatures, string Granted)
        {
            // SessionDetails is built from WPF start-up arguments: take it without them.
            var session = (SessionDetails)FormatterServices.GetUninitializedObject(typeof(SessionDetails));
            var manager = new RecordingLicenseManager(session);
            string json = "{\"license_type\":\"LICENSED\",\"client_details\":{\"clientId\":\"c1\"},\"client_properties\":{\"VIEW_ONLY_ACCESS\":false}," +
                          $"\"permissions\":{{\"module\":\"{Module}\",\"features\":[{Granted}]}},\"{License}\":{{\"edition\":\"STANDARD\",\"features\":[{LicenseFeatures}]}}}}";
            manager.HandleProtocol("FEATURES " + json, json);
            Assert.Equal("c1", session.ClientID);
            return manager;
        }

        [Fact]
        public void RemoteSupportGrantsLicensedFeaturesTheAdminAllowsExceptThoseNeedingElevation()
        {
            var manager = Receive("REMOTE_SUPPORT", "remote_support_license", "\"FILE_TRANSFER\",\"REMOTE_SCRIPT\",\"POWER_OPTIONS\",\"RESTRICT_USER_INTERACTION\"",
                                  "\"FILE_TRANSFER\",\"POWER_OPTIONS\"");

            Assert.True(manager.CheckIfFeatureAvailable(FeaturesList.FileTransferFull));
            Assert.True(manager.CheckIfFeatureAvailable(FeaturesList.ExecuteScript));       // licence alone enables scripts
            Assert.False(manager.CheckIfFeatureAvailable(FeaturesList.PowerOptions));       // granted, but elevation stays restricted
            Assert.False(manager.CheckIfFeatureAvailable(FeaturesList.DisableInput));       // RESTRICT_USER_INTERACTION
            Assert.False(manager.CheckIfFeatureAvailable(FeaturesList.InstantChat));        // not in the plan
            Assert.Equal(new[] { (FeaturesList.PowerOptions, true), (FeaturesList.DisableInput, true), (FeaturesList.InstantChat, false) }, manager.Notified);
            Assert.True(manager.CanIShowThisFeature(FeaturesList.InstantChat));             // shown to upsell
            Assert.False(manager.CanIShowThisFeature(FeaturesList.PowerOptions));           // hidden: restricted by admin
        }

        [Fact]
        public void UnattendedAccessMakesElevationAvailableSoItsDependantsStayGrantedButHidesElevation()
        {
            var manager = Receive("UNATTENDED_ACCESS", "remote_access_license", "\"URS_POWER_OPTIONS\",\"TWO_WAY_SCREEN_SHARING\"", "\"POWER_OPTIONS\",\"SHARE_MY_SCREEN\"");

            Assert.True(manager.CheckIfFeatureAvailable(FeaturesList.PowerOptions));
            Assert.True(manager.CheckIfFeatureAvailable(FeaturesList.ElevateToAdminMode));
            Assert.False(manager.CanIShowThisFeature(FeaturesList.ElevateToAdminMode));
            Assert.False(manager.CanIShowThisFeature(FeaturesList.SwapScreen));
            Assert.Empty(manager.Notified);
        }
    }
}
