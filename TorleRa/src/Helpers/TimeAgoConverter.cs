/*
 * Turns a DateTime into elapsed-time text measured against the local clock. It appends " ago" to
 * WeldaFen's span text, or gives "now" when that text is empty; a non-DateTime value throws.
 */
using System;
using Xamarin.Forms;

namespace TorleRa.Helpers {
	public class TimeAgoConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			var span = DateTime.Now - (DateTime)value;
            string fmt = WeldaFen.Extensions.ToHumanReadable(span);
            return string.IsNullOrEmpty(fmt) ? "now" : $"{fmt} ago";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
