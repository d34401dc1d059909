using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.CSharp.RuntimeBinder;

namespace WeldaFen {
	internal static class Helper {

		/// <summary>
		/// The rtmp:// address with its host resolved to an IPv4 literal; the port and path stay.
		/// </summary>
		public static string ConvertToIPv4(string url) {
			var uri = new Uri(url);
			var ip = Dns.GetHostAddresses(uri.Host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
			return new UriBuilder(uri) { Host = ip.ToString() }.Uri.AbsoluteUri;
		}

		/// <summary>
		/// Like JavaScript's encodeURIComponent: letters, digits and -_.!~*'() stay, a space becomes
		/// %20, anything else its UTF-8 bytes as %XX.
		/// </summary>
		public static string EncodeUri(string text) {
			return Uri.EscapeDataString(text).Replace("%21", "!").Replace("%27", "'").Replace("%28", "(").Replace("%29", ")").Replace("%2A", "*");
		}

		/// <summary>
		/// Like decodeURIComponent: a "+" stays a "+".
		/// </summary>
		public static string DecodeUri(string text) {
			return Uri.UnescapeDataString(text);
		}

		/// <summary>
		/// Null when the value is missing (the getter throws for an absent member), null or not an
		/// address.
		/// </summary>
		public static IPAddress GetIP(Func<object> getIP) {
			try {
				return IPAddress.TryParse(getIP()?.ToString() ?? "", out var ip) ? ip : null;
			}
			catch (RuntimeBinderException) {
				return null;
			}
		}

		/// <summary>
		/// Server timestamps are seconds since the Unix epoch (server clock, UTC).
		/// </summary>
		public static DateTime TimeFromTimestamp(double timestamp) {
			return new DateTime(1970, 1, 1).AddSeconds(timestamp);
		}

	}
}
