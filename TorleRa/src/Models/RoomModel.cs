/*
 * Wraps one chat room for binding. Setting Info starts loading the owner's picture through a
 * static cache of tasks keyed by owner id, shared by every RoomModel. JoinAsync joins the room
 * once and keeps the join task. The joined ChatRoom's notification, message and close events are
 * re-raised through this object's own events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Models {
	public class RoomModel : Observable {

		// Private stuff

		private static readonly Dictionary<string, Task<ImageSource>> RoomImages = new Dictionary<string, Task<ImageSource>>();

		// Properties

		private RoomInfo info;
		public RoomInfo Info {
			get => info;
			set => SetProperty(ref info, value);
		}

		private ChatRoom chat;
		public ChatRoom Chat {
			get => chat;
			set => SetProperty(ref chat, value);
		}

		private ImageSource picture;

		public ImageSource Picture {
			get => picture;
			set => SetProperty(ref picture, value);
		}

		private bool pictureIsLoading;
		public bool PictureIsLoading {
			get => pictureIsLoading;
			set => SetProperty(ref pictureIsLoading, value);
		}

		// Events

		public event EventHandler<ChatEventArgs<ChatNotification>> OnNotification;
		public event EventHandler<RoomMessageEventArgs> OnMessage;
		public event EventHandler<Exception> Closed;

		// Join task 

		private Task joinTask;

		// Constructor

		public RoomModel() : base() {
			// Listens to its own property changes so that assigning Info starts the picture load.
			PropertyChanged += Handle_PropertyChanged;
		}

		// WeldaFen Backend

		public Task JoinAsync() {
			// Concurrent callers and callers after a successful join share one task. Only a
			// faulted or cancelled join is started again on the next call.
			if(joinTask == null || joinTask.IsFaulted || joinTask.IsCanceled) {
				joinTask = loadRoom();
			}
			return joinTask;
		}

		/// <summary>
		/// Info must be set before joining. Handlers are attached before Chat is assigned, so
		/// anyone reacting to the Chat change sees a room whose events already forward.
		/// </summary>
		private async Task loadRoom() {
			var room = await Info.JoinAsync();
			room.Closed += Chat_Closed;
			room.OnMessage += Chat_OnMessage;
			room.OnNotification += Chat_OnNotification;
			Chat = room;
		}

		private void Chat_OnNotification(object sender, ChatEventArgs<ChatNotification> e) {
			OnNotification?.Invoke(sender, e);
		}

		private void Chat_OnMessage(object sender, RoomMessageEventArgs e) {
			OnMessage?.Invoke(sender, e);
		}

		private void Chat_Closed(object sender, Exception e) {
			Closed?.Invoke(sender, e);
		}

		/// <summary>
		/// Any picture-load failure is swallowed, and PictureIsLoading is reset either way. A null
		/// Info clears the picture without loading.
		/// </summary>
		private async void Handle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				case nameof(Info):
					if(Info == null) {
						Picture = null;
					}
					else {
						PictureIsLoading = true;
						try {
							Picture = await LoadRoomPictureAsync(Info.OwnerSiteId);
						}
						catch { }
						PictureIsLoading = false;
					}
					break;
			}
		}

		// Room Images

		private Task<ImageSource> LoadRoomPictureAsync(string ownerId) {
			// A null owner id is stored under "", so all null ids share one cache entry. Once
			// stored, a task is reused for the rest of the process, including a fallback result.
			if(!RoomImages.TryGetValue(ownerId ?? "", out var task)) {
				task = GetUserImageSource(ownerId);
				RoomImages[ownerId ?? ""] = task;
			}
			return task;
		}

		/// <summary>
		/// Any failure fetching the owner's picture yields the je_logo file image instead, so these
		/// tasks finish with an image rather than an exception.
		/// </summary>
		private static async Task<ImageSource> GetUserImageSource(string ownerId) {
			try {
				var openPicture = await App.Current.JE.GetUserPictureAsync(ownerId);
				return ImageSource.FromStream(openPicture);
			}
			catch {
				return ImageSource.FromFile("je_logo");
			}
		}
	}
}
