// Stand-in for the chat site's server program: starts the site (web pages and chat server) on this machine and reads
// operator commands from the console (kick, ban, kickroom, roomban, silence, users, rooms).
using System;
using System.Threading;

namespace ChatSite {
	static class Program {
		static void Main(string[] args) {
			string Option(string name, string fallback) {
				var i = Array.IndexOf(args, name);
				return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
			}
			using var site = new Site(int.Parse(Option("--http-port", "8080")), int.Parse(Option("--chat-port", "1935")), Option("--users", null), TimeSpan.FromSeconds(int.Parse(Option("--idle-seconds", "600"))),
				Option("--room-privacy", "any"), int.Parse(Option("--auto-play-streams", "0")));
			site.Start();
			Console.WriteLine($"Web pages:   {site.BaseUri}");
			Console.WriteLine($"Chat server: rtmp://127.0.0.1:{site.ChatPort}/chat");
			Console.WriteLine("Operator commands: " + Site.Commands);
			string line;
			while ((line = Console.ReadLine()) != null)
				if (line.Trim() != "")
					Console.WriteLine(site.Command(line));
			// Without a console (input closed) the site keeps serving until the process is stopped.
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
