/*
 * Backs a form that either creates a chat room or edits an existing one. The private constructor
 * is reached only through New, which sets just the client, or Existing, which sets just the room.
 * That choice decides whether the fields are filled from the room's info and whether SaveAsync
 * edits the room or creates a new one through the client. Save is a Command built over all five
 * fields.
 */
using WeldaFen;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TeldeNix {
	public class ConfigureRoomViewModel : Observable {
		readonly WeldaFenClient chat;
		readonly ChatRoom chatRoom;

		public ValidatableObject<string> Name { get; } = new ValidatableObject<string>("Room Name");
		public ValidatableObject<string> Description { get; } = new ValidatableObject<string>("Description");
		public ValidatableObject<string> Welcome { get; } = new ValidatableObject<string>("Welcome Message");
		public ValidatableObject<string> Password { get; } = new ValidatableObject<string>("Password");
		public ValidatablePicker<int, string> MaxUsers { get; }
		public Command Save { get; }

		public static ConfigureRoomViewModel New(WeldaFenClient chat) {
			if (chat == null) {
				throw new ArgumentNullException(nameof(chat));
			}
			return new ConfigureRoomViewModel(chat, null);
		}
		public static ConfigureRoomViewModel Existing(ChatRoom room) {
			if (room == null) {
				throw new ArgumentNullException(nameof(room));
			}
			return new ConfigureRoomViewModel(null, room);
		}

		ConfigureRoomViewModel(WeldaFenClient chat, ChatRoom chatRoom) {
			this.chat = chat;
			this.chatRoom = chatRoom;
			// Key 0 is labelled as unlimited. If a room's MaxUsers is not one of these keys, the
			// picker's value stays at its default, which fails the option check.
			MaxUsers = new ValidatablePicker<int, string>("Max Users", options: new Dictionary<int, string> {
				[0] = "Unlimited Users",
				[2] = "2",
				[10] = "10",
				[15] = "15",
				[50] = "50",
				[100] = "100",
			});
			Save = new Command(s => SaveAsync(), Name, Description, Welcome, Password, MaxUsers);
			Name.AddValidation(Validations.FieldNotEmpty);
			if (chatRoom != null) {
				Name.Value = chatRoom.Info.Name;
				Description.Value = chatRoom.Info.Description;
				Welcome.Value = chatRoom.Info.WelcomeMessage;
				Password.Value = chatRoom.Info.PasswordHash;
				MaxUsers.Key = chatRoom.Info.MaxUsers;
			}
		}

		public async Task SaveAsync() {
			// Empty input, or an existing room's hash left unchanged, gives null instead of
			// resending the hash. For example, editing a room with hash h and keeping h passes
			// null.
			var newPassword = string.IsNullOrEmpty(Password.Value) || chatRoom != null && Password.Value == chatRoom.Info.PasswordHash ? null : Password.Value;
			if (chatRoom != null) {
				await chatRoom.EditInfoAsync(Name.Value, Description.Value, Welcome.Value, newPassword, MaxUsers.Key);
			} else {
				await chat.CreateRoomAsync(Name.Value, Description.Value, Welcome.Value, newPassword, MaxUsers.Key);
			}
		}
	}
}
