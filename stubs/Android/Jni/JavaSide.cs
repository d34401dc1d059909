// Stands in for the Java side of org.videolan.libvlc.util (and the android.* / java.* classes it uses): C# classes with
// the Java names, reached by the stand-in JVM's "name.signature" dispatch (Runtime.cs); they work on this machine.
// Java exceptions are C# exceptions whose message starts with the Java exception class.
// Choices the binding leaves open (gaps-libvlc Appendix B):
//  1. encodeVLCString percent-encodes every UTF-8 byte but the RFC 3986 unreserved and reserved characters; a valid %XX is
//     kept. encodeVLCUri = encodeVLCString(uri.toString()). UriFromMrl: a bare "/path" gives "file://" + the encoded path,
//     anything else the encoded MRL.
//  2. Extensions: lower case with the leading dot (".mkv"); Java's HashSet.toString() format "[a, b]".
//  3. Device (android.os.Build): ABIs from this machine's architecture, MANUFACTURER/BOARD from /sys DMI, SDK_INT 29.
//     Decoder: ALL from SDK 18, MEDIACODEC from 16, OMX from 9, else NONE. Audio: AUDIOTRACK below SDK 9, else ALL.
//  4. Enum order: UNKNOWN, NONE, OMX, MEDIACODEC, ALL and OPENSLES, AUDIOTRACK, ALL.
//  5. hasCompatibleCPU: true when the ABI this libvlc is built for (the process architecture) is among the device's ABIs and
//     the CPU has its features (x86 for x86*, ARMv7 + FPU for armeabi-v7a, 64 bits for 64-bit ABIs); otherwise false and
//     getErrorMsg() says why. getErrorMsg() is null until a check fails.
//  6. MachineSpecs from /proc/cpuinfo; frequency in MHz (cpufreq maximum, else "cpu MHz", else -1).
//  7. getABIList: CPU_ABI and CPU_ABI2 (the first two ABIs, "" when there is one); getABIList21: all of SUPPORTED_ABIS.
//  8. setIgnoreFileTypes: extensions separated by commas, spaces or semicolons, the dot optional, any case.
//  9. browse is synchronous and lists one folder level, files and folders (as VLC does); dot-files only with
//     Flag.SHOW_HIDDEN_FILES; a non-file MRL or a missing folder finds none. After release() calls throw IllegalStateException.
// 10. Dumper: progress 0..100 after each 64 KiB, on the calling thread; cancel() (e.g. from a callback) stops it, deletes the
//     partial file and reports onFinish(false); a null uri throws IllegalArgumentException; an unreadable source: onFinish(false).
// 11. discoverNetworkShares knows "smb", "upnp" and "dsm" (others: IllegalArgumentException); with no network here it finds none.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Java.Interop;

namespace JavaSide.android.os
{
	/// <summary>The stand-in device's facts; tests may change them.</summary>
	public static class Build
	{
		public static string[] SUPPORTED_ABIS = Abis(RuntimeInformation.OSArchitecture);
		public static string MANUFACTURER = Read("/sys/devices/virtual/dmi/id/sys_vendor");
		public static string BOARD = Read("/sys/devices/virtual/dmi/id/board_name");
		public static int SDK_INT = 29;

		internal static string[] Abis(Architecture arch) => arch switch {
			Architecture.X64 => new[] { "x86_64", "x86" },
			Architecture.X86 => new[] { "x86" },
			Architecture.Arm64 => new[] { "arm64-v8a", "armeabi-v7a", "armeabi" },
			Architecture.Arm => new[] { "armeabi-v7a", "armeabi" },
			_ => new[] { arch.ToString().ToLowerInvariant() },
		};

		internal static string Read(string path) => File.Exists(path) ? File.ReadAllText(path).Trim() : "unknown";
	}
}

namespace JavaSide.android.net
{
	public sealed class Uri
	{
		readonly string text;
		Uri(string text) => this.text = text;

		public static Uri parse(string uriString) => new Uri(uriString ?? throw new NullReferenceException("java.lang.NullPointerException: uriString"));

