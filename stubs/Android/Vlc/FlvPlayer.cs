// Stands in for the Java player com.videoplayer.vlc.FlvPlayer: Play reads the FLV byte stream from its
// delegate on a thread of its own until Read returns -1, and plays each tag onto the delegate's
// TextureView, which counts them (video frames and audio tags).
using System;
using System.Threading;
using Android.Content;
using Android.Views;

namespace Com.Videoplayer.Vlc
{
	public class FlvPlayer : Java.Lang.Object
	{
		Thread thread;

		public IDelegate Delegate { get; set; }
		public double Volume { get; private set; } = 1;
		public bool IsPlaying => thread?.IsAlive == true;
		public int Tags { get; private set; }

		public void SetVolume(double volume) => Volume = volume;

		public void Play()
		{
			if (IsPlaying)
				return;
			thread = new Thread(Run) { IsBackground = true, Name = "FlvPlayer" };
			thread.Start();
		}

		// Waits for a delegate, then parses: a 9-byte header and 4-byte size, then tags of an 11-byte
		// header (type, 24-bit data size, ...), the data and a 4-byte trailing size.
		void Run()
		{
			IDelegate source;
			while ((source = Delegate) == null)
				Thread.Sleep(10);
			var buffer = new byte[4096];
			var pending = new System.Collections.Generic.List<byte>();
			int skip = 13;
			try {
				for (int n; (n = source.Read(buffer)) >= 0;) {
					for (int i = 0; i < n; i++)
						pending.Add(buffer[i]);
					while (true) {
						if (skip > 0) {
							int take = Math.Min(skip, pending.Count);
							pending.RemoveRange(0, take);
							skip -= take;
							if (skip > 0) break;
						}
						if (pending.Count < 11) break;
						int type = pending[0] & 0x1f, size = pending[1] << 16 | pending[2] << 8 | pending[3];
						Tags++;
						var view = source.TextureView;
						if (view != null) {
							if (type == 9) view.VideoFrames++;
							else if (type == 8) view.AudioTags++;
						}
						skip = 11 + size + 4;
					}
				}
			} catch (Exception) {
				// A source that fails ends playback, as the end of the stream does.
			}
		}

		public interface IDelegate
		{
			Context PlayerContext { get; }
			TextureView TextureView { get; }
			int PlayerWidth { get; }
			int PlayerHeight { get; }
			int Read(byte[] buffer);
		}
	}
}
