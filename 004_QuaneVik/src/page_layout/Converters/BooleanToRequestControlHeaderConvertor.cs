/*
 * Maps a bool to the header of the control menu item: true gives the GiveUpControlHeader resource,
 * and anything else gives RequestControlHeader. ConvertBack turns the give-up header back into
 * true.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuaneVik.Views.Converters
{
    class BooleanToRequestControlHeaderConvertor : IValueConverter
    {
        #region Header Convertor

        /// <summary>
        /// Only a boxed true selects the give-up header. False, null and non-bool values all fall
        /// through to the request header.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the input value is a boolean
                if (value is bool state && state)
                {
                    // Return the give up control header
                    return System.Windows.Application.Current.Resources["GiveUpControlHeader"];
                }
                // Return the request control header
                return System.Windows.Application.Current.Resources["RequestControlHeader"];
            }
            catch (Exception ex)
            {
                // On an exception, this logs and then falls back to the same request header used
                // for false.
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
                return System.Windows.Application.Current.Resources["RequestControlHeader"];
            }
        }

        /// <summary>
        /// Compares the header string by value with the GiveUpControlHeader resource read as a
        /// string. If that resource is not a string, the as-cast yields null and the result is
        /// false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the value is a header string and equals the GiveUpControlHeader
                if (value is string header && header == System.Windows.Application.Current.Resources["GiveUpControlHeader"] as string)
                {
                    return true;
                }
                // Any other string, including the request header, and any non-string value map to
                // false.
                return false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return false;
            }
        }
        #endregion
    }
}
