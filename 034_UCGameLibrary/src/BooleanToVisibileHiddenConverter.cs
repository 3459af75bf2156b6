/*
 * Inverts a Visibility value: an input of Hidden yields Visible, and Visible, Collapsed, null or
 * any non-Visibility input yields Hidden.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace UC_GameLibrary
{
    public class BooleanToVisibileHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool bHidden = false;
            if (value is Visibility && (Visibility)value == Visibility.Hidden)
            {
                bHidden = true;
            }
            return ((bHidden) ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Unlike Convert, this returns a bool, true only for Visible, so the two directions work
        /// on different types.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //使用双向绑定中的TwoWay，
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
