/*
 * Turns a ListViewItem into its 1-based position in its ListView as text, for row numbering.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace UC_Wifi
{
    public class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type TargetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding source must be the item container itself; any other value fails the
            // cast.
            ListViewItem lvi = (ListViewItem)value;
            ListView listView = ItemsControl.ItemsControlFromItemContainer(lvi) as ListView;
            // Container indexes start at 0, so the third row gives 2 + 1 and displays "3".
            int index = listView.ItemContainerGenerator.IndexFromContainer(lvi) + 1;
            return index.ToString();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
