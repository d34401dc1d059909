// Stand-in for the RTMP client library RtmpSharp (RtmpSharp, RtmpSharp.Net, RtmpSharp.Net.Extensions.FLV) and its
// helpers Hina and Hina.Threading: only the members the chat client calls. It is not RTMP: it talks to
// stubs/ChatSite over TCP, one JSON object per line (System.Text.Json).
//   client -> server: {"t":"call","id":N,"m":method,"a":[args]} ("connect" first), {"t":"use","n":sharedObjectName}
//   server -> client: {"t":"result"|"error","id":N,"v":value|"msg":text}, {"t":"call","m","a"} (client callback),
//   {"t":"so","n","clear","c":{changed},"d":[deleted]} (shared object sync), {"t":"somsg","n","m","a"}, {"t":"media","s","k":8|9,"ts","b":base64}
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Hina {
	public static class UnixDateTime {
		/// <summary>Seconds since the Unix epoch.</summary>
		public static double Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
	}
}

namespace Hina.Threading {
	public static class TaskExtensions {
		/// <summary>Runs the task without awaiting it; a failure is observed and logged.</summary>
		public static void Forget(this Task task) {
			task.ContinueWith(t => Console.WriteLine("Forgotten task failed: " + t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}

namespace RtmpSharp {
	public class SerializationContext { }

	/// <summary>Receives the server's calls, on the connection or on a shared object.</summary>
	public abstract class ClientDelegate {
		internal abstract void Invoke(string method, object[] args);

		/// <summary>Calls the target's methods by name; name only labels the log lines.</summary>
		public static ClientDelegate UseReflection(object target, bool includeNonPublic, string name) => new ReflectionDelegate(target, includeNonPublic, name);
	}

	sealed class ReflectionDelegate : ClientDelegate {
		readonly object target;
		readonly BindingFlags flags;
		readonly string name;

		public ReflectionDelegate(object target, bool includeNonPublic, string name) {
			this.target = target;
			this.name = name;
			flags = BindingFlags.Instance | BindingFlags.Public | (includeNonPublic ? BindingFlags.NonPublic : 0);
		}

		/// <summary>
		/// Picks, among the methods of that name, the overload whose parameters take the arguments with the most exact
		/// types (so 5 goes to an int parameter before a double one); missing trailing arguments take their defaults.
		/// An unknown method or unconvertible arguments are logged and ignored.
		/// </summary>
		internal override void Invoke(string method, object[] args) {
			MethodInfo best = null;
			object[] bestArgs = null;
			var bestScore = -1;
			foreach (var m in target.GetType().GetMethods(flags)) {
				if (m.Name != method || m.IsSpecialName || m.DeclaringType == typeof(object))
					continue;
				var ps = m.GetParameters();
				if (args.Length > ps.Length)
					continue;
				var values = new object[ps.Length];
				var score = 0;
				var ok = true;
				for (var i = 0; ok && i < ps.Length; i++) {
					if (i >= args.Length) {
						ok = ps[i].HasDefaultValue;
						values[i] = ok ? ps[i].DefaultValue : null;
					} else
						ok = Value.TryConvert(args[i], ps[i].ParameterType, out values[i], ref score);
				}
				if (ok && score > bestScore) {
					best = m;
					bestArgs = values;
					bestScore = score;
				}
			}
			if (best == null) {
				Console.WriteLine($"{name}: ignored server call {method}({args.Length} arguments)");
				return;
			}
			try {
				best.Invoke(target, bestArgs);
			} catch (TargetInvocationException ex) {
				Console.WriteLine($"{name}.{method} failed: {ex.InnerException}");
			}
		}
	}

	/// <summary>Wire values: JSON to the client's shapes (ExpandoObject, int, object[]) and argument conversion.</summary>
	static class Value {
		public static object From(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					IDictionary<string, object> o = new ExpandoObject();
					foreach (var p in e.EnumerateObject())
						o[p.Name] = From(p.Value);
					return o;
				case JsonValueKind.Array:
					return e.EnumerateArray().Select(From).ToArray();
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					return e.TryGetInt32(out var i) ? (object)i : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static object[] Args(JsonElement msg) => msg.TryGetProperty("a", out var a) ? a.EnumerateArray().Select(From).ToArray() : new object[0];

		/// <summary>Converts value to type; an exact type scores 2, a conversion 1, a number to text 0.</summary>
		public static bool TryConvert(object value, Type type, out object result, ref int score) {
			result = value;
			if (value == null) {
				score++;
				return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
			}
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(object) || type.IsInstanceOfType(value)) {
				score += 2;
				return true;
			}
			score++;
			var inv = CultureInfo.InvariantCulture;
			if (type == typeof(bool)) {
				var number = value is int || value is double;
				result = number ? Convert.ToDouble(value) != 0 : value is string s && bool.TryParse(s, out var b) ? b : value;
				return result is bool;
			}
			if (type == typeof(int) || type == typeof(long)) {
				if (!(value is int || value is double || value is string) || !double.TryParse(Convert.ToString(value, inv), NumberStyles.Float, inv, out var d) || d != Math.Floor(d))
					return false;
				result = type == typeof(long) ? (long)d : Math.Abs(d) <= int.MaxValue ? (object)(int)d : null;
				return result != null;
			}
			if (type == typeof(double) || type == typeof(float)) {
				if (!(value is int || value is string) || !double.TryParse(Convert.ToString(value, inv), NumberStyles.Float, inv, out var d))
					return false;
				result = Convert.ChangeType(d, type, inv);
				return true;
			}
			if (type == typeof(string) && (value is int || value is double || value is bool)) {
				score--;
				result = Convert.ToString(value, inv).ToLowerInvariant();
				return true;
			}
			if (value is IDictionary<string, object> dict && type.IsAssignableFrom(typeof(Dictionary<string, object>))) {
				result = new Dictionary<string, object>(dict);
				return true;
			}
			if (value is object[] items && type.IsArray) {
				var array = Array.CreateInstance(type.GetElementType(), items.Length);
				var ignored = 0;
				for (var i = 0; i < items.Length; i++) {
					if (!TryConvert(items[i], type.GetElementType(), out var item, ref ignored))
						return false;
					array.SetValue(item, i);
				}
				result = array;
				return true;
			}
			return false;
		}
	}
}

namespace RtmpSharp.Net {
	public class ClientDisconnectedException : Exception {
		public ClientDisconnectedException(string message, Exception inner = null) : base(message, inner) { }
	}

	/// <summary>A remote shared object: Data follows the server's copy; OnSync is raised after each change.</summary>
	public class SharedObject {
		public string Name { get; }
		public IDictionary<string, dynamic> Data { get; } = new ConcurrentDictionary<string, object>();
		public event EventHandler OnSync;
		public ClientDelegate ClientDelegate { get; set; }
		internal TaskCompletionSource<SharedObject> Synced;

		internal SharedObject(string name) {
			Name = name;
		}

		internal void Apply(JsonElement msg) {
			var changed = msg.TryGetProperty("c", out var c) ? c.EnumerateObject().ToDictionary(p => p.Name, p => Value.From(p.Value)) : new Dictionary<string, object>();
			if (msg.TryGetProperty("clear", out var clear) && clear.GetBoolean())
				foreach (var key in Data.Keys.Except(changed.Keys).ToList())
					Data.Remove(key);
			foreach (var pair in changed)
				Data[pair.Key] = pair.Value;
			if (msg.TryGetProperty("d", out var d))
				foreach (var key in d.EnumerateArray())
					Data.Remove(key.GetString());
			Synced?.TrySetResult(this);
			OnSync?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>A media stream of the connection; play makes the server send the named stream's audio and video.</summary>
	public class NetStream {
		readonly RtmpClient client;
		internal readonly int Id;
		internal event Action<int, int, byte[]> Media;

		internal NetStream(RtmpClient client, int id) {
			this.client = client;
			Id = id;
		}

		public Task PlayAsync(string name) => client.InvokeAsync<object>("play", Id, name);

		public async Task CloseAsync() {
			client.Streams.TryRemove(Id, out _);
			try {
				await client.InvokeAsync<object>("closeStream", Id).ConfigureAwait(false);
			} catch (ClientDisconnectedException) {
			}
		}

		internal void OnMedia(int kind, int timestamp, byte[] data) => Media?.Invoke(kind, timestamp, data);
	}

	public class RtmpClient {
		public class Options {
			public string Url { get; set; }
			public string AppName { get; set; }
			public string PageUrl { get; set; }
			public string SwfUrl { get; set; }
			public string FlashVersion { get; set; }
			public RtmpSharp.SerializationContext Context { get; set; }
			public int ChunkLength { get; set; }
			public RtmpSharp.ClientDelegate ClientDelegate { get; set; }
			public object[] Arguments { get; set; }
		}

		readonly TcpClient tcp = new TcpClient();
		readonly SemaphoreSlim writeLock = new SemaphoreSlim(1);
		readonly ConcurrentDictionary<int, TaskCompletionSource<object>> pending = new ConcurrentDictionary<int, TaskCompletionSource<object>>();
		readonly ConcurrentDictionary<string, SharedObject> sharedObjects = new ConcurrentDictionary<string, SharedObject>();
		internal readonly ConcurrentDictionary<int, NetStream> Streams = new ConcurrentDictionary<int, NetStream>();
		ClientDelegate clientDelegate;
		Stream stream;
		int lastId;
		ClientDisconnectedException closed;

		public event EventHandler<ClientDisconnectedException> Disconnected;

		/// <summary>
		/// Connects to rtmp://host[:port]/app and sends the options and arguments. A refusal throws a
		/// ClientDisconnectedException carrying the server's text. Callbacks may arrive before this returns.
		/// </summary>
		public static async Task<RtmpClient> ConnectAsync(Options options) {
			var uri = new Uri(options.Url);
			var client = new RtmpClient { clientDelegate = options.ClientDelegate };
			await client.tcp.ConnectAsync(uri.Host, uri.Port < 0 ? 1935 : uri.Port).ConfigureAwait(false);
			client.stream = client.tcp.GetStream();
			_ = Task.Run(client.ReadLoop);
			try {
				await client.InvokeAsync<object>("connect", options.AppName, options.PageUrl, options.SwfUrl, options.FlashVersion, options.Arguments ?? new object[0]).ConfigureAwait(false);
			} catch (ServerError ex) {
				var refused = new ClientDisconnectedException(ex.Message);
				await client.CloseAsync(ex.Message, refused).ConfigureAwait(false);
				throw refused;
			}
			return client;
		}

		/// <summary>Calls a server method and returns its result; throws ClientDisconnectedException once disconnected.</summary>
		public async Task<T> InvokeAsync<T>(string method, params object[] arguments) {
			var id = Interlocked.Increment(ref lastId);
			var result = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
			pending[id] = result;
			if (closed != null) {
				pending.TryRemove(id, out _);
				throw closed;
			}
			await SendAsync(new { t = "call", id, m = method, a = arguments ?? new object[] { null } }).ConfigureAwait(false);
			var value = await result.Task.ConfigureAwait(false);
			var ignored = 0;
			return value == null ? default : Value.TryConvert(value, typeof(T), out var converted, ref ignored) ? (T)converted : throw new InvalidCastException($"{method} returned {value.GetType()}");
		}

		/// <summary>Completes after the first sync from the server, so Data is filled.</summary>
		public async Task<SharedObject> GetRemoteSharedObjectAsync(string name, bool persistent = false) {
			var so = sharedObjects.GetOrAdd(name, n => new SharedObject(n));
			TaskCompletionSource<SharedObject> synced;
			lock (so) {
				if (so.Synced == null || so.Synced.Task.IsCompleted)
					so.Synced = new TaskCompletionSource<SharedObject>(TaskCreationOptions.RunContinuationsAsynchronously);
				synced = so.Synced;
			}
			if (closed != null)
				throw closed;
			await SendAsync(new { t = "use", n = name }).ConfigureAwait(false);
			return await synced.Task.ConfigureAwait(false);
		}

		public async Task<NetStream> CreateStreamAsync() {
			var netStream = new NetStream(this, await InvokeAsync<int>("createStream").ConfigureAwait(false));
			Streams[netStream.Id] = netStream;
			return netStream;
		}

		public Task CloseAsync() => CloseAsync("Connection closed", null);

		/// <summary>
		/// Closes the connection and raises Disconnected once. The first close wins; its exception is passed on when it
		/// is a ClientDisconnectedException, else wrapped in one with the reason as message.
		/// </summary>
		public Task CloseAsync(string reason, Exception exception) {
			var ex = exception as ClientDisconnectedException ?? new ClientDisconnectedException(reason ?? "Connection closed", exception);
			if (Interlocked.CompareExchange(ref closed, ex, null) != null)
				return Task.CompletedTask;
			tcp.Dispose();
			foreach (var id in pending.Keys)
				if (pending.TryRemove(id, out var call))
					call.TrySetException(ex);
			foreach (var so in sharedObjects.Values)
				so.Synced?.TrySetException(ex);
			Streams.Clear();
			Disconnected?.Invoke(this, ex);
			return Task.CompletedTask;
		}

		async Task SendAsync(object message) {
			var line = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message) + "\n");
			await writeLock.WaitAsync().ConfigureAwait(false);
			try {
				await stream.WriteAsync(line).ConfigureAwait(false);
			} catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException) {
				await CloseAsync("Connection lost", ex).ConfigureAwait(false);
				throw closed;
			} finally {
				writeLock.Release();
			}
		}

		async Task ReadLoop() {
			var reason = "Connection closed by the server";
			Exception error = null;
			try {
				using (var reader = new StreamReader(stream, new UTF8Encoding(false))) {
					string line;
					while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
						using (var doc = JsonDocument.Parse(line))
							Dispatch(doc.RootElement);
				}
			} catch (Exception ex) {
				reason = "Connection lost";
				error = ex;
			}
			await CloseAsync(reason, error).ConfigureAwait(false);
		}

		void Dispatch(JsonElement msg) {
			var soName = msg.TryGetProperty("n", out var nameProperty) ? nameProperty.GetString() : null;
			TaskCompletionSource<object> call;
			switch (msg.GetProperty("t").GetString()) {
				case "result":
					if (pending.TryRemove(msg.GetProperty("id").GetInt32(), out call))
						call.TrySetResult(msg.TryGetProperty("v", out var v) ? Value.From(v) : null);
					break;
				case "error":
					if (pending.TryRemove(msg.GetProperty("id").GetInt32(), out call))
						call.TrySetException(new ServerError(msg.GetProperty("msg").GetString()));
					break;
				case "call":
					Deliver(clientDelegate, "client", msg);
					break;
				case "so":
					if (sharedObjects.TryGetValue(soName, out var so))
						so.Apply(msg);
					break;
				case "somsg":
					if (sharedObjects.TryGetValue(soName, out so))
						Deliver(so.ClientDelegate, soName, msg);
					break;
				case "media":
					if (Streams.TryGetValue(msg.GetProperty("s").GetInt32(), out var netStream))
						netStream.OnMedia(msg.GetProperty("k").GetInt32(), msg.GetProperty("ts").GetInt32(), msg.GetProperty("b").GetBytesFromBase64());
					break;
			}
		}

		static void Deliver(ClientDelegate target, string to, JsonElement msg) {
			var method = msg.GetProperty("m").GetString();
			try {
				if (target == null)
					Console.WriteLine($"{to}: no delegate for {method}");
				else
					target.Invoke(method, Value.Args(msg));
			} catch (Exception ex) {
				Console.WriteLine($"{to}.{method}: {ex.Message}");
			}
		}

		/// <summary>An error answer of the server to a call.</summary>
		sealed class ServerError : Exception {
			public ServerError(string message) : base(message) { }
		}
	}
}

namespace RtmpSharp.Net.Extensions.FLV {
	public static class FlvExtensions {
		/// <summary>
		/// Writes an FLV file to the pipe: the header, then one tag per audio (8) or video (9) packet of the stream,
		/// timed from the first one. Disposing stops the writing; completing the writer is left to its owner.
		/// </summary>
		public static IDisposable WatchAsFlv(this RtmpSharp.Net.NetStream stream, PipeWriter writer, bool audio = true, bool video = true) {
			var tags = Channel.CreateUnbounded<byte[]>();
			var first = -1;
			tags.Writer.TryWrite(new byte[] { (byte)'F', (byte)'L', (byte)'V', 1, (byte)((audio ? 4 : 0) | (video ? 1 : 0)), 0, 0, 0, 9, 0, 0, 0, 0 });
			Action<int, int, byte[]> onMedia = (kind, timestamp, data) => {
				if (kind == 8 ? !audio : kind != 9 || !video)
					return;
				if (first < 0)
					first = timestamp;
				var time = timestamp - first;
				var tag = new byte[11 + data.Length + 4];
				tag[0] = (byte)kind;
				Put(tag, 1, data.Length, 3);
				Put(tag, 4, time & 0xFFFFFF, 3);
				tag[7] = (byte)(time >> 24);
				data.CopyTo(tag, 11);
				Put(tag, 11 + data.Length, 11 + data.Length, 4);
				tags.Writer.TryWrite(tag);
			};
			stream.Media += onMedia;
			var stop = new CancellationTokenSource();
			var pump = Task.Run(async () => {
				await foreach (var tag in tags.Reader.ReadAllAsync(stop.Token)) {
					if ((await writer.WriteAsync(tag, stop.Token)).IsCompleted)
						break;
				}
			});
			return new Watch(() => {
				stream.Media -= onMedia;
				stop.Cancel();
				try {
					pump.Wait(TimeSpan.FromSeconds(2));
				} catch (AggregateException) {
				}
			});
		}

		static void Put(byte[] buffer, int offset, int value, int length) {
			for (var i = length - 1; i >= 0; i--, value >>= 8)
				buffer[offset + i] = (byte)value;
		}

		sealed class Watch : IDisposable {
			Action stop;
			public Watch(Action stop) => this.stop = stop;
			public void Dispose() => Interlocked.Exchange(ref stop, null)?.Invoke();
		}
	}
}
