/*
 * Talks to a chat popup's server scripts relative to the page address: it requests a connection
 * token, reads avc settings and the emoticon catalogue, and posts raw file bytes. By default,
 * relative paths go through the two-argument BuildUri, which adds the script extension and a
 * random query value. The extension comes from the page URL, and admin status comes from the SWF
 * file being named "admin".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Web;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace WeldaFen {
	public class ChatPopup : BaseWebPage {

		public readonly Uri PageUrl;
		public readonly Uri SwfUrl;
		public readonly string SScode;
		public bool IsAdmin => Path.GetFileNameWithoutExtension(SwfUrl.AbsolutePath) == "admin";

		private readonly Random random = new Random();

		public ChatPopup(BaseWebPage.IWebClient client, Uri pageUrl, Uri swfUrl, string ssCode = null) : base(client) {
			PageUrl = pageUrl;
			SwfUrl = swfUrl;
			// For a page path such as /chat/index.asp the extension is "asp"; a path with no
			// extension falls back to "php".
			SScode = ssCode ?? (Path.HasExtension(pageUrl.AbsolutePath) ? Path.GetExtension(pageUrl.AbsolutePath).TrimStart('.') : "php");
		}

		public async Task SendFileAsync(string targetUrl, byte[] data, Dictionary<string, string> urlData, string contentType, CancellationToken cancellation = default) {
			// Posts through HttpClient directly instead of the base request methods. Normalizing
			// adds a rand entry to the caller's urlData dictionary. The response is logged, and a
			// non-success status then throws.
			using (var response = await client.HttpClient.PostAsync(BuildUri(targetUrl, true, urlData), new ByteArrayContent(data) {
				Headers = { ContentType = new MediaTypeHeaderValue(contentType) }
			}, cancellation)) {
				Console.WriteLine($"Send file response: {response}");
				response.EnsureSuccessStatusCode();
			}
		}

		public async Task<string> GetConnectionTokenAsync(string userName, CancellationToken cancellation) {
			var res = await PostAsync("token_request", new Dictionary<string, string>() { ["username"] = userName }, cancellation);
			return ReadFormData(res)["token"];
		}

		public async Task<Settings> GetAvcSettingsAsync(IChatDelegate chatDelegate, CancellationToken cancellation) {
			var data = await GetDataAsync("avc_settings", null, cancellation);
			// An unparsable gender becomes TVod on admin pages and Female otherwise. The profile
			// links that follow are built without normalizing, so they get no extension or rand
			// value.
			if (!Enum.TryParse(data["gender"], true, out Gender gender))
				gender = IsAdmin ? Gender.TVod : Gender.Female;
			return new Settings(data, new User(data["username"], IsAdmin ? Level.Admin : Level.User, gender, data["siteId"], BuildUri(data["profileUrl"], false), BuildUri(data["thumbnailUrl"], false), BuildUri(data["profileCountryFlag"], false), chatDelegate.FlashVersion()));
		}

		public async Task<EmoticonPack> GetEmoticonsAsync(CancellationToken cancellation) {
			var res = await GetAsync("emoticons/emoticons.xml", null, cancellation);
			return new EmoticonPack(XElement.Load(new StringReader(res)).Elements().Select(xmlCat => new EmoticonCategory(xmlCat.Attribute("name").Value, BuildUri(xmlCat.Attribute("icon").Value), xmlCat.Elements().Select(xmlIcon => new Emoticon(xmlIcon.Attribute("text").Value, BuildUri(xmlIcon.Attribute("url").Value), xmlIcon.Attribute("utf8").Value, int.Parse(xmlIcon.Attribute("w").Value), int.Parse(xmlIcon.Attribute("h").Value))).ToArray())).ToArray());
		}

		/// <summary>
		/// Blank input gives null, and absolute http or https addresses are returned unchanged.
		/// Otherwise an extension-less path gets "." + SScode only when normalize is set. For
		/// example, "token_request" with SScode "php" becomes token_request.php?rand=0.73…,
		/// resolved against PageUrl.
		/// </summary>
		protected Uri BuildUri(string specifiedUri, bool normalize, Dictionary<string, string> urlData = null) {
			if (string.IsNullOrWhiteSpace(specifiedUri))
				return null;
			if (Regex.IsMatch(specifiedUri, "^https?://"))
				return new Uri(specifiedUri);
			if (normalize) {
				if (urlData == null)
					urlData = new Dictionary<string, string>();
				// A fresh random value is drawn on each call.
				urlData["rand"] = random.NextDouble().ToString();
			}
			string queryString = null;
			if (urlData != null) {
				var query = HttpUtility.ParseQueryString(string.Empty);
				foreach (var row in urlData)
					query[row.Key] = row.Value;
				queryString = query.ToString();
			}

			// Path.HasExtension looks at the whole string, so a path that already has an extension
			// is kept as given.
			string file = Path.HasExtension(specifiedUri) ? specifiedUri : specifiedUri + (normalize ? "." + SScode : "");

			return new Uri(PageUrl, queryString == null ? file : file + "?" + queryString);
		}

		/// <summary>
		/// Makes base-class requests normalized, so they gain the script extension and the rand
		/// value.
		/// </summary>
		protected override Uri BuildUri(string specifiedUri) {
			return BuildUri(specifiedUri, true);
		}

	}
}
