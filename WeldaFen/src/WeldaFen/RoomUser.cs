using System;
using System.Threading.Tasks;

namespace WeldaFen {
	/// <summary>
	/// A user of a joined room, kept up to date from the room's users shared object. A user who
	/// leaves keeps the object, with Availability Left and IsOnTheRoom false.
	/// </summary>
	public class RoomUser : Observable {

		[Flags]
		public enum UserStreamStatus {
			OFF = 0,
			Audio = 1,
			Video = 2
		}

		/// <summary>
		/// Unknown is a status the server sent that the client does not know.
		/// </summary>
		public enum UserAvailability {
			Unknown,
			Available,
			Idle,
			Left
		}

		/// <summary>
		/// Always a WeldaFen.User.
		/// </summary>
		public UserInfo Info { get; }
		public ChatRoom Room { get; }

		private UserStreamStatus streamStatus;
		private UserAvailability availability;
		private bool isOnTheRoom = true, isPublicStream, isRoomCreator, isRoomModerator, isLoadingStream;
		private UserStream stream;
		// Counts stream opens and closes, so an open that ends after a later close knows it.
		private int streamRequest;

		public UserStreamStatus StreamStatus { get => streamStatus; private set => SetProperty(ref streamStatus, value); }
		public UserAvailability Availability { get => availability; private set => SetProperty(ref availability, value); }
		public bool IsOnTheRoom { get => isOnTheRoom; private set => SetProperty(ref isOnTheRoom, value); }
		public bool IsPublicStream { get => isPublicStream; private set => SetProperty(ref isPublicStream, value); }
		public bool IsRoomCreator { get => isRoomCreator; private set => SetProperty(ref isRoomCreator, value); }
		public bool IsRoomModerator { get => isRoomModerator; private set => SetProperty(ref isRoomModerator, value); }
		public bool IsLoadingStream { get => isLoadingStream; private set => SetProperty(ref isLoadingStream, value); }
		/// <summary>
		/// The cam this client plays, or null.
		/// </summary>
		public UserStream Stream { get => stream; internal set => SetProperty(ref stream, value); }

		internal RoomUser(ChatRoom room, User info) {
			Room = room;
			Info = info;
		}

		internal void Update(dynamic data) {
			StreamStatus = (UserStreamStatus)(int)data.stream;
			IsPublicStream = (bool)data.camPublic;
			IsRoomCreator = (bool)data.creator;
			IsRoomModerator = (bool)data.moderator;
			string status = data.status;
			Availability = status == "available" ? UserAvailability.Available : status == "idle" ? UserAvailability.Idle : UserAvailability.Unknown;
		}

		internal void NotifyLeft() {
			Availability = UserAvailability.Left;
			IsOnTheRoom = false;
		}

		/// <summary>
		/// Asks for the cam and plays it; fails with AuthenticationException when refused. Does
		/// nothing while a stream is open.
		/// </summary>
		public async Task OpenStreamAsync() {
			if (Stream != null)
				return;
			var request = ++streamRequest;
			IsLoadingStream = true;
			try {
				await Room.Client.OpenStreamAsync(this, IsPublicStream);
				// Closed while opening, after the answer came: the new stream is closed too.
				if (request != streamRequest)
					await Room.Client.CloseStreamAsync(this);
			}
			finally {
				if (request == streamRequest)
					IsLoadingStream = false;
			}
		}

		/// <summary>
		/// Also stops an open still waiting for its answer (that open ends cancelled).
		/// </summary>
		public async Task CloseStreamAsync() {
			streamRequest++;
			IsLoadingStream = false;
			Room.Client.CancelStreamRequest(this);
			await Room.Client.CloseStreamAsync(this);
		}

		/// <summary>
		/// Ends after the site's time between buzzes.
		/// </summary>
		public Task BuzzAsync() => Room.Client.BuzzUserAsync(this);

	}
}
