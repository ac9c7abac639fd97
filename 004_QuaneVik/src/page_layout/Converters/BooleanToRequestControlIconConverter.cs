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
    /// true gives the give-up-control image; false, null or any non-bool gives the request-control
    /// image.
    /// </summary>
    class BooleanToRequestControlIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the input value is a boolean
                if (value is bool state && state)
                {
                    // Return the give up control image
                    return System.Windows.Application.Current.Resources["GiveUpControlDrawingImage"];
                }
                // Return the request control image
                return System.Windows.Application.Current.Resources["RequestControlDrawingImage"];
            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
                // Return the request control image in case of an error
                return System.Windows.Application.Current.Resources["RequestControlDrawingImage"];
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the value is a DrawingImage and equals the GiveUpControlDrawingImage
                if (value is DrawingImage image && image == System.Windows.Application.Current.Resources["GiveUpControlDrawingImage"])
                {
                    // Return true since the current image corresponds to the GiveUpControlDrawingImage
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
