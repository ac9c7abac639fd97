using System;
using QuaneVik.Resources;
using QuaneVik.Services;
using QuaneVik.Services.Notifications;
using CSharpUtils.Logger;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;

namespace QuaneVik.ViewModels.Commands
{
    public class ImageQuality25Command : CommandBase
    {
        public override async void Execute(object parameter)
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(0);

                TrackFeatureEvent();

                Logger.Instance?.Info($"Image quality 25 clicked");

                ProtocolHandler.SendProtocolToGateway(string.Format(ProtocolDefinitions.FWD_SET_IMAGE_QUALITY, ProtocolDefinitions.IMG_QUALITY_25));

            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
    }
}
