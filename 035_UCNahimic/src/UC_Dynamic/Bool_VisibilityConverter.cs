/*
 * Maps a bound bool to Visibility: true shows the element and false collapses it, in one direction
 * only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace UC_Dynamic {
    public class Bool_VisibilityConverter : IValueConverter {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
            } catch (Exception) {
                // A null or non-bool value makes the cast throw, so it collapses too.
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // DoNothing leaves the bound source unchanged.
            return Binding.DoNothing;
        }
    }
}
