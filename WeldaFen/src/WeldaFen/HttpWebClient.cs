using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WeldaFen {
	/// <summary>
	/// The site's pages over an HttpClient: GET data goes into the query, POST data is sent as a
	/// form. Cookies are the HttpClient handler's. A failure status throws HttpRequestException.
	/// </summary>
	public class HttpWebClient : BaseWebPage.IWebClient {

		public HttpClient HttpClient { get; }

		public HttpWebClient(HttpClient httpClient) {
			HttpClient = httpClient;
		}

		public async Task<string> RequestAsync(Uri uri, string method, HttpContent data = null, CancellationToken cancellation = default) {
			using (var response = await SendAsync(uri, method, data, cancellation))
				return await response.Content.ReadAsStringAsync(cancellation);
		}

		public Task<string> RequestAsync(Uri uri, string method, IDictionary<string, string> data = null, CancellationToken cancellation = default) {
			return method == "GET" ? RequestAsync(WithQuery(uri, data), method, (HttpContent)null, cancellation) : RequestAsync(uri, method, ToForm(data), cancellation);
		}

		public async Task<Stream> RequestStreamAsync(Uri uri, string method, IDictionary<string, string> data = null, CancellationToken cancellation = default) {
			var response = await (method == "GET" ? SendAsync(WithQuery(uri, data), method, null, cancellation) : SendAsync(uri, method, ToForm(data), cancellation));
			return await response.Content.ReadAsStreamAsync(cancellation);
		}

		private async Task<HttpResponseMessage> SendAsync(Uri uri, string method, HttpContent data, CancellationToken cancellation) {
			var response = await HttpClient.SendAsync(new HttpRequestMessage(new HttpMethod(method), uri) { Content = data }, cancellation);
			return response.EnsureSuccessStatusCode();
		}

		private static HttpContent ToForm(IDictionary<string, string> data) => data == null ? null : new FormUrlEncodedContent(data);

		/// <summary>
		/// The pairs are added to the query the address already has (e.g. "?rand=...").
		/// </summary>
		private static Uri WithQuery(Uri uri, IDictionary<string, string> data) {
			if (data == null || data.Count == 0)
				return uri;
			var query = string.Join("&", data.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
			return new Uri(uri.AbsoluteUri + (uri.Query.Length > 0 ? "&" : "?") + query);
		}

	}
}
