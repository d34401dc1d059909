using System;
using System.IO;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Helpers {
	public class ToImageSourceConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is Func<Stream> fn) return ImageSource.FromStream(fn);
            // Tries an embedded resource, then a file, then a URI in that order.
            if (value is string str) return ImageSource.FromResource(str) ?? ImageSource.FromFile(str) ?? ImageSource.FromUri(new Uri(str));
            if (value is Uri uri) return ImageSource.FromUri(uri);
            return null;
        }

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
    }
}
