/*
 * When run, logs the click and sends the gateway the set-image-quality protocol string formatted
 * with the automatic quality value. Any exception goes to the crash handler.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using QuaneVik.Resources;

using System.Threading.Tasks;


namespace QuaneVik.ViewModels.Commands
{
    public class ImageQualityAutoCommand : CommandBase
    {
        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);

                TrackFeatureEvent("");
                Logger.Instance?.Info("Image quality auto clicked");

                // The only difference from ImageQuality75Command is the value put into the
                // FWD_SET_IMAGE_QUALITY format.
                ProtocolHandler.SendProtocolToGateway(String.Format(ProtocolDefinitions.FWD_SET_IMAGE_QUALITY, ProtocolDefinitions.IMG_QUALITY_AUTO));
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
