/*
 * Checks JEClient against the in-process site. It covers login validation and refusal, and that
 * the chat popup is given only after a successful login. It also covers picture loading and the
 * status a profile page goes through while loading, for a normal profile, a locked one and a site
 * that has stopped.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using TeldeNix.JE;
using Xunit;

namespace TeldeNix.Tests {
	public class JEClientTests {
		[Fact]
		public async Task LoginRefusesBadEmailAndWrongPassword() {
			using var site = new ChatSite.Site();
			site.Start();
			var je = new JEClient(new HttpClient(), site.BaseUri);
			// A malformed address raises ArgumentException, and a wrong password raises
			// InvalidCredentialException carrying the site's message.
			await Assert.ThrowsAsync<ArgumentException>(() => je.LoginAsync("ana.example.com", "anapass"));
			var refused = await Assert.ThrowsAsync<InvalidCredentialException>(() => je.LoginAsync("ana@example.com", "danpass"));
			Assert.Equal("Wrong email or password", refused.Message);
			// Before any successful login, the popup request is refused as well.
			await Assert.ThrowsAsync<InvalidCredentialException>(() => je.GetChatPopupAsync());

			await je.LoginAsync("ana@example.com", "anapass");
			var popup = await je.GetChatPopupAsync();
			Assert.Equal(new Uri(site.BaseUri, "chat/user.swf"), popup.SwfUrl);
		}

		[Fact]
		public async Task LoadsPictureBytes() {
			using var site = new ChatSite.Site();
			site.Start();
			// picture is a function, and each call gives a new stream from the start, so the
			// second call's first byte is 0x89, the same byte the first read began with; bytes 1
			// to 3 are the ASCII "PNG" of the PNG signature.
			var picture = await new JEClient(new HttpClient(), site.BaseUri).GetUserPictureAsync("2");
			var bytes = new byte[8];
			Assert.Equal(8, picture().Read(bytes, 0, 8));
			Assert.Equal(0x89, picture().ReadByte());
			Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(bytes, 1, 3));
		}

		[Fact]
		public async Task ReadsProfilePages() {
			using var site = new ChatSite.Site();
			site.Start();
			var je = new JEClient(new HttpClient(), site.BaseUri);

			var ana = je.GetUserProfilePage("2");
			var reload = ana.ReloadAsync(CancellationToken.None);
			// The status is already Loading as soon as ReloadAsync starts, before it is awaited.
			Assert.Equal(ProfilePageStatus.Loading, ana.ProfilePageStatus);
			await reload;
			Assert.Equal(ProfilePageStatus.Normal, ana.ProfilePageStatus);
			Assert.Equal("Ana", ana.Name);
			Assert.False(string.IsNullOrEmpty(ana.Status));
			Assert.NotEmpty(ana.Categories);
			Assert.All(ana.Categories.SelectMany(c => c), info => Assert.False(string.IsNullOrEmpty(info.Label)));

			var dan = je.GetUserProfilePage("3");
			await dan.ReloadAsync(CancellationToken.None);
			// A locked profile still gives a name but no categories.
			Assert.Equal((ProfilePageStatus.Locked, "Dan"), (dan.ProfilePageStatus, dan.Name));
			Assert.Empty(dan.Categories);

			// Once the site is stopped, the next reload throws and leaves the status at Error.
			site.Dispose();
			await Assert.ThrowsAsync<WebsiteAvailabilityException>(() => ana.ReloadAsync(CancellationToken.None));
			Assert.Equal(ProfilePageStatus.Error, ana.ProfilePageStatus);
		}
	}
}
