// Stands in for Mono.Android's Android.App (Activity, Application, ActivityAttribute), Android.Content
// (Context services, ContextThemeWrapper, Intent) and Android.Content.PM/Res: an activity with the
// lifecycle calls the phone makes, focus, touch dispatch and the package facts read from AndroidManifest.xml.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	public enum Result { Canceled = 0, Ok = -1 }

	public class Application : Context
	{
		public static Context Context { get; set; }
	}

	public class Activity : ContextThemeWrapper
	{
		View focused;

		public bool IsFinishing { get; private set; }
		public int ThemeResId { get; private set; }
		/// <summary>
		/// SetTheme only records the id here, while Android applies the theme to the activity.
		/// </summary>
		public override void SetTheme(int resid) => ThemeResId = resid;

		// Lifecycle entry points the phone calls (Android's hidden performXxx).
		public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
		public void PerformStart() => OnStart();
		public void PerformResume() => OnResume();
		public void PerformPause() => OnPause();
		public void PerformStop() => OnStop();
		public void PerformDestroy() => OnDestroy();

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

		public virtual void OnBackPressed() => Finish();
		/// <summary>
		/// This stub only sets IsFinishing. On Android, finish also makes the system pause, stop
		/// and destroy the activity.
		/// </summary>
		public virtual void Finish() => IsFinishing = true;

		public virtual View CurrentFocus => focused;
		internal View FocusedView => focused;

		internal void SetFocus(View view)
		{
			var old = focused;
			if (old == view)
				return;
			focused = view;
			old?.OnFocusChanged(false);
			view?.OnFocusChanged(true);
		}

		// A touch outside the focused view clears its focus (which hides the keyboard), then the touch
		// reaches its target.
		public virtual bool DispatchTouchEvent(MotionEvent ev)
		{
			var current = CurrentFocus;
			if (current != null && !IsTouchOn(current, ev))
				current.ClearFocus();
			ev.Perform?.Invoke();
			return true;
		}

		protected virtual bool IsTouchOn(View view, MotionEvent ev) => ev.Target == view;
	}
}

namespace Android.Content
{
	public partial class Context
	{
		public const string CameraService = "camera";
		public const string AudioService = "audio";

		static readonly Lazy<XElement> manifest = new Lazy<XElement>(() => {
			var file = Directory.EnumerateFiles(AppContext.BaseDirectory, "AndroidManifest.xml", SearchOption.AllDirectories).FirstOrDefault();
			return file == null ? new XElement("manifest") : XElement.Load(file);
		});
		internal static string ManifestAttribute(string name) => (string)manifest.Value.Attribute(XName.Get(name, "http://schemas.android.com/apk/res/android")) ?? (string)manifest.Value.Attribute(name);

		/// <summary>
		/// Names other than camera and audio give null here, whereas Android returns a service for
		/// every name it defines, such as the window service.
		/// </summary>
		public virtual Java.Lang.Object GetSystemService(string name) => name switch {
			CameraService => new Android.Hardware.Camera2.CameraManager(),
			AudioService => new Android.Media.AudioManager(),
			_ => null,
		};
		public virtual Res.Resources Resources { get; } = new Res.Resources();
		public virtual Context ApplicationContext => Android.App.Application.Context ?? this;
		public virtual PackageManager PackageManager { get; } = new PackageManager();
		public virtual string PackageName => ManifestAttribute("package");
	}

	public class ContextThemeWrapper : Context
	{
		public virtual void SetTheme(int resid) { }
	}

	public class Intent : Java.Lang.Object { }
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
	}
}

namespace Android.Content.PM
{
	[Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
	public enum Permission { Denied = -1, Granted = 0 }
	[Flags] public enum PackageInfoFlags { }

	public class PackageManager : Java.Lang.Object
	{
		/// <summary>
		/// An unknown package throws InvalidOperationException here, unlike Android, which throws
		/// PackageManager.NameNotFoundException.
		/// </summary>
		public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => packageName == Context.ManifestAttribute("package")
			? new PackageInfo { PackageName = packageName, VersionName = Context.ManifestAttribute("versionName") }
			: throw new InvalidOperationException("NameNotFoundException: " + packageName);
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
	}
}
