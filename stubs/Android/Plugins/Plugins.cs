// Stands in for Plugin.CurrentActivity, Plugin.Permissions, Microsoft.AppCenter(.Analytics, .Crashes) and the
// Java.* namespaces ModernHttpClient imports: only what the app's files name.
namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		void Init(Android.App.Activity activity, Android.OS.Bundle bundle);
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivity();

		sealed class CurrentActivity : ICurrentActivity
		{
			public void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
		}
	}
}

namespace Plugin.Permissions
{
	// No type named Permission here: MainActivity's Permission is Android.Content.PM.Permission.
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
	}
}

namespace Microsoft.AppCenter { static class Namespace { } }
namespace Microsoft.AppCenter.Analytics { static class Namespace { } }
namespace Microsoft.AppCenter.Crashes { static class Namespace { } }
namespace Java.Net { static class Namespace { } }
namespace Java.IO { static class Namespace { } }
namespace Java.Security { static class Namespace { } }
namespace Java.Security.Spec { static class Namespace { } }
namespace Java.Security.Cert { static class Namespace { } }
namespace Java.Nio { static class Namespace { } }
