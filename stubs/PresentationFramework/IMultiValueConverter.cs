// Stand-in (see the csproj): WPF's IMultiValueConverter with its real signatures, so that Mono can load the converters.
using System.Globalization;

namespace System.Windows.Data
{
    public partial interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);
        object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }
}
