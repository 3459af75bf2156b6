/*
 * Hides an element when the bound string contains the converter parameter, ignoring case, and
 * shows it otherwise.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace UC_Wifi
{
    public class ExcludeStringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type TargetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            string strTargetString = value as string;
            string strExcluded = parameter as string;

            // Both sides are lowercased before the check, e.g. value "Not_Connected" with
            // parameter "not" gives Hidden; Hidden keeps the element's layout space, unlike
            // Collapsed.
            if (strTargetString.ToLowerInvariant().Contains(strExcluded.ToLower()))
                return Visibility.Hidden;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding runs one way only; a write back from the target throws.
            throw new NotImplementedException();
        }
    }
}
