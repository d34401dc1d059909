/*
 * Tests URI building, form parsing, ban-unit conversion and the Pause lock without a running site.
 * The nested Page subclass exposes protected ChatPopup helpers, and Recorder stands in for the web
 * client to capture the address a request is sent to. Pause is checked for holding both plain
 * awaiters and lock requests until the holder releases it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Xunit;

namespace WeldaFen.Tests {
	public class RuleTests {

		/// <summary>
		/// The swf address is fixed. The client may be null for tests that send no request.
		/// </summary>
		sealed class Page : ChatPopup {
			public Page(string page, IWebClient client = null) : base(client, new Uri(page), new Uri("http://site/chat/user.swf")) { }
			public IDictionary<string, string> Form(string text) => ReadFormData(text);
			public Uri Build(string name, bool normalize, Dictionary<string, string> data = null) => BuildUri(name, normalize, data);
			public Task<string> Read(string name, Dictionary<string, string> urlData) => ReadStringAsync(name, HttpMethod.Post, new StringContent("x"), urlData);
		}

		/// <summary>
		/// Only the HttpContent overload works: it records the address and echoes it back. The
		/// other overloads throw, so a request sent through them fails the test.
		/// </summary>
		sealed class Recorder : BaseWebPage.IWebClient {
			public Uri Uri;
			public HttpClient HttpClient => null;
			public Task<string> RequestAsync(Uri uri, string method, HttpContent data = null, CancellationToken cancellation = default) => Task.FromResult((Uri = uri).ToString());
			public Task<string> RequestAsync(Uri uri, string method, IDictionary<string, string> data = null, CancellationToken cancellation = default) => throw new NotSupportedException();
			public Task<Stream> RequestStreamAsync(Uri uri, string method, IDictionary<string, string> data = null, CancellationToken cancellation = default) => throw new NotSupportedException();
		}

		[Fact]
		public void FormDataIsDecodedAndMalformedPairsThrow() {
			var page = new Page("http://site/chat/index.php");
			// Each pair splits at its first '='. '+' decodes to a space, and an empty value is
			// kept.
			Assert.Equal(new Dictionary<string, string> { ["a"] = "1=2", ["name"] = "Ana Maria", ["e"] = "" }, page.Form("a=1=2&name=Ana+Maria&e="));
			Assert.Equal("/pictures/2.png", page.Form("u=%2Fpictures%2F2.png")["u"]);
			// A pair without '=', a repeated key and empty input all throw.
			Assert.ThrowsAny<ArgumentException>(() => page.Form("a=1&b"));
			Assert.ThrowsAny<ArgumentException>(() => page.Form("a=1&a=2"));
			Assert.ThrowsAny<ArgumentException>(() => page.Form(""));
		}

		[Fact]
		public void BuildUriAddsExtensionAndRandOnlyWhenNormalizing() {
			var page = new Page("http://site/chat/index.php");
			var token = page.Build("token_request", true, new Dictionary<string, string> { ["siteId"] = "1_2" });
			// Normalizing takes the extension from the page, resolves against its folder and adds
			// a rand parameter after the given data.
			Assert.Equal("http://site/chat/token_request.php", token.GetLeftPart(UriPartial.Path));
			Assert.Matches(@"^\?siteId=1_2&rand=0\.\d+", token.Query);
			Assert.Equal("/chat/emoticons/emoticons.xml", page.Build("emoticons/emoticons.xml", true).AbsolutePath);
			// Without normalizing, a rooted path resolves against the host unchanged.
			Assert.Equal("http://site/profile/2", page.Build("/profile/2", false).AbsoluteUri);
			Assert.Equal("https://cdn/x.png", page.Build("https://cdn/x.png", true).AbsoluteUri);
			// A blank name yields null instead of an address.
			Assert.Null(page.Build(" ", true));
			// A .aspx page gives .aspx. A page address ending in a folder falls back to .php.
			Assert.Equal("/app/avc_settings.aspx", new Page("http://site/app/chat.aspx").Build("avc_settings", true).AbsolutePath);
			Assert.Equal("/app/avc_settings.php", new Page("http://site/app/").Build("avc_settings", true).AbsolutePath);
		}

		[Fact]
		public async Task UrlDataIsAddedToTheQueryOfTheRequest() {
			var web = new Recorder();
			await new Page("http://site/chat/index.php", web).Read("report_snapshot_upload", new Dictionary<string, string> { ["siteId"] = "1_2", ["type"] = "CAM.jpg" });
			Assert.Equal("http://site/chat/report_snapshot_upload.php", web.Uri.GetLeftPart(UriPartial.Path));
			// Here rand comes first, and the URL data follows in insertion order.
			Assert.Matches(@"^\?rand=[^&]+&siteId=1_2&type=CAM.jpg$", web.Uri.Query);
		}

		/// <summary>
		/// Per the cases, a month counts as 30 days and a year as 365, and an unknown unit gives
		/// zero.
		/// </summary>
		[Theory]
		[InlineData(2, "week", 14 * 24)]
		[InlineData(1.5, "month", 45 * 24)]
		[InlineData(1, "year", 365 * 24)]
		[InlineData(1.5, "hour", 1.5)]
		[InlineData(3, "fortnight", 0)]
		public void BanUnitsBecomeSpans(double value, string unit, double hours) {
			Assert.Equal(TimeSpan.FromHours(hours), WeldaFenClient.ToTimeSpan(value, unit));
		}

		[Fact]
		public async Task PauseHoldsAwaitersAndHandsTheLockOnInTurn() {
			// A fresh Pause completes awaits at once. Acquire then holds it, so later awaits and
			// LockAsync calls wait.
			var pause = new Pause();
			await pause;
			var hold = pause.Acquire();
			var waited = Task.Run(async () => await pause);
			var first = pause.LockAsync();
			var second = pause.LockAsync();
			await Task.Delay(50);
			Assert.False(waited.IsCompleted || first.IsCompleted || second.IsCompleted);

			// Releasing frees the plain awaiter and exactly one locker. The order among lockers is
			// not fixed, hence WhenAny.
			hold.Dispose();
			await waited.WaitAsync(TimeSpan.FromSeconds(1));
			var winner = await Task.WhenAny(first, second);
			var loser = winner == first ? second : first;
			Assert.False(loser.IsCompleted);
			(await winner).Dispose();
			(await loser.WaitAsync(TimeSpan.FromSeconds(1))).Dispose();
			// Once every lock is released, the pause is open again.
			Assert.True(pause.GetAwaiter().IsCompleted);
		}
	}
}
