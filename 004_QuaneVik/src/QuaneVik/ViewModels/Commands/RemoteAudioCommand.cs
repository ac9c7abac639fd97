/*
 * Toggles remote audio, but first sends the click through the dependency manager. Execute only
 * asks DependencyManager to check, update or download the RemoteAudio dependency. The actual
 * toggle happens in DependencyManager_ExecuteRemoteAudio, which the constructor subscribes to the
 * manager's ExecuteRemoteAudio event. The order is therefore: click, dependency check, event,
 * toggle. Nothing changes unless that event is raised.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Services.DependencyManager;
using QuaneVik.Services.Notifications;

namespace QuaneVik.ViewModels.Commands
{
    #region RemoteAudio Command
    public class RemoteAudioCommand : CommandBase
    {
        #region Properties
        private RemoteAudioDetails RemoteAudioDetails { get; }
        private AgentDetails AgentDetails { get; }
        private DependencyManager DependencyManager { get; }
        #endregion

        public RemoteAudioCommand(RemoteAudioDetails RemoteAudioDetails, AgentDetails AgentDetails, DependencyManager DependencyManager)
        {
            try
            {
                this.RemoteAudioDetails = RemoteAudioDetails;
                this.AgentDetails = AgentDetails;
                this.DependencyManager = DependencyManager;
                // The handler runs each time the manager raises this event, whichever caller
                // started the dependency check.
                this.DependencyManager.ExecuteRemoteAudio += DependencyManager_ExecuteRemoteAudio;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        private void DependencyManager_ExecuteRemoteAudio()
        {
            try
            {
                // When the agent does not support remote audio, no toggle happens. The user
                // instead gets a failure notification whose text comes from the
                // Notify.RemoteAudioNotSupported resource.
                if (AgentDetails.isRemoteAudioSupported)
                {
                    // The current state decides the direction: active calls DisableRemoteAudio and
                    // inactive calls EnableRemoteAudio. The tracked event name records which of
                    // the two ran.
                    if (RemoteAudioDetails.IsRemoteAudioActive)
                    {
                        TrackFeatureEvent(nameof(RemoteAudioDetails.DisableRemoteAudio));
                        Logger.Instance?.Info("Disable remote audio clicked");
                        RemoteAudioDetails.DisableRemoteAudio();
                    }
                    else
                    {
                        TrackFeatureEvent(nameof(RemoteAudioDetails.EnableRemoteAudio));
                        Logger.Instance?.Info("Enable remote audio clicked");
                        RemoteAudioDetails.EnableRemoteAudio();
                    }
                }
                else
                {
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["Notify.RemoteAudioNotSupported"].ToString(), string.Empty);
                    Logger.Instance?.Info("Remote audio not supported by agent");
                }
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                DependencyManager.CheckUpdateAndDownloadDependency(AdditionalDependencies.RemoteAudio);
            }
            catch(Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
    #endregion
}
