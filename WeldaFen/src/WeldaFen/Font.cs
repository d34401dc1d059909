using System;
using System.Collections.Generic;
using System.Globalization;

namespace WeldaFen {
	/// <summary>
	/// How a message is written; travels with it under the keys font, size, color, italic, bold and
	/// underline.
	/// </summary>
	public class Font {

		public string Family { get; set; }
		public int Size { get; set; }
		/// <summary>
		/// Hex "RRGGBB".
		/// </summary>
		public string Color { get; set; }
		public bool Italic { get; set; }
		public bool Bold { get; set; }
		public bool Underline { get; set; }

		/// <summary>
		/// Null data gives null; an absent key keeps the default.
		/// </summary>
		public static Font FromData(IDictionary<string, object> data) {
			if (data == null)
				return null;
			object Get(string key) => data.TryGetValue(key, out var v) ? v : null;
			return new Font {
				Family = Get("font")?.ToString(),
				Size = Convert.ToInt32(Get("size") ?? 0, CultureInfo.InvariantCulture),
				Color = Get("color")?.ToString(),
				Italic = Convert.ToBoolean(Get("italic") ?? false, CultureInfo.InvariantCulture),
				Bold = Convert.ToBoolean(Get("bold") ?? false, CultureInfo.InvariantCulture),
				Underline = Convert.ToBoolean(Get("underline") ?? false, CultureInfo.InvariantCulture),
			};
		}

	}
}
