/*
 * Exercises the managed bindings of the libvlc util classes against a Java side modelled
 * in-process: each test builds peers, calls through them, and checks both the returned values and
 * the Java objects behind the handles. Some tests change device facts shared by all tests,
 * Build.SDK_INT and Build.SUPPORTED_ABIS, and put them back before they end. Others read the JVM's
 * local reference count. Each test works in its own temporary directory, which Dispose removes
 * with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Runtime;
using Java.Interop;
using Org.Videolan.Libvlc.Util;
using Xunit;
using Build = JavaSide.android.os.Build;
using D = Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder;
using Uri = Android.Net.Uri;

// One class: its tests share the JVM's counters and device facts, so they run in turn.
public class BindingTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for every test, so every test gets a fresh directory here.
	/// </summary>
	readonly string dir = Directory.CreateTempSubdirectory().FullName;
	public void Dispose() => Directory.Delete(dir, true);

	/// <summary>
	/// Wraps a new local reference to a Java-side MediaBrowser; TransferLocalRef hands that
	/// reference to the peer, so disposing the peer brings Jvm.LocalRefCount back down, as the
	/// dispatch test expects.
	/// </summary>
	static MediaBrowser NewBrowser() => Java.Lang.Object.GetObject<MediaBrowser>(Jvm.NewLocalRef(new JavaSide.org.videolan.libvlc.util.MediaBrowser()), JniHandleOwnership.TransferLocalRef);

	/// <summary>
	/// Progress collects each reported percent in order, Finished stays null until OnFinish runs,
	/// and OnEach runs after every progress report so a test can act in the middle of a copy.
	/// </summary>
	class Listener : Java.Lang.Object, Dumper.IListener
	{
		public List<float> Progress = new();
		public bool? Finished;
		public Action OnEach;
		public void OnProgress(float percent) { Progress.Add(percent); OnEach?.Invoke(); }
		public void OnFinish(bool success) => Finished = success;
	}

	/// <summary>
	/// An empty attribute set, used only to check that the very same Java object reaches the
	/// layout.
	/// </summary>
	class Attrs : Java.Lang.Object, Android.Util.IAttributeSet { }

	[Fact]
	public void VLCUtil_encodes_and_checks_the_machine()
	{
		// The space becomes %20, the already escaped %20 is kept as it is, é becomes its UTF-8
		// bytes %C3%A9, and the query ?x=1 passes through.
		Assert.Equal("/a%20b%20c/%C3%A9?x=1", VLCUtil.EncodeVLCString("/a b%20c/é?x=1"));
		Assert.Equal("file:///data/a%20b.mkv", VLCUtil.UriFromMrl("/data/a b.mkv").ToString());
		Assert.Equal("http://h/x%20y", VLCUtil.EncodeVLCUri(Uri.Parse("http://h/x y")));
		Assert.True(VLCUtil.GetMachineSpecs().Processors >= 1);
		Assert.Contains(VLCUtil.GetABIList()[0], VLCUtil.GetABIList21());
		var specs = new VLCUtil.MachineSpecs { Frequency = 1.5f, HasNeon = true, Processors = 8 };
		// HasX86 was never set, so it keeps its default of false.
		Assert.Equal((1.5f, true, false, 8), (specs.Frequency, specs.HasNeon, specs.HasX86, specs.Processors));
		Assert.True(VLCUtil.HasCompatibleCPU(new Android.Content.Context()));
		// A passing CPU check leaves no error message.
		Assert.Null(VLCUtil.ErrorMsg);
		// With only "mips" listed, the CPU check fails even with a null context and sets an error
		// message naming that ABI; the list is put back before the message is checked.
		var abis = Build.SUPPORTED_ABIS;
		Build.SUPPORTED_ABIS = new[] { "mips" };
		Assert.False(VLCUtil.HasCompatibleCPU(null));
		Build.SUPPORTED_ABIS = abis;
		Assert.Contains("mips", VLCUtil.ErrorMsg);
	}

	[Fact]
	public void VLCVideoLayout_is_a_FrameLayout_built_from_its_arguments()
	{
		var attrs = new Attrs();
		Android.Widget.FrameLayout layout = new VLCVideoLayout(new Android.Content.Context(), attrs, 1, 2);
		var java = (JavaSide.org.videolan.libvlc.util.VLCVideoLayout)Jvm.Deref(layout.Handle);
		// The Java constructor received 1 as defStyleAttr and 2 as defStyleRes; the tuple lists
		// them the other way round.
		Assert.Equal((2, 1), (java.defStyleRes, java.defStyleAttr));
		Assert.Same(Jvm.Deref(attrs.Handle), java.attrs);
		Assert.Throws<NullReferenceException>(() => new VLCVideoLayout(null));
	}

	[Fact]
	public void Extensions_are_sets_of_dotted_extensions()
	{
		Assert.Contains(".mkv", Extensions.Video.ToString());
		Assert.Contains(".srt", Extensions.Subtitles.ToString());
		Assert.True(Extensions.Audio.Size() > 0 && Extensions.Playlist.Size() > 0);
	}

	[Fact]
	public void HWDecoderUtil_enums_are_the_same_peers_and_follow_the_device()
	{
		// Values() comes back in declaration order, and the element at index 2 must be the same
		// peer object as D.Omx.
		Assert.Equal("UNKNOWN NONE OMX MEDIACODEC ALL", string.Join(" ", (object[])D.Values()));
		Assert.Same(D.Omx, D.Values()[2]);
		Assert.Same(HWDecoderUtil.AudioOutput.All, HWDecoderUtil.AudioOutput.ValueOf("ALL"));
		// An unknown name comes through as an ArgumentException whose message starts with the Java
		// exception's class name.
		Assert.StartsWith("java.lang.IllegalArgumentException", Assert.Throws<ArgumentException>(() => D.ValueOf("NOPE")).Message);
		// SDK 16 selects MediaCodec and SDK 8 selects AudioTrack; SDK_INT is set to 29 at the end
		// for the tests that follow.
		Build.SDK_INT = 16;
		Assert.Same(D.Mediacodec, HWDecoderUtil.DecoderFromDevice);
		Build.SDK_INT = 8;
		Assert.Same(HWDecoderUtil.AudioOutput.Audiotrack, HWDecoderUtil.AudioOutputFromDevice);
		Build.SDK_INT = 29;
	}

	[Fact]
	public void MediaBrowser_overloads_browse_by_path_or_uri()
	{
		foreach (var name in new[] { "a.mkv", "b.TXT", ".c.mp3" })
			File.WriteAllText(Path.Combine(dir, name), name);
		Directory.CreateDirectory(Path.Combine(dir, "sub"));
		var mb = NewBrowser();
		// The count is 3 through the path overload with flag 0, and again through the Uri overload
		// with an ignore list and ShowHiddenFiles in force.
		mb.Browse(dir, 0);
		Assert.Equal(3, mb.MediaCount);
		mb.SetIgnoreFileTypes("srt; txt");
		mb.Browse(Uri.Parse("file://" + dir), MediaBrowser.Flag.ShowHiddenFiles);
		Assert.Equal(3, mb.MediaCount);
		// Discovering "smb" shares leaves no media, and an unknown protocol name throws
		// ArgumentException.
		mb.DiscoverNetworkShares("smb");
		Assert.Equal(0, mb.MediaCount);
		Assert.Throws<ArgumentException>(() => mb.DiscoverNetworkShares("nope"));
		mb.Release();
		// After Release, the browser refuses further calls with InvalidOperationException.
		Assert.Throws<InvalidOperationException>(() => mb.Browse(dir, 0));
	}

	[Fact]
	public void Dumper_copies_with_progress_through_the_connectors_and_cancels()
	{
		string src = Path.Combine(dir, "in.mp4"), dst = src + "2";
		// With 150000 zero bytes, progress is reported at 65536 and 131072 bytes copied, about
		// 43.7% and 87.4%, and then 100 at the end.
		File.WriteAllBytes(src, new byte[150_000]);
		var listener = new Listener();
		new Dumper(Uri.Parse("file://" + src), dst, listener).Start();
		Assert.Equal(new[] { 65536 * 100f / 150000, 131072 * 100f / 150000, 100f }, listener.Progress);
		Assert.True(listener.Finished);
		Assert.Equal(150_000, new FileInfo(dst).Length);
		var dumper = new Dumper(VLCUtil.UriFromMrl(src), dst + "2", listener = new Listener());
		// Cancelling inside the first progress callback stops the copy after one report, reports
		// failure, and leaves no destination file.
		listener.OnEach = dumper.Cancel;
		dumper.Start();
		Assert.Equal((1, false), (listener.Progress.Count, listener.Finished));
		Assert.False(File.Exists(dst + "2"));
	}

	[Fact]
	public void Dispatch_releases_string_and_object_handles()
	{
		// The calls below return a string, return an enum array, throw from Java, and dispose a
		// peer; the count must come back to this value, so each of these paths releases the local
		// references it takes.
		int before = Jvm.LocalRefCount;
		VLCUtil.UriFromMrl("/x y").Dispose();
		D.Values();
		Assert.Throws<ArgumentException>(() => D.ValueOf("NOPE"));
		using (var mb = NewBrowser())
			mb.Browse("/nowhere", 0);
		Assert.Equal(before, Jvm.LocalRefCount);
		// A handle that was never issued is rejected rather than ignored.
		Assert.Throws<InvalidOperationException>(() => JNIEnv.DeleteLocalRef(int.MaxValue));
	}
}
