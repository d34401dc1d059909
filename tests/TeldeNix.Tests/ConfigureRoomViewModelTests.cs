/*
 * Drives ConfigureRoomViewModel against a chat site started in-process. Each test logs in through
 * JEClient, connects a WeldaFenClient with a stub device delegate, changes the model's fields,
 * saves, and then waits for the saved room to show in the client's room list. The list fills in
 * asynchronously, so RoomAsync polls it until a match appears or time runs out.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeldeNix.JE;
using WeldaFen;
using Xunit;

namespace TeldeNix.Tests {
	public class ConfigureRoomViewModelTests {
		/// <summary>
		/// A minimal device with no cameras or microphones, whose UpdateUserInfoAsync does nothing.
		/// </summary>
		class ChatDelegate : IChatDelegate {
			public string Platform => "Test";
			public string Version => "1.0";
			public bool SupportsEmoji => true;
			public int NumberOfCameras => 0;
			public int NumberOfMicrophones => 0;
			public Task UpdateUserInfoAsync(Settings settings, CancellationToken cancellation) => Task.CompletedTask;
		}

		static async Task<WeldaFenClient> ConnectAsync(ChatSite.Site site) {
			var je = new JEClient(new HttpClient(), site.BaseUri);
			await je.LoginAsync("ana@example.com", "anapass");
			return await WeldaFenClient.Connect(await je.GetChatPopupAsync(), new ChatDelegate());
		}

		/// <summary>
		/// The rooms list arrives through shared-object syncs, so it is polled.
		/// </summary>
		static async Task<RoomInfo> RoomAsync(WeldaFenClient client, Func<RoomInfo, bool> match) {
			// The first check runs at once and each later one after a 50 ms pause, so about 5
			// seconds pass before TimeoutException.
			for (var i = 0; i < 100; i++, await Task.Delay(50)) {
				try {
					var room = client.AvailableRooms.FirstOrDefault(match);
					if (room != null)
						return room;
				} catch (InvalidOperationException) {
					// changed while enumerated
				}
			}
			throw new TimeoutException();
		}

		[Fact]
		public async Task NewCreatesARoomThroughSave() {
			using var site = new ChatSite.Site();
			site.Start();
			var client = await ConnectAsync(site);
			var model = ConfigureRoomViewModel.New(client);
			// Save stays disabled until Name is not empty.
			Assert.False(model.Save.CanExecute);
			model.Name.Value = "Chess";
			Assert.True(model.Save.CanExecute);
			model.Password.Value = "secret";
			model.MaxUsers.Value = "10";
			// Choosing the text "10" selects key 10.
			Assert.Equal(10, model.MaxUsers.Key);

			// Save is disabled while it runs and enabled again once it completes.
			var run = model.Save.ExecuteAsync(null);
			Assert.False(model.Save.CanExecute);
			await run;
			Assert.True(model.Save.CanExecute);
			var room = await RoomAsync(client, r => r.Name == "Chess");
			Assert.Equal(10, room.MaxUsers);
			Assert.NotEqual("", room.PasswordHash);
		}

		[Fact]
		public async Task ExistingEditsTheRoomAndKeepsAnUntouchedPassword() {
			using var site = new ChatSite.Site();
			site.Start();
			var client = await ConnectAsync(site);
			await client.CreateRoomAsync("Chess", "games", "hi", "secret", 15);
			var info = await RoomAsync(client, r => r.Name == "Chess");
			// The hash is kept to show later that saving without touching the password leaves it
			// unchanged.
			var hash = info.PasswordHash;
			var model = ConfigureRoomViewModel.Existing(await info.JoinAsync("secret"));
			// An existing room's limit fills in both the key and its text.
			Assert.Equal((15, "15"), (model.MaxUsers.Key, model.MaxUsers.Value));
			Assert.True(model.Save.CanExecute);
			model.Name.Value = "";
			Assert.False(model.Save.CanExecute);

			model.Name.Value = "Chess club";
			// Setting the key updates the displayed text to match.
			model.MaxUsers.Key = 2;
			Assert.Equal("2", model.MaxUsers.Value);
			await model.Save.ExecuteAsync(null);
			var edited = await RoomAsync(client, r => r.Name == "Chess club" && r.MaxUsers == 2);
			Assert.Equal(("games", hash), (edited.Description, edited.PasswordHash));
		}
	}
}
