using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using RtmpSharp;
using RtmpSharp.Net;

namespace WeldaFen {
	/// <summary>
	/// A joined room: its users, its messages (main tab and private tabs) and notifications, kept
	/// from the room's shared objects until the room closes.
	/// </summary>
	public class ChatRoom {

		public RoomInfo Info { get; }
		public WeldaFenClient Client { get; }
		public bool IsSilenced { get; }
		public TimeSpan SilenceDuration { get; }
		public ChatTab MainTab { get; } = new ChatTab("", null, "");
		public ReadOnlyObservableCollection<RoomUser> UnfilteredUsers { get; }
		/// <summary>
		/// UnfilteredUsers without the users the current user blocked.
		/// </summary>
		public ReadOnlyObservableCollection<RoomUser> Users { get; }
		public RoomUser Me => UnfilteredUsers.FirstOrDefault(u => u.Info.IsCurrentUser);

		/// <summary>
		/// Raised once; the reason is null when the room was left, else why it closed.
		/// </summary>
		public event EventHandler<Exception> Closed;
		public event EventHandler<ChatEventArgs<ChatNotification>> OnNotification;

		/// <summary>
		/// A handler gets every message raised before it was added first: the history comes with
		/// the join, before anyone can subscribe.
		/// </summary>
		public event EventHandler<RoomMessageEventArgs> OnMessage {
			add {
				lock (gate) {
					onMessage += value;
					foreach (var message in messages)
						value?.Invoke(this, message);
				}
			}
			remove {
				lock (gate)
					onMessage -= value;
			}
		}
		private event EventHandler<RoomMessageEventArgs> onMessage;

		private readonly object gate = new object();
		private readonly SharedObject users, blocked, history;
		private readonly ObservableCollection<RoomUser> unfilteredUsers = new ObservableCollection<RoomUser>();
		private readonly ObservableCollection<RoomUser> filteredUsers = new ObservableCollection<RoomUser>();
		private readonly List<RoomMessageEventArgs> messages = new List<RoomMessageEventArgs>();
		private readonly HashSet<string> historyKeys = new HashSet<string>();
		private readonly Dictionary<string, ChatTab> tabs = new Dictionary<string, ChatTab>();
		private bool closed;

		internal ChatRoom(WeldaFenClient client, RoomInfo info, SharedObject users, SharedObject viewers, SharedObject blocked, SharedObject history, bool silenced, TimeSpan silenceDuration, string suffix) {
			Client = client;
			Info = info;
			IsSilenced = silenced;
			SilenceDuration = silenceDuration;
			this.users = users;
			this.blocked = blocked;
			this.history = history;
			UnfilteredUsers = new ReadOnlyObservableCollection<RoomUser>(unfilteredUsers);
			Users = new ReadOnlyObservableCollection<RoomUser>(filteredUsers);

			// The users object carries the buzz messages (ReceiveBuzz).
			users.ClientDelegate = ClientDelegate.UseReflection(this, true, "users");
			users.OnSync += OnUsersSync;
			blocked.OnSync += OnUsersSync;
			history.OnSync += OnHistorySync;
			lock (gate) {
				ReloadUsers(false);
				ReadHistory(false);
			}
			client.OnPrivateChatMessage += OnPrivateMessage;
			client.Disconnected += OnDisconnected;
		}

		public Task LeaveRoom() => Client.LeaveRoom(this);

		/// <summary>
		/// A null argument keeps the current value.
		/// </summary>
		public Task EditInfoAsync(string name, string description, string welcome, string password, int? maxUsers) => Client.EditRoom(Info, name, description, welcome, password, maxUsers);

		/// <summary>
		/// To the main tab, or to toUser's private tab.
		/// </summary>
		public Task SendMessageAsync(string text, Font font, RoomUser toUser = null) {
			return Client.SendMessage(Info.Id, toUser?.Info.Id ?? "", toUser == null ? "" : Helper.EncodeUri(toUser.Info.Name), text, font ?? new Font(), CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, false);
		}

		internal void NotifyClosed(Exception reason) {
			lock (gate) {
				if (closed)
					return;
				closed = true;
			}
			users.OnSync -= OnUsersSync;
			blocked.OnSync -= OnUsersSync;
			history.OnSync -= OnHistorySync;
			Client.OnPrivateChatMessage -= OnPrivateMessage;
			Client.Disconnected -= OnDisconnected;
			Closed?.Invoke(this, reason);
		}

		private void OnDisconnected(object sender, ClientDisconnectedException e) => NotifyClosed(e);

		private void OnUsersSync(object sender, EventArgs e) {
			lock (gate)
				ReloadUsers(true);
		}

		private void OnHistorySync(object sender, EventArgs e) {
			lock (gate)
				ReadHistory(true);
		}

