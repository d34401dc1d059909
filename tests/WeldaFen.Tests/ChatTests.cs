/*
 * Runs WeldaFenClient end to end against a ChatSite Site that the constructor starts and Dispose
 * stops, so each test gets a fresh server. Connect logs a user in over HTTP, reads the chat page
 * for the embedded swf address and passes both to WeldaFenClient.Connect with a stub Device. Chat
 * updates arrive asynchronously, so tests poll with Until or bound a single await with Within
 * instead of asserting right after a call. Operator actions such as kicks, bans and silences go
 * through site.Command, and the tests check their effects on client events, properties and
 * exceptions.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO.Pipelines;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ChatSite;
using RtmpSharp.Net;
using RtmpSharp.Net.Extensions.FLV;
using WeldaFen;
using WeldaFen.Exceptions;
using Xunit;

namespace WeldaFen.Tests {
	/// <summary>WeldaFenClient against ChatSite on free loopback ports (users ana, dan, eva, admin).</summary>
	public class ChatTests : IDisposable {

		/// <summary>
		/// Stub device with fixed capabilities whose UpdateUserInfoAsync does nothing.
		/// </summary>
		sealed class Device : IChatDelegate {
			public string Platform => "Test";
			public string Version => "1";
			public bool SupportsEmoji => true;
			public int NumberOfMicrophones => 1;
			public int NumberOfCameras => 1;
			public Task UpdateUserInfoAsync(Settings settings, CancellationToken cancellation) => Task.CompletedTask;
		}

		/// <summary>
		/// The one-second idle time keeps the idle test within the polling limits of Until and
		/// Within.
		/// </summary>
		readonly Site site = new Site(idleTime: TimeSpan.FromSeconds(1));

		public ChatTests() => site.Start();

		public void Dispose() => site.Dispose();

		async Task<WeldaFenClient> Connect(string name, Site on = null) {
			var site = on ?? this.site;
			var web = new HttpWebClient(new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }));
			await web.RequestAsync(new Uri(site.BaseUri, "login"), "POST", new Dictionary<string, string> { ["email"] = name + "@example.com", ["password"] = name + "pass" });
			var page = new Uri(site.BaseUri, "chat/index.php");
			// The embed src is resolved relative to the chat page. If no embed tag matches, the
			// group value is empty and the page address itself is used.
			var swf = new Uri(page, Regex.Match(await web.RequestAsync(page, "GET", (IDictionary<string, string>)null), "<embed src=\"([^\"]+)\"").Groups[1].Value);
			return await WeldaFenClient.Connect(new ChatPopup(web, page, swf), new Device());
		}

		/// <summary>
		/// Checks the condition before each 50 ms delay and fails with "timed out" once i reaches
		/// 100, so the limit is about five seconds.
		/// </summary>
		static async Task Until(Func<bool> condition) {
			for (var i = 0; !condition(); i++) {
				Assert.True(i < 100, "timed out");
				await Task.Delay(50);
			}
		}

		/// <summary>
		/// WaitAsync throws TimeoutException after five seconds, so an event that never fires fails
		/// the test instead of hanging it.
		/// </summary>
		static Task<T> Within<T>(Task<T> task) => task.WaitAsync(TimeSpan.FromSeconds(5));

		/// <summary>
		/// Searches UnfilteredUsers so users missing from the filtered Users list are still found.
		/// Single throws on zero or several matches.
		/// </summary>
		static RoomUser User(ChatRoom room, string name) => room.UnfilteredUsers.Single(u => u.Info.Name == name);

		async Task<(WeldaFenClient, ChatRoom)> Join(string name, string roomName = "Lobby") {
			var client = await Connect(name);
			return (client, await client.AvailableRooms.Single(r => r.Name == roomName).JoinAsync());
		}

		[Fact]
		public async Task RoomsAreListedCreatedEditedAndDeletedForEveryClient() {
			var ana = await Connect("ana");
			var dan = await Connect("dan");
			// The site starts with exactly these two rooms, which are compared in creation order.
			Assert.Equal(new[] { "Lobby", "Music" }, ana.AvailableRooms.OrderBy(r => r.CreationTime).Select(r => r.Name));
			Assert.Equal("Admin", ana.AvailableRooms[0].OwnerName);

			var changed = 0;
			var added = new List<string>();
			dan.RoomsChanged += (s, e) => changed++;
			// The rooms view sorts on Add, so a room must be filled in when it is added.
			((INotifyCollectionChanged)dan.AvailableRooms).CollectionChanged += (s, e) => added.AddRange(e.NewItems?.Cast<RoomInfo>().Select(r => r.Name) ?? new string[0]);
			// The surrounding spaces are expected to be trimmed from the returned room name.
			var room = await ana.CreateRoomAsync(" Rock & Roll ", "Guitars", "Hi!", maxUsers: 5);
			Assert.Equal("Rock & Roll", room.Name);
			await Until(() => dan.AvailableRooms.Any(r => r.Name == "Rock & Roll"));
			Assert.True(changed > 0);
			// Exactly one name must be added: the room appears once, already filled in, rather
			// than being added and updated later.
			Assert.Equal(new[] { "Rock & Roll" }, added);
			var seen = dan.AvailableRooms.Single(r => r.Name == "Rock & Roll");
			Assert.Equal(("Guitars", "Hi!", 5, "Ana"), (seen.Description, seen.WelcomeMessage, seen.MaxUsers, seen.OwnerName));

			var chat = await room.JoinAsync();
			await chat.EditInfoAsync("Jazz", null, "Welcome", "secret", 3);
			await Until(() => seen.Name == "Jazz" && seen.PasswordHash != "");
			Assert.Equal(("Guitars", "Welcome", 3, true), (seen.Description, seen.WelcomeMessage, seen.MaxUsers, seen.Closed));
			// Ana's own RoomInfo object must also pick up the new name.
			await Until(() => room.Name == "Jazz");

			await room.DeleteAsync();
			await Until(() => dan.AvailableRooms.All(r => r.Id != room.Id) && !ana.AvailableRooms.Contains(room));
		}

		[Fact]
		public async Task RoomPrivacyPolicyIsEnforcedBeforeCreating() {
			// Two extra sites with opposite privacy policies. The using declarations dispose them
			// when the test ends.
			using var publicOnly = new Site(roomPrivacy: "public");
			using var privateOnly = new Site(roomPrivacy: "private");
			publicOnly.Start();
			privateOnly.Start();
			var open = await Connect("ana", publicOnly);
			var closed = await Connect("dan", privateOnly);
			Assert.Equal("Only public rooms are allowed!", (await Assert.ThrowsAsync<InvalidOperationException>(() => open.CreateRoomAsync("A", password: "pw"))).Message);
			Assert.Equal("Only private rooms are allowed!", (await Assert.ThrowsAsync<InvalidOperationException>(() => closed.CreateRoomAsync("B"))).Message);
			Assert.NotNull(await closed.CreateRoomAsync("C", password: "pw"));
		}

		[Fact]
		public async Task JoiningFailsForWrongPasswordFullRoomBanAndMissingRoomAndTellsSilence() {
			var ana = await Connect("ana");
			var dan = await Connect("dan");
			var secret = await ana.CreateRoomAsync("Secret", password: "pw");
			var small = await ana.CreateRoomAsync("Small", maxUsers: 1);
			await small.JoinAsync();
			// Four rooms: the two seeded rooms plus Secret and Small.
			await Until(() => dan.AvailableRooms.Count == 4);
			RoomInfo Seen(string name) => dan.AvailableRooms.Single(r => r.Name == name);

			await Assert.ThrowsAsync<InvalidCredentialException>(() => Seen("Secret").JoinAsync("wrong"));
			Assert.NotNull(await Seen("Secret").JoinAsync("pw"));
			// Small allows one user, and Ana already fills that place.
			Assert.Equal("Room is full", (await Assert.ThrowsAsync<Exception>(() => Seen("Small").JoinAsync())).Message);
			site.Command("silence dan 2 60");
			var music = await Seen("Music").JoinAsync();
			Assert.True(music.IsSilenced);
			// The range allows for up to a second passing between the command and the check.
			Assert.InRange(music.SilenceDuration.TotalSeconds, 59, 60);
			site.Command("roomban dan 1 60");
			// The room ban refuses the Lobby join, and the message carries the remaining penalty.
			Assert.Contains("Remaining penalty 60", (await Assert.ThrowsAsync<AuthenticationException>(() => Seen("Lobby").JoinAsync())).Message);
			// The RoomInfo is captured before deletion, so the join goes through an entry that no
			// longer exists on the server.
			var gone = Seen("Small");
			await small.DeleteAsync();
			Assert.Equal("Room not found", (await Assert.ThrowsAsync<Exception>(() => gone.JoinAsync())).Message);
		}

		[Fact]
		public async Task MessagesHistoryPrivateTabsBuzzAndNotificationsReachTheOthers() {
			var (ana, anaRoom) = await Join("ana");
			var (dan, danRoom) = await Join("dan");
			var danMessages = new List<RoomMessageEventArgs>();
			var anaMessages = new List<RoomMessageEventArgs>();
			var notes = new List<ChatNotification>();
			danRoom.OnMessage += (s, e) => danMessages.Add(e);
			anaRoom.OnMessage += (s, e) => anaMessages.Add(e);
			danRoom.OnNotification += (s, e) => notes.Add(e.Event);
			// Emoticons turn into text codes before URL escaping, e.g. 🙂 becomes ":)" and then
			// %3A). Unescape reverses both steps.
			Assert.Equal("hi%20%3A)%20%3C3", ana.EscapeChatMessage("hi 🙂 ❤"));
			Assert.Equal("I ❤ 🙂", ana.UnescapeChatMessage("I%20%3C3%20%3A)"));

			await anaRoom.SendMessageAsync("hi 🙂 ❤", new Font { Family = "Arial", Size = 14, Color = "FF0000", Bold = true });
			await Until(() => danMessages.Count == 1);
			var live = Assert.IsType<LiveChatMessage>(danMessages[0].Message);
			// Room messages arrive on the room's MainTab.
			Assert.Same(danRoom.MainTab, danMessages[0].ChatTab);
			Assert.Equal(("hi 🙂 ❤", "Ana", Level.User, "Arial", 14, "FF0000", true, false), (live.Text, live.SenderUserName, live.SenderLevel, live.Font.Family, live.Font.Size, live.Font.Color, live.Font.Bold, live.Font.Italic));

			var (eva, evaRoom) = await Join("eva");
			var history = new List<RoomMessageEventArgs>();
			evaRoom.OnMessage += (s, e) => history.Add(e);
			// There is no Until here: the earlier message must already reach a handler attached
			// after the join returned.
			Assert.Equal("hi 🙂 ❤", Assert.Single(history).Message.Text);
			await Until(() => notes.Any(n => n.Type == ChatNotificationType.Joined && n.UserName == "Eva"));

			// Passing a target user makes the message private. Each side gets a tab named after,
			// and keyed by the id of, the other user.
			await anaRoom.SendMessageAsync("psst", new Font(), User(anaRoom, "Dan"));
			await Until(() => danMessages.Count == 2 && anaMessages.Count == 2);
			Assert.Equal((ana.MyId, User(danRoom, "Ana"), "Ana", "psst"), (danMessages[1].ChatTab.Id, danMessages[1].ChatTab.User, danMessages[1].ChatTab.TargetName, danMessages[1].Message.Text));
			Assert.Equal((dan.MyId, "Dan"), (anaMessages[1].ChatTab.Id, anaMessages[1].ChatTab.TargetName));
			// Eva must not receive the private message.
			Assert.Empty(history.Skip(1).Where(m => m.Message.Text == "psst"));

			await User(anaRoom, "Dan").BuzzAsync();
			await Until(() => notes.Any(n => n.Type == ChatNotificationType.Buzz));
			Assert.Equal(("Ana", ana.MyId, "Dan"), (notes.Last().Actor, notes.Last().ActorId, notes.Last().UserName));

			// Captured before Eva leaves, so the test can check that this same object is updated
			// in place.
			var evaOfDan = User(danRoom, "Eva");
			await evaRoom.LeaveRoom();
			await Until(() => notes.Any(n => n.Type == ChatNotificationType.Left && n.UserId == eva.MyId));
			Assert.Equal((false, RoomUser.UserAvailability.Left), (evaOfDan.IsOnTheRoom, evaOfDan.Availability));
			Assert.DoesNotContain(evaOfDan, danRoom.Users);
		}

		[Fact]
		public async Task PublicCamPlaysAsFlvAndPrivateCamIsRefused() {
			await Join("ana");
			await Join("dan");
			var (_, evaRoom) = await Join("eva");
			var ana = User(evaRoom, "Ana");
			Assert.Equal((RoomUser.UserStreamStatus.Audio | RoomUser.UserStreamStatus.Video, true), (ana.StreamStatus, ana.IsPublicStream));
			var changes = new List<string>();
			ana.PropertyChanging += (s, e) => changes.Add("changing " + e.PropertyName);
			ana.PropertyChanged += (s, e) => changes.Add("changed " + e.PropertyName);

			await ana.OpenStreamAsync();
			Assert.NotNull(ana.Stream);
			Assert.False(ana.IsLoadingStream);
			// Exactly one changing/changed pair is raised for Stream. Names ending in
			// LoadingStream are filtered out because they also end with "Stream".
			Assert.Equal(new[] { "changing Stream", "changed Stream" }, changes.Where(c => c.EndsWith("Stream") && !c.EndsWith("LoadingStream")));
			var pipe = new Pipe();
			using (ana.Stream.Net.WatchAsFlv(pipe.Writer, audio: false, video: true)) {
				// An FLV file begins with a 9-byte header and a 4-byte previous-tag size. So byte
				// 13 is the first tag's type, and 9 is the FLV video tag type. The fifth byte, 1,
				// is the flags value for video only, matching audio: false.
				var read = await Within(pipe.Reader.ReadAtLeastAsync(13 + 15 + 32).AsTask());
				var bytes = read.Buffer.ToArray();
				Assert.Equal(new byte[] { (byte)'F', (byte)'L', (byte)'V', 1, 1 }, bytes.Take(5));
				Assert.Equal(9, bytes[13]);
			}
			await ana.CloseStreamAsync();
			Assert.Null(ana.Stream);

			// A close while the answer is still awaited stops the open.
			var opening = ana.OpenStreamAsync();
			await ana.CloseStreamAsync();
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => opening);
			Assert.Equal((null, false), (ana.Stream, ana.IsLoadingStream));

			var dan = User(evaRoom, "Dan");
			Assert.False(dan.IsPublicStream);
			// Opening a non-public stream is refused and leaves Stream null.
			await Assert.ThrowsAsync<AuthenticationException>(() => dan.OpenStreamAsync());
			Assert.Null(dan.Stream);
		}

		[Fact]
		public async Task ReportUploadsBothSnapshotsAndFilesTheReport() {
			var (ana, anaRoom) = await Join("ana");
			await Join("dan");
			// Waits until Dan is visible to Ana before reporting him.
			await Until(() => anaRoom.UnfilteredUsers.Count == 2);
			await ana.ReportUserAsync(User(anaRoom, "Dan"), "spam", "links", new byte[] { 1, 2, 3 }, new byte[] { 4, 5, 6, 7 });
			var report = Assert.Single(site.Reports);
			// The backreference \1 requires both snapshot files to share the same numeric prefix.
			// The byte counts match the 3- and 4-byte arrays passed in.
			Assert.Matches("Ana reported Dan .*Lobby.*spam; links; snapshots: report_snaps/(-?\\d+)_3_TEXT.jpg \\(3 bytes\\), report_snaps/\\1_3_CAM.jpg \\(4 bytes\\)", report);
		}

		[Fact]
		public async Task IdleLongerThanTheSiteAllowsLeavesAndDisconnectsAsGhost() {
			var (ana, anaRoom) = await Join("ana");
			var (_, danRoom) = await Join("dan");
			var closed = new TaskCompletionSource<Exception>();
			var disconnected = new TaskCompletionSource<ClientDisconnectedException>();
			anaRoom.Closed += (s, e) => closed.TrySetResult(e);
			ana.Disconnected += (s, e) => disconnected.TrySetResult(e);

			// With the site's one-second idle time, the idle flag leads to a ghost disconnect.
			ana.IAmIdle = true;
			await Until(() => User(danRoom, "Ana").Availability == RoomUser.UserAvailability.Idle);
			Assert.IsType<ChatGhostDetectedException>(await Within(disconnected.Task));
			// The room closes with a null exception, while the disconnect carries
			// ChatGhostDetectedException.
			Assert.Null(await Within(closed.Task));
			ClientDisconnectedException late = null;
			// A handler attached after the disconnect must be called at once with the stored
			// exception, since it is checked without waiting.
			ana.Disconnected += (s, e) => late = e;
			Assert.IsType<ChatGhostDetectedException>(late);
			await Until(() => danRoom.UnfilteredUsers.Count == 1);
		}

		[Fact]
		public async Task OperatorKickClosesTheRoomAndBanDisconnectsAndRefusesConnects() {
			var (ana, lobby) = await Join("ana");
			var closed = new TaskCompletionSource<Exception>();
			lobby.Closed += (s, e) => closed.TrySetResult(e);
			site.Command("kickroom ana 1");
			Assert.Equal("You have been kicked from Lobby", Assert.IsType<RoomKickedException>(await Within(closed.Task)).Message);

			var music = await ana.AvailableRooms.Single(r => r.Name == "Music").JoinAsync();
			// Waits until the site has counted at least one keepalive from Ana before banning her.
			await Until(() => Regex.IsMatch(site.Command("users"), "Ana .*keepalives=[1-9]"));
			var disconnected = new TaskCompletionSource<ClientDisconnectedException>();
			var musicClosed = new TaskCompletionSource<Exception>();
			ana.Disconnected += (s, e) => disconnected.TrySetResult(e);
			music.Closed += (s, e) => musicClosed.TrySetResult(e);
			site.Command("ban ana 90");
			var banned = Assert.IsType<ChatBannedException>(await Within(disconnected.Task));
			Assert.Equal(TimeSpan.FromSeconds(90), banned.Duration);
			// The same exception instance closes the room that Ana had joined.
			Assert.Same(banned, await Within(musicClosed.Task));

			// The ban text reads "1.5 minutes": parsed the same under a comma-decimal culture.
			var culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
			culture.NumberFormat.NumberDecimalSeparator = ",";
			culture.NumberFormat.NumberGroupSeparator = ".";
			// Makes comma the decimal separator, so "1.5 minutes" parses the same way under this
			// culture.
			System.Globalization.CultureInfo.CurrentCulture = culture;
			var refused = await Assert.ThrowsAsync<ChatBannedException>(() => Connect("ana"));
			Assert.Equal(TimeSpan.FromSeconds(90), refused.Duration);
			// Remaining lies between 60 and 90 seconds because part of the ban has already passed.
			Assert.InRange(refused.Remaining.Value, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(90));
		}
	}
}
