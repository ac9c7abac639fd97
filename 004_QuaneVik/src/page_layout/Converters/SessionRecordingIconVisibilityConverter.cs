/*
 * Picks the recording status image from a bool. False gives RecordingInProgressDrawingImage, and
 * true, null or non-bool values give MonitorBlackDrawingImage. ConvertBack reverses this by
 * checking for the in-progress image.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace QuaneVik.Views.Converters
{
    public class SessionRecordingIconVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed false selects the in-progress image. Every other path, including a caught
        /// exception, reaches the monitor image at the end.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the input value is a boolean
                if (value is bool isPaused)
                {
                    if (!isPaused)
                    {
                        return System.Windows.Application.Current.Resources["RecordingInProgressDrawingImage"];
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
            }
            // Return the monitor image
            return System.Windows.Application.Current.Resources["MonitorBlackDrawingImage"];
        }

        /// <summary>
        /// Because the resource lookup is typed as object, the == here compares references. Only
        /// the very in-progress image instance maps back to false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the value is a DrawingImage and equals the RecordingInProgressDrawingImage
                if (value is DrawingImage image && image == System.Windows.Application.Current.Resources["RecordingInProgressDrawingImage"])
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            // Any other value, including null or the monitor image, maps back to true, mirroring
            // Convert's default.
            return true;
        }
    }
}
