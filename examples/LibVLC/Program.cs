// Calls each member of the libvlc util binding once, on a folder and a file, and prints the results.
// dotnet run --project examples/LibVLC -- FOLDER FILE
using System;
using System.IO;
using Android.Runtime;
using Java.Interop;
using Org.Videolan.Libvlc.Util;
using Uri = Android.Net.Uri;
using D = Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder;
using A = Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput;

/// <summary>
/// Extends Java.Lang.Object so the Dumper binding can take it as its Java listener. Progress prints
/// with at most two decimals, so 12.5 shows as "12.5%" and 100 as "100%".
/// </summary>
class Listener : Java.Lang.Object, Dumper.IListener
{
	public void OnProgress(float percent) => Console.WriteLine($"  onProgress {percent:0.##}%");
	public void OnFinish(bool success) => Console.WriteLine($"  onFinish {success}");
}

static class Program
{
	static void Main(string[] args)
	{
		// The folder and the file come from the first two arguments, made absolute.
		// GetTempFileName already creates the empty file that the Dumper writes to and that is
		// deleted at the end.
		string folder = Path.GetFullPath(args[0]), file = Path.GetFullPath(args[1]), copy = Path.GetTempFileName();
		// The instance is discarded; every call after it goes through static members.
		new VLCUtil();
		var uri = VLCUtil.UriFromMrl(file);
		// The URI handed to EncodeVLCUri names a file with a non-ASCII letter and a space, so the
		// printed result shows how both come out encoded.
		Console.WriteLine($"{VLCUtil.Tag}: EncodeVLCString {VLCUtil.EncodeVLCString(file)}, UriFromMrl {uri}, EncodeVLCUri {VLCUtil.EncodeVLCUri(Uri.Parse("file://" + folder + "/é x.mkv"))}");
		var specs = VLCUtil.GetMachineSpecs();
		Console.WriteLine($"MachineSpecs: {specs.Processors} processors, {specs.Frequency} MHz, {specs.BogoMIPS} BogoMIPS, x86 {specs.HasX86}, ARMv6 {specs.HasArmV6}, "
			+ $"ARMv7 {specs.HasArmV7}, NEON {specs.HasNeon}, FPU {specs.HasFpu}, MIPS {specs.HasMips}, 64 bits {specs.Is64bits}");
		// The specs read from the device are replaced by set values, which the next line prints
		// back.
		specs = new VLCUtil.MachineSpecs { Processors = 4, Frequency = 1800, BogoMIPS = 38.4f, HasX86 = false, HasArmV6 = true,
			HasArmV7 = true, HasNeon = true, HasFpu = true, HasMips = false, Is64bits = true };
		Console.WriteLine($"new MachineSpecs: {specs.Processors} processors, {specs.Frequency} MHz, NEON {specs.HasNeon}");
		Console.WriteLine($"ABIs: {string.Join(", ", VLCUtil.GetABIList())}; 21: {string.Join(", ", VLCUtil.GetABIList21())}");
		var context = new Android.Content.Context();
		Console.WriteLine($"HasCompatibleCPU: {VLCUtil.HasCompatibleCPU(context)}, ErrorMsg: {VLCUtil.ErrorMsg ?? "(none)"}");
		Android.Widget.FrameLayout[] layouts = { new VLCVideoLayout(context), new VLCVideoLayout(context, null), new VLCVideoLayout(context, null, 1), new VLCVideoLayout(context, null, 1, 2) };
		Console.WriteLine($"{layouts.Length} VLCVideoLayouts");

		new Extensions();
		foreach (var (name, set) in new[] { ("Video", Extensions.Video), ("Audio", Extensions.Audio), ("Subtitles", Extensions.Subtitles), ("Playlist", Extensions.Playlist) })
			Console.WriteLine($"Extensions.{name} ({set.Size()}): {set}");

		new HWDecoderUtil();
		Console.WriteLine($"DecoderFromDevice {HWDecoderUtil.DecoderFromDevice}, AudioOutputFromDevice {HWDecoderUtil.AudioOutputFromDevice}");
		Console.WriteLine($"Decoder: {string.Join(" ", (object[])D.Values())} = {D.Unknown} {D.None} {D.Omx} {D.Mediacodec} {D.All}; ValueOf(\"OMX\") {D.ValueOf("OMX")}");
		Console.WriteLine($"AudioOutput: {string.Join(" ", (object[])A.Values())} = {A.Opensles} {A.Audiotrack} {A.All}; ValueOf(\"ALL\") {A.ValueOf("ALL")}");
		try {
			// An unknown name throws ArgumentException, which is caught so the run goes on.
			D.ValueOf("NOPE");
		} catch (ArgumentException e) {
			Console.WriteLine($"Decoder.ValueOf(\"NOPE\"): {e.Message}");
		}

		// No MediaBrowser constructor is bound: the Java side hands one over, as libvlc would.
		var browser = Java.Lang.Object.GetObject<MediaBrowser>(Jvm.NewLocalRef(new JavaSide.org.videolan.libvlc.util.MediaBrowser()), JniHandleOwnership.TransferLocalRef);
		new MediaBrowser.Flag();
		browser.Browse(folder, 0);
		Console.Write($"Browse: {browser.MediaCount} media; ");
		// The ignore list holds for the later Browse call, so the second count leaves out .txt and
		// .srt files.
		browser.SetIgnoreFileTypes("txt,srt");
		browser.Browse(Uri.Parse("file://" + folder), MediaBrowser.Flag.ShowHiddenFiles);
		Console.Write($"by URI with hidden files, txt/srt ignored: {browser.MediaCount}; ");
		browser.DiscoverNetworkShares();
		browser.DiscoverNetworkShares("smb");
		Console.WriteLine($"network shares: {browser.MediaCount}");
		browser.Release();

		Console.WriteLine($"Dumper {file} -> {copy}:");
		var dumper = new Dumper(uri, copy, new Listener());
		dumper.Start();
		// Cancel follows Start at once, so the byte comparison below shows whether the copy
		// finished before the cancel took hold.
		dumper.Cancel();
		// Both files are read whole into memory and compared byte for byte.
		Console.WriteLine($"  copied: {File.ReadAllBytes(copy).AsSpan().SequenceEqual(File.ReadAllBytes(file))}; JNI local references left: {Jvm.LocalRefCount}");
		File.Delete(copy);
	}
}
