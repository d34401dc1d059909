// Stands in for the Java side of org.videolan.libvlc.util (and the android/java classes it uses): C# classes with the Java
// names, reached by the JVM's "name.signature" dispatch (Runtime.cs), working on this machine. A Java exception is a C#
// exception whose message starts with the Java class name. Choices the binding leaves open:
//  1. encodeVLCString percent-encodes each UTF-8 byte but RFC 3986 unreserved and reserved characters, keeping a valid %XX.
//     encodeVLCUri = encodeVLCString(uri.toString()). UriFromMrl: "/path" gives "file://" + the encoded path, else the encoded MRL.
//  2. Extensions: lower case, with the leading dot (".mkv"); toString() as Java's "[a, b]".
//  3. Device (android.os.Build): ABIs from this machine's architecture, SDK_INT 29.
//     Decoder: ALL from SDK 18, MEDIACODEC from 16, OMX from 9, else NONE. Audio output: AUDIOTRACK below SDK 9, else ALL.
//  4. Enum order: UNKNOWN, NONE, OMX, MEDIACODEC, ALL and OPENSLES, AUDIOTRACK, ALL.
//  5. hasCompatibleCPU: the ABI libvlc is built for (the process architecture) is among the device's ABIs and the CPU has its
//     features (x86 for x86*, ARMv7 + FPU for armeabi-v7a, 64 bits for *64*); else false and getErrorMsg() says why (null till then).
//  6. MachineSpecs from /proc/cpuinfo; frequency in MHz (cpufreq maximum, else "cpu MHz", else -1).
//  7. getABIList: CPU_ABI and CPU_ABI2 (the first two ABIs, "" if one); getABIList21: all SUPPORTED_ABIS.
//  8. setIgnoreFileTypes: extensions separated by commas, spaces or semicolons, dot optional, any case.
//  9. browse: synchronous, one folder level, files and folders; dot-files only with SHOW_HIDDEN_FILES; a non-file MRL or a
//     missing folder finds none. After release() calls throw IllegalStateException.
// 10. Dumper: progress 0..100 after each 64 KiB, on the calling thread; cancel() (e.g. from a callback) stops it, deletes the
//     partial file, then onFinish(false); a null uri throws IllegalArgumentException; an unreadable source gives onFinish(false).
// 11. discoverNetworkShares knows "smb", "upnp", "dsm" (others: IllegalArgumentException); no network here: it finds none.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Java.Interop;
using Build = JavaSide.android.os.Build;

namespace JavaSide.android.os
{
	// The stand-in device's facts; tests may change them.
	public static class Build
	{
		public static string[] SUPPORTED_ABIS = Abis(RuntimeInformation.OSArchitecture);
		public static int SDK_INT = 29;

		internal static string[] Abis(Architecture arch) => arch switch {
			Architecture.X64 => ["x86_64", "x86"],
			Architecture.X86 => ["x86"],
			Architecture.Arm64 => ["arm64-v8a", "armeabi-v7a", "armeabi"],
			Architecture.Arm => ["armeabi-v7a", "armeabi"],
			_ => [arch.ToString().ToLowerInvariant()],
		};
	}
}

namespace JavaSide.android.net
{
	public sealed class Uri(string text)
	{
		Match Parts => Regex.Match(text, "^(([^:/?#]+):)?(//[^/?#]*)?([^?#]*)");
		public static Uri parse(string uriString) => new Uri(uriString ?? throw new NullReferenceException("java.lang.NullPointerException"));
		public string getScheme() => Parts.Groups[2].Success ? Parts.Groups[2].Value : null;
		public string getPath() => System.Uri.UnescapeDataString(Parts.Groups[4].Value);
		public override string ToString() => text;
	}
}

namespace JavaSide.java.lang
{
	public abstract class Enum(string name)
	{
		public override string ToString() => name;

		protected static T ValueOf<T>(T[] values, string name) where T : Enum => values.FirstOrDefault(v => v.ToString() == name)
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

		public static string encodeVLCString(string mrl) => mrl == null ? null : Regex.Replace(mrl, @"%(?![0-9A-Fa-f]{2})|[^A-Za-z0-9_.~:/?#\[\]@!$&'()*+,;=%-]+",
			m => string.Concat(Encoding.UTF8.GetBytes(m.Value).Select(b => $"%{b:X2}")));

		public static string encodeVLCUri(android.net.Uri uri) => encodeVLCString(uri.ToString());

		public static android.net.Uri UriFromMrl(string mrl) => android.net.Uri.parse((mrl.StartsWith("/") ? "file://" : "") + encodeVLCString(mrl));

		public static string[] getABIList() => [Build.SUPPORTED_ABIS[0], Build.SUPPORTED_ABIS.ElementAtOrDefault(1) ?? ""];
		public static string[] getABIList21() => (string[])Build.SUPPORTED_ABIS.Clone();

		const string MaxFreqFile = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";

