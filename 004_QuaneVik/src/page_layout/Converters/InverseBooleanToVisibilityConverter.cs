/*
 * Converts a bool to Visibility with inverted meaning: true gives Collapsed, and everything else
 * gives Visible. ConvertBack maps Collapsed back to true.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuaneVik.Views.Converters
{
    class InverseBooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// False, null and non-bool values all give Visible. An exception also gives Visible, so
        /// this converter's default is to show the element.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the input value is a boolean and true
                if (value is bool state && state)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Only Collapsed maps to true. Visible, Hidden and any value that is not a Visibility map
        /// to false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is Visibility visibility && visibility == Visibility.Collapsed)
                {
                    return true;
                }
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
