using System;
using System.Net;
using System.Threading.Tasks;

namespace WeldaFen {
	/// <summary>
	/// A room of the rooms list. WeldaFenClient updates the same instance on every list change.
	/// </summary>
	public class RoomInfo : Observable {

		private readonly WeldaFenClient client;

		internal RoomInfo(WeldaFenClient client) {
			this.client = client;
		}

		private string id, name, description, welcomeMessage, ownerName, ownerId, ownerSiteId, passwordHash;
		private int users, maxUsers;
		private bool closed;
		private string[] ownerClientId;
		private IPAddress creationIP;
		private DateTime creationTime;

		public string Id { get => id; set => SetProperty(ref id, value); }
		public string Name { get => name; set => SetProperty(ref name, value); }
		public string Description { get => description; set => SetProperty(ref description, value); }
		public string WelcomeMessage { get => welcomeMessage; set => SetProperty(ref welcomeMessage, value); }
		/// <summary>
		/// How many users are in the room.
		/// </summary>
		public int Users { get => users; set => SetProperty(ref users, value); }
		/// <summary>
		/// 0 = no limit.
		/// </summary>
		public int MaxUsers { get => maxUsers; set => SetProperty(ref maxUsers, value); }
		public string OwnerName { get => ownerName; set => SetProperty(ref ownerName, value); }
		public string OwnerId { get => ownerId; set => SetProperty(ref ownerId, value); }
		public string OwnerSiteId { get => ownerSiteId; set => SetProperty(ref ownerSiteId, value); }
		public bool Closed { get => closed; set => SetProperty(ref closed, value); }
		/// <summary>
		/// "" when the room has no password.
		/// </summary>
		public string PasswordHash { get => passwordHash; set => SetProperty(ref passwordHash, value); }
		public string[] OwnerClientId { get => ownerClientId; set => SetProperty(ref ownerClientId, value); }
		public IPAddress CreationIP { get => creationIP; set => SetProperty(ref creationIP, value); }
		public DateTime CreationTime { get => creationTime; set => SetProperty(ref creationTime, value); }

		/// <summary>
		/// Throws InvalidCredentialException for a wrong password, AuthenticationException when
		/// banned from the room, and a plain Exception when the room is gone or full.
		/// </summary>
		public Task<ChatRoom> JoinAsync(string password = null) => client.JoinRoom(this, password);

		public Task DeleteAsync() => client.DeleteRoom(this);

	}
}
