/*
 * Maps a boolean to visibility in reverse: false shows the element, true collapses it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace UC_Wifi
{
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type TargetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value collapses the element, the same as true.
            if (value == null)
                return Visibility.Collapsed;

            try
            {
                if ((bool)value)
                    return Visibility.Collapsed;
                else return Visibility.Visible;
            }
            catch (Exception ex)
            {
                // A non-bool value fails the cast and lands here; the message goes to the console
                // and the element collapses, so the binding never raises an error.
                Console.WriteLine(ex.Message);
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding runs one way only; a write back from the target throws.
            throw new NotImplementedException();
        }
    }
}
