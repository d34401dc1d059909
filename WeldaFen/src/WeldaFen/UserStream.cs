using System.Threading.Tasks;
using Hina.Threading;
using RtmpSharp.Net;

namespace WeldaFen {
	/// <summary>
	/// A user's cam as played by this client; Net is what a player reads (WatchAsFlv).
	/// </summary>
	public class UserStream {

		public NetStream Net { get; }

		private readonly string streamName;

		internal UserStream(RoomUser user, NetStream net, string streamName) {
			Net = net;
			this.streamName = streamName;
		}

		public Task Play() => Net.PlayAsync(streamName);

		public void Close() => Net.CloseAsync().Forget();

	}
}