		public string getScheme()
		{
			int colon = text.IndexOf(':'), other = text.IndexOfAny(new[] { '/', '?', '#' });
			return colon > 0 && (other < 0 || other > colon) ? text.Substring(0, colon) : null;
		}

		public string getPath()
		{
			string rest = getScheme() is string scheme ? text.Substring(scheme.Length + 1) : text;
			if (rest.StartsWith("//"))
				rest = rest.IndexOf('/', 2) is int slash && slash >= 0 ? rest.Substring(slash) : "";
			int end = rest.IndexOfAny(new[] { '?', '#' });
			return System.Uri.UnescapeDataString(end < 0 ? rest : rest.Substring(0, end));
		}

		public override string ToString() => text;
	}
}

namespace JavaSide.java.lang
{
	public abstract class Enum
	{
		readonly string name;
		protected Enum(string name) => this.name = name;
		public override string ToString() => name;

		protected static T ValueOf<T>(T[] values, string name) where T : Enum => values.FirstOrDefault(v => v.name == name)
			?? throw new ArgumentException($"java.lang.IllegalArgumentException: No enum constant {typeof(T).FullName.Substring(9).Replace('+', '.')}.{name}");
	}
}

namespace JavaSide.java.util
{
	public class HashSet : System.Collections.Generic.HashSet<object>
	{
		public HashSet(params object[] items) : base(items) { }
		public int size() => Count;
		public override string ToString() => "[" + string.Join(", ", this) + "]";
	}
}

namespace JavaSide.org.videolan.libvlc.util
{
	public class VLCUtil
	{
		static string errorMsg;
		public static string getErrorMsg() => errorMsg;

		public class MachineSpecs
		{
			public float bogoMIPS, frequency;
			public bool hasArmV6, hasArmV7, hasFpu, hasMips, hasNeon, hasX86, is64bits;
			public int processors;
		}

		public static string encodeVLCString(string mrl)
		{
			if (mrl == null)
				return null;
			var bytes = Encoding.UTF8.GetBytes(mrl);
			var sb = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++) {
				char c = (char)bytes[i];
				bool keep = c < 128 && (char.IsAsciiLetterOrDigit(c) || "-._~:/?#[]@!$&'()*+,;=".IndexOf(c) >= 0)
					|| c == '%' && i + 2 < bytes.Length && System.Uri.IsHexDigit((char)bytes[i + 1]) && System.Uri.IsHexDigit((char)bytes[i + 2]);
				sb.Append(keep ? c.ToString() : "%" + bytes[i].ToString("X2"));
			}
			return sb.ToString();
		}

		public static string encodeVLCUri(android.net.Uri uri) => encodeVLCString(uri.ToString());

		public static android.net.Uri UriFromMrl(string mrl) => android.net.Uri.parse((mrl.StartsWith("/") ? "file://" : "") + encodeVLCString(mrl));

		public static string[] getABIList() => new[] { android.os.Build.SUPPORTED_ABIS[0], android.os.Build.SUPPORTED_ABIS.Skip(1).FirstOrDefault() ?? "" };
		public static string[] getABIList21() => (string[])android.os.Build.SUPPORTED_ABIS.Clone();

