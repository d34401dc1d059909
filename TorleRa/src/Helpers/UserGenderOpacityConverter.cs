/*
 * Returns opacity 0.4 when the value is the Gender Hidden, and 1.0 for every other value,
 * including null.
 */
using System;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Helpers {

	public class UserGenderOpacityConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return (value is Gender g && g == Gender.Hidden) ? 0.4 : 1.0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
