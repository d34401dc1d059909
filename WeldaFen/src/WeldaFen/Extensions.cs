using System;

namespace WeldaFen {
	public static class Extensions {

		/// <summary>
		/// The player version the chat server is told, e.g. "AlbeNor [Android] 1.2".
		/// </summary>
		public static string FlashVersion(this IChatDelegate chatDelegate) {
			return chatDelegate.Platform + " " + chatDelegate.Version;
		}

		/// <summary>
		/// The largest whole unit of the span, with the units of the ban text: 90 minutes reads
		/// "1 hour", 3 days "3 days". Under a minute, or a negative span, gives "" (now).
		/// </summary>
		public static string ToHumanReadable(this TimeSpan span) {
			var units = new[] { (span.TotalDays / 365, "year"), (span.TotalDays / 30, "month"), (span.TotalDays / 7, "week"), (span.TotalDays, "day"), (span.TotalHours, "hour"), (span.TotalMinutes, "minute") };
			foreach (var (value, unit) in units)
				if (value >= 1)
					return (int)value + " " + unit + ((int)value == 1 ? "" : "s");
			return "";
		}

	}
}
