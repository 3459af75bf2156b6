/*
 * Upper-cases string values for display, using the current culture's rules. Null and non-string
 * values pass through unchanged, and ConvertBack always returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace UC_GameLibrary
{
    public class StringToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                string stringValue = value as string;
                if(stringValue!=null)
                    return stringValue.ToUpper();
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
