// Stand-in for the chat site: its web pages (login, chat page, avc_settings, token_request, emoticons, snapshot upload,
// pictures, profiles) on one loopback port and its chat/media server (ChatServer.cs) on another. State is in memory;
// the users come from users.txt.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace ChatSite {
	sealed class UserRecord {
		public string Email, Password, Name, Gender, SiteId, Level, Status, Categories;
		public bool PublicProfile, PublicCam;

		public static UserRecord Parse(string line) {
			var f = line.Split('|').Select(x => x.Trim()).ToArray();
			return new UserRecord { Email = f[0], Password = f[1], Name = f[2], Gender = f[3], SiteId = f[4], Level = f[5], PublicProfile = f[6] == "public", PublicCam = f[7] == "public", Status = f.ElementAtOrDefault(8) ?? "", Categories = f.ElementAtOrDefault(9) ?? "" };
		}
	}

	public sealed partial class Site : IDisposable {
		static readonly string[][] emoticons = {
			new[] { "Smileys", ":)|smile|🙂", ":(|sad|🙁", ":D|grin|😀", ";)|wink|😉" },
			new[] { "Love", "<3|heart|❤", ":*|kiss|😘" },
		};

		readonly object gate = new object();
		readonly List<UserRecord> users;
		readonly TimeSpan idleTime;
		readonly string roomPrivacy;
		readonly int autoPlayStreams;
		readonly TcpListener http, chat;
		readonly CancellationTokenSource stop = new CancellationTokenSource();
		readonly Dictionary<string, UserRecord> sessions = new Dictionary<string, UserRecord>(), tokens = new Dictionary<string, UserRecord>();
		readonly Dictionary<string, byte[]> snapshots = new Dictionary<string, byte[]>();
		readonly List<string> reports = new List<string>();

		/// <summary>Port 0 takes a free port; usersFile null reads users.txt beside this assembly. roomPrivacy is any, public
		/// or private; autoPlayStreams is the most cams a client plays by itself, 0 for none.</summary>
		public Site(int httpPort = 0, int chatPort = 0, string usersFile = null, TimeSpan? idleTime = null, string roomPrivacy = "any", int autoPlayStreams = 0) {
			usersFile ??= Path.Combine(Path.GetDirectoryName(typeof(Site).Assembly.Location), "users.txt");
			users = File.ReadAllLines(usersFile).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(UserRecord.Parse).ToList();
			this.idleTime = idleTime ?? TimeSpan.FromMinutes(10);
			this.roomPrivacy = roomPrivacy;
			this.autoPlayStreams = autoPlayStreams;
			http = new TcpListener(IPAddress.Loopback, httpPort);
			chat = new TcpListener(IPAddress.Loopback, chatPort);
			CreateStartRooms();
		}

		public Uri BaseUri => new Uri($"http://127.0.0.1:{((IPEndPoint)http.LocalEndpoint).Port}/");
		public int ChatPort => ((IPEndPoint)chat.LocalEndpoint).Port;

		public IReadOnlyList<string> Reports {
			get {
				lock (gate)
					return reports.ToList();
			}
		}

		public void Start() {
			http.Start();
			chat.Start();
			Accept(http, ServeHttp);
			Accept(chat, ServeChat);
		}

		public void Dispose() {
			stop.Cancel();
			http.Stop();
			chat.Stop();
			lock (gate)
				foreach (var c in conns.ToList()) {
					Drop(c);
					c.Close();
				}
		}

		async void Accept(TcpListener listener, Func<TcpClient, Task> serve) {
			try {
				while (true) {
					var client = await listener.AcceptTcpClientAsync(stop.Token);
					_ = Task.Run(() => serve(client));
				}
			} catch (Exception) {
				// stopped
			}
		}

		UserRecord FindUser(string nameOrSiteId) => users.FirstOrDefault(u => u.SiteId == nameOrSiteId || u.Name.Equals(nameOrSiteId, StringComparison.OrdinalIgnoreCase));

		/// <summary>One request per connection (Connection: close); the body is read by Content-Length.</summary>
		async Task ServeHttp(TcpClient tcp) {
			using (tcp)
				try {
					var stream = tcp.GetStream();
					var head = new List<byte>();
					while (head.Count < 4 || head[^1] != '\n' || head[^3] != '\n') {
						var b = stream.ReadByte();
						if (b < 0)
							return;
						head.Add((byte)b);
					}
					var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
					var request = lines[0].Split(' ');
					var headers = new Dictionary<string, string>();
					foreach (var header in lines.Skip(1).Where(l => l.Contains(':')))
						headers[header.Substring(0, header.IndexOf(':')).Trim().ToLowerInvariant()] = header.Substring(header.IndexOf(':') + 1).Trim();
					var body = new byte[headers.TryGetValue("content-length", out var length) ? int.Parse(length) : 0];
					for (int read = 0, n; read < body.Length; read += n)
						if ((n = await stream.ReadAsync(body, read, body.Length - read)) == 0)
							return;
					var target = new Uri(BaseUri, request[1]);
					var cookie = Regex.Match(headers.GetValueOrDefault("cookie") ?? "", @"(?:^|;\s*)session=([^;]+)").Groups[1].Value;
					var (status, type, content, setCookie) = Route(request[0], target.AbsolutePath, HttpUtility.ParseQueryString(target.Query), cookie, body);
					var reason = status == 200 ? "OK" : status == 401 ? "Unauthorized" : "Not Found";
					var reply = $"HTTP/1.1 {status} {reason}\r\nContent-Type: {type}\r\nContent-Length: {content.Length}\r\nConnection: close\r\n{setCookie}\r\n";
					await stream.WriteAsync(Encoding.ASCII.GetBytes(reply).Concat(content).ToArray());
				} catch (Exception ex) {
					Console.WriteLine("http: " + ex.Message);
				}
		}

		(int, string, byte[], string) Route(string method, string path, NameValueCollection query, string session, byte[] body) {
			var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
			UserRecord me;
			Match m;
			lock (gate)
				me = sessions.GetValueOrDefault(session);
			if (path == "/login" && method == "POST") {
				var user = users.FirstOrDefault(u => u.Email.Equals(form["email"], StringComparison.OrdinalIgnoreCase) && u.Password == form["password"]);
				if (user == null)
					return Text(401, "Wrong email or password");
				session = RandomHex();
				lock (gate)
					sessions[session] = user;
				return (200, "text/plain", Encoding.UTF8.GetBytes("OK"), $"Set-Cookie: session={session}; Path=/\r\n");
			}
			if ((m = Regex.Match(path, "^/pictures/([^/]+)\\.png$")).Success) {
				var user = FindUser(m.Groups[1].Value);
				if (user == null || user.SiteId != m.Groups[1].Value)
					return Text(404, "No such user");
				var hash = MD5.HashData(Encoding.UTF8.GetBytes(user.SiteId));
				return (200, "image/png", Png(hash[0], hash[1], hash[2]), "");
			}
			if (Regex.IsMatch(path, "^/(flags|chat/emoticons)/[^/]+\\.png$"))
				return (200, "image/png", Png(255, 255, 255), "");
			if ((m = Regex.Match(path, "^/profile/([^/]+)$")).Success)
				return Profile(FindUser(m.Groups[1].Value) is var u && u?.SiteId == m.Groups[1].Value ? u : null);
			if (path == "/chat/emoticons/emoticons.xml")
				return (200, "text/xml", Encoding.UTF8.GetBytes(new XElement("emoticons", emoticons.Select(c => new XElement("category", new XAttribute("name", c[0]), new XAttribute("icon", "emoticons/" + c[1].Split('|')[1] + ".png"),
					c.Skip(1).Select(e => e.Split('|')).Select(e => new XElement("emoticon", new XAttribute("text", e[0]), new XAttribute("url", "emoticons/" + e[1] + ".png"), new XAttribute("utf8", e[2]), new XAttribute("w", 20), new XAttribute("h", 20)))))).ToString()), "");
			if (!path.StartsWith("/chat/"))
				return Text(404, "Not found");
			if (me == null)
				return Text(401, "Not logged in");
			switch (path) {
				case "/chat/index.php":
					return (200, "text/html", Encoding.UTF8.GetBytes($"<html><head><title>Chat</title></head><body><embed src=\"{(me.Level == "admin" ? "admin" : "user")}.swf\" width=\"100%\" height=\"100%\"></body></html>"), "");
				case "/chat/avc_settings.php":
					return Text(200, string.Join("&", new (string, object)[] {
						("username", me.Name == "" ? me.Email.Split('@')[0] : me.Name), ("gender", me.Gender), ("siteId", me.SiteId), ("profileUrl", "/profile/" + me.SiteId),
						("thumbnailUrl", $"/pictures/{me.SiteId}.png"), ("profileCountryFlag", "/flags/ro.png"), ("connectionString", $"rtmp://127.0.0.1:{ChatPort}/chat"),
						("changeUser", me.Name == "" ? 1 : 0), ("changeGender", me.Gender == "" ? 1 : 0), ("clientId", "client" + me.SiteId), ("encrypted", 0),
						("timeBetweenBuzzes", 1), ("kickAfterIdleTime", idleTime.TotalSeconds), ("newRoomPrivacy", roomPrivacy), ("adminCanViewPrivateStreams", 1),
						("adminCanJoinPrivateRooms", 1), ("textChatCharLimit", 300), ("autoPlayStreams", autoPlayStreams > 0 ? 1 : 0), ("maxStreams", autoPlayStreams),
					}.Select(p => p.Item1 + "=" + WebUtility.UrlEncode(Convert.ToString(p.Item2, CultureInfo.InvariantCulture)))));
				case "/chat/token_request.php":
					var token = RandomHex();
					lock (gate)
						tokens[token] = me;
					return Text(200, "token=" + token);
				case "/chat/report_snapshot_upload.php":
					lock (gate)
						snapshots["report_snaps/" + query["siteId"] + "_" + query["type"]] = body;
					return Text(200, "OK");
			}
			return Text(404, "Not found");
		}

		static (int, string, byte[], string) Text(int status, string text) => (status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text), "");

		static string RandomHex() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

		static (int, string, byte[], string) Profile(UserRecord user) {
			if (user == null)
				return Text(404, "No such profile");
			Func<string, string> encode = WebUtility.HtmlEncode;
			var html = new StringBuilder($"<html><body><h1 class=\"name\">{encode(user.Name)}</h1>");
			if (!user.PublicProfile)
				html.Append("<div class=\"locked\">This profile is private.</div>");
			else {
				html.Append($"<p class=\"status\">{encode(user.Status)}</p>");
				foreach (var category in user.Categories.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split(':', 2))) {
					html.Append($"<div class=\"category\"><h2>{encode(category[0].Trim())}</h2>");
					foreach (var info in category[1].Split(',').Select(i => i.Split('=', 2)))
						html.Append($"<div class=\"info\"><span class=\"label\">{encode(info[0].Trim())}</span><span class=\"value\">{encode(info[1].Trim())}</span></div>");
					html.Append("</div>");
				}
			}
			return (200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html.Append("</body></html>").ToString()), "");
		}

		/// <summary>A 1x1 RGB PNG of that colour.</summary>
		static byte[] Png(byte r, byte g, byte b) {
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			void Chunk(string type, byte[] data) {
				var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
				var crc = ~typed.Aggregate(0xFFFFFFFFu, (c, x) => Enumerable.Range(0, 8).Aggregate(c ^ x, (k, _) => (k & 1) != 0 ? 0xEDB88320 ^ (k >> 1) : k >> 1));
				png.Write(BitConverter.GetBytes(data.Length).Reverse().ToArray());
				png.Write(typed);
				png.Write(BitConverter.GetBytes(crc).Reverse().ToArray());
			}
			Chunk("IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 });
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
				z.Write(new byte[] { 0, r, g, b });
			Chunk("IDAT", pixels.ToArray());
			Chunk("IEND", new byte[0]);
			return png.ToArray();
		}
	}
}
