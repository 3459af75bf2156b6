/*
 * Shows a ListViewItem only when its 0-based position in its ListView reaches a minimum given as
 * the converter parameter.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace UC_Wifi
{
    public class IndexToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type TargetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            ListViewItem lvi = (ListViewItem)value;
            var listView = ItemsControl.ItemsControlFromItemContainer(lvi) as ListView;
            int index = listView.ItemContainerGenerator.IndexFromContainer(lvi);
            int intMinIndex;
            // A missing or non-numeric parameter leaves the minimum at 0, so every row with a
            // valid index is shown.
            int.TryParse(parameter as string, out intMinIndex);
            // With parameter "1" the first row (index 0) is hidden and the rest are shown; a
            // container not found gives -1 and stays hidden.
            if (index >= intMinIndex)
                return Visibility.Visible;
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
