/*
 * Inverts a bound value. A bool is negated, an int gives true only when it is 0, and a double from
 * 0 to 1 gives 1 minus it (0.25 gives 0.75). NaN fails the range check and throws, as does any
 * other type, including null.
 */
using System;
using Xamarin.Forms;

namespace TorleRa.Helpers {

	public class NegateConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if (value is bool b_value) return !b_value;
			if (value is int i_value) return i_value == 0;
			if (value is double d_value) {
				if (!(d_value >= 0 && d_value <= 1)) throw new ArgumentOutOfRangeException(nameof(value), "Value is not between 0 and 1");
				return 1.0 - d_value;
			}
			throw new ArgumentException("Unknown value type", nameof(value));
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
    }
}
