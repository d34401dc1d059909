using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using WeldaFen;

namespace TeldeNix.JE {
	/// <summary>
	/// The chat site's own pages: login, user pictures, profile pages and the chat page. It uses
	/// the app's HttpClient, so the session cookie its handler keeps is the one the chat's
	/// IWebClient sends too.
	/// </summary>
	public class JEClient {
		readonly HttpClient httpClient;

		public Uri BaseUri { get; }

		public JEClient(HttpClient httpClient, Uri baseUri) {
			this.httpClient = httpClient;
			BaseUri = baseUri;
		}

		/// <summary>
		/// A malformed email throws ArgumentException before any request; a refused login throws
		/// InvalidCredentialException with the site's answer.
		/// </summary>
		public async Task LoginAsync(string email, string password, CancellationToken cancellation = default) {
			var error = Validations.ValidateEmail(email);
			if (error != null)
				throw new ArgumentException(error.Length > 0 ? error : "Email can't be empty");
			var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["password"] = password ?? "" });
			using (var response = await SendAsync(HttpMethod.Post, "login", form, cancellation)) {
				if (response.StatusCode == HttpStatusCode.Unauthorized)
					throw new InvalidCredentialException(await response.Content.ReadAsStringAsync(cancellation));
				response.EnsureSuccessStatusCode();
			}
		}

		/// <summary>
		/// Reads the chat page for the movie it embeds (admin or user); the popup shares this
		/// client's HttpClient. Without a session the site answers 401: InvalidCredentialException.
		/// </summary>
		public async Task<ChatPopup> GetChatPopupAsync(CancellationToken cancellation = default) {
			var html = await GetStringAsync("chat/index.php", cancellation);
			var pageUrl = new Uri(BaseUri, "chat/index.php");
			var swfUrl = new Uri(pageUrl, WebUtility.HtmlDecode(Regex.Match(html, "<embed[^>]*\\ssrc=\"([^\"]+)\"").Groups[1].Value));
			return new ChatPopup(new HttpWebClient(httpClient), pageUrl, swfUrl);
		}

		/// <summary>
		/// The bytes are read once; each call of the result opens a new stream over them.
		/// </summary>
		public async Task<Func<Stream>> GetUserPictureAsync(string siteId) {
			using (var response = await SendAsync(HttpMethod.Get, $"pictures/{Uri.EscapeDataString(siteId)}.png", null, default)) {
				var bytes = await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync();
				return () => new MemoryStream(bytes, false);
			}
		}

		public UserProfilePageViewModel GetUserProfilePage(string siteId) {
			return new UserProfilePageViewModel(cancellation => GetStringAsync($"profile/{Uri.EscapeDataString(siteId)}", cancellation));
		}

		async Task<string> GetStringAsync(string relativeUri, CancellationToken cancellation) {
			using (var response = await SendAsync(HttpMethod.Get, relativeUri, null, cancellation)) {
				if (response.StatusCode == HttpStatusCode.Unauthorized)
					throw new InvalidCredentialException("Not logged in");
				return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync(cancellation);
			}
		}

		/// <summary>
		/// A site that does not answer gives WebsiteAvailabilityException; HTTP error codes are
		/// left to the caller.
		/// </summary>
		async Task<HttpResponseMessage> SendAsync(HttpMethod method, string relativeUri, HttpContent content, CancellationToken cancellation) {
			try {
				return await httpClient.SendAsync(new HttpRequestMessage(method, new Uri(BaseUri, relativeUri)) { Content = content }, cancellation);
			} catch (HttpRequestException e) {
				throw new WebsiteAvailabilityException($"{BaseUri} does not answer: {e.Message}");
			}
		}
	}
}
