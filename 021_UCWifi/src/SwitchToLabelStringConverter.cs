/*
 * Turns a boolean into a heading string, taking localized text from DataCenter.myUc1's resources
 * and falling back to fixed English text. True gives the available-networks text; false, null and
 * any non-boolean value give the not-connected text. Conversion is one-way, and ConvertBack
 * throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace UC_Wifi
{
    public class SwitchToLabelStringConverter : IValueConverter
    {
        // Called during initial binding
        public object Convert(object value,
                              Type TargetType,
                              object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is bool))
            {
                try
                {
                    // TryFindResource gives null for a missing key, and "as string" gives null for
                    // a non-string resource; either case, an empty string or any exception falls
                    // through to the English text.
                    var textField = DataCenter.myUc1.TryFindResource("Str_NotConnect") as string;
                    if (!string.IsNullOrEmpty(textField))
                    {
                        return textField;
                    }
                }
                catch (Exception)
                {
                }
                return "You aren't connected to any networks";
            }
            if ((bool)value)
            {
                try
                {
                    // Same lookup and fallback rules as the not-connected branch, with the
                    // available-networks key.
                    var textField = DataCenter.myUc1.TryFindResource("Str_Available_networks") as string;
                    if (!string.IsNullOrEmpty(textField))
                    {
                        return textField;
                    }
                }
                catch (Exception)
                {
                }
                return "Available networks";
            }
            else
            {
                try
                {
                    var textField = DataCenter.myUc1.TryFindResource("Str_NotConnect") as string;
                    if (!string.IsNullOrEmpty(textField))
                    {
                        return textField;
                    }
                }
                catch (Exception)
                {
                }
                return "You aren't connected to any networks";
            }
        }
        // Control is back-feeding the value
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
