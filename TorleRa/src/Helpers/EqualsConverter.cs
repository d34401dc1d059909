/*
 * Returns true when the value's string form equals one of the '|'-separated alternatives in the
 * parameter. A null value or null parameter is compared as the text "null".
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace TorleRa.Helpers {
	public class EqualsConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			var acceptedValues = (parameter?.ToString() ?? "null").Split('|');
			var value_string = value?.ToString() ?? "null";
			return acceptedValues.Contains(value_string);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
    }
}
