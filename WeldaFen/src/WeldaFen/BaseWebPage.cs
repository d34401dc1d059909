/*
 * Wraps an injected web client so pages can send GET or POST requests by relative address and read
 * the reply as a string, a stream or decoded form pairs. Each request passes its address through
 * the virtual BuildUri, which subclasses override to resolve relative paths; the default only
 * parses the string as an absolute URI. A null method defaults to GET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Http;
using System.IO;
using System.Net;
using System.Web;

namespace WeldaFen {
	public class BaseWebPage {
		
		public interface IWebClient {

			HttpClient HttpClient { get; }

			Task<string> RequestAsync(Uri uri, string method, HttpContent data = null, CancellationToken cancellation = default);
			Task<string> RequestAsync(Uri uri, string method, IDictionary<string, string> data = null, CancellationToken cancellation = default);
			Task<Stream> RequestStreamAsync(Uri uri, string method, IDictionary<string, string> data = null, CancellationToken cancellation = default);

		}

		protected readonly IWebClient client;

		public BaseWebPage(IWebClient client) {
			this.client = client;
		}

		protected virtual Uri BuildUri(string specifiedUri) {
			return new Uri(specifiedUri);
		}

		/// <summary>
		/// Splits on '&amp;' and cuts each pair at its first '='. For example, "a=1&amp;b=x%20y"
		/// gives a→"1" and b→"x y"; only the values are URL-decoded. A pair with no '=', including
		/// an empty input string, makes IndexOf return -1 so Substring throws, and a repeated key
		/// makes ToDictionary throw.
		/// </summary>
		protected IDictionary<string, string> ReadFormData(string str) {
			return str.Split('&').ToDictionary(k => k.Substring(0, k.IndexOf('=')), k => WebUtility.UrlDecode(k.Substring(k.IndexOf('=') + 1)));
		}

		protected Task<string> PostAsync(string relativeUri, IDictionary<string, string> data = null, CancellationToken cancellation = default) {
			return ReadStringAsync(relativeUri, HttpMethod.Post, data, cancellation);
		}

		protected Task<string> GetAsync(string relativeUri, IDictionary<string, string> data = null, CancellationToken cancellation = default) {
			return ReadStringAsync(relativeUri, HttpMethod.Get, data, cancellation);
		}

		/// <summary>
		/// Expects the reply body to be form-encoded and returns it as key/value pairs.
		/// </summary>
		protected async Task<IDictionary<string, string>> GetDataAsync(string relativeUri, IDictionary<string, string> data = null, CancellationToken cancellation = default) {
			var res = await ReadStringAsync(relativeUri, HttpMethod.Get, data, cancellation);
			return ReadFormData(res);
		}
		
		/// <summary>
		/// This overload is chosen when data is a dictionary, and the client gets the method as its
		/// name string.
		/// </summary>
		protected async Task<string> ReadStringAsync(string relativeUri, HttpMethod method = null, IDictionary<string, string> data = null, CancellationToken cancellation = default) {
			return await client.RequestAsync(BuildUri(relativeUri), (method ?? HttpMethod.Get).ToString(), data, cancellation);
		}

		protected async Task<Stream> GetStreamAsync(string relativeUri, HttpMethod method = null, IDictionary<string, string> data = null, CancellationToken cancellation = default) {
			return await client.RequestStreamAsync(BuildUri(relativeUri), (method ?? HttpMethod.Get).ToString(), data, cancellation);
		}
		
		/// <summary>
		/// The pairs of urlData are added to the query of the address BuildUri gives; data is sent
		/// as the body.
		/// </summary>
		protected async Task<string> ReadStringAsync(string relativeUri, HttpMethod method = null, HttpContent data = null, Dictionary<string, string> urlData = null, CancellationToken cancellation = default) {
			var uri = new UriBuilder(BuildUri(relativeUri));
			var query = HttpUtility.ParseQueryString(uri.Query);
			if (urlData != null)
				foreach (var row in urlData)
					query[row.Key] = row.Value;
			uri.Query = query.ToString();
			return await client.RequestAsync(uri.Uri, (method ?? HttpMethod.Get).ToString(), data, cancellation);
		}
		
	}
}
