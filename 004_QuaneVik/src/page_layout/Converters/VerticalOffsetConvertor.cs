/*
 * Halves a value and subtracts 20, so 300 becomes 130. ConvertBack reverses it, so 130 becomes
 * 300. Failures in either direction give 0.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuaneVik.Views.Converters
{
    public class VerticalOffsetConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The unboxing cast accepts only a boxed double, so an int or a string throws and
                // the result is 0.
                return ((double)value / 2 )- 20;

            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
                return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return (System.Convert.ToDouble(value) + 20) * 2;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return 0;
            }
        }
    }
}
