/*
 * Connects to an RTMP chat server, keeps a live list of rooms, and wraps the server calls for
 * rooms, messages, webcam streams, reports and idle state. Connect loads settings and emoticons,
 * builds the positional connect arguments, turns a ban refusal into ChatBannedException, then
 * starts the bandwidth loop and waits until the room list is loaded or the connection drops. The
 * room list is mirrored from a remote shared object into availableRooms under that collection's
 * SyncRoot. Several private handlers have no caller in this class and sit beside the
 * reflection-based delegate given to the connection. They share state with the public calls:
 * ResponseToUserRequest completes the pendingStreamRequests entry that OpenStreamAsync waits on,
 * and RecieveId sets the clock offset that ToLocalTime applies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Hina;
using Hina.Threading;
using WeldaFen.Exceptions;
using RtmpSharp;
using RtmpSharp.Net;
using Settings = WeldaFen.Settings;
using System.Web.Services.Description;

namespace WeldaFen
{
	public class WeldaFenClient
	{
		/// <summary>
		/// Sent as one of the connect arguments in Connect.
		/// </summary>
		private const string WELDAFEN_VERSION = "3823";

		public enum ReportImageType
		{
			Cam,
			Text
		}

		public Settings Settings { get; }

		public string MyId => myId;

		public bool IAmIdle
		{
			get => iAmIdle;
			// Setting the current value again does nothing, so no duplicate server call is made
			// and no timer is restarted. Any running idle timer is cancelled on each change, so at
			// most one timer is pending; turning idle on starts a new one.
			set
			{
				if (iAmIdle == value)
					return;

				iAmIdle = value;

				rtmpClient.InvokeAsync<object>(value ? "iAmIdle" : "iAmNotIdle").Forget();

				idleDisconnectCancellation?.Cancel();
				if (value)
				{
					idleDisconnectCancellation = new CancellationTokenSource();
					DisconnectIfIdleForTooLong(idleDisconnectCancellation.Token);
				}
			}
		}

		/// <summary>
		/// Emoticons are requested first without awaiting, so they load while settings are fetched.
		/// A blank user name throws InvalidCredentialException before any connection is made.
		/// </summary>
		public static async Task<WeldaFenClient> Connect(ChatPopup page, IChatDelegate chatDelegate, CancellationToken cancellation = default)
		{
			var getEmoticons = page.GetEmoticonsAsync(cancellation);
			var settings = await page.GetAvcSettingsAsync(chatDelegate, cancellation).ConfigureAwait(false);

			if (string.IsNullOrWhiteSpace(settings.User.Name))
				throw new InvalidCredentialException();

			if (settings.ChangeUser || settings.ChangeGender)
				try
				{
					await chatDelegate.UpdateUserInfoAsync(settings, cancellation);
				}
				catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
				{
					// User canceled the task while the app was updating info for the next session
				}


			// Started only after the settings load because it needs the user name; it is awaited
			// while the Arguments array is built.
			var getConnectionToken = page.GetConnectionTokenAsync(settings.User.Name, cancellation);

			var weldafen = new WeldaFenClient(settings, await getEmoticons.ConfigureAwait(false));
			weldafen.webPage = page;
			weldafen.decodeEmoticons = chatDelegate.SupportsEmoji;

			var options = new RtmpClient.Options
			{
				Url = Helper.ConvertToIPv4(settings.ConnectionString),
				AppName = new Uri(settings.ConnectionString).AbsolutePath.TrimStart('/'),
				PageUrl = page.PageUrl.OriginalString,
				SwfUrl = page.SwfUrl.OriginalString,
				Context = new SerializationContext(),
				ChunkLength = 4912,
				FlashVersion = chatDelegate.FlashVersion(),
				ClientDelegate = ClientDelegate.UseReflection(weldafen, true, "WeldaFenClient"),
				Arguments = new object[]
				{
					settings.User.Gender.ToString().ToLowerInvariant(),
					Helper.EncodeUri(settings.User.Name).Replace("%20", " "),
					settings.User.SiteId,
					"",
					settings.User.Level.ToString().ToLowerInvariant(),
					chatDelegate.NumberOfMicrophones,
					chatDelegate.NumberOfCameras,
					settings.User.ThumbnailUrl == null ? "" : page.PageUrl.MakeRelativeUri(settings.User.ThumbnailUrl).OriginalString,
					await getConnectionToken.ConfigureAwait(false),
					settings.User.ProfileUrl == null ? "" : page.PageUrl.MakeRelativeUri(settings.User.ProfileUrl).OriginalString,
					"../public/album_photo/56/fd/01/4ccc0be1bac20675a5145a640d9ed8b9.png",
					settings.ClientId,
					WELDAFEN_VERSION,
					"",
					"",
					settings.Encrypted
				}
			};

			// An exception thrown inside the first catch is not caught by the second, so
			// ChatBannedException and the rethrown ClientDisconnectedException leave unwrapped;
			// only other failures are wrapped.
			try
			{
				weldafen.rtmpClient = await RtmpClient.ConnectAsync(options).ConfigureAwait(false);
			}
			catch (ClientDisconnectedException ex)
			{
				var scale = "second|minute|hour|day|week|month|year";
				// For "You have been banned for 2 hours. You still have to wait 30 minutes of
				// penalty." the groups are 2/"hour" and 30/"minute", since the optional s is
				// outside the scale group.
				var regex = new Regex(@"You have been banned for (?<DurationValue>[\d\.]+) (?<DurationScale>" + scale + @")s?. You still have to wait (?<RemainingValue>[\d\.]+) (?<RemainingScale>" + scale + @")s? of penalty.");
				var match = regex.Match(ex.Message);
				if (match.Success)
				{
					var durationValue = match.Groups["DurationValue"].Value;
					var durationScale = match.Groups["DurationScale"].Value;
					var remainingValue = match.Groups["RemainingValue"].Value;
					var remainingScale = match.Groups["RemainingScale"].Value;

					// Invariant culture makes "1.5" parse as 1.5 whatever the machine's locale.
					var duration = ToTimeSpan(double.Parse(durationValue, System.Globalization.CultureInfo.InvariantCulture), durationScale);
					var remaining = ToTimeSpan(double.Parse(remainingValue, System.Globalization.CultureInfo.InvariantCulture), remainingScale);
					throw new ChatBannedException(duration, remaining);
				}
				throw;
			}
			catch (Exception ex)
			{
				throw new Exception("Could not connect to chat server", ex);
			}

			// This is never given a result; it only faults on disconnect, so it ends the wait
			// below early when the connection drops.
			var connectionOK = new TaskCompletionSource<bool>();
			weldafen.rtmpClient.Disconnected += (s, e) =>
			{
				// Clearing joined rooms and storing the exception lets the Disconnected event
				// replay it to handlers added later.
				lock (weldafen.joinedRooms)
					weldafen.joinedRooms.Clear();
				weldafen.DisconnectException = e;
				weldafen._disconnected?.Invoke(s, weldafen.DisconnectException);

				connectionOK.TrySetException(weldafen.DisconnectException);
			};

			weldafen.UpdateBandwidthLoop();
			// WhenAny completes without rethrowing either task's exception, so the client is
			// returned whether the rooms loaded or the connection dropped first; a drop is then
			// reported through Disconnected.
			await Task.WhenAny(weldafen.InitializeRoomsAsync(), connectionOK.Task).ConfigureAwait(false);
			return weldafen;
		}

		/// <summary>
		/// The returned task ends only after Settings.TimeBetweenBuzzez, so callers awaiting buzzes
		/// one after another are spaced by that gap.
		/// </summary>
		internal async Task BuzzUserAsync(RoomUser user)
		{
			await rtmpClient.InvokeAsync<object>("buzzSelectedPerson", user.Info.Id, user.Room.Info.Id, user.Info.Name).ConfigureAwait(false);
			await Task.Delay(this.Settings.TimeBetweenBuzzez).ConfigureAwait(false);
		}

		internal event EventHandler<ChatEventArgs<LiveChatMessage>> OnPrivateChatMessage;

		public void Disconnect()
		{
			rtmpClient.CloseAsync();
		}

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, the admin flag is true when the stream is
		/// accessible or when an admin has AdminCanViewPrivateStreamsWithoutPermission. The method
		/// then waits until ResponseToUserRequest or CancelStreamRequest completes the pending
		/// entry: a denial ends it with AuthenticationException and a cancellation with
		/// TaskCanceledException.
		/// </summary>
		internal async Task OpenStreamAsync(RoomUser user, bool streamCanBeAccessed)
		{
			var meHaveAdminPermissions = streamCanBeAccessed || this.Settings.User.Level == Level.Admin && this.Settings.AdminCanViewPrivateStreamsWithoutPermission;

			// Only one request per user id is tracked, so a new request cancels the earlier
			// caller's wait.
			if (pendingStreamRequests.TryGetValue(user.Info.Id, out var pending))
				pending.TrySetCanceled();

			pending = new TaskCompletionSource<string>();
			pendingStreamRequests[user.Info.Id] = pending;

			await rtmpClient.InvokeAsync<object>("clientRequestsPermissionToViewWebcam", user.Info.Id, meHaveAdminPermissions, streamCanBeAccessed).ConfigureAwait(false);

			var videoFile = await pending.Task.ConfigureAwait(false);

			var rtmpStream = await rtmpClient.CreateStreamAsync().ConfigureAwait(false);
			var stream = new UserStream(user, rtmpStream, videoFile);
			try
			{
				await stream.Play().ConfigureAwait(false);

				await rtmpClient.InvokeAsync<object>("iala", user.Info.Id, user.Info.Name).ConfigureAwait(false);
			}
			catch
			{
				stream.Close();
				throw;
			}
			// The stream is attached only after playback has started, so a failure closes it and
			// leaves user.Stream unchanged.
			user.Stream = stream;
		}

		/// <summary>
		/// Ends a request still waiting for ResponseToUserRequest; its OpenStreamAsync ends cancelled.
		/// </summary>
		internal void CancelStreamRequest(RoomUser user)
		{
			if (pendingStreamRequests.TryGetValue(user.Info.Id, out var pending))
				pending.TrySetCanceled();
		}

		internal async Task CloseStreamAsync(RoomUser user)
		{
			// Clearing user.Stream before Close and the "ianla" call means a second call returns
			// at once instead of closing twice.
			if (user.Stream == null)
				return;

			var stream = user.Stream;
			user.Stream = null;
			stream.Close();

			await rtmpClient.InvokeAsync<object>("ianla", user.Info.Id, user.Info.Name).ConfigureAwait(false);
		}

		public event EventHandler<RtmpSharp.Net.ClientDisconnectedException> Disconnected
		{
			// A handler added after the connection dropped is called at once, inside add, with the
			// stored exception, so late subscribers still learn of the disconnect.
			add
			{
				_disconnected += value;

				if (DisconnectException != null && value != null)
					value(this, DisconnectException);
			}

			remove
			{
				_disconnected -= value;
			}
		}
		private event EventHandler<RtmpSharp.Net.ClientDisconnectedException> _disconnected;

		/// <summary>
		/// Keyed by user id and filled by OpenStreamAsync; ResponseToUserRequest and
		/// CancelStreamRequest complete the entries.
		/// </summary>
		private readonly Dictionary<string, TaskCompletionSource<string>> pendingStreamRequests = new Dictionary<string, TaskCompletionSource<string>>();
		// Changed and read under its SyncRoot, which AvailableRooms shares: the rooms list's syncs come on
		// the connection's thread while the connect's first load and the app's readers run on others.
		private readonly ObservableCollection<RoomInfo> availableRooms = new ObservableCollection<RoomInfo>();
		// Locked on each use: leaves, joins, kicks and disconnects reach it from several threads at once.
		private readonly HashSet<ChatRoom> joinedRooms = new HashSet<ChatRoom>();

		public readonly ReadOnlyObservableCollection<RoomInfo> AvailableRooms;

		private ChatPopup webPage;
		private bool decodeEmoticons;

		private RtmpClient rtmpClient;

		public EmoticonPack Emoticons { get; }

		/// <summary>
		/// myId, myIp and timeDifference are set by RecieveId; until it runs the offset is zero and
		/// ToLocalTime returns server time unchanged.
		/// </summary>
		private string myId;
		private string myIp;
		private TimeSpan timeDifference;
		private SharedObject soRooms;

		public event EventHandler RoomsChanged;

		/// <summary>
		/// Non-null once the connection has dropped; the Disconnected event replays it.
		/// </summary>
		private RtmpSharp.Net.ClientDisconnectedException DisconnectException;

		private bool iAmIdle;
		private CancellationTokenSource idleDisconnectCancellation;

		private WeldaFenClient(Settings settings, EmoticonPack emoticons)
		{
			Settings = settings;
			Emoticons = emoticons;

			AvailableRooms = new ReadOnlyObservableCollection<RoomInfo>(availableRooms);
		}

		internal Uri BuildUrl(string url)
		{
			if (string.IsNullOrWhiteSpace(url))
				return null;

			return new Uri(webPage.PageUrl, url);
		}

		/// <summary>
		/// The offset is local minus server time: if RecieveId saw server 12:00:00 while the local
		/// clock read 12:00:05, a server time of 12:10:00 becomes 12:10:05.
		/// </summary>
		internal DateTime ToLocalTime(double serverTimestamp)
		{
			var serverTime = Helper.TimeFromTimestamp(serverTimestamp);
			return serverTime + timeDifference;
		}

		/// <summary>
		/// Sends "giveMeData" with the current time every three seconds, the first one three
		/// seconds after starting. It stops on the disconnect flag or a
		/// ClientDisconnectedException, while other errors are logged and the loop goes on; the
		/// finally block unhooks the handler either way.
		/// </summary>
		private async void UpdateBandwidthLoop()
		{
			var disconnected = false;
			EventHandler<ClientDisconnectedException> onDisconnect = (a, b) => disconnected = true;
			rtmpClient.Disconnected += onDisconnect;
			try
			{
				while (!disconnected)
				{
					await Task.Delay(TimeSpan.FromSeconds(3));
					try
					{
						await rtmpClient.InvokeAsync<object>("giveMeData", UnixDateTime.Now).ConfigureAwait(false);
					}
					catch (ClientDisconnectedException)
					{
						break;
					}
					catch (Exception ex)
					{
						Console.WriteLine("Update Bandwidth: " + ex);
						await Task.Yield();
					}
				}
			}
			finally
			{
				rtmpClient.Disconnected -= onDisconnect;
			}
		}

		/// <summary>
		/// Cancelled through IAmIdle whenever the idle state changes. If the delay runs out, all
		/// rooms are left first and only then is the connection closed with
		/// ChatGhostDetectedException.
		/// </summary>
		private async void DisconnectIfIdleForTooLong(CancellationToken cancellation)
		{
			try
			{
				await Task.Delay(Settings.KickAfterIdleTime, cancellation);

				await LeaveRooms();
				SetDisconnectionReason("detectedasghost");
			}
			catch (OperationCanceledException)
			{
				// Do nothing, idle was interrupted
			}
			catch (Exception ex)
			{
				System.Console.WriteLine($"Could not track idle connection: {ex}");
			}
		}

		/// <summary>
		/// Takes the same lock as the other room-list users, because syncs can arrive while other
		/// threads read or load the list.
		/// </summary>
		private void OnRoomsListSync(object sender, EventArgs args)
		{
			lock (((ICollection)availableRooms).SyncRoot)
				ReloadRooms();
		}

		/// <summary>
		/// Caller must hold availableRooms' SyncRoot. Existing RoomInfo objects are updated in
		/// place, so references held elsewhere see new values; rooms missing from the shared object
		/// are removed, and RoomsChanged fires after every reload even when nothing changed.
		/// </summary>
		private void ReloadRooms()
		{
			var roomsToRemove = availableRooms.ToList(); // Find the rooms that don't exist on the SO
			foreach (var key in soRooms.Data.Keys)
			{
				// These two keys are skipped; every other key is read as one room record.
				if (key == "nextroomid" || key == "lastroomid")
					continue;

				dynamic roomData = soRooms.Data[key];
				// The same record as a dictionary, so an optional key like "clientId" can be
				// tested with TryGetValue.
				IDictionary<string, object> roomDictionary = soRooms.Data[key];
				var roomId = roomData.id;

				// A room that doesn't exist yet is added to the list once filled in, below
				var room = availableRooms.FirstOrDefault(r => r.Id == roomId);
				if (room == null)
				{
					room = new RoomInfo(this);
				}
				else
				{
					// Don't delete this room since it exists in the SO
					roomsToRemove.RemoveAll(r => r.Id == roomId);
				}

				room.Name = Helper.DecodeUri(roomData.name);
				room.Description = roomData.description ?? "";
				room.WelcomeMessage = roomData.welcomeMessage;

				room.Users = roomData.users;
				room.MaxUsers = roomData.maxusers;

				room.OwnerName = Helper.DecodeUri(roomData.ownerName);
				room.OwnerId = roomData.ownerId;
				room.OwnerSiteId = roomData.siteId;

				room.Closed = roomData.closed;

				room.Id = roomId;
				room.PasswordHash = roomData.password;

				if (roomDictionary.TryGetValue("clientId", out var ids))
				{
					// Entries that are not strings are dropped from the owner's client ids.
					room.OwnerClientId = ((object[])ids).OfType<string>().ToArray();
				}

				room.CreationIP = Helper.GetIP(() => roomData.ip);
				room.CreationTime = ToLocalTime(roomData.ct);

				// Added only now because the rooms view sorts (by CreationTime) when a room is added.
				if (!availableRooms.Contains(room))
					availableRooms.Add(room);
			}

			foreach (var room in roomsToRemove)
				availableRooms.Remove(room);

			RoomsChanged?.Invoke(this, EventArgs.Empty);
		}

		private async Task InitializeRoomsAsync()
		{
			// The sync handler is attached before the first load, so changes arriving during the
			// load trigger a further reload.
			soRooms = await rtmpClient.GetRemoteSharedObjectAsync("roomslist_v4", true);
			soRooms.OnSync += OnRoomsListSync;
			soRooms.ClientDelegate = ClientDelegate.UseReflection(this, true, nameof(soRooms));

			lock (((ICollection)availableRooms).SyncRoot)
				ReloadRooms();
		}

		public async Task<RoomInfo> CreateRoomAsync(string name, string description = null, string welcomeMessage = null, string password = null, int? maxUsers = null)
		{
			// Public forbids a password and Private demands one; any other privacy setting allows
			// both.
			if (this.Settings.NewRoomPrivacy == WeldaFen.Settings.RoomPrivacy.Public && !string.IsNullOrEmpty(password))
				throw new InvalidOperationException("Only public rooms are allowed!");

			if (this.Settings.NewRoomPrivacy == WeldaFen.Settings.RoomPrivacy.Private && string.IsNullOrEmpty(password))
				throw new InvalidOperationException("Only private rooms are allowed!");

			// The trimmed name is both sent and used for the lookup below, which returns null
			// until a list sync has added the room, or the first room with that name.
			name = name.Trim();
			await rtmpClient.InvokeAsync<object>("createRoom", Helper.EncodeUri(name), (description ?? "").Trim(), (password ?? "").Trim(), maxUsers ?? 0, (welcomeMessage ?? "").Trim(), null).ConfigureAwait(false);

			lock (((ICollection)availableRooms).SyncRoot)
				return AvailableRooms.FirstOrDefault(r => r.Name == name);
		}

		internal async Task EditRoom(RoomInfo room, string name = null, string description = null, string welcomeMessage = null, string password = null,
			int? maxUsers = null)
		{
			// Each null argument keeps the room's current value. With no new password, a room that
			// has a password hash sends a fixed marker string and an open room sends "".
			name = name?.Trim() ?? room.Name;
			await rtmpClient.InvokeAsync<object>("editRoom", room.Id, Helper.EncodeUri(name), description?.Trim() ?? room.Description,
				password?.Trim() ?? (!string.IsNullOrEmpty(room.PasswordHash) ? "nu_schimba_parola" : ""),
				(maxUsers ?? room.MaxUsers).ToString(),
				welcomeMessage?.Trim() ?? room.WelcomeMessage,
				null)
			.ConfigureAwait(false);
		}

		internal async Task DeleteRoom(RoomInfo description)
		{
			// resetRoom is awaited before deleteRoom, so the two calls reach the server in that
			// order.
			await rtmpClient.InvokeAsync<object>("resetRoom", description.Id);
			await rtmpClient.InvokeAsync<object>("deleteRoom", description.Id).ConfigureAwait(false);
		}

		internal async Task LeaveRooms()
		{
			List<ChatRoom> rooms;
			// A snapshot is taken so LeaveRoom can remove entries under the lock while this loop
			// runs; rooms are left one at a time.
			lock (joinedRooms)
				rooms = joinedRooms.ToList();
			foreach (var room in rooms)
				await LeaveRoom(room);

			// The connection stays open: the caller closes it with its own reason.
		}

		/// <summary>
		/// Leaves a single room
		/// </summary>
		internal async Task LeaveRoom(ChatRoom room)
		{
			// The room is told it closed before the server call, and a dropped connection is
			// ignored so the room is still removed locally.
			room.NotifyClosed(null);

			try
			{
				await rtmpClient.InvokeAsync<object>("leaveRoom", room.Info.Id).ConfigureAwait(false);
			}
			catch (ClientDisconnectedException)
			{
			}

			lock (joinedRooms)
				joinedRooms.Remove(room);
		}

		internal async Task<ChatRoom> JoinRoom(RoomInfo description, string password = null, bool comesFromInvite = false)
		{
			dynamic res = await rtmpClient.InvokeAsync<object>("joinRoom",
				description.Id,
				password ?? "",
				this.Settings.AdminCanJoinPrivateRoomsWithoutPermission ? 1 : 0,
				comesFromInvite
			).ConfigureAwait(false);

			// The server may answer with booleans or their string forms, so both are matched; any
			// other type matches no case.
			switch (res.wrongPass)
			{
				case true:
				case "true":
					throw new InvalidCredentialException("Invalid password");
			}

			// Checks run in order: wrong password, then not found or full, then banned.
			switch (res.joined)
			{
				case false:
				case "false":
					throw new Exception("Room not found");
				case "full":
					throw new Exception("Room is full");
			}

			switch (res.youAreBanned)
			{
				case true:
				case "true":
					throw new AuthenticationException(string.Format("You have been banned from this room for a period of {0}. Remaining penalty {1}.", res.remainingTime, res.remainingTime));
			}

			string roomSuffix = res.suffix;
			Console.WriteLine("Joining room " + description.Name + ": " + roomSuffix);

			// Names for id "12" and suffix "_a": "12textchat_a", "12users_a", "12usersviewers",
			// "12usersblocked". All four requests start before any is awaited.
			var getHistory = rtmpClient.GetRemoteSharedObjectAsync(description.Id + "textchat" + roomSuffix, true);
			var getUsers = rtmpClient.GetRemoteSharedObjectAsync(description.Id + "users" + roomSuffix);
			var getViewers = rtmpClient.GetRemoteSharedObjectAsync(description.Id + "usersviewers");
			var getBlocked = rtmpClient.GetRemoteSharedObjectAsync(description.Id + "usersblocked");

			// A room without silence gets a zero silence duration.
			var room = new ChatRoom(this, description, await getUsers.ConfigureAwait(false), await getViewers.ConfigureAwait(false), await getBlocked.ConfigureAwait(false), await getHistory.ConfigureAwait(false), res.silence, !res.silence ? TimeSpan.Zero : TimeSpan.FromSeconds(res.silence_duration), roomSuffix);
			lock (joinedRooms)
				joinedRooms.Add(room);
			return room;
		}

		internal async Task SendMessage(string roomId, string tabId, string targetName, string message, Font font, string locale, bool nsfw)
		{
			// The prefix is added before escaping, so it is URI-encoded along with the message.
			var nsfwPrefix = nsfw ? "NSFW: " : "";
			var fontData = new Dictionary<string, object>()
			{
				{"font", font.Family },
				{"size", font.Size },
				{"color", font.Color },
				{"italic", font.Italic },
				{"bold", font.Bold },
				{"underline", font.Underline },
			};
			await rtmpClient.InvokeAsync<object>("distributeTextMessage", roomId, tabId, targetName, nsfwPrefix + EscapeChatMessage(message), fontData, locale).ConfigureAwait(false);
		}

		public async Task ReportUserAsync(RoomUser user, string reason, string moreInfo, byte[] textImageData, byte[] camImageData, CancellationToken cancellation = default)
		{
			// One prefix ties both uploads to the report: tick count 123456 and site id "789" give
			// "123456_789" and the path "report_snaps/123456_789_CAM.jpg". Both paths are sent
			// even when an image is missing.
			var prefix = Environment.TickCount.ToString();

			if (textImageData != null)
				await SendReportImageAsync(textImageData, ReportImageType.Text, prefix + "_" + user.Info.SiteId, "image/jpg", cancellation);

			if (camImageData != null)
				await SendReportImageAsync(camImageData, ReportImageType.Cam, prefix + "_" + user.Info.SiteId, "image/jpg", cancellation);

			await rtmpClient.InvokeAsync<object>("reportThisUser", user.Info.Id, user.Info.SiteId, user.Info.Name, reason, moreInfo, user.Room.Info.Id, user.Room.Info.Name, "report_snaps/" + prefix + "_" + user.Info.SiteId + "_CAM.jpg", "report_snaps/" + prefix + "_" + user.Info.SiteId + "_TEXT.jpg").ConfigureAwait(false);
		}

		/// <summary>
		/// siteId receives the combined prefix, and the type field becomes "TEXT.jpg" or "CAM.jpg".
		/// data must hold at least three bytes for the log line.
		/// </summary>
		private async Task SendReportImageAsync(byte[] data, ReportImageType type, string siteId, string contentType, CancellationToken cancellation = default)
		{
			Console.WriteLine("ImagePrefix: {0}{1}{2}", data[0], data[1], data[2]);
			await webPage.SendFileAsync("report_snapshot_upload", data, new Dictionary<string, string>
			{
				["siteId"] = siteId,
				["type"] = type.ToString().ToUpper() + ".jpg"
			}, contentType, cancellation);
		}



		private void RecivePrivateMessage(
		string roomId,
		string targetId,
		string targetUserName,
		string senderId,
		string senderClientId,
		string senderUserName,
		string senderIp,
		string message,
		string time,
		Dictionary<string, object> fontData,
		bool pTrue,
		bool pRemoteConversation,
		string profilePictureUrl,
		string profileUrl,
		string locale,
		string senderLevel
		)
		{
			// Names and message are decoded first; the level is parsed case-insensitively, and an
			// unknown level throws ArgumentException.
			message = UnescapeChatMessage(message);
			senderUserName = Helper.DecodeUri(senderUserName);
			targetUserName = Helper.DecodeUri(targetUserName);
			// A time of "now" uses the local clock; any other value is a server timestamp shifted
			// by ToLocalTime.
			var chatMessage = new LiveChatMessage(roomId, targetId, targetUserName, senderId, senderUserName, Helper.GetIP(() => senderIp), BuildUrl(profilePictureUrl), BuildUrl(profileUrl), (Level)Enum.Parse(typeof(Level), senderLevel, true), time == "now" ? DateTime.Now : ToLocalTime(double.Parse(time, System.Globalization.CultureInfo.InvariantCulture)), message, Font.FromData(fontData));
			OnPrivateChatMessage?.Invoke(this, new ChatEventArgs<LiveChatMessage>(chatMessage));
		}



		private void RecieveId(string myId, string myIp, string serverType, double serverTimestamp)
		{
			this.myId = myId;
			this.myIp = myIp;
			// Stores the offset that ToLocalTime adds to every later server timestamp.
			timeDifference = DateTime.Now - Helper.TimeFromTimestamp(serverTimestamp);
		}

		private void SetDisconnectionReason(string reason, int value) => SetDisconnectionReason(reason, (double)value);
		/// <summary>
		/// The reason picks the exception the connection is closed with; for "banned" the value is
		/// the ban length in seconds, and an unknown reason becomes ChatDisconnectionException
		/// quoting it.
		/// </summary>
		private void SetDisconnectionReason(string reason, double value = 0)
		{
			Console.WriteLine($"Disconnect reason: {reason} ( {value} )");

			Exception exception = null;

			switch (reason)
			{
				case "detectedasghost":
					exception = new ChatGhostDetectedException("Communication failed with the server");
					break;
				case "kicked":
					exception = new ChatKickedException("You have been kicked from the chat");
					break;
				case "banned":
					exception = new ChatBannedException(TimeSpan.FromSeconds(value));
					break;
				default:
					exception = new ChatDisconnectionException("Server disconnected you with the error: " + reason);
					break;
			}


			rtmpClient.CloseAsync(reason, exception);
		}

		private void ResponseToUserRequest(bool accepted, string userId, string videoStreamId = null)
		{
			// Unknown user ids are ignored, and the TrySet calls do nothing if the request was
			// already cancelled or answered.
			if (pendingStreamRequests.TryGetValue(userId, out var pending))
			{
				if (accepted)
					pending.TrySetResult(videoStreamId);
				else
					pending.TrySetException(new AuthenticationException("User denied access to stream"));
			}
		}

		private void KickedFromThisRoom(string roomId, string userId, string adminName)
		{
			ChatRoom room;
			lock (joinedRooms)
				room = joinedRooms.FirstOrDefault(j => j.Info.Id == roomId);
			if (room == null)
				return;

			// The kick exception is delivered before LeaveRoom, which sends its own
			// NotifyClosed(null) afterwards; LeaveRoom is not awaited.
			room.NotifyClosed(new RoomKickedException("You have been kicked from " + room.Info.Name));
			LeaveRoom(room).Forget();
		}

		/// <summary>
		/// With emoji support, each emoticon symbol is swapped for its text code before
		/// URI-encoding: symbol "🙂" with text ":)" turns "hi 🙂" into "hi :)". Replacements run in
		/// category order.
		/// </summary>
		internal string EscapeChatMessage(string text)
		{
			if (!decodeEmoticons)
				return Helper.EncodeUri(text);

			var message = new StringBuilder(text);

			foreach (var emoticon in Emoticons.Categories.SelectMany(c => c.Emoticons))
				message = message.Replace(emoticon.Symbol, emoticon.Text);

			return Helper.EncodeUri(message.ToString());
		}

		/// <summary>
		/// The reverse of EscapeChatMessage: decode first, then swap text codes back to symbols.
		/// </summary>
		internal string UnescapeChatMessage(string text)
		{
			if (!decodeEmoticons)
				return Helper.DecodeUri(text);

			var message = new StringBuilder(Helper.DecodeUri(text));

			foreach (var emoticon in Emoticons.Categories.SelectMany(c => c.Emoticons))
				message = message.Replace(emoticon.Text, emoticon.Symbol);

			return message.ToString();
		}

		/// <summary>
		/// A month counts as 30 days and a year as 365, so ("week", 2) gives 14 days; an unknown
		/// scale gives TimeSpan.Zero.
		/// </summary>
		internal static TimeSpan ToTimeSpan(double value, string scale)
		{
			switch (scale)
			{
				case "second":
					return TimeSpan.FromSeconds(value);
				case "minute":
					return TimeSpan.FromMinutes(value);
				case "hour":
					return TimeSpan.FromHours(value);
				case "day":
					return TimeSpan.FromDays(value);
				case "week":
					return TimeSpan.FromDays(value * 7);
				case "month":
					return TimeSpan.FromDays(value * 30);
				case "year":
					return TimeSpan.FromDays(value * 365);

				default:
					return TimeSpan.Zero;
			}
		}
	}
}
