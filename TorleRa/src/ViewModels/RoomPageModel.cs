using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.ViewModels
{
	using Helpers;
	using Models;

	/// <summary>
	/// A room page: the room's users, its main chat and one tab per private conversation. The
	/// room's events come from the chat's threads and are handled on the main thread.
	/// </summary>
	public class RoomPageModel : BasePageModel
	{
		/// <summary>
		/// One row of the user list, with the private conversation held with that user.
		/// </summary>
		public class RoomUserModel : Observable
		{
			public RoomUser User { get; }
			public virtual string Id => User.Info.Id;
			public virtual string Name => User.Info.Name;
			public TabModel Tab { get; }

			/// <summary>
			/// Set by the page when the user stops this cam by hand, so it is not played again by
			/// itself.
			/// </summary>
			public bool ClosedStreamManually { get; set; }

			/// <summary>
			/// Raised on the main thread when the user's cam or mic goes on or off.
			/// </summary>
			public event EventHandler StreamStatusChanged;

			public RoomUserModel(RoomUser user)
			{
				User = user;
				Tab = new TabModel(this);
				if (user != null)
					user.PropertyChanged += User_PropertyChanged;
			}

			void User_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (e.PropertyName == nameof(RoomUser.StreamStatus))
					Device.BeginInvokeOnMainThread(() => StreamStatusChanged?.Invoke(this, EventArgs.Empty));
			}
		}

		/// <summary>
		/// A private conversation with someone who is not among the room's users: it combines the
		/// tab with the id and name the messages give, and has no room user.
		/// </summary>
		public class RoomCombinedUserModel : RoomUserModel
		{
			readonly string id, name;

			public override string Id => id;
			public override string Name => name;

			public RoomCombinedUserModel(string id, string name) : base(null)
			{
				this.id = id;
				this.name = name;
			}
		}

		/// <summary>
		/// The main chat (User null) or the private chat with one user.
		/// </summary>
		public class TabModel
		{
			readonly string title;

			public RoomUserModel User { get; }
			public string Title => User == null ? title : "Private chat with " + User.Name;
			public ObservableCollection<MessageModel> Messages { get; } = new ObservableCollection<MessageModel>();

			public TabModel(RoomUserModel user, string title = null)
			{
				User = user;
				this.title = title;
			}
		}

		/// <summary>
		/// A message or notice as HTML, links as anchors; OpenLink opens its first link.
		/// </summary>
		public class MessageModel
		{
			public DateTime Time { get; }
			public string Html { get; }
			public ICommand OpenLink { get; }

			public MessageModel(DateTime time, string html, ICommand openLink)
			{
				Time = time;
				Html = html;
				OpenLink = openLink;
			}
		}

		static readonly Regex Link = new Regex(@"https?://[^\s<>""]+");

		readonly DataView<RoomUser, RoomUserModel> users;
		readonly ObservableCollection<RoomUser> roomUsers = new ObservableCollection<RoomUser>();
		ChatRoom followed;

		public RoomModel Room { get; }
		public ObservableCollection<RoomUserModel> Users => users;
		public TabModel MainTab { get; }

		private TabModel currentTab;
		public TabModel CurrentTab
		{
			get { return currentTab; }
			private set { SetProperty(ref currentTab, value); }
		}

		private bool canChat;
		/// <summary>
		/// False until joined, while silenced, and once the room closed or the chat dropped.
		/// </summary>
		public bool CanChat
		{
			get { return canChat; }
			private set { SetProperty(ref canChat, value); }
		}

		private string messageText;
		public string MessageText
		{
			get { return messageText; }
			set { SetProperty(ref messageText, value); }
		}

		public ICommand SendMessageCommand { get; }

		public event EventHandler<(Uri uri, Action open)> TryOpenLink;
		public event EventHandler<Exception> Closed;

		public RoomPageModel(RoomModel room)
		{
			Room = room;
			Title = room.Info?.Name;
			MainTab = CurrentTab = new TabModel(null, room.Info?.Name);
			// Users with an open conversation stay in the list after they leave.
			users = new DataView<RoomUser, RoomUserModel>(u => new RoomUserModel(u), null, u => u.Name ?? "", null, u => u.Tab.Messages.Count == 0);
			SendMessageCommand = new Command(SendMessage, () => CanChat && !string.IsNullOrWhiteSpace(MessageText) && (CurrentTab.User == null || CurrentTab.User.User?.IsOnTheRoom == true));

			// Subscribed before the join: the room gives its history to the handlers it has then.
			room.OnMessage += Room_OnMessage;
			room.OnNotification += Room_OnNotification;
			room.Closed += Room_Closed;
		}

		/// <summary>
		/// Joins the room; a refusal is shown in the main chat and thrown.
		/// </summary>
		public async Task InitializeAsync()
		{
			IsBusy = true;
			try
			{
				await Room.JoinAsync();
				await Device.InvokeOnMainThreadAsync(() => FollowUsers(Room.Chat));
			}
			catch (Exception e)
			{
				await Device.InvokeOnMainThreadAsync(() => MainTab.Messages.Add(Notice(e.Message)));
				throw;
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Mirrors the room's users on the main thread; Users maps the mirror.
		/// </summary>
		void FollowUsers(ChatRoom chat)
		{
			followed = chat;
			((INotifyCollectionChanged)chat.Users).CollectionChanged += ChatUsers_CollectionChanged;
			SyncUsers();
			users.Source = new ReadOnlyObservableCollection<RoomUser>(roomUsers);
			CanChat = !chat.IsSilenced;
		}

		void ChatUsers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Device.BeginInvokeOnMainThread(SyncUsers);
		}

		void SyncUsers()
		{
			var now = followed.Users.ToList();
			foreach (var user in roomUsers.Except(now).ToList())
				roomUsers.Remove(user);
			foreach (var user in now.Except(roomUsers).ToList())
				roomUsers.Add(user);
		}

		void Room_OnMessage(object sender, RoomMessageEventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				var tab = MainTab;
				if (e.ChatTab.Id != "")
				{
					var user = Users.FirstOrDefault(u => u.Id == e.ChatTab.Id);
					if (user == null)
					{
						user = new RoomCombinedUserModel(e.ChatTab.Id, e.ChatTab.TargetName);
						users.AddSorted(user);
					}
					tab = user.Tab;
				}
				tab.Messages.Add(Message(e.Message));
			});
		}

		void Room_OnNotification(object sender, ChatEventArgs<ChatNotification> e)
		{
			var n = e.Event;
			var text = n.Type == ChatNotificationType.Joined ? n.UserName + " joined"
				: n.Type == ChatNotificationType.Left ? n.UserName + " left"
				: n.Actor + " buzzed you";
			Device.BeginInvokeOnMainThread(() => MainTab.Messages.Add(Notice(text)));
		}

		void Room_Closed(object sender, Exception e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// A disconnect is told by the rooms list; other reasons (a kick) are told here.
				if (e != null && !(e is RtmpSharp.Net.ClientDisconnectedException))
					Application.Current.MainPage.DisplayAlert(Room.Info.Name, e.Message, "OK");
				CanChat = false;
				if (followed != null)
					((INotifyCollectionChanged)followed.Users).CollectionChanged -= ChatUsers_CollectionChanged;
				Closed?.Invoke(this, e);
			});
		}

		MessageModel Message(ChatMessage message)
		{
			var html = Link.Replace(WebUtility.HtmlEncode(message.Text ?? ""), m => $"<a href=\"{m.Value}\">{m.Value}</a>");
			var link = Link.Match(message.Text ?? "");
			ICommand open = null;
			if (link.Success && Uri.TryCreate(link.Value, UriKind.Absolute, out var uri))
				open = new Command(() => TryOpenLink?.Invoke(this, (uri, () => Device.OpenUri(uri))));
			return new MessageModel(message.Time, $"<b>{WebUtility.HtmlEncode(message.SenderUserName)}</b>: {html}", open);
		}

		static MessageModel Notice(string text)
		{
			return new MessageModel(DateTime.Now, $"<i>{WebUtility.HtmlEncode(text)}</i>", null);
		}

		async void SendMessage()
		{
			var text = MessageText;
			var tab = CurrentTab;
			MessageText = "";
			try
			{
				await Room.Chat.SendMessageAsync(text, null, tab.User?.User);
			}
			catch (Exception e)
			{
				tab.Messages.Add(Notice("Not sent: " + e.Message));
			}
		}

		public void OpenMainChat()
		{
			CurrentTab = MainTab;
		}

		public void OpenChatWithUser(RoomUserModel user)
		{
			CurrentTab = user?.Tab ?? MainTab;
		}

		/// <summary>
		/// Back to the main chat; a conversation with someone no longer in the room is dropped.
		/// </summary>
		public void CloseCurrentTab()
		{
			var user = CurrentTab.User;
			OpenMainChat();
			if (user != null && !(user.User?.IsOnTheRoom ?? false))
				Users.Remove(user);
		}

		public async Task BuzzCurrentUser()
		{
			var tab = CurrentTab;
			var user = tab.User?.User;
			if (user == null)
				return;

			tab.Messages.Add(Notice("You buzzed " + user.Info.Name));
			try
			{
				await user.BuzzAsync();
			}
			catch (Exception e)
			{
				tab.Messages.Add(Notice("Buzz failed: " + e.Message));
			}
		}
	}
}
