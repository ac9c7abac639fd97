/*
 * Shows an element only when the bound list of strings contains the converter parameter. The
 * conversion runs one way, so ConvertBack always throws.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuaneVik.Views.Converters
{
    public class ExistsInListToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null list or a null parameter hides the element without a lookup.
                if(value == null || parameter == null)
                {
                    return Visibility.Collapsed;
                }
                string ParameterString = parameter.ToString();
                // A value that is not a List<string> leaves this null, so the Contains call throws
                // and the catch returns Collapsed.
                List<string> StrList = value as List<string>;
                // Uses exact string equality against the parameter's ToString text. For a list
                // holding "Chat" and "Record", the parameter "Chat" gives Visible and "chat" gives
                // Collapsed.
                if (StrList.Contains(ParameterString))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;

            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