		private void ReloadUsers(bool notify) {
			foreach (var user in unfilteredUsers.Where(u => !users.Data.ContainsKey(u.Info.Id)).ToList()) {
				unfilteredUsers.Remove(user);
				user.NotifyLeft();
				Notify(ChatNotificationType.Left, user);
			}
			foreach (var pair in users.Data.ToList()) {
				var user = unfilteredUsers.FirstOrDefault(u => u.Info.Id == pair.Key);
				if (user == null) {
					var data = pair.Value;
					user = new RoomUser(this, new User(Helper.DecodeUri((string)data.name), Enum.TryParse((string)data.level, true, out Level level) ? level : Level.User,
						Enum.TryParse((string)data.gender, true, out Gender gender) ? gender : Gender.Hidden, (string)data.siteId,
						Client.BuildUrl((string)data.profile), Client.BuildUrl((string)data.thumbnail), null, null) { Id = pair.Key, IsCurrentUser = pair.Key == Client.MyId });
					unfilteredUsers.Add(user);
					if (tabs.TryGetValue(pair.Key, out var tab))
						tab.User = user;
					if (notify)
						Notify(ChatNotificationType.Joined, user);
				}
				user.Update(pair.Value);
			}

			var blockedByMe = blocked.Data.TryGetValue(Client.MyId ?? "", out var ids) && ids is object[] list ? list.Select(i => i?.ToString()).ToList() : new List<string>();
			foreach (var user in filteredUsers.Where(u => !unfilteredUsers.Contains(u) || blockedByMe.Contains(u.Info.Id)).ToList())
				filteredUsers.Remove(user);
			foreach (var user in unfilteredUsers.Where(u => !filteredUsers.Contains(u) && !blockedByMe.Contains(u.Info.Id)))
				filteredUsers.Add(user);
		}

		/// <summary>
		/// Entries in key (sequence) order. Those there at the join are history; later ones are
		/// live messages, with font and level when the entry has them.
		/// </summary>
		private void ReadHistory(bool live) {
			foreach (var key in history.Data.Keys.Where(k => !historyKeys.Contains(k)).OrderBy(k => int.TryParse(k, out var n) ? n : 0).ToList()) {
				historyKeys.Add(key);
				var data = history.Data[key];
				ChatMessage message = ChatMessage.FromHistoryData(Client, data);
				var entry = (IDictionary<string, object>)data;
				if (live && entry.TryGetValue("font", out var font) && entry.TryGetValue("senderlevel", out var senderLevel)) {
					var sender = unfilteredUsers.FirstOrDefault(u => u.Info.Id == message.SenderId)?.Info;
					message = new LiveChatMessage(Info.Id, "", "", message.SenderId, message.SenderUserName, message.SenderIP, sender?.ThumbnailUrl, sender?.ProfileUrl,
						(Level)Enum.Parse(typeof(Level), (string)senderLevel, true), message.Time, message.Text, Font.FromData((IDictionary<string, object>)font));
				}
				RaiseMessage(new RoomMessageEventArgs(MainTab, message));
			}
		}

		/// <summary>
		/// Private messages of this room, in and out, go to the tab of the other user.
		/// </summary>
		private void OnPrivateMessage(object sender, ChatEventArgs<LiveChatMessage> e) {
			var message = e.Event;
			if (message.RoomId != Info.Id)
				return;
			var mine = message.SenderId == Client.MyId;
			var userId = mine ? message.TargetId : message.SenderId;
			lock (gate) {
				if (!tabs.TryGetValue(userId, out var tab))
					tabs[userId] = tab = new ChatTab(userId, unfilteredUsers.FirstOrDefault(u => u.Info.Id == userId), mine ? message.TargetUserName : message.SenderUserName);
				RaiseMessage(new RoomMessageEventArgs(tab, message));
			}
		}

		private void RaiseMessage(RoomMessageEventArgs message) {
			messages.Add(message);
			onMessage?.Invoke(this, message);
		}

		private void Notify(ChatNotificationType type, RoomUser user) {
			OnNotification?.Invoke(this, new ChatEventArgs<ChatNotification>(new ChatNotification(DateTime.Now, type, user.Info.Name, user.Info.Id, null, null)));
		}

		/// <summary>
		/// Server message on the users object: someone buzzed the current user.
		/// </summary>
		private void ReceiveBuzz(string senderId, string senderUserName) {
			OnNotification?.Invoke(this, new ChatEventArgs<ChatNotification>(new ChatNotification(DateTime.Now, ChatNotificationType.Buzz, Me?.Info.Name, Client.MyId, Helper.DecodeUri(senderUserName), senderId)));
		}

	}
}
