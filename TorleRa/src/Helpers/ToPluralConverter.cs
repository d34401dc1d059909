/*
 * Appends "s" to the parameter unless the value is the int 1, and non-int values stay singular;
 * with parameter "user", 3 gives "users".
 */
using System;
using Xamarin.Forms;

namespace TorleRa.Helpers {
    public class ToPluralConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            bool plural = false;
            if (value is int i)
                plural = i != 1;
            return plural ? parameter + "s" : parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
