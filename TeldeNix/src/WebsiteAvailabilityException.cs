using System;

namespace TeldeNix {
	internal static class WebExtensions {
		public static string TrimHtmlText(this string text) {
			if (text != null) {
				// Collapses runs of whitespace and &nbsp; into one space, e.g. "a&nbsp;&nbsp; b "
				// becomes "a b".
				text = System.Text.RegularExpressions.Regex.Replace(text, "(\\s|&nbsp;)+", " ").Trim();
			}
			return text;
		}
	}

	public class WebsiteAvailabilityException : Exception {
		public WebsiteAvailabilityException(string message) : base(message) {
			
		}

	}
}
