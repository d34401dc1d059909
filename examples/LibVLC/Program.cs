// Calls each member of the org.videolan.libvlc.util binding once, on a folder and a file, and prints the results.
// dotnet run --project examples/LibVLC -- FOLDER FILE
using System;
using System.IO;
using Android.Runtime;
using Java.Interop;
using Org.Videolan.Libvlc.Util;
using Uri = Android.Net.Uri;

class Attrs : Java.Lang.Object, Android.Util.IAttributeSet { }

class Listener : Java.Lang.Object, Dumper.IListener
{
	public void OnProgress(float percent) => Console.WriteLine($"  onProgress {percent:0.##}%");
	public void OnFinish(bool success) => Console.WriteLine($"  onFinish {success}");
}

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 2) {
			Console.Error.WriteLine("usage: LibVLC.Example FOLDER FILE");
			return 2;
		}
		string folder = Path.GetFullPath(args[0]), file = Path.GetFullPath(args[1]);

		new VLCUtil();
		Console.WriteLine($"VLCUtil.Tag: {VLCUtil.Tag}");
		Console.WriteLine($"EncodeVLCString: {VLCUtil.EncodeVLCString(file)}");
		var uri = VLCUtil.UriFromMrl(file);
		Console.WriteLine($"UriFromMrl: {uri}");
		Console.WriteLine($"EncodeVLCUri: {VLCUtil.EncodeVLCUri(Uri.Parse("file://" + folder + "/é x.mkv"))}");
		var s = VLCUtil.GetMachineSpecs();
		Console.WriteLine($"MachineSpecs: {s.Processors} processors, {s.Frequency} MHz, {s.BogoMIPS} BogoMIPS, x86 {s.HasX86}, ARMv6 {s.HasArmV6}, "
			+ $"ARMv7 {s.HasArmV7}, NEON {s.HasNeon}, FPU {s.HasFpu}, MIPS {s.HasMips}, 64 bits {s.Is64bits}");
		var set = new VLCUtil.MachineSpecs { Processors = 4, Frequency = 1800, BogoMIPS = 38.4f, HasX86 = false, HasArmV6 = true,
			HasArmV7 = true, HasNeon = true, HasFpu = true, HasMips = false, Is64bits = true };
		Console.WriteLine($"new MachineSpecs set: {set.Processors} processors, {set.Frequency} MHz, NEON {set.HasNeon}");
		Console.WriteLine($"GetABIList: {string.Join(", ", VLCUtil.GetABIList())}; GetABIList21: {string.Join(", ", VLCUtil.GetABIList21())}");
		var context = new Android.Content.Context();
		Console.WriteLine($"HasCompatibleCPU: {VLCUtil.HasCompatibleCPU(context)}, ErrorMsg: {VLCUtil.ErrorMsg ?? "(none)"}");

		var attrs = new Attrs();
		foreach (var layout in new[] { new VLCVideoLayout(context), new VLCVideoLayout(context, attrs), new VLCVideoLayout(context, attrs, 1), new VLCVideoLayout(context, attrs, 1, 2) })
			Console.WriteLine($"VLCVideoLayout: {layout.GetType().BaseType.Name} 0x{layout.Handle:x}");

		new Extensions();
		Console.WriteLine($"Extensions.Video ({Extensions.Video.Size()}): {Extensions.Video}");
		Console.WriteLine($"Extensions.Audio ({Extensions.Audio.Size()}): {Extensions.Audio}");
		Console.WriteLine($"Extensions.Subtitles ({Extensions.Subtitles.Size()}): {Extensions.Subtitles}");
		Console.WriteLine($"Extensions.Playlist ({Extensions.Playlist.Size()}): {Extensions.Playlist}");

		new HWDecoderUtil();
		Console.WriteLine($"DecoderFromDevice: {HWDecoderUtil.DecoderFromDevice}; AudioOutputFromDevice: {HWDecoderUtil.AudioOutputFromDevice}");
		Console.WriteLine($"Decoder.Values: {string.Join(", ", (object[])HWDecoderUtil.Decoder.Values())}; "
			+ $"{HWDecoderUtil.Decoder.Unknown} {HWDecoderUtil.Decoder.None} {HWDecoderUtil.Decoder.Omx} {HWDecoderUtil.Decoder.Mediacodec} {HWDecoderUtil.Decoder.All}; ValueOf(\"OMX\") {HWDecoderUtil.Decoder.ValueOf("OMX")}");
		Console.WriteLine($"AudioOutput.Values: {string.Join(", ", (object[])HWDecoderUtil.AudioOutput.Values())}; "
			+ $"{HWDecoderUtil.AudioOutput.Opensles} {HWDecoderUtil.AudioOutput.Audiotrack} {HWDecoderUtil.AudioOutput.All}; ValueOf(\"ALL\") {HWDecoderUtil.AudioOutput.ValueOf("ALL")}");
		try {
			HWDecoderUtil.Decoder.ValueOf("NOPE");
		} catch (ArgumentException e) {
			Console.WriteLine($"Decoder.ValueOf(\"NOPE\"): {e.Message}");
		}

		// No MediaBrowser constructor is bound: the Java side hands one over, as libvlc would.
		var browser = Java.Lang.Object.GetObject<MediaBrowser>(Jvm.NewLocalRef(new JavaSide.org.videolan.libvlc.util.MediaBrowser()), JniHandleOwnership.TransferLocalRef);
		new MediaBrowser.Flag();
		browser.Browse(folder, 0);
		Console.WriteLine($"Browse({folder}): {browser.MediaCount} media");
		browser.SetIgnoreFileTypes("txt,srt");
		browser.Browse(Uri.Parse("file://" + folder), MediaBrowser.Flag.ShowHiddenFiles | MediaBrowser.Flag.Interact | MediaBrowser.Flag.NoSlavesAutodetect);
		Console.WriteLine($"Browse(file URI, hidden files shown, txt/srt ignored): {browser.MediaCount} media");
		browser.DiscoverNetworkShares();
		browser.DiscoverNetworkShares("smb");
		Console.WriteLine($"DiscoverNetworkShares: {browser.MediaCount} media");
		browser.Release();

		string copy = Path.Combine(Path.GetTempPath(), "dump-" + Path.GetFileName(file));
		Console.WriteLine($"Dumper {file} -> {copy}:");
		var dumper = new Dumper(uri, copy, new Listener());
		dumper.Start();
		Console.WriteLine($"  copied: {File.Exists(copy) && File.ReadAllBytes(copy).AsSpan().SequenceEqual(File.ReadAllBytes(file))}");
		dumper.Cancel();
		File.Delete(copy);
		Console.WriteLine($"JNI local references left: {Jvm.LocalRefCount}");
		return 0;
	}
}
