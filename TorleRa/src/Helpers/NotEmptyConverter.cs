/*
 * Reports whether a value has content. A nonzero int, a string with a non-whitespace character, or
 * any other non-null value gives true, so 0, "   " and null give false.
 */
using System;
using Xamarin.Forms;

namespace TorleRa.Helpers {
    public class NotEmptyConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is int i_value) return i_value != 0;
            if (value is string s_value) return !string.IsNullOrWhiteSpace(s_value);
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
