// Stands in for Mono.Android's Android.OS (Bundle, Build.VERSION, Looper, Handler): the main looper
// is one thread running posted work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object { }

	public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24 }

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => (BuildVersionCodes)JavaSide.android.os.Build.SDK_INT;
		}
	}

	public sealed class Looper
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

		Looper() => Thread = Thread.CurrentThread;

		public static Looper MainLooper { get; private set; }
		public Thread Thread { get; }
		public bool IsCurrentThread => Thread.CurrentThread == Thread;

		// Makes the calling thread the main thread, with a synchronization context that posts to it.
		public static void PrepareMainLooper()
		{
			MainLooper = new Looper();
			SynchronizationContext.SetSynchronizationContext(new MainContext());
		}

		// Runs posted work until Quit; an exception thrown by posted work ends the loop and is rethrown.
		public static void Loop()
		{
			foreach (var action in MainLooper.queue.GetConsumingEnumerable())
				action();
		}

		public void Quit() => queue.CompleteAdding();

		internal void Post(Action action)
		{
			if (!queue.IsAddingCompleted)
				try { queue.Add(action); } catch (InvalidOperationException) { }
		}

		sealed class MainContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper looper;
		public Handler(Looper looper) => this.looper = looper;
		public bool Post(Action action) { looper.Post(action); return true; }
	}
}
