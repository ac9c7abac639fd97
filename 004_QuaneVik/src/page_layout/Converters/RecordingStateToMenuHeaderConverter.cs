/*
 * Chooses the recording menu header text from a bool. True gives the Resume header, false gives
 * Pause, and anything else gives Start. The conversion runs one way.
 */
using CSharpUtils.Logger;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuaneVik.Views.Converters
{
    public class RecordingStateToMenuHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Check if the input value is a boolean
                if (value is bool isPaused)
                {
                    // Reading each header with ToString means a lookup that yields null throws,
                    // and the catch then falls through to the Start header below.
                    ResourceDictionary ResourceDictionary = System.Windows.Application.Current.Resources;
                    // Return the resume or pause header
                    if(isPaused)
                    {
                        return ResourceDictionary["Header.SessionRecording.Resume"].ToString();
                    }
                    return ResourceDictionary["Header.SessionRecording.Pause"].ToString();
                }
            }
            catch(Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
            }
            // Return the start recording header
            return System.Windows.Application.Current.Resources["Header.SessionRecording.Start"].ToString();
        }

        /// <summary>
        /// The conversion is one-way, so binding back to the source always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
