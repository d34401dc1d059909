// Stand-in for the chat site's chat/media server (an RTMP server in the real site): connections, remote methods,
// shared objects, client callbacks, synthetic FLV frames for cams, and the operator console. It speaks the line-based
// JSON of stubs/RtmpSharp (see the top of RtmpSharp.cs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace ChatSite {
	/// <summary>A chat connection; messages to it queue up and are written in order.</summary>
	sealed class Conn {
		public readonly Channel<string> Out = Channel.CreateUnbounded<string>();
		public readonly HashSet<string> Granted = new HashSet<string>();
		public readonly Dictionary<int, CancellationTokenSource> Plays = new Dictionary<int, CancellationTokenSource>();
		public UserRecord User;
		public string Id, Ip, Name, Gender, ClientId;
		public int Mics, Cams, KeepAlives, Streams;
		public bool Idle;
		public volatile bool Gone;

		public string StreamName => "cam" + Id;
		public void Send(object message) => Out.Writer.TryWrite(JsonSerializer.Serialize(message));
		public void Call(string m, params object[] a) => Send(new { t = "call", m, a });
		/// <summary>Closes the socket once the queued messages are written.</summary>
		public void Close() => Out.Writer.TryComplete();
	}

	/// <summary>A remote shared object: each change goes to every connection using it.</summary>
	sealed class SharedObject {
		public string Name;
		public readonly Dictionary<string, object> Data = new Dictionary<string, object>();
		public readonly HashSet<Conn> Users = new HashSet<Conn>();

		public void Set(string key, object value) {
			Data[key] = value;
			Sync(false, new Dictionary<string, object> { [key] = value }, new string[0]);
		}

		public void Delete(string key) {
			if (Data.Remove(key))
				Sync(false, new Dictionary<string, object>(), new[] { key });
		}

		public void Use(Conn c) {
			Users.Add(c);
			c.Send(new { t = "so", n = Name, clear = true, c = Data, d = new string[0] });
		}

		public void Message(Conn to, string m, params object[] a) {
			if (Users.Contains(to))
				to.Send(new { t = "somsg", n = Name, m, a });
		}

		void Sync(bool clear, Dictionary<string, object> changed, string[] deleted) {
			foreach (var c in Users)
				c.Send(new { t = "so", n = Name, clear, c = changed, d = deleted });
		}
	}

	sealed class Room {
		public string Id, Suffix;
		public Dictionary<string, object> Info;
		public readonly List<Conn> Members = new List<Conn>();
		public readonly Dictionary<string, DateTime> Bans = new Dictionary<string, DateTime>(), Silences = new Dictionary<string, DateTime>();
		public int Messages;
	}

	public sealed partial class Site {
		static readonly CultureInfo inv = CultureInfo.InvariantCulture;
		readonly List<Conn> conns = new List<Conn>();
		readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		readonly Dictionary<string, SharedObject> sharedObjects = new Dictionary<string, SharedObject>();
		readonly Dictionary<string, (double Seconds, DateTime Until)> bans = new Dictionary<string, (double, DateTime)>();
		int lastConn, lastRoom;

		static double Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
		SharedObject Shared(string name) => sharedObjects.TryGetValue(name, out var so) ? so : sharedObjects[name] = new SharedObject { Name = name };
		SharedObject RoomList => Shared("roomslist_v4");
		SharedObject UsersOf(Room r) => Shared(r.Id + "users" + r.Suffix);
		SharedObject HistoryOf(Room r) => Shared(r.Id + "textchat" + r.Suffix);
		SharedObject ViewersOf(Room r) => Shared(r.Id + "usersviewers");
		Conn ConnOf(string id) => conns.FirstOrDefault(c => c.Id == id);
		Room RoomOf(string idOrName) => rooms.GetValueOrDefault(idOrName) ?? rooms.Values.FirstOrDefault(r => Uri.UnescapeDataString((string)r.Info["name"]).Equals(idOrName, StringComparison.OrdinalIgnoreCase));
		static string Hash(string password) => password == "" ? "" : Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(password))).ToLowerInvariant();
		static int Left(Dictionary<string, DateTime> until, UserRecord u) => until.TryGetValue(u.SiteId, out var t) ? Math.Max(0, (int)Math.Ceiling((t - DateTime.UtcNow).TotalSeconds)) : 0;
		static bool CanManage(Conn c, Room r) => c.User.Level == "admin" || (string)r.Info["siteId"] == c.User.SiteId;

		static string S(JsonElement[] a, int i) => i >= a.Length ? "" : a[i].ValueKind == JsonValueKind.String ? a[i].GetString() : a[i].ValueKind == JsonValueKind.Null ? "" : a[i].GetRawText();
		static double D(JsonElement[] a, int i) => double.TryParse(S(a, i), NumberStyles.Float, inv, out var d) ? d : 0;
		static bool B(JsonElement[] a, int i) => S(a, i) is "true" or "1";

		void CreateStartRooms() {
			var admin = users.FirstOrDefault(u => u.Level == "admin") ?? users[0];
			NewRoom("Lobby", "Say hello", "", 0, "Welcome to the Lobby!", Uri.EscapeDataString(admin.Name), "0", admin.SiteId, "client" + admin.SiteId, "127.0.0.1", Now - 3600);
			NewRoom("Music", "Songs and bands", "", 0, "Welcome to Music!", Uri.EscapeDataString(admin.Name), "0", admin.SiteId, "client" + admin.SiteId, "127.0.0.1", Now - 60);
		}

		void NewRoom(string name, string description, string password, int maxUsers, string welcome, string ownerName, string ownerId, string siteId, string clientId, string ip, double ct) {
			var r = new Room { Id = (++lastRoom).ToString() };
			r.Suffix = "_" + Hash(r.Id + ct).Substring(0, 6);
			r.Info = new Dictionary<string, object> {
				["id"] = r.Id, ["name"] = name, ["description"] = description, ["welcomeMessage"] = welcome, ["users"] = 0, ["maxusers"] = maxUsers,
				["ownerName"] = ownerName, ["ownerId"] = ownerId, ["siteId"] = siteId, ["closed"] = password != "", ["password"] = Hash(password),
				["clientId"] = new[] { clientId }, ["ip"] = ip, ["ct"] = ct,
			};
			rooms[r.Id] = r;
			RoomList.Set(r.Id, r.Info);
			RoomList.Set("nextroomid", lastRoom + 1);
		}

		async Task ServeChat(TcpClient tcp) {
			var c = new Conn { Ip = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.MapToIPv4().ToString() };
			var stream = tcp.GetStream();
			_ = Task.Run(async () => {
				try {
					await foreach (var line in c.Out.Reader.ReadAllAsync())
						await stream.WriteAsync(Encoding.UTF8.GetBytes(line + "\n"));
				} catch (Exception) {
				}
				tcp.Close();
			});
			try {
				using (var reader = new StreamReader(stream, new UTF8Encoding(false))) {
					string line;
					while ((line = await reader.ReadLineAsync()) != null)
						using (var doc = JsonDocument.Parse(line))
							lock (gate)
								Handle(c, doc.RootElement);
				}
			} catch (Exception ex) when (ex is IOException || ex is JsonException) {
				// connection closed or broken
			}
			lock (gate)
				Drop(c);
			c.Close();
		}

		void Handle(Conn c, JsonElement msg) {
			if (msg.GetProperty("t").GetString() == "use") {
				if (c.User != null && !c.Gone)
					Shared(msg.GetProperty("n").GetString()).Use(c);
				return;
			}
			var id = msg.GetProperty("id").GetInt32();
			var method = msg.GetProperty("m").GetString();
			var a = msg.TryGetProperty("a", out var args) ? args.EnumerateArray().Select(x => x.Clone()).ToArray() : new JsonElement[0];
			try {
				if (method != "connect" && (c.User == null || c.Gone))
					throw new InvalidOperationException("Not connected");
				c.Send(new { t = "result", id, v = Call(c, method, a) });
			} catch (Exception ex) {
				c.Send(new { t = "error", id, msg = ex.Message });
				if (method == "connect")
					c.Close();
			}
		}

		object Call(Conn c, string m, JsonElement[] a) {
			Room r = null;
			Conn other;
			switch (m) {
				case "connect":
					return Connect(c, a[4].EnumerateArray().ToArray());
				case "giveMeData":
					c.KeepAlives++;
					return null;
				case "iAmIdle":
				case "iAmNotIdle":
					c.Idle = m == "iAmIdle";
					foreach (var room in rooms.Values.Where(x => x.Members.Contains(c)))
						UsersOf(room).Set(c.Id, Entry(room, c));
					return null;
				case "createRoom":
					NewRoom(S(a, 0), S(a, 1), S(a, 2), (int)D(a, 3), S(a, 4), c.Name, c.Id, c.User.SiteId, c.ClientId, c.Ip, Now);
					return true;
				case "joinRoom":
					return Join(c, rooms.GetValueOrDefault(S(a, 0)), S(a, 1), B(a, 2));
				case "leaveRoom":
					Leave(rooms.GetValueOrDefault(S(a, 0)), c);
					return null;
				case "distributeTextMessage":
					return Distribute(c, rooms.GetValueOrDefault(S(a, 0)), S(a, 1), S(a, 3), a.ElementAtOrDefault(4), S(a, 5));
				case "buzzSelectedPerson":
					if ((r = rooms.GetValueOrDefault(S(a, 1))) != null && (other = ConnOf(S(a, 0))) != null && r.Members.Contains(other))
						UsersOf(r).Message(other, "ReceiveBuzz", c.Id, c.Name);
					return null;
				case "clientRequestsPermissionToViewWebcam":
					other = ConnOf(S(a, 0));
					var granted = other != null && other.Mics + other.Cams > 0 && (other.User.PublicCam || other == c || c.User.Level == "admin" && B(a, 1));
					if (granted)
						c.Granted.Add(other.StreamName);
					c.Call("ResponseToUserRequest", granted, S(a, 0), granted ? other.StreamName : null);
					return null;
				case "iala":
				case "ianla":
					foreach (var room in rooms.Values.Where(x => x.Members.Contains(c) && x.Members.Any(y => y.Id == S(a, 0)))) {
						var viewers = (ViewersOf(room).Data.GetValueOrDefault(S(a, 0)) as List<string> ?? new List<string>()).Where(v => v != c.Id).ToList();
						if (m == "iala")
							viewers.Add(c.Id);
						ViewersOf(room).Set(S(a, 0), viewers);
					}
					return null;
				case "reportThisUser":
					// The report names the uploaded snapshots by their paths: the TEXT one, then the CAM one.
					var shots = new[] { S(a, 8), S(a, 7) }.Where(snapshots.ContainsKey).Select(k => $"{k} ({snapshots[k].Length} bytes)");
					var report = $"{c.User.Name} reported {S(a, 2)} (site id {S(a, 1)}, user {S(a, 0)}) in {S(a, 6)} ({S(a, 5)}): {S(a, 3)}; {S(a, 4)}; snapshots: {string.Join(", ", shots.DefaultIfEmpty("none"))}";
					reports.Add(report);
					Console.WriteLine("report: " + report);
					return null;
				case "createStream":
					return ++c.Streams;
				case "play":
					other = conns.FirstOrDefault(x => x.StreamName == S(a, 1));
					if (other == null || !c.Granted.Contains(other.StreamName) && other != c)
						throw new InvalidOperationException("Stream not found: " + S(a, 1));
					var stop = new CancellationTokenSource();
					c.Plays.GetValueOrDefault((int)D(a, 0))?.Cancel();
					c.Plays[(int)D(a, 0)] = stop;
					Feed(c, other, (int)D(a, 0), stop.Token);
					return null;
				case "closeStream":
					if (c.Plays.Remove((int)D(a, 0), out var playing))
						playing.Cancel();
					return null;
			}
			if ((r = rooms.GetValueOrDefault(S(a, 0))) == null || !CanManage(c, r))
				return false;
			switch (m) {
				case "editRoom":
					r.Info["name"] = S(a, 1);
					r.Info["description"] = S(a, 2);
					if (S(a, 3) != "nu_schimba_parola")
						r.Info["password"] = Hash(S(a, 3));
					r.Info["closed"] = (string)r.Info["password"] != "";
					r.Info["maxusers"] = (int)D(a, 4);
					r.Info["welcomeMessage"] = S(a, 5);
					RoomList.Set(r.Id, r.Info);
					return true;
				case "resetRoom":
					foreach (var key in HistoryOf(r).Data.Keys.ToList())
						HistoryOf(r).Delete(key);
					return true;
				case "deleteRoom":
					foreach (var member in r.Members.ToList())
						Leave(r, member);
					rooms.Remove(r.Id);
					RoomList.Delete(r.Id);
					return true;
			}
			Console.WriteLine($"chat {c.Id}: unknown method {m}");
			return null;
		}

		/// <summary>Arguments: 0 gender, 1 name, 2 siteId, 4 level, 5 mics, 6 cams, 8 token, 11 clientId.</summary>
		object Connect(Conn c, JsonElement[] a) {
			if (c.User != null)
				throw new InvalidOperationException("Already connected");
			if (!tokens.TryGetValue(S(a, 8), out var user))
				throw new InvalidOperationException("Invalid token");
			if (bans.TryGetValue(user.SiteId, out var ban) && ban.Until > DateTime.UtcNow)
				throw new InvalidOperationException($"You have been banned for {Span(ban.Seconds)}. You still have to wait {Span((ban.Until - DateTime.UtcNow).TotalSeconds)} of penalty.");
			c.User = user;
			c.Id = (++lastConn).ToString();
			c.Name = Uri.EscapeDataString(S(a, 1) == "" ? user.Name : Uri.UnescapeDataString(S(a, 1)));
			c.Gender = S(a, 0) == "" ? user.Gender : S(a, 0);
			c.Mics = (int)D(a, 5);
			c.Cams = (int)D(a, 6);
			c.ClientId = S(a, 11);
			conns.Add(c);
			c.Call("RecieveId", c.Id, c.Ip, "server", Now);
			return true;
		}

		/// <summary>"90" seconds gives "1.5 minutes": the largest unit that is at least 1.</summary>
		static string Span(double seconds) {
			var units = new (string Name, double Size)[] { ("year", 31536000), ("month", 2592000), ("week", 604800), ("day", 86400), ("hour", 3600), ("minute", 60), ("second", 1) };
			var unit = units.FirstOrDefault(u => seconds >= u.Size);
			unit.Size = unit.Name == null ? 1 : unit.Size;
			var value = Math.Round(seconds / unit.Size, 1);
			return value.ToString("0.#", inv) + " " + (unit.Name ?? "second") + (value == 1 ? "" : "s");
		}

		Dictionary<string, object> Entry(Room r, Conn c) {
			var creator = (string)r.Info["siteId"] == c.User.SiteId;
			return new Dictionary<string, object> {
				["id"] = c.Id, ["name"] = c.Name, ["siteId"] = c.User.SiteId, ["level"] = c.User.Level, ["gender"] = c.Gender,
				["stream"] = (c.Mics > 0 ? 1 : 0) | (c.Cams > 0 ? 2 : 0), ["camPublic"] = c.User.PublicCam, ["creator"] = creator,
				["moderator"] = creator || c.User.Level == "admin", ["status"] = c.Idle ? "idle" : "available",
				["thumbnail"] = $"/pictures/{c.User.SiteId}.png", ["profile"] = "/profile/" + c.User.SiteId,
			};
		}

		/// <summary>The reply always holds every field; the first failing rule (missing, banned, password, full) answers; a ban answers joined "banned".</summary>
		Dictionary<string, object> Join(Conn c, Room r, string password, bool adminPass) {
			var reply = new Dictionary<string, object> { ["wrongPass"] = false, ["joined"] = false, ["youAreBanned"] = false, ["remainingTime"] = 0, ["suffix"] = r?.Suffix ?? "", ["silence"] = false, ["silence_duration"] = 0 };
			if (r == null)
				return reply;
			if (Left(r.Bans, c.User) > 0) {
				reply["youAreBanned"] = true;
				reply["joined"] = "banned";
				reply["remainingTime"] = Left(r.Bans, c.User);
			} else if ((string)r.Info["password"] != "" && Hash(password) != (string)r.Info["password"] && !(adminPass && c.User.Level == "admin"))
				reply["wrongPass"] = true;
			else if ((int)r.Info["maxusers"] > 0 && !r.Members.Contains(c) && r.Members.Count >= (int)r.Info["maxusers"])
				reply["joined"] = "full";
			else {
				if (!r.Members.Contains(c))
					r.Members.Add(c);
				UsersOf(r).Set(c.Id, Entry(r, c));
				Count(r);
				reply["joined"] = true;
				reply["silence"] = Left(r.Silences, c.User) > 0;
				reply["silence_duration"] = Left(r.Silences, c.User);
			}
			return reply;
		}

		void Count(Room r) {
			r.Info["users"] = r.Members.Count;
			RoomList.Set(r.Id, r.Info);
		}

		void Leave(Room r, Conn c) {
			if (r == null || !r.Members.Remove(c))
				return;
			UsersOf(r).Delete(c.Id);
			var viewers = ViewersOf(r);
			viewers.Delete(c.Id);
			foreach (var watched in viewers.Data.Where(p => ((List<string>)p.Value).Contains(c.Id)).ToList())
				viewers.Set(watched.Key, ((List<string>)watched.Value).Where(v => v != c.Id).ToList());
			Count(r);
		}

		/// <summary>Main tab ("") into the history; a user's tab to that user and back to the sender.</summary>
		object Distribute(Conn c, Room r, string tab, string message, JsonElement font, string locale) {
			if (r == null || !r.Members.Contains(c) || Left(r.Silences, c.User) > 0)
				return false;
			var time = Now.ToString("0.###", inv);
			if (tab == "") {
				HistoryOf(r).Set((++r.Messages).ToString(), new Dictionary<string, object> {
					["time"] = time, ["senderid"] = c.Id, ["senderusername"] = c.Name, ["textmessage"] = message, ["senderip"] = c.Ip, ["senderlevel"] = c.User.Level, ["font"] = font,
				});
				return true;
			}
			var target = ConnOf(tab);
			if (target == null)
				return false;
			foreach (var to in new[] { target, c }.Distinct())
				to.Call("RecivePrivateMessage", r.Id, target.Id, target.Name, c.Id, c.ClientId, c.Name, c.Ip, message, time, font, true, false, $"/pictures/{c.User.SiteId}.png", "/profile/" + c.User.SiteId, locale, c.User.Level);
			return true;
		}

		/// <summary>Synthetic frames every 100 ms: a video packet (Sorenson H.263 tag byte, key frame every 10th) if the user has
		/// a cam, an audio packet (Speex tag byte) if a mic; the payload bytes derive from the user and the frame number.</summary>
		async void Feed(Conn to, Conn cam, int streamId, CancellationToken stop) {
			var clock = Stopwatch.StartNew();
			for (var frame = 0; !stop.IsCancellationRequested && !cam.Gone && !to.Gone; frame++) {
				var ts = (int)clock.ElapsedMilliseconds;
				// The packets are made up from the cam user's id and the frame number, unlike an
				// RTMP media server, which forwards the frames the publishing client sends.
				byte[] Packet(int first, int size) => Enumerable.Range(0, size).Select(i => (byte)(i == 0 ? first : frame * 7 + i * int.Parse(cam.Id))).ToArray();
				if (cam.Cams > 0)
					to.Send(new { t = "media", s = streamId, k = 9, ts, b = Packet(frame % 10 == 0 ? 0x12 : 0x22, 32) });
				if (cam.Mics > 0)
					to.Send(new { t = "media", s = streamId, k = 8, ts, b = Packet(0xB6, 20) });
				try {
					await Task.Delay(100, stop);
				} catch (OperationCanceledException) {
				}
			}
		}

		void Drop(Conn c) {
			if (!conns.Remove(c))
				return;
			c.Gone = true;
			foreach (var r in rooms.Values)
				Leave(r, c);
			foreach (var so in sharedObjects.Values)
				so.Users.Remove(c);
			foreach (var play in c.Plays.Values)
				play.Cancel();
		}

		/// <summary>The operator commands, as the usage text lists them.</summary>
		public const string Commands = "kick USER | ban USER SECONDS | kickroom USER ROOMID | roomban USER ROOMID SECONDS | silence USER ROOMID SECONDS | users | rooms";

		/// <summary>An operator console line; returns the reply text.</summary>
		public string Command(string line) {
			var words = (line ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
			lock (gate) {
				var user = words.Length > 1 ? FindUser(words[1]) : null;
				var room = words.Length > 2 ? RoomOf(words[2]) : null;
				var targets = conns.Where(c => c.User == user).ToList();
				var seconds = words.Length > 2 && double.TryParse(words[^1], NumberStyles.Float, inv, out var s) && s > 0 ? s : 0;
				var verb = words.FirstOrDefault();
				if (verb == "users")
					return string.Join("\n", conns.Select(c => $"{c.Id} {c.User.Name} site={c.User.SiteId} {c.User.Level} {(c.Idle ? "idle" : "available")} keepalives={c.KeepAlives} rooms={string.Join(",", rooms.Values.Where(r => r.Members.Contains(c)).Select(r => r.Id))}").DefaultIfEmpty("no users"));
				if (verb == "rooms")
					return string.Join("\n", rooms.Values.Select(r => $"{r.Id} {Uri.UnescapeDataString((string)r.Info["name"])} users={r.Members.Count}/{r.Info["maxusers"]} owner={Uri.UnescapeDataString((string)r.Info["ownerName"])}{((string)r.Info["password"] != "" ? " password" : "")}").DefaultIfEmpty("no rooms"));
				if (user == null || verb is "kickroom" or "roomban" or "silence" && room == null || verb is "ban" or "roomban" or "silence" && seconds == 0)
					return "usage: " + Commands + (words.Length > 1 && user == null ? $"\nno user {words[1]}" : room == null && words.Length > 2 ? $"\nno room {words[2]}" : "");
				switch (verb) {
					case "kick":
					case "ban":
						if (verb == "ban")
							bans[user.SiteId] = (seconds, DateTime.UtcNow.AddSeconds(seconds));
						foreach (var c in targets) {
							if (verb == "ban")
								c.Call("SetDisconnectionReason", "banned", seconds);
							else
								c.Call("SetDisconnectionReason", "kicked");
							Drop(c);
							c.Close();
						}
						return $"{verb}{(verb == "ban" ? "ned" : "ed")} {user.Name} ({targets.Count} connections){(verb == "ban" ? $" for {Span(seconds)}" : "")}";
					case "kickroom":
					case "roomban":
						if (verb == "roomban")
							room.Bans[user.SiteId] = DateTime.UtcNow.AddSeconds(seconds);
						foreach (var c in targets.Where(room.Members.Contains).ToList()) {
							c.Call("KickedFromThisRoom", room.Id, c.Id, "Admin");
							Leave(room, c);
						}
						return $"{(verb == "roomban" ? "banned" : "kicked")} {user.Name} from room {room.Id}{(verb == "roomban" ? $" for {Span(seconds)}" : "")}";
					case "silence":
						room.Silences[user.SiteId] = DateTime.UtcNow.AddSeconds(seconds);
						return $"silenced {user.Name} in room {room.Id} for {Span(seconds)}";
				}
				return $"unknown command {verb}";
			}
		}
	}
}
