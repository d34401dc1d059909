/*
 * Holds chat messages. The base form has a sender id, name, address, time and text, and it can be
 * built from a history record. The live form adds the room, target, font, profile links and sender
 * level.
 */
using System;
using System.Net;

namespace WeldaFen {
	public class ChatMessage : ChatEvent {

		public readonly string SenderId;
		public readonly string SenderUserName;
		public readonly string Text;
		public readonly IPAddress SenderIP;

		public ChatMessage(string senderId, string senderUserName, IPAddress senderIP, DateTime time, string message) : base(time) {
			SenderId = senderId;
			SenderUserName = senderUserName;
			Text = message;
			SenderIP = senderIP;
		}
		
		/// <summary>
		/// Reads a dynamic history record. The time is parsed as a number with invariant culture
		/// and then converted by the client. The user name and the message text are decoded. The IP
		/// is passed to Helper.GetIP as a delegate rather than as a value.
		/// </summary>
		internal static ChatMessage FromHistoryData(WeldaFenClient client, dynamic data) {
			dynamic time = client.ToLocalTime(double.Parse(data.time, System.Globalization.CultureInfo.InvariantCulture));
			return new ChatMessage(senderId: data.senderid, senderUserName: Helper.DecodeUri((string)data.senderusername), time: time, message: client.UnescapeChatMessage((string)data.textmessage), senderIP: Helper.GetIP(() => data.senderip));
		}
		
	}

	/// <summary>
	/// Extends the base message with room, target, font, profile links and sender level.
	/// </summary>
	public class LiveChatMessage : ChatMessage {
		
		public readonly string RoomId;
		public readonly string TargetId;
		public readonly string TargetUserName;
		public readonly Font Font;
		public readonly Uri SenderProfilePictureUrl;
		public readonly Uri SenderProfileUrl;
		public readonly Level SenderLevel;
		
		public LiveChatMessage(string roomId, string targetId, string targetUserName, string senderId, string senderUserName, IPAddress senderIP, Uri senderProfilePictureUrl, Uri senderProfileUrl, Level senderLevel, DateTime time, string message, Font font) :base(senderId, senderUserName, senderIP, time, message) {
			RoomId = roomId;
			TargetId = targetId;
			TargetUserName = targetUserName;
			Font = font;
			SenderProfilePictureUrl = senderProfilePictureUrl;
			SenderProfileUrl = senderProfileUrl;
			SenderLevel = senderLevel;
		}
		
	}
}
