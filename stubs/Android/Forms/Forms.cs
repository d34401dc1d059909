// Stands in for Xamarin.Forms' Android platform start-up (Xamarin.Forms.Forms.Init, ExportRendererAttribute,
// ExportImageSourceHandlerAttribute): the platform services Xamarin.Forms needs on the main looper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
	{
		public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(global::Android.Content.Context activity, Bundle bundle)
		{
			if (IsInitialized)
				return;
			IsInitialized = true;
			Device.PlatformServices = new PlatformServices();
			Device.Info = new Info(activity.Resources.DisplayMetrics);
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
			DependencyService.Register<IDeserializer, Deserializer>();
			ExpressionSearch.Default = new Search();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportImageSourceHandlerAttribute) });
		}

		sealed class Info : DeviceInfo
		{
			readonly global::Android.Util.DisplayMetrics metrics;
			public Info(global::Android.Util.DisplayMetrics metrics) => this.metrics = metrics;
			public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
			public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
			public override double ScalingFactor => metrics.Density;
		}

		sealed class PlatformServices : IPlatformServices
		{
			static readonly HttpClient http = new HttpClient();

			public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
			public string RuntimePlatform => Device.Android;
			/// <summary>
			/// Always Light here, unlike Xamarin.Forms on Android, which reports Dark when the
			/// phone is in night mode.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);
			public Ticker CreateTicker() => new LooperTicker();
			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
			public Color GetNamedColor(string name) => Color.Default;
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
			public IIsolatedStorageFile GetUserStoreForApplication() => new Storage();
			public void OpenUriAction(Uri uri) => Platform.Android.FormsAppCompatActivity.Current?.OpenUri(uri);
			public void QuitApplication() => Platform.Android.FormsAppCompatActivity.Current?.Finish();
			/// <summary>
			/// The size is a fixed 100 by 20, capped by the constraints, rather than measured from
			/// a native view as in Xamarin.Forms; a width constraint of 60 gives 60 by 20.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
				new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));

			// Android's text sizes in sp.
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch {
				NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
				NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
			};

			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => Looper.MainLooper.Post(() => {
					if (!callback()) timer.Dispose();
					else timer.Change(interval, Timeout.InfiniteTimeSpan);
				}), null, interval, Timeout.InfiniteTimeSpan);
			}
		}

		// Animation frames every 16 ms, sent on the main looper.
		sealed class LooperTicker : Ticker
		{
			Timer timer;
			/// <summary>
			/// Frames come from a fixed 16 ms timer here, not from the display's frame callbacks as
			/// in Xamarin.Forms on Android.
			/// </summary>
			protected override void EnableTimer() => timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);
			protected override void DisableTimer() { timer?.Dispose(); timer = null; }
		}

		// The application's private files: a folder of its own under the temp folder, per process.
		sealed class Storage : IIsolatedStorageFile
		{
			static readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "android-stand-in", Environment.ProcessId.ToString())).FullName;
			static string Full(string path) => Path.Combine(root, path);
			public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
		}

		// No system styles: the app's own resources are all it uses.
		sealed class ResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		// Application.Properties live as long as the process.
		sealed class Deserializer : IDeserializer
		{
			static IDictionary<string, object> saved = new Dictionary<string, object>();
			public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
			/// <summary>
			/// Properties are kept only in memory here, while Xamarin.Forms writes them to a file
			/// in the application's storage so they survive a restart.
			/// </summary>
			public Task SerializePropertiesAsync(IDictionary<string, object> properties) { saved = new Dictionary<string, object>(properties); return Task.CompletedTask; }
		}

		// Finds the objects of a type captured by an expression (closure fields).
		sealed class Search : ExpressionVisitor, IExpressionSearch
		{
			List<object> results;
			Type target;

			public List<T> FindObjects<T>(Expression expression) where T : class
			{
				results = new List<object>();
				target = typeof(T);
				Visit(expression);
				return results.OfType<T>().ToList();
			}

			protected override Expression VisitMember(MemberExpression node)
			{
				if (node.Expression is ConstantExpression c && node.Member is FieldInfo f && f.GetValue(c.Value) is object value && target.IsInstanceOfType(value))
					results.Add(value);
				return base.VisitMember(node);
			}
		}
	}
}
