/*
 * Chooses a WPF Visibility from several bound values: a "any" or "all" parameter (any case) picks
 * whether one or every value must be a boolean true. Null values or a null parameter give Visible,
 * and any other parameter text gives Collapsed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace UC_Wifi
{
    public class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // null --> Visible
            if (values == null)
                return Visibility.Visible;
            // not specified --> Visible
            if (parameter == null)
                return Visibility.Visible;
            // OR mode --> We need at least one "true" value
            switch (((string)parameter).ToLowerInvariant())
            {
                case "any":
                    // Nulls and non-boolean values count as false.
                    if (values.Any(v => v != null && (v is bool) && (bool)v))
                        return Visibility.Visible;
                    break;
                case "all":
                    // An empty values array passes All, so "all" with no values gives Visible,
                    // while "any" with none gives Collapsed.
                    if (values.All(v => v != null && (v is bool) && (bool)v))
                        return Visibility.Visible;
                    break;
            }
            // And mode --> if one "false" appears --> Collapsed
            return Visibility.Collapsed;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
