// Stand-in (see the csproj): WPF's IValueConverter with its real signatures, so that Mono can load the converters.
using System.Globalization;

namespace System.Windows.Data
{
    public partial interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
