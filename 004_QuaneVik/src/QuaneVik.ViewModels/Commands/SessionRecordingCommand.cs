using CSharpUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace QuaneVik.ViewModels.Commands
{
    public class SessionRecordingCommand : CommandBase
    {
        private SessionRecordingDetails SessionRecordingDetails { get; }
        private AgentDetails AgentDetails { get; }
        public SessionRecordingCommand(SessionRecordingDetails SessionRecordingDetails, AgentDetails AgentDetails)
        {
            try
            {
                this.SessionRecordingDetails = SessionRecordingDetails;
                this.AgentDetails = AgentDetails;
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal($"Fatal Error: {e.StackTrace}\nErrorMessage: {e.Message}");
            }
        }

        public async override void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);

                if (!AgentDetails.isOnDemandSessionRecordingSupported)
                {
                    Logger.Instance?.Info("On demand session recording not supported by agent");
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["Notify.SessionRecording.OldAgentNotSupported"].ToString());
                    return;
                }

                Logger.Instance?.Info("Session recording clicked");

                switch (SessionRecordingDetails.RecordStatus)
                {
                    case RecordStatus.StorageFull:
                        NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["Notify.SessionRecording.StorageFull"].ToString());
                        break;
                    case RecordStatus.Enabled:
                        if (SessionRecordingDetails.RecordingType == RecordingType.OnDemand)
                        {
                            string recordSessionProtocolAttribute = string.Empty;
                            if (SessionRecordingDetails.OnDemandSessionRecordingStatus != OnDemandSessionRecordingStatus.Started)
                            {
                                TrackFeatureEvent("EnableSessionRecording");
                                recordSessionProtocolAttribute = "1";
                            }
                            else
                            {
                                TrackFeatureEvent("DisableSessionRecording");
                                recordSessionProtocolAttribute = "0";
                            }

                            ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.ZP3_ENABLE_RECORDING + " " + recordSessionProtocolAttribute);
                        }
                        else
                        {
                            Logger.Instance?.Error("Recording Type is not OnDemand.");
                        }
                        break;
                    case RecordStatus.NotConfigured:
                        break;
                    default:
                        Logger.Instance?.Error("Unreachable code block in SessionRecordingCommand.");
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal($"Fatal Error: {e.StackTrace}\nErrorMessage: {e.Message}");
            }
        }
    }
}
