/*
 * Gives full opacity 1.0 for true or for any non-null non-bool value. Otherwise it converts the
 * parameter to a float, so a parameter of "0.5" sets the dimmed opacity and a missing parameter
 * gives 0.
 */
using System;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Helpers {
    public class ToOpacityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if(value is bool b) return b ? 1.0f : System.Convert.ToSingle(parameter);
            return value != null ? 1.0f : System.Convert.ToSingle(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
