/*
 * Wraps the Java class org.videolan.libvlc.util.MediaBrowser so C# code can call its methods
 * through JNI. Each public member looks up its Java method in the shared static _members by a
 * "name.signature" key and invokes it, turning C# strings and Uri objects into JNI references
 * first. Each Register attribute names a static Get…Handler method. On first request it builds a
 * delegate to the matching n_… method and caches it in a cb_… field. Each n_… method finds the
 * managed wrapper for the Java object and calls the virtual C# member, so subclass overrides run.
 * The nested Flag class exposes the integer flag constants passed to Browse.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Videolan.Libvlc.Util {
	[global::Android.Runtime.Register ("org/videolan/libvlc/util/MediaBrowser", DoNotGenerateAcw=true)]
	public partial class MediaBrowser : global::Java.Lang.Object {
		/// <summary>
		/// Returns the JNI class handle held by _members, so other code in the assembly can use the
		/// Java class without another lookup.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Both threshold values come from _members, so the base object uses the same Java class
		/// and managed type as the invocation calls below.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when the runtime wraps a Java object that already exists; transfer decides whether
		/// this wrapper takes over the JNI reference or leaves it with the caller.
		/// </summary>
		protected MediaBrowser (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Each cached delegate starts null and is set by its Get…Handler on first use. Later
		/// requests return the same instance, so it is built at most once per class load in the
		/// single-threaded case.
		/// </summary>
		static Delegate? cb_getMediaCount;
		static Delegate? cb_browse_Landroid_net_Uri_I;
		static Delegate? cb_browse_Ljava_lang_String_I;
		static Delegate? cb_discoverNetworkShares;
		static Delegate? cb_discoverNetworkShares_Ljava_lang_String_;
		static Delegate? cb_release;
		static Delegate? cb_setIgnoreFileTypes_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser']/method[@name='getMediaCount' and count(parameter)=0]"
		public virtual unsafe int MediaCount {
			[Register ("getMediaCount", "()I", "GetGetMediaCountHandler")]
			get {
				const string __id = "getMediaCount.()I";
				// No arguments are needed, so null is passed. The int from Java is returned
				// unchanged.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// Builds the delegate for the Java-to-managed path only when cb_getMediaCount is still
		/// null. JNINativeWrapper.CreateDelegate wraps the callback for native calls.
		/// </summary>
		static Delegate GetGetMediaCountHandler ()
		{
			if (cb_getMediaCount == null)
				cb_getMediaCount = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetMediaCount);
			return cb_getMediaCount;
		}

		/// <summary>
		/// Resolves the managed wrapper for the Java this with DoNotTransfer, because the reference
		/// belongs to the calling JNI frame, then reads the virtual property so an override's value
		/// goes back to Java.
		/// </summary>
		static int n_GetMediaCount (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Videolan.Libvlc.Util.MediaBrowser __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.MediaBrowser> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.MediaCount;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser']/method[@name='browse' and count(parameter)=2 and parameter[1][@type='android.net.Uri'] and parameter[2][@type='int']]"
		[Register ("browse", "(Landroid/net/Uri;I)V", "GetBrowse_Landroid_net_Uri_IHandler")]
		public virtual unsafe void Browse (global::Android.Net.Uri? uri, int flags)
		{
			const string __id = "browse.(Landroid/net/Uri;I)V";
			// Arguments are placed on the stack for just this call, with two slots in the same
			// order as the JNI signature.
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			// A null uri becomes IntPtr.Zero, a Java null. Otherwise the Java handle behind the
			// Uri wrapper is passed.
			__args [0] = new JniArgumentValue ((object) uri == null ? IntPtr.Zero : ((global::Java.Lang.Object) uri).Handle);
			// flags is passed through unchanged. The Flag constants 1, 2 and 4 are separate bits,
			// so Interact | ShowHiddenFiles gives 5.
			__args [1] = new JniArgumentValue (flags);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		static Delegate GetBrowse_Landroid_net_Uri_IHandler ()
		{
			if (cb_browse_Landroid_net_Uri_I == null)
				cb_browse_Landroid_net_Uri_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, int>) n_Browse_Landroid_net_Uri_I);
			return cb_browse_Landroid_net_Uri_I;
		}

		static void n_Browse_Landroid_net_Uri_I (IntPtr jnienv, IntPtr native__this, IntPtr native_uri, int flags)
		{
			global::Org.Videolan.Libvlc.Util.MediaBrowser __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.MediaBrowser> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// uri stays null when Java passed null, and the overridden Browse receives null.
			global::Android.Net.Uri? uri = global::Java.Lang.Object.GetObject<global::Android.Net.Uri> (native_uri, JniHandleOwnership.DoNotTransfer);
			__this.Browse (uri, flags);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser']/method[@name='browse' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int']]"
		[Register ("browse", "(Ljava/lang/String;I)V", "GetBrowse_Ljava_lang_String_IHandler")]
		public virtual unsafe void Browse (string? path, int flags)
		{
			const string __id = "browse.(Ljava/lang/String;I)V";
			// NewString creates a JNI local reference. The finally block deletes it even if the
			// Java method throws, so repeated calls do not pile up local references.
			IntPtr native_path = JNIEnv.NewString (path);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_path);
				__args [1] = new JniArgumentValue (flags);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_path);
			}
		}

		static Delegate GetBrowse_Ljava_lang_String_IHandler ()
		{
			if (cb_browse_Ljava_lang_String_I == null)
				cb_browse_Ljava_lang_String_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, int>) n_Browse_Ljava_lang_String_I);
			return cb_browse_Ljava_lang_String_I;
		}

		static void n_Browse_Ljava_lang_String_I (IntPtr jnienv, IntPtr native__this, IntPtr native_path, int flags)
		{
			global::Org.Videolan.Libvlc.Util.MediaBrowser __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.MediaBrowser> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// GetString copies the Java string into a managed string. DoNotTransfer leaves the
			// caller's reference untouched.
			string? path = JNIEnv.GetString (native_path, JniHandleOwnership.DoNotTransfer);
			__this.Browse (path, flags);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser']/method[@name='discoverNetworkShares' and count(parameter)=0]"
		[Register ("discoverNetworkShares", "()V", "GetDiscoverNetworkSharesHandler")]
		public virtual unsafe void DiscoverNetworkShares ()
		{
			const string __id = "discoverNetworkShares.()V";
			// The parameterless overload passes null arguments. The string overload below uses a
			// separate id and delegate, because both the JNI signature and the cache key differ.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

		static Delegate GetDiscoverNetworkSharesHandler ()
		{
			if (cb_discoverNetworkShares == null)
				cb_discoverNetworkShares = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_DiscoverNetworkShares);
			return cb_discoverNetworkShares;
		}

		static void n_DiscoverNetworkShares (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Videolan.Libvlc.Util.MediaBrowser __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.MediaBrowser> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.DiscoverNetworkShares ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser']/method[@name='discoverNetworkShares' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("discoverNetworkShares", "(Ljava/lang/String;)V", "GetDiscoverNetworkShares_Ljava_lang_String_Handler")]
		public virtual unsafe void DiscoverNetworkShares (string? serviceName)
		{
			const string __id = "discoverNetworkShares.(Ljava/lang/String;)V";
			// Same local-reference pattern as the string Browse: create, pass in slot 0, and
			// always delete in finally.
			IntPtr native_serviceName = JNIEnv.NewString (serviceName);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_serviceName);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_serviceName);
			}
		}

		static Delegate GetDiscoverNetworkShares_Ljava_lang_String_Handler ()
		{
			if (cb_discoverNetworkShares_Ljava_lang_String_ == null)
				cb_discoverNetworkShares_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_DiscoverNetworkShares_Ljava_lang_String_);
			return cb_discoverNetworkShares_Ljava_lang_String_;
		}

		static void n_DiscoverNetworkShares_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_serviceName)
		{
			global::Org.Videolan.Libvlc.Util.MediaBrowser __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.MediaBrowser> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// serviceName is copied into managed memory before dispatch to the virtual overload
			// that takes one string.
			string? serviceName = JNIEnv.GetString (native_serviceName, JniHandleOwnership.DoNotTransfer);
			__this.DiscoverNetworkShares (serviceName);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser']/method[@name='release' and count(parameter)=0]"
		[Register ("release", "()V", "GetReleaseHandler")]
		public virtual unsafe void Release ()
		{
			const string __id = "release.()V";
			// Only forwards to the Java release method. Nothing in this wrapper changes state or
			// disposes the C# object.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

		static Delegate GetReleaseHandler ()
		{
			if (cb_release == null)
				cb_release = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Release);
			return cb_release;
		}

		static void n_Release (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Videolan.Libvlc.Util.MediaBrowser __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.MediaBrowser> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Release ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser']/method[@name='setIgnoreFileTypes' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setIgnoreFileTypes", "(Ljava/lang/String;)V", "GetSetIgnoreFileTypes_Ljava_lang_String_Handler")]
		public virtual unsafe void SetIgnoreFileTypes (string? list)
		{
			const string __id = "setIgnoreFileTypes.(Ljava/lang/String;)V";
			// list is sent to Java as a single string. Any splitting into separate file types is
			// left to the Java side.
			IntPtr native_list = JNIEnv.NewString (list);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_list);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_list);
			}
		}

		static Delegate GetSetIgnoreFileTypes_Ljava_lang_String_Handler ()
		{
			if (cb_setIgnoreFileTypes_Ljava_lang_String_ == null)
				cb_setIgnoreFileTypes_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetIgnoreFileTypes_Ljava_lang_String_);
			return cb_setIgnoreFileTypes_Ljava_lang_String_;
		}

		static void n_SetIgnoreFileTypes_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_list)
		{
			global::Org.Videolan.Libvlc.Util.MediaBrowser __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.MediaBrowser> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? list = JNIEnv.GetString (native_list, JniHandleOwnership.DoNotTransfer);
			__this.SetIgnoreFileTypes (list);
		}

		/// <summary>
		/// This one table per class, keyed by the JNI class name, serves every method call,
		/// property read and threshold lookup above. It is static readonly, so it is set up when
		/// the type initializes, before any of them can run.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/MediaBrowser", typeof (MediaBrowser));

		[global::Android.Runtime.RegisterAttribute ("org/videolan/libvlc/util/MediaBrowser$Flag", DoNotGenerateAcw=true)]
		public partial class Flag : global::Java.Lang.Object {
			/// <summary>
			/// Flag has its own _members, so its class handle comes from the nested Java class
			/// MediaBrowser$Flag and not the outer one.
			/// </summary>
			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Same wrapping constructor as the outer class, used when Java hands an existing Flag
			/// object to managed code.
			/// </summary>
			protected Flag (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser.Flag']/field[@name='Interact']"
			[Register ("Interact")]
			public const int Interact = (int) 1;


			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser.Flag']/field[@name='NoSlavesAutodetect']"
			[Register ("NoSlavesAutodetect")]
			public const int NoSlavesAutodetect = (int) 2;


			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser.Flag']/field[@name='ShowHiddenFiles']"
			[Register ("ShowHiddenFiles")]
			public const int ShowHiddenFiles = (int) 4;

			// Metadata.xml XPath constructor reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='MediaBrowser.Flag']/constructor[@name='MediaBrowser.Flag' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe Flag () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// The base call starts with no handle. If a handle is already bound here, the Java
				// object exists and creating another would leak it, so the constructor returns.
				if (Handle != IntPtr.Zero)
					return;

				const string __id = "()V";

				try {
					// Allocates a Java object of the runtime type GetType(), so a managed subclass
					// gets its matching Java class, and returns a local reference.
					var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
					// Takes over the local reference before the Java constructor runs, so the
					// wrapper is already bound if the Java side calls back into managed code
					// during construction.
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					// Runs the Java no-argument constructor on the object just bound. It must
					// follow SetHandle, because it uses this wrapper's handle.
					_members.InstanceMethods.FinishCreateInstance (__id, this, null);
				} finally {
				}
			}

			/// <summary>
			/// The key uses '$' because that is the JNI name of the nested Java class.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/MediaBrowser$Flag", typeof (MediaBrowser.Flag));
		}
	}
}
