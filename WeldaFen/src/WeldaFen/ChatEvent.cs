using System;

namespace WeldaFen {
	/// <summary>
	/// Something that happened in a room at a local time: a message or a notification.
	/// </summary>
	public abstract class ChatEvent {

		public readonly DateTime Time;

		protected ChatEvent(DateTime time) {
			Time = time;
		}

	}

	public enum ChatNotificationType {
		Joined,
		Left,
		Buzz
	}

	public class ChatEventArgs<T> : EventArgs where T : ChatEvent {

		public readonly T Event;

		public ChatEventArgs(T e) {
			Event = e;
		}

	}
}
