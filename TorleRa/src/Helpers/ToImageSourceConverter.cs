/*
 * Builds an ImageSource from a stream factory, a string or a Uri, and returns null for anything
 * else. A string is tried first as an embedded resource of this assembly, then as an absolute
 * non-file address. Anything else, including an absolute file: address, is passed unchanged to
 * FromFile.
 */
using System;
using System.IO;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Helpers {
	public class ToImageSourceConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is Func<Stream> fn) return ImageSource.FromStream(fn);
            // An embedded resource of this assembly if there is one, else a web address, else a file.
            if (value is string str) return GetType().Assembly.GetManifestResourceInfo(str) != null ? ImageSource.FromResource(str, GetType().Assembly) : Uri.TryCreate(str, UriKind.Absolute, out var web) && !web.IsFile ? ImageSource.FromUri(web) : ImageSource.FromFile(str);
            if (value is Uri uri) return ImageSource.FromUri(uri);
            return null;
        }

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
    }
}
