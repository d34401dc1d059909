/*
 * Carries a chat message together with the chat tab it belongs to, as event arguments.
 */
using System;

namespace WeldaFen {
	public class RoomMessageEventArgs : EventArgs {

		public readonly ChatTab ChatTab;
		public readonly ChatMessage Message;

		public RoomMessageEventArgs(ChatTab tab, ChatMessage message) {
			ChatTab = tab;
			Message = message;
		}

	}

}
