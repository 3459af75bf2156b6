/*
 * Turns a bound bool into Visibility: only a boxed true gives Visible, and false, null or any
 * non-bool value gives Hidden rather than Collapsed, so the element keeps its layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace UC_GameLibrary
{
    public class BooleanToVHConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool bShowFalse = false;
            if (value is Boolean && (bool)value)
            {
                bShowFalse = true;
            }
            return ((bShowFalse) ? Visibility.Visible : Visibility.Hidden);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reverses the mapping: only Visibility.Visible comes back as true, so both Hidden and
            // Collapsed give false.
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
