// SKELETON (to be replaced by the stand-in implementation): signatures only.
using System;
using System.Collections.Generic;
using System.IO.Pipelines;
using System.Threading.Tasks;

namespace Hina { public static class UnixDateTime { public static double Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0; } }
namespace Hina.Threading { public static class TaskExtensions { public static void Forget(this Task t) { } } }
namespace RtmpSharp {
	public class SerializationContext { }
	public abstract class ClientDelegate { public static ClientDelegate UseReflection(object target, bool nonPublic, string name) => throw new NotImplementedException(); }
}
namespace RtmpSharp.Net {
	public class ClientDisconnectedException : Exception { public ClientDisconnectedException(string message, Exception inner = null) : base(message, inner) { } }
	public class SharedObject { public IDictionary<string, dynamic> Data { get; } public event EventHandler OnSync; public RtmpSharp.ClientDelegate ClientDelegate { get; set; } }
	public class NetStream { public Task PlayAsync(string name) => throw new NotImplementedException(); public Task CloseAsync() => throw new NotImplementedException(); }
	public class RtmpClient {
		public class Options { public string Url { get; set; } public string AppName { get; set; } public string PageUrl { get; set; } public string SwfUrl { get; set; } public string FlashVersion { get; set; } public RtmpSharp.SerializationContext Context { get; set; }
			public int ChunkLength { get; set; } public RtmpSharp.ClientDelegate ClientDelegate { get; set; } public object[] Arguments { get; set; } }
		public static Task<RtmpClient> ConnectAsync(Options options) => throw new NotImplementedException();
		public Task<T> InvokeAsync<T>(string method, params object[] arguments) => throw new NotImplementedException();
		public Task CloseAsync() => throw new NotImplementedException();
		public Task CloseAsync(string reason, Exception exception) => throw new NotImplementedException();
		public event EventHandler<ClientDisconnectedException> Disconnected;
		public Task<SharedObject> GetRemoteSharedObjectAsync(string name, bool persistent = false) => throw new NotImplementedException();
		public Task<NetStream> CreateStreamAsync() => throw new NotImplementedException();
	}
}
namespace RtmpSharp.Net.Extensions.FLV { public static class FlvExtensions {
	public static IDisposable WatchAsFlv(this RtmpSharp.Net.NetStream stream, PipeWriter writer, bool audio = true, bool video = true) => throw new NotImplementedException(); } }
