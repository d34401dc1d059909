/*
 * Turns the site's chat settings, a map of string keys to string values, into typed read-only
 * properties, all set once in the constructor along with the logged-in user. Two local helpers
 * read flags and numbers, and each key has its own fallback for when it is missing or does not
 * parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace WeldaFen {
	/// <summary>
	/// The site's chat settings, read from the avc_settings pairs. Flags are "1"/"true", times are
	/// seconds; an absent or unreadable key gets the default named beside it.
	/// </summary>
	public class Settings {

		public enum RoomPrivacy {
			Any,
			Public,
			Private
		}

		public User User { get; }
		public bool ChangeUser { get; }
		public bool ChangeGender { get; }
		public string ConnectionString { get; }
		public string ClientId { get; }
		public bool Encrypted { get; }
		public TimeSpan TimeBetweenBuzzez { get; }
		/// <summary>
		/// Timeout.InfiniteTimeSpan (never) when absent or zero.
		/// </summary>
		public TimeSpan KickAfterIdleTime { get; }
		public RoomPrivacy NewRoomPrivacy { get; }
		public bool AdminCanViewPrivateStreamsWithoutPermission { get; }
		public bool AdminCanJoinPrivateRoomsWithoutPermission { get; }
		public int TextChatCharLimit { get; }
		public bool AutoPlayStreams { get; }
		public int MaxStreams { get; }

		public Settings(IDictionary<string, string> data, User user) {
			// Only "1" or any casing of "true" counts as set. Any other present value, such as
			// "yes" or "0", gives false even where the fallback is true, so autoPlayStreams="yes"
			// turns autoplay off.
			bool Flag(string key, bool absent) => data.TryGetValue(key, out var v) ? v == "1" || "true".Equals(v, StringComparison.OrdinalIgnoreCase) : absent;
			// Parsing uses the invariant culture, so "2.5" reads as 2.5 on every machine, while
			// "2,5" fails and yields the fallback.
			double Number(string key, double absent) => data.TryGetValue(key, out var v) && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : absent;

			User = user;
			ChangeUser = Flag("changeUser", false);
			ChangeGender = Flag("changeGender", false);
			ConnectionString = data.TryGetValue("connectionString", out var connection) ? connection : null;
			ClientId = data.TryGetValue("clientId", out var clientId) ? clientId : "";
			Encrypted = Flag("encrypted", false);
			TimeBetweenBuzzez = TimeSpan.FromSeconds(Number("timeBetweenBuzzes", 0));
			var idle = Number("kickAfterIdleTime", 0);
			// Negative values also mean never: -30 and 0 both give InfiniteTimeSpan, while 90
			// gives a minute and a half.
			KickAfterIdleTime = idle > 0 ? TimeSpan.FromSeconds(idle) : Timeout.InfiniteTimeSpan;
			NewRoomPrivacy = data.TryGetValue("newRoomPrivacy", out var privacy) && Enum.TryParse(privacy, true, out RoomPrivacy p) ? p : RoomPrivacy.Any;
			AdminCanViewPrivateStreamsWithoutPermission = Flag("adminCanViewPrivateStreams", false);
			AdminCanJoinPrivateRoomsWithoutPermission = Flag("adminCanJoinPrivateRooms", false);
			// The cast truncates toward zero, so "12.9" gives 12.
			TextChatCharLimit = (int)Number("textChatCharLimit", int.MaxValue);
			AutoPlayStreams = Flag("autoPlayStreams", true);
			MaxStreams = (int)Number("maxStreams", int.MaxValue);
		}

	}
}
