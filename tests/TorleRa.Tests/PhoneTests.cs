/*
 * End-to-end tests that drive the TorleRa app on a simulated phone against an in-process chat
 * site. One fixture starts the site, with an 8-second idle time, and then the phone. The tests run
 * one at a time in name order, A to J, and each starts from the screens and rooms that earlier
 * tests leave behind. The phone's screen is read as text in which tappable items carry bracketed
 * numbers: N finds those numbers and Until polls for conditions. Other participants join as plain
 * clients through Join, the site is steered through its console, and private page members are
 * reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ChatSite;
using Device;
using TeldeNix.JE;
using TorleRa.Pages;
using TorleRa.ViewModels;
using TorleRa.Views;
using WeldaFen;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using static TorleRa.ViewModels.RoomPageModel;

namespace TorleRa.Tests
{
	public sealed class PhoneFixture : IDisposable
	{
		/// <summary>
		/// F relies on this idle time to see the app disconnected after staying idle, and H checks
		/// that leaving a room happens well inside it.
		/// </summary>
		public Site Site { get; } = new Site(idleTime: TimeSpan.FromSeconds(8));
		public Phone Phone { get; }

		public PhoneFixture()
		{
			// The site starts first because the phone is pointed at its base address.
			Site.Start();
			Phone = new Phone(Site.BaseUri);
			Phone.Start();
		}

		public void Dispose()
		{
			// The phone is disposed before the site it talks to.
			Phone.Dispose();
			Site.Dispose();
		}
	}

	// Xamarin.Forms state is process-wide: one phone, its tests one at a time, in name order.
	[CollectionDefinition("phone", DisableParallelization = true)]
	public class PhoneCollection : ICollectionFixture<PhoneFixture> { }

	public class ByName : ITestCaseOrderer
	{
		/// <summary>
		/// Sorting by method name is what turns the A_ to J_ prefixes into the run order.
		/// </summary>
		public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase => testCases.OrderBy(t => t.TestMethod.Method.Name);
	}

	[Collection("phone"), TestCaseOrderer("TorleRa.Tests.ByName", "TorleRa.Tests")]
	public class PhoneTests
	{
		/// <summary>
		/// The default wait for screens that depend on the network.
		/// </summary>
		static readonly TimeSpan Long = TimeSpan.FromSeconds(30);
		readonly Site site;
		readonly Phone phone;

		public PhoneTests(PhoneFixture fixture)
		{
			site = fixture.Site;
			phone = fixture.Phone;
		}

		sealed class ChatDelegate : IChatDelegate
		{
			public string Platform => "test";
			public string Version => "1";
			public bool SupportsEmoji => true;
			/// <summary>
			/// The microphone count follows the camera count, so a participant with a camera also
			/// reports a microphone.
			/// </summary>
			public int NumberOfCameras { get; set; }
			public int NumberOfMicrophones => NumberOfCameras;
			public Task UpdateUserInfoAsync(Settings settings, CancellationToken cancellation) => Task.CompletedTask;
		}

		// A second participant: a plain client, logged in on its own session.
		async Task<ChatRoom> Join(string user, int cameras, string room = "Lobby", IChatDelegate chatDelegate = null)
		{
			// A handler with its own cookie container keeps this participant's login apart from
			// the others; the account is the user name at example.com, and the password is the
			// name followed by "pass".
			var je = new JEClient(new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }), site.BaseUri);
			await je.LoginAsync(user + "@example.com", user + "pass");
			var client = await WeldaFenClient.Connect(await je.GetChatPopupAsync(), chatDelegate ?? new ChatDelegate { NumberOfCameras = cameras });
			// The room must already be listed, since First throws otherwise.
			return await client.AvailableRooms.First(r => r.Name == room).JoinAsync();
		}

		// The number of the tappable item whose text follows it, on the first line that also holds `line`.
		static int N(string screen, string text, string line = "")
		{
			// Example: on the line "[3] Ana [4] (Cam)", the text "(Cam)" does not match after [3],
			// because the pattern may not cross the next '[', but it does match after [4], giving
			// 4.
			foreach (var l in screen.Split('\n').Where(l => l.Contains(line)))
				foreach (Match m in Regex.Matches(l, @"\[(\d+)\]"))
					if (Regex.IsMatch(l.Substring(m.Index + m.Length), @"^[^\[]*" + Regex.Escape(text)))
						return int.Parse(m.Groups[1].Value);
			// Fails with the whole screen in the message.
			throw new XunitException($"Nothing '{text}' to tap on:\n{screen}");
		}

		static void Until(Func<bool> ok, TimeSpan? timeout = null)
		{
			// Polls every 100 ms, with Long as the default limit.
			var end = DateTime.UtcNow + (timeout ?? Long);
			while (!ok())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				Thread.Sleep(100);
			}
		}

		// The site's id of the room with this name, from its operator console.
		string RoomId(string name) => site.Command("rooms").Split('\n').First(l => l.Contains($" {name} ")).Split(' ')[0];

		/// <summary>
		/// Read on the phone's thread; this is the most recently pushed RoomPage on the navigation
		/// stack.
		/// </summary>
		RoomPage Page => phone.Run(() => App.Current.MainPage.Navigation.NavigationStack.OfType<RoomPage>().Last());

		/// <summary>
		/// Reads a private instance field by its name.
		/// </summary>
		T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

		void Call(RoomPage page, string method, RoomUserModel user, bool manually)
		{
			// The private method is started on the phone's thread, and its task is polled from the
			// test thread until it completes.
			var task = phone.Run(() => (Task)typeof(RoomPage).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { user, manually }));
			Until(() => task.IsCompleted);
		}

		[Fact]
		public async Task A_TermsLoginRoomsCreateAndRestoreAfterKick()
		{
			// On first launch the terms must be accepted before the login form appears.
			phone.WaitFor("Terms of service", Long);
			phone.Answer("Accept");
			var s = phone.WaitFor("Email:");
			// The numbers read from this screen are used again for the form after the error
			// message appears.
			phone.Type(N(s, "Email:"), "admin@example.com");
			phone.Type(N(s, "Password:"), "wrong");
			phone.Tap(N(s, "(Log in)"));
			phone.WaitFor("Wrong email or password");
			phone.Type(N(s, "Password:"), "adminpass");
			phone.Tap(N(s, "(Log in)"));

			s = phone.WaitFor("<img> · Music · 0 in room", Long); // with the owner's picture
			// Lobby is listed before Music.
			Assert.True(s.IndexOf("Lobby · 0 in room") < s.IndexOf("Music · "), s);

			phone.Tap(N(s, "Create room"));
			s = phone.WaitFor("Room name:");
			// Saving with an empty name shows the rule's message instead of creating the room.
			phone.Tap(N(s, "(Save)"));
			phone.WaitFor("Room Name can't be empty");
			phone.Type(N(s, "Room name:"), "Jazz");
			phone.Tap(N(s, "(Save)"));
			s = phone.WaitFor("Jazz · ", Long);
			// The new room is listed after Music.
			Assert.True(s.IndexOf("Music · ") < s.IndexOf("Jazz · "), s);

			var anaRoom = await Join("ana", 1, "Jazz");
			// Ana's client sees the new room as well.
			Assert.Contains(anaRoom.Client.AvailableRooms, r => r.Name == "Jazz");

			// After a kick from the server, the app reconnects by itself and returns to the room
			// list without asking for a login.
			site.Command("kick Admin");
			phone.WaitFor("Disconnected: You have been kicked", Long);
			s = phone.WaitFor("Jazz · 1 in room", Long);
			Assert.DoesNotContain("Log in", s);
			await anaRoom.LeaveRoom();

			// A session the chat server refuses goes on to the login page.
			site.Command("ban Admin 3");
			s = phone.WaitFor("Email:", Long);
			Thread.Sleep(3000);
			phone.Type(N(s, "Email:"), "admin@example.com");
			phone.Type(N(s, "Password:"), "adminpass");
			phone.Tap(N(s, "(Log in)"));
			phone.WaitFor("Jazz · 0 in room", Long);
		}

		[Fact]
		public async Task B_RoomChatLinksPrivateTabBuzzCamAndProfile()
		{
			// Ana joins Lobby with a camera and records the texts she hears and whether a buzz
			// reached her.
			var anaRoom = await Join("ana", 1);
			var heard = new List<string>();
			anaRoom.OnMessage += (s, e) => { lock (heard) heard.Add(e.Message.Text); };
			var buzzed = false;
			anaRoom.OnNotification += (s, e) => buzzed |= e.Event.Type == ChatNotificationType.Buzz;
			await anaRoom.SendMessageAsync("see https://example.com/x :)", null);

			var s = phone.WaitFor("Lobby · 1 in room", Long);
			phone.Tap(N(s, "Lobby · "));
			// The ":)" in Ana's message is shown as an emoji.
			s = phone.WaitFor("see https://example.com/x 🙂", Long);
			Assert.Contains("Edit", s); // admin
			// Ana sees the admin's stream as audio with video.
			Until(() => anaRoom.Users.Any(u => u.Info.Name == "Admin" && u.StreamStatus == (RoomUser.UserStreamStatus.Audio | RoomUser.UserStreamStatus.Video)));

			phone.Tap(N(s, "see https"));
			// Cancelling the link popup leaves the address not accepted; choosing Open accepts it
			// and the browser line appears.
			phone.Tap(N(phone.WaitFor("Open this link?"), "(Cancel)"));
			Assert.False(OpenLinkPopup.AcceptedUrl(new Uri("https://example.com/x")));
			phone.Tap(N(phone.WaitFor("see https"), "see https"));
			phone.Tap(N(phone.WaitFor("Open this link?"), "(Open)"));
			phone.WaitFor("browser: https://example.com/x");
			Assert.True(OpenLinkPopup.AcceptedUrl(new Uri("https://example.com/x")));

			s = phone.Screen();
			phone.Type(N(s, "Message:"), "hello ana");
			phone.Tap(N(s, "(Send)"));
			// The admin's message must reach Ana's client.
			Until(() => { lock (heard) return heard.Contains("hello ana"); });

			phone.Tap(N(phone.Screen(), "Users"));
			s = phone.WaitFor("<img chat_user_female>");
			Assert.Contains("<img chat_user_admin>", s);
			Assert.Contains("<img chat_user_cam>", s);
			// The third argument limits the search to Ana's line, so the tap opens Ana's cam and
			// not another user's.
			phone.Tap(N(s, "(Cam)", "Ana"));
			phone.Tap(N(phone.Screen(), "Ana"));
			s = phone.WaitFor("== Private chat with Ana ==");
			// A private tab with someone in the room offers Buzz and no way to close the
			// conversation.
			Assert.Contains("Buzz", s);
			Assert.DoesNotContain("Close conversation", s);
			// Sent only to Admin, so it shows in the private tab, where the main-chat message does
			// not appear.
			await anaRoom.SendMessageAsync("psst", null, anaRoom.Users.First(u => u.Info.Name == "Admin"));
			phone.Tap(N(phone.Screen(), "Users"));
			s = phone.WaitFor("psst", Long);
			Assert.DoesNotContain("see https", s);
			// The cam view counts frames, and a positive count shows that Ana's stream is playing.
			Until(() => Regex.IsMatch(phone.Screen(), @"cam Ana: [1-9]\d* frames"));

			phone.Tap(N(phone.Screen(), "Buzz"));
			Until(() => buzzed);

			// The profile shown is that of the private chat's user, and "City" is among its
			// fields.
			phone.Tap(N(phone.Screen(), "Profile"));
			s = phone.WaitFor("Listening to jazz tonight.", Long);
			Assert.Contains("City", s);
			phone.Tap(N(s, "(View page)"));
			// Once "(busy)" is gone, the page has finished loading.
			Assert.DoesNotContain("(busy)", phone.WaitFor("Ana Listening to jazz tonight. About me Age 25 City Cluj", Long));
			phone.Back();
			var profile = phone.Run(() => App.Current.MainPage.Navigation.NavigationStack.OfType<UserProfilePage>().Last());
			// Points the profile's private user at a profile the site does not have, so the next
			// View page shows the error text.
			typeof(UserInfo).GetProperty("ProfileUrl").SetValue(Field<UserInfo>(profile, "user"), new Uri(site.BaseUri, "/profile/99"));
			phone.Tap(N(phone.WaitFor("(View page)"), "(View page)"));
			Assert.DoesNotContain("(busy)", phone.WaitFor("No such profile", Long));
			phone.Back();
			phone.WaitFor("(View page)");
			phone.Back();
			s = phone.WaitFor("psst");
			phone.Tap(N(s, "Users"));
			// Back in the main chat, the private message is not shown.
			phone.Tap(N(phone.WaitFor("Main chat"), "Main chat"));
			Assert.DoesNotContain("psst", phone.WaitFor("== Lobby =="));
			await anaRoom.LeaveRoom();
		}

		[Fact]
		public async Task C_OpenUserStreamViewBranches()
		{
			// Dan has no camera and Ana has one.
			var danRoom = await Join("dan", 0);
			var anaRoom = await Join("ana", 1);
			var page = Page;
			// The comparison reads as (StreamStatus != OFF) == (name is "Ana"), so Dan must be
			// without a stream and Ana with one.
			RoomUserModel User(string name) => phone.Run(() => page.ViewModel.Users.FirstOrDefault(u => u.Name == name && u.User != null && u.User.IsOnTheRoom && u.User.StreamStatus != RoomUser.UserStreamStatus.OFF == (name == "Ana")));
			Until(() => User("Dan") != null && User("Ana") != null);
			// Counts the cam views in the page's private UserWebcams layout that show this model's
			// user.
			int Cams(RoomUserModel m) => phone.Run(() => Field<Xamarin.Forms.StackLayout>(page, "UserWebcams").Children.OfType<UserStreamView>().Count(v => v.User == m.User));

			var model = User("Dan");
			Call(page, "OpenUserStreamView", model, true); // no cam: nothing, even by hand
			Assert.Equal(0, Cams(model));

			model = User("Ana");
			Call(page, "OpenUserStreamView", model, false); // the site does not auto-play
			Assert.Equal(0, Cams(model));
			phone.Run(() => model.ClosedStreamManually = true);
			Call(page, "OpenUserStreamView", model, true);  // by hand: opens, and clears the mark
			Assert.Equal(1, Cams(model));
			Assert.False(model.ClosedStreamManually);
			Call(page, "CloseUserStreamView", model, true);
			Assert.Equal(0, Cams(model));
			// Closing by hand sets the mark again.
			Assert.True(model.ClosedStreamManually);
			await anaRoom.LeaveRoom();
			await danRoom.LeaveRoom();
		}

		[Fact]
		public void D_CurrentTabChangedShowsTheTabsToolbar()
		{
			var page = Page;
			string Toolbar() => phone.Run(() => string.Join(",", page.ToolbarItems.Select(t => t.Text)));
			// The admin's own entry in the room's user list.
			var me = phone.Run(() => page.ViewModel.Users.First(u => u.Name == "Admin"));

			phone.Run(() => page.ViewModel.OpenChatWithUser(me));
			Assert.Equal("Leave,Edit,Users", Toolbar()); // own tab: back to the main chat

			// A user id that is not in the room, so there is nobody to buzz.
			var gone = new RoomCombinedUserModel("99", "Gone");
			phone.Run(() => page.ViewModel.OpenChatWithUser(gone));
			Assert.Equal("Leave,Edit,Users,Close conversation", Toolbar()); // nobody to buzz
			phone.Run(() => page.ViewModel.CloseCurrentTab());
			Assert.Equal("Leave,Edit,Users", Toolbar());
			// Closing the tab returns to the main tab.
			Assert.Same(page.ViewModel.MainTab, page.ViewModel.CurrentTab);
		}

		[Fact]
		public void E_KickFromTheRoomClosesThePageWithItsReason()
		{
			// The console command takes the room's id rather than its name.
			var id = RoomId("Lobby");
			site.Command("kickroom Admin " + id);
			phone.WaitFor("You have been kicked from Lobby", Long);
			// The kick shows an alert, and once it is answered the room list appears.
			phone.Answer("OK");
			phone.WaitFor("== Rooms ==");
		}

		[Fact]
		public async Task F_EditRoomCamPopupLockedProfileAndIdleGhost()
		{
			var danRoom = await Join("dan", 0);
			var anaRoom = await Join("ana", 1);
			// With both participants in the room, the Lobby count is 2.
			phone.Tap(N(phone.WaitFor("Lobby · 2 in room", Long), "Lobby · "));
			var s = phone.WaitFor("Edit", Long);
			phone.Tap(N(s, "Edit"));
			s = phone.WaitFor("Room name: Lobby");
			phone.Type(N(s, "Room name:"), "Lobby 2");
			phone.Tap(N(s, "(Save)"));
			// The rename must reach Ana's client.
			Until(() => anaRoom.Info.Name == "Lobby 2");

			// The page title still begins with "== Lobby", which "Lobby 2" also matches.
			phone.Tap(N(phone.WaitFor("== Lobby"), "Users"));
			phone.Tap(N(phone.WaitFor("Ana"), "(Cam)", "Ana"));
			phone.Tap(N(phone.Screen(), "Users"));
			// The same cam view plays the stream that follows a closed one.
			var cam = phone.Run(() => Field<Xamarin.Forms.StackLayout>(Page, "UserWebcams").Children.OfType<UserStreamView>().Single().User);
			// Reads the frame count shown on Ana's cam line.
			int Frames() => int.Parse(Regex.Match(phone.WaitFor("cam Ana:", Long), @"cam Ana: (\d+) frames").Groups[1].Value);
			Until(() => Frames() > 0);
			phone.Run(() => cam.CloseStreamAsync());
			Until(() => phone.Run(() => cam.Stream == null));
			// After reopening, the count must pass the value read after closing.
			var frames = Frames();
			phone.Run(() => cam.OpenStreamAsync());
			Until(() => Frames() > frames);

			// Tapping the cam opens its popup, whose slider sets that view's volume.
			phone.Tap(N(phone.WaitFor("cam Ana:", Long), "cam Ana:"));
			s = phone.WaitFor("Cam of Ana");
			phone.Type(N(s, "slider"), "0.5");
			Assert.Equal(0.5, phone.Run(() => Field<Xamarin.Forms.StackLayout>(Page, "UserWebcams").Children.OfType<UserStreamView>().Single().Volume));
			phone.Tap(N(s, "(Close)"));
			// Closing from the popup removes the cam view from the screen.
			Until(() => !phone.Screen().Contains("cam Ana:"));

			phone.Tap(N(phone.Screen(), "Users"));
			phone.Tap(N(phone.WaitFor("Dan"), "Dan"));
			// Dan's profile shows as locked.
			phone.Tap(N(phone.WaitFor("Private chat with Dan"), "Profile"));
			phone.WaitFor("Profile: Locked", Long);
			phone.WaitFor("Disconnected: Communication failed", Long); // left behind past the idle time
			phone.WaitFor("== Rooms ==", Long);
		}

		[Fact]
		public async Task G_UpdateUserInfoAsksForTheNameAndGenderTheSiteWants()
		{
			// Kim joins with the phone's own device delegate, so the name and gender the site
			// lacks are asked for on the phone; the join is awaited only after the prompts are
			// answered.
			var anaRoom = await Join("ana", 0, "Music");
			var device = Xamarin.Forms.DependencyService.Get<IChatDelegate>();
			var kimJoin = Join("kim", 0, "Music", device); // no name or gender on the site
			phone.WaitFor("Chat name");
			phone.Answer("Bob");
			phone.WaitFor("Female");
			phone.Answer("Male");
			await kimJoin;
			// Ana sees Kim as Bob, male.
			Until(() => anaRoom.Users.Any(u => u.Info.Name == "Bob" && u.Info.Gender == Gender.Male));

			// A refused name keeps the site's, taken from the e-mail address.
			kimJoin = Join("kim", 0, "Music", device);
			phone.WaitFor("Chat name");
			phone.Answer("Cancel");
			await kimJoin;
			Until(() => anaRoom.Users.Any(u => u.Info.Name == "kim"));
		}

		[Fact]
		public void H_SilencedInARoomCannotChat()
		{
			var id = RoomId("Music");
			// Admin is silenced in Music before entering it.
			site.Command($"silence Admin {id} 60");
			phone.Tap(N(phone.WaitFor("Music · ", Long), "Music · "));
			phone.WaitFor("== Music ==", Long);
			Until(() => phone.Run(() => Page.ViewModel.Users.Count > 0));
			Assert.False(Page.ViewModel.CanChat);
			// No numbered Message field is offered.
			Assert.DoesNotMatch(@"\[\d+\] Message:", phone.Screen());

			phone.Back(); // from the main chat: leaves the room, well before the idle client would
			// The console's user list must stop showing Admin in a room within 4 seconds, half the
			// site's idle time.
			Until(() => !Regex.IsMatch(site.Command("users"), @" Admin .*rooms=\d"), TimeSpan.FromSeconds(4));
		}

		[Fact]
		public void I_AFailedJoinIsTriedAgainWhenThePageAppearsAgain()
		{
			var id = RoomId("Music");
			// Admin is banned from Music before trying to join.
			site.Command($"roomban Admin {id} 2");
			phone.Tap(N(phone.WaitFor("Music · ", Long), "Music · "));
			phone.WaitFor("You have been banned from this room", Long);
			Assert.DoesNotContain("Users", phone.Screen());
			// Another page covers the room page; after two seconds, going back makes the room page
			// appear again, and this time the join succeeds and Users shows.
			phone.Run(() => Page.Navigation.PushAsync(new Xamarin.Forms.ContentPage { Title = "Other" }));
			phone.WaitFor("== Other ==");
			Thread.Sleep(2000);
			phone.Back();
			phone.WaitFor("Users", Long);
		}

		[Fact]
		public async Task J_TheRoomsListFollowsTheChatOnTheMainThread()
		{
			var anaRoom = await Join("ana", 0, "Music");
			// The phone's main thread, captured on the phone itself.
			var main = phone.Run(() => Thread.CurrentThread);
			var threads = new List<Thread>();
			// Built on the phone's thread and fed from Ana's client.
			var model = phone.Run(() => new RoomsListPageModel { TorleRa = anaRoom.Client });
			// Records the thread of every change to the rooms list.
			phone.Run(() => ((INotifyCollectionChanged)model.Rooms).CollectionChanged += (s, e) => { lock (threads) threads.Add(Thread.CurrentThread); });
			bool Listed(string name) => phone.Run(() => model.Rooms.Any(r => r.Info.Name == name));
			Assert.True(Listed("Music"));

			var danRoom = await Join("dan", 0, "Music");
			// A room that Dan's client creates and then deletes must appear and then vanish from
			// the list, and every change must arrive on the main thread.
			var blues = await danRoom.Client.CreateRoomAsync("Blues");
			Until(() => Listed("Blues"));
			await blues.DeleteAsync();
			Until(() => !Listed("Blues"));
			lock (threads)
				Assert.All(threads, t => Assert.Same(main, t));
			await danRoom.LeaveRoom();
			await anaRoom.LeaveRoom();
		}
	}
}
