using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
	/// <summary>
	/// The app's HTTP handler: redirects and cookies as HttpClientHandler has them; with
	/// DisableCaching every request asks for a fresh answer (Cache-Control: no-cache).
	/// </summary>
	public class NativeMessageHandler : HttpClientHandler
	{
		public bool DisableCaching { get; set; }

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			if (DisableCaching)
				request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
			return base.SendAsync(request, cancellationToken);
		}
	}
}
