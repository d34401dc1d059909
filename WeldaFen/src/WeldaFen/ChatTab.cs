namespace WeldaFen {
	/// <summary>
	/// One conversation of a room: the main chat (Id "") or the private chat with one user
	/// (Id = that user's id; User is null until that user has been seen in the room, and then stays,
	/// with IsOnTheRoom false once the user left).
	/// </summary>
	public class ChatTab {

		public string Id { get; }
		public RoomUser User { get; internal set; }
		public string TargetName { get; }

		internal ChatTab(string id, RoomUser user, string targetName) {
			Id = id;
			User = user;
			TargetName = targetName;
		}

	}
}