		public static MachineSpecs getMachineSpecs()
		{
			var lines = File.Exists("/proc/cpuinfo") ? File.ReadAllLines("/proc/cpuinfo") : new string[0];
			string Value(string key) => lines.Where(l => l.Split(':')[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
				.Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
			var flags = (Value("flags") ?? Value("Features") ?? "").Split(' ');
			int.TryParse(new string((Value("CPU architecture") ?? "").TakeWhile(char.IsDigit).ToArray()), out int arm);
			float.TryParse(android.os.Build.Read("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq"), NumberStyles.Float, CultureInfo.InvariantCulture, out float khz);
			float.TryParse(Value("cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out float mhz);
			float.TryParse(Value("bogomips"), NumberStyles.Float, CultureInfo.InvariantCulture, out float mips);
			return new MachineSpecs {
				processors = Math.Max(lines.Count(l => l.StartsWith("processor")), 1),
				bogoMIPS = mips > 0 ? mips : -1,
				frequency = khz > 0 ? khz / 1000 : mhz > 0 ? mhz : -1,
				hasNeon = flags.Contains("neon") || flags.Contains("asimd"),
				hasFpu = flags.Contains("fpu") || flags.Contains("vfp") || flags.Contains("fp"),
				hasArmV6 = arm >= 6,
				hasArmV7 = arm >= 7,
				hasX86 = Value("vendor_id") != null,
				hasMips = (Value("cpu model") ?? "").Contains("MIPS"),
				is64bits = flags.Contains("lm") || arm >= 8,
			};
		}

		public static bool hasCompatibleCPU(object context)
		{
			var specs = getMachineSpecs();
			string abi = android.os.Build.Abis(RuntimeInformation.ProcessArchitecture)[0];
			errorMsg = !android.os.Build.SUPPORTED_ABIS.Contains(abi) ? $"libvlc is built for {abi}; this device supports {string.Join(", ", android.os.Build.SUPPORTED_ABIS)}"
				: abi.StartsWith("x86") && !specs.hasX86 ? "libvlc for x86 needs an x86 CPU"
				: abi == "armeabi-v7a" && !(specs.hasArmV7 && specs.hasFpu) ? "libvlc for ARMv7 needs an ARMv7 CPU with an FPU"
				: abi.Contains("64") && !specs.is64bits ? "libvlc for 64 bits needs a 64-bit CPU" : null;
			return errorMsg == null;
		}
	}

	/// <summary>Java's VLCVideoLayout extends FrameLayout; here it keeps what it was built from.</summary>
	public class VLCVideoLayout
	{
		public readonly object context, attrs;
		public readonly int defStyleAttr, defStyleRes;

		public VLCVideoLayout(object context) : this(context, null, 0, 0) { }
		public VLCVideoLayout(object context, object attrs) : this(context, attrs, 0, 0) { }
		public VLCVideoLayout(object context, object attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }

		public VLCVideoLayout(object context, object attrs, int defStyleAttr, int defStyleRes)
		{
			this.context = context ?? throw new NullReferenceException("java.lang.NullPointerException: context");
			(this.attrs, this.defStyleAttr, this.defStyleRes) = (attrs, defStyleAttr, defStyleRes);
		}
	}

	public class Extensions
	{
		public static readonly java.util.HashSet VIDEO = new java.util.HashSet(".3gp", ".avi", ".flv", ".m2ts", ".m4v", ".mkv", ".mov", ".mp4", ".mpeg", ".mpg", ".mts", ".ogv", ".ts", ".vob", ".webm", ".wmv");
		public static readonly java.util.HashSet AUDIO = new java.util.HashSet(".aac", ".aiff", ".amr", ".ape", ".flac", ".m4a", ".mka", ".mp3", ".oga", ".ogg", ".opus", ".wav", ".wma");
		public static readonly java.util.HashSet SUBTITLES = new java.util.HashSet(".ass", ".idx", ".smi", ".srt", ".ssa", ".sub", ".vtt");
		public static readonly java.util.HashSet PLAYLIST = new java.util.HashSet(".asx", ".cue", ".m3u", ".m3u8", ".pls", ".xspf");
	}

	public class HWDecoderUtil
	{
		public sealed class Decoder : java.lang.Enum
		{
			Decoder(string name) : base(name) { }
			public static readonly Decoder UNKNOWN = new Decoder("UNKNOWN"), NONE = new Decoder("NONE"), OMX = new Decoder("OMX"), MEDIACODEC = new Decoder("MEDIACODEC"), ALL = new Decoder("ALL");
			public static Decoder[] values() => new[] { UNKNOWN, NONE, OMX, MEDIACODEC, ALL };
			public static Decoder valueOf(string name) => ValueOf(values(), name);
		}

		public sealed class AudioOutput : java.lang.Enum
		{
			AudioOutput(string name) : base(name) { }
			public static readonly AudioOutput OPENSLES = new AudioOutput("OPENSLES"), AUDIOTRACK = new AudioOutput("AUDIOTRACK"), ALL = new AudioOutput("ALL");
			public static AudioOutput[] values() => new[] { OPENSLES, AUDIOTRACK, ALL };
			public static AudioOutput valueOf(string name) => ValueOf(values(), name);
		}

		public static Decoder getDecoderFromDevice() => android.os.Build.SDK_INT >= 18 ? Decoder.ALL
			: android.os.Build.SDK_INT >= 16 ? Decoder.MEDIACODEC : android.os.Build.SDK_INT >= 9 ? Decoder.OMX : Decoder.NONE;

		public static AudioOutput getAudioOutputFromDevice() => android.os.Build.SDK_INT < 9 ? AudioOutput.AUDIOTRACK : AudioOutput.ALL;
	}

	public class MediaBrowser
	{
		public class Flag
		{
			public const int INTERACT = 1, NO_SLAVES_AUTODETECT = 2, SHOW_HIDDEN_FILES = 4;
		}

		static readonly string[] services = { "smb", "upnp", "dsm" };
		string[] ignored = new string[0];
		int count;
		bool released;

		int Alive(int value) => released ? throw new InvalidOperationException("java.lang.IllegalStateException: MediaBrowser released") : value;

		public int getMediaCount() => Alive(count);

		public void browse(android.net.Uri uri, int flags) => browse(uri.ToString(), flags);

		public void browse(string mrl, int flags)
		{
			Alive(0);
			string dir = mrl.StartsWith("file://") ? android.net.Uri.parse(mrl).getPath() : mrl.Contains("://") ? null : mrl;
			count = dir != null && Directory.Exists(dir) ? new DirectoryInfo(dir).EnumerateFileSystemInfos().Count(e => ((flags & Flag.SHOW_HIDDEN_FILES) != 0 || !e.Name.StartsWith("."))
				&& !(e is FileInfo && ignored.Contains(e.Extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase))) : 0;
		}

		public void setIgnoreFileTypes(string list)
			=> ignored = (list ?? "").Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.TrimStart('.')).ToArray();

		public void discoverNetworkShares() => count = Alive(0);

		public void discoverNetworkShares(string serviceName)
			=> count = Alive(services.Contains(serviceName) ? 0 : throw new ArgumentException("java.lang.IllegalArgumentException: unknown service " + serviceName));

		public void release() => released = true;
	}

	public class Dumper
	{
		public interface Listener
		{
			void onFinish(bool success);
			void onProgress(float progress);
		}

		readonly android.net.Uri uri;
		readonly string filepath;
		readonly object listener;
		volatile bool cancelled;

		/// <summary>The listener is any Java object implementing Listener (object here, so that a managed one, an Acw, fits).</summary>
		public Dumper(android.net.Uri uri, string filepath, object listener)
		{
			this.uri = uri ?? throw new ArgumentException("java.lang.IllegalArgumentException: uri is null");
			(this.filepath, this.listener) = (filepath, listener);
		}

		public void cancel() => cancelled = true;

		public void start()
		{
			cancelled = false;
			bool ok = false, created = false;
			try {
				using var input = File.OpenRead(uri.getScheme() == "file" ? uri.getPath() : throw new IOException("not a local file"));
				using (var output = File.Create(filepath)) {
					created = true;
					var buffer = new byte[65536];
					int n;
					while (!cancelled && (n = input.Read(buffer, 0, buffer.Length)) > 0) {
						output.Write(buffer, 0, n);
						Tell("onProgress", "(F)V", 100f * output.Length / input.Length);
					}
				}
				ok = !cancelled;
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
			}
			if (!ok && created)
				File.Delete(filepath);
			Tell("onFinish", "(Z)V", ok);
		}

		void Tell(string name, string sig, object arg)
		{
			if (listener != null)
				Jvm.Call(listener, name, sig, arg);
		}
	}
}