		public static MachineSpecs getMachineSpecs()
		{
			var lines = File.Exists("/proc/cpuinfo") ? File.ReadAllLines("/proc/cpuinfo") : [];
			string Value(string key) => lines.Where(l => l.Split(':')[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
				.Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
			var flags = (Value("flags") ?? Value("Features") ?? "").Split(' ');
			float Num(string v) => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && x > 0 ? x : -1;
			float armVersion = Num(new string((Value("CPU architecture") ?? "").TakeWhile(char.IsDigit).ToArray()));
			float khz = Num(File.Exists(MaxFreqFile) ? File.ReadAllText(MaxFreqFile) : "");
			return new MachineSpecs {
				processors = Math.Max(lines.Count(l => l.StartsWith("processor")), 1),
				bogoMIPS = Num(Value("bogomips")),
				frequency = khz > 0 ? khz / 1000 : Num(Value("cpu MHz")),
				hasNeon = flags.Contains("neon") || flags.Contains("asimd"),
				hasFpu = flags.Contains("fpu") || flags.Contains("vfp") || flags.Contains("fp"),
				hasArmV6 = armVersion >= 6,
				hasArmV7 = armVersion >= 7,
				hasX86 = Value("vendor_id") != null,
				hasMips = (Value("cpu model") ?? "").Contains("MIPS"),
				is64bits = flags.Contains("lm") || armVersion >= 8,
			};
		}

		public static bool hasCompatibleCPU(object context)
		{
			var specs = getMachineSpecs();
			string abi = Build.Abis(RuntimeInformation.ProcessArchitecture)[0];
			errorMsg = !Build.SUPPORTED_ABIS.Contains(abi) ? $"libvlc is built for {abi}; this device supports {string.Join(", ", Build.SUPPORTED_ABIS)}"
				: abi.StartsWith("x86") && !specs.hasX86 ? "libvlc for x86 needs an x86 CPU"
				: abi == "armeabi-v7a" && !(specs.hasArmV7 && specs.hasFpu) ? "libvlc for ARMv7 needs an ARMv7 CPU with an FPU"
				: abi.Contains("64") && !specs.is64bits ? "libvlc for 64 bits needs a 64-bit CPU" : null;
			return errorMsg == null;
		}
	}

	// Java's VLCVideoLayout is a FrameLayout holding the video surfaces; here it keeps what it was built from.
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
		public static readonly java.util.HashSet VIDEO = new(".3gp", ".avi", ".flv", ".m4v", ".mkv", ".mov", ".mp4", ".mpg", ".ts", ".webm", ".wmv");
		public static readonly java.util.HashSet AUDIO = new(".aac", ".flac", ".m4a", ".mka", ".mp3", ".ogg", ".opus", ".wav", ".wma");
		public static readonly java.util.HashSet SUBTITLES = new(".ass", ".srt", ".ssa", ".sub", ".vtt");
		public static readonly java.util.HashSet PLAYLIST = new(".cue", ".m3u", ".m3u8", ".pls", ".xspf");
	}

	public class HWDecoderUtil
	{
		public sealed class Decoder : java.lang.Enum
		{
			Decoder(string name) : base(name) { }
			public static readonly Decoder UNKNOWN = new("UNKNOWN"), NONE = new("NONE"), OMX = new("OMX"), MEDIACODEC = new("MEDIACODEC"), ALL = new("ALL");
			public static Decoder[] values() => [UNKNOWN, NONE, OMX, MEDIACODEC, ALL];
			public static Decoder valueOf(string name) => ValueOf(values(), name);
		}

		public sealed class AudioOutput : java.lang.Enum
		{
			AudioOutput(string name) : base(name) { }
			public static readonly AudioOutput OPENSLES = new("OPENSLES"), AUDIOTRACK = new("AUDIOTRACK"), ALL = new("ALL");
			public static AudioOutput[] values() => [OPENSLES, AUDIOTRACK, ALL];
			public static AudioOutput valueOf(string name) => ValueOf(values(), name);
		}

		public static Decoder getDecoderFromDevice() => Build.SDK_INT >= 18 ? Decoder.ALL
			: Build.SDK_INT >= 16 ? Decoder.MEDIACODEC : Build.SDK_INT >= 9 ? Decoder.OMX : Decoder.NONE;

		public static AudioOutput getAudioOutputFromDevice() => Build.SDK_INT < 9 ? AudioOutput.AUDIOTRACK : AudioOutput.ALL;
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

	// listener: any Java object with onProgress(F)V and onFinish(Z)V (Dumper$Listener); a managed one is an Acw.
	public class Dumper(android.net.Uri uri, string filepath, object listener)
	{
		readonly android.net.Uri uri = uri ?? throw new ArgumentException("java.lang.IllegalArgumentException: uri is null");
		volatile bool cancelled;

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

		void Tell(string name, string sig, object arg) => _ = listener == null ? null : Jvm.Call(listener, name, sig, arg);
	}
}
