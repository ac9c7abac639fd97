using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace QuaneVik.Views.Converters
{
    /// <summary>
    /// true selects the chat notification image; false, null or any non-bool selects the plain chat
    /// image.
    /// </summary>
    public class BooleanToChatIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the input value is a boolean and true
                if (value is bool isMenuOpen && isMenuOpen)
                {
                    // Return the chat notification image
                    return System.Windows.Application.Current.Resources["ChatNotifyDrawingImage"];
                }
                // Return the chat image for the current theme
                return System.Windows.Application.Current.Resources["ChatDrawingImage"];
            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
                // Return the default chat image in case of an error
                return System.Windows.Application.Current.Resources["ChatDrawingImage"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the value is a DrawingImage and equals the ChatNotifyDrawingImage
                if (value is DrawingImage image && image == System.Windows.Application.Current.Resources["ChatNotifyDrawingImage"])
                {
                    // Return true since the current image corresponds to the ChatNotifyDrawingImage
                    return true;
                }
                // Return false if the value does not match the expected DrawingImage
                return false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return false;
            }
        }
    }
}
