/*
 * Collapses the bound element when the value is null, an empty string or not a string at all (the
 * as cast yields null), and shows it otherwise. Only one-way binding works, because ConvertBack
 * throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace IOManager
{
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
