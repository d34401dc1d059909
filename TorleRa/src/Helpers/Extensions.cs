/*
 * Formats a color as six uppercase hex digits for red, green and blue, dropping alpha; 0.5 becomes
 * 127, which is "7F".
 */
using Xamarin.Forms;

using WeldaFen;

namespace TorleRa.Helpers {
	public static class Extensions {

		public static string ToHexString(this Color color) {
			string toHex(double channel) => string.Format("{0:X2}", (int)(channel * 255));
			return toHex(color.R) + toHex(color.G) + toHex(color.B);
		}
	}
}
