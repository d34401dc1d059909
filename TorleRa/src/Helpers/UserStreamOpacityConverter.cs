/*
 * Gives opacity 1.0 for a non-null value and 0.6 for null. The result is never null, so a bool
 * target type always gets true.
 */
using System;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Helpers {

	public class UserStreamOpacityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var image = GetImage(value);
            if (targetType.IsAssignableFrom(typeof(bool))) return image != null;
            return image;
        }

		private static object GetImage(object value) {
			return value != null ? 1.0 : 0.6;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
