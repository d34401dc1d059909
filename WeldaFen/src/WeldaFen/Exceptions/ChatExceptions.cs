using System;
using RtmpSharp.Net;

namespace WeldaFen.Exceptions {
	/// <summary>
	/// The server ended the connection; it reaches WeldaFenClient.Disconnected as it is.
	/// </summary>
	public class ChatDisconnectionException : ClientDisconnectedException {
		public ChatDisconnectionException(string message) : base(message) { }
	}

	public class ChatKickedException : ChatDisconnectionException {
		public ChatKickedException(string message) : base(message) { }
	}

	public class ChatGhostDetectedException : ChatDisconnectionException {
		public ChatGhostDetectedException(string message) : base(message) { }
	}

	/// <summary>
	/// Remaining is known only when a connect is refused during the ban.
	/// </summary>
	public class ChatBannedException : ChatDisconnectionException {

		public TimeSpan Duration { get; }
		public TimeSpan? Remaining { get; }

		public ChatBannedException(TimeSpan duration, TimeSpan? remaining = null)
			: base($"You have been banned for {duration}" + (remaining == null ? "" : $", {remaining} remaining")) {
			Duration = duration;
			Remaining = remaining;
		}

	}

	/// <summary>
	/// Closes one room (ChatRoom.Closed); the connection stays.
	/// </summary>
	public class RoomKickedException : Exception {
		public RoomKickedException(string message) : base(message) { }
	}
}
