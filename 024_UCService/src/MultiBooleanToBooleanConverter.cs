/*
 * Multi-binding converter that folds several values into one bool. By default, or with the "all"
 * parameter, every value must be true; with "any", one true value is enough. The mode is matched
 * case-insensitively.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
namespace UC_Service
{
    public class MultiBooleanToBooleanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type TargetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                return false;

            // 如果沒有指定 mode，預設為 all + value=true
            if (parameter == null)
                return values.All(v => v is bool b && b);

            // Values that are not bool count as false. An empty array gives true for "all" and
            // false for "any", and an unknown mode gives false.
            string mode = ((string)parameter).ToLowerInvariant();
            switch (mode)
            {
                case "any":
                    return values.Any(v => v != null && v is bool b && b );
                case "all":
                    return values.All(v => v is bool b && b );
                default:
                    return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
