// Stands in for the phone's screen and touch: prints the screen as text after each change and reads
// lines: a number taps, a number and text types, "back" presses back, a dialog takes a number or text.
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading;

namespace Device
{
	static class Program
	{
		static int Main(string[] args)
		{
			Uri site = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
				switch (args[i]) {
				case "--site": site = new Uri(args[i + 1]); break;
				case "--cameras": Android.Hardware.Camera2.CameraManager.Installed = int.Parse(args[i + 1]); break;
				case "--microphones": Android.Media.AudioManager.Microphones = int.Parse(args[i + 1]); break;
				default: Console.Error.WriteLine("usage: Device [--site URL] [--cameras N] [--microphones N]"); return 2;
				}
			Console.WriteLine("A number taps, a number and text types, 'back' presses back, a dialog takes a number or text; 'quit' ends.");
			var input = new BlockingCollection<string>();
			new Thread(() => { for (string l; (l = Console.ReadLine()) != null;) input.Add(l); input.CompleteAdding(); }) { IsBackground = true }.Start();
			using var phone = new Phone(site);
			phone.Start();
			string last = null, lastShape = null;
			var printed = DateTime.MinValue;
			while (true) {
				// A change of counts alone (cam frames) prints at most every two seconds.
				var screen = phone.Screen();
				var shape = Regex.Replace(screen, @"\d+", "#");
				if (screen != last && (shape != lastShape || DateTime.UtcNow - printed > TimeSpan.FromSeconds(2))) {
					Console.WriteLine(screen + "\n");
					last = screen;
					lastShape = shape;
					printed = DateTime.UtcNow;
				}
				if (screen.StartsWith("(the app is closed)") || screen.StartsWith("The app stopped"))
					return screen.StartsWith("The app stopped") ? 1 : 0;
				if (!input.TryTake(out var line, 200)) {
					if (input.IsCompleted) return 0;
					continue;
				}
				line = line.Trim();
				try {
					Match m;
					if (line == "quit")
						return 0;
					else if (line == "back")
						phone.Back();
					else if (phone.DialogShown)
						phone.Answer(line);
					else if ((m = Regex.Match(line, @"^(\d+)(?:\s+(.*))?$")).Success)
						if (m.Groups[2].Success) phone.Type(int.Parse(m.Groups[1].Value), m.Groups[2].Value);
						else phone.Tap(int.Parse(m.Groups[1].Value));
					else if (line.Length > 0)
						Console.WriteLine("? " + line);
				} catch (Exception e) when (!(e is InvalidOperationException { InnerException: not null })) {
					Console.WriteLine("! " + e.Message);
				}
			}
		}
	}
}
