/*
 * Negates a bool in both directions, but only when the requested target type is bool. Any other
 * target type, or any failure, yields false.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuaneVik.Views.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // For a non-bool target type, the result is false regardless of the value.
                if (targetType != typeof(bool))
                    return false;

                // A null or non-bool value makes the unboxing cast throw, and the catch returns
                // false.
                return !(bool)value;
            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {

                // This mirrors Convert, with the same target-type rule and the same cast
                // behaviour.
                if (targetType != typeof(bool))
                    return false;

                return !(bool)value;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return false;
            }
        }
    }
}
