/*
 * Turns a board ID string into an IsEnabled flag. It returns false for the four listed IDs, and
 * true for any other string and for null or non-string values.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace IOManager
{
    public class BoardIdToIsEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value is string strValue)
            {
                string [] incompatibleBoardIDs = { "4890", "4889", "4125", "4225" };
                // Matching is exact text, so "04890" or " 4890" stays enabled. The four IDs are
                // keys of DSO-family entries in ModuleDictionary.
                return !incompatibleBoardIDs.Contains(strValue);
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Not used for one-way binding
            return value;
        }
    }
}
