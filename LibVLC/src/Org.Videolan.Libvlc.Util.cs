/*
 * Lets managed code drive Java classes through JNI. Each wrapper holds a Java object handle and
 * resolves Java members by name and signature through a static JniPeerMembers table. Dumper builds
 * its Java peer from a Uri, a file path and a listener, then forwards Start and Cancel as virtual
 * Java calls. Java calls to those methods come back through static n_ callbacks whose delegates
 * are created on first use and cached. Listener events reach Java listeners through
 * IListenerInvoker, or become managed EventHandler events through IListenerImplementor. Extensions
 * and HWDecoderUtil read Java static fields and methods, including two Java enums, anew on every
 * access.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace Org.Videolan.Libvlc.Util {
	// Metadata.xml XPath class reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Dumper']"
	[global::Android.Runtime.Register ("org/videolan/libvlc/util/Dumper", DoNotGenerateAcw=true)]
	public class Dumper : global::Java.Lang.Object {
		/// <summary>
		/// Cached delegate for the Java-to-managed cancel callback. It stays null until
		/// GetCancelHandler first runs.
		/// </summary>
		private static Delegate cb_cancel;
#pragma warning disable 0169
		/// <summary>
		/// The Register attribute on Cancel names this method as its connector. The delegate is
		/// built once around n_Cancel and returned on every later call.
		/// </summary>
		static Delegate GetCancelHandler ()
		{
			if (cb_cancel == null)
				cb_cancel = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Cancel);
			return cb_cancel;
		}

		/// <summary>
		/// Entry point for Java calls to cancel, given the JNI environment and the Java object's
		/// handle. DoNotTransfer finds or creates the managed peer without taking ownership of that
		/// handle. The call then goes to the virtual Cancel, so an override in a managed subclass
		/// runs.
		/// </summary>
		static void n_Cancel (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Videolan.Libvlc.Util.Dumper __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.Dumper> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Cancel ();
		}
#pragma warning restore 0169

		/// <summary>
		/// JNI class handle for the Java Dumper class, read from the shared _members table rather
		/// than looked up again.
		/// </summary>
		static internal IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType give the Java.Lang.Object base the Java class and
		/// managed type this binding stands for. Both come from _members, so they always agree with
		/// each other.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object handle. The transfer argument decides whether this wrapper
		/// takes over the reference it is given.
		/// </summary>
		protected Dumper (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached delegate for the start callback, null until GetStartHandler first runs.
		/// </summary>
		static Delegate cb_start;
#pragma warning disable 0169
		/// <summary>
		/// Named as the connector in the Register attribute on Start. It creates the delegate
		/// around n_Start once and reuses it after that.
		/// </summary>
		static Delegate GetStartHandler ()
		{
			if (cb_start == null)
				cb_start = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Start);
			return cb_start;
		}

		/// <summary>
		/// Java calls to start arrive here and are sent to the virtual Start on the managed peer,
		/// without taking ownership of the handle.
		/// </summary>
		static void n_Start (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Videolan.Libvlc.Util.Dumper __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.Dumper> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Start ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath constructor reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Dumper']/constructor[@name='Dumper' and count(parameter)=3 and parameter[1][@type='android.net.Uri'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='org.videolan.libvlc.util.Dumper.Listener']]"
		[Register (".ctor", "(Landroid/net/Uri;Ljava/lang/String;Lorg/videolan/libvlc/util/Dumper$Listener;)V", "")]
		public unsafe Dumper (global::Android.Net.Uri? uri, string filepath, global::Org.Videolan.Libvlc.Util.Dumper.IListener? listener) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Handle is already non-zero when this peer is being made for an existing Java
			// instance. Returning early avoids constructing a second Java object.
			if (Handle != IntPtr.Zero)
				return;

			// The path becomes a new Java string local reference, which the finally block deletes
			// whether or not construction throws.
			IntPtr native_filepath = JNIEnv.NewString (filepath);
			try {
				// Three arguments follow the constructor signature order: Uri, String, Listener. A
				// null uri or listener is passed as IntPtr.Zero, which JNI treats as a null
				// reference.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((object?) uri == null ? IntPtr.Zero : ((global::Java.Lang.Object) uri).Handle);
				__args [1] = new JniArgumentValue (native_filepath);
				__args [2] = new JniArgumentValue (listener == null ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				// StartCreateInstance allocates the Java object and SetHandle then takes ownership
				// of the returned local reference. Only after that does FinishCreateInstance run
				// the Java constructor with the same arguments, so the peer is already bound when
				// the constructor executes.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/net/Uri;Ljava/lang/String;Lorg/videolan/libvlc/util/Dumper$Listener;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Landroid/net/Uri;Ljava/lang/String;Lorg/videolan/libvlc/util/Dumper$Listener;)V", this, __args);
			} finally {
				// Frees the path string's local reference. Without this, each construction would
				// leave one JNI local reference behind.
				JNIEnv.DeleteLocalRef (native_filepath);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Dumper']/method[@name='cancel' and count(parameter)=0]"
		[Register ("cancel", "()V", "GetCancelHandler")]
		public virtual unsafe void Cancel ()
		{
			// The id joins the Java method name and its JNI signature, and _members resolves it.
			// The call is virtual, so a Java subclass override of cancel is honoured; null means
			// no arguments.
			const string __id = "cancel.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Dumper']/method[@name='start' and count(parameter)=0]"
		[Register ("start", "()V", "GetStartHandler")]
		public virtual unsafe void Start ()
		{
			// Same lookup and virtual dispatch as Cancel, here for the no-argument start method.
			const string __id = "start.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}


		/// <summary>
		/// One member table per class, shared by every wrapper method and property. It supplies the
		/// class handle and resolves method and field lookups.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/Dumper", typeof (Dumper));

		// Metadata.xml XPath class reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Dumper.Listener']"
		[Register ("org/videolan/libvlc/util/Dumper$Listener", DoNotGenerateAcw=true)]
		internal class IListenerInvoker : global::Java.Lang.Object, global::Org.Videolan.Libvlc.Util.Dumper.IListener {
			/// <summary>
			/// Global reference to the runtime class of the wrapped Java object, not to the
			/// Listener interface. Method IDs are looked up against it, and Dispose releases it.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// Handle of the Listener interface itself. Validate uses it for the instance-of check.
			/// </summary>
			static IntPtr java_class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get {
					return _members;
				}
			}

			/// <summary>
			/// Returns the concrete class of the wrapped object rather than the interface class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wraps a Java handle as an IListener. The transfer argument decides who owns the
			/// passed reference afterwards.
			/// </summary>
			public static global::Org.Videolan.Libvlc.Util.Dumper.IListener GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.Dumper.IListener> (handle, transfer);
			}

			/// <summary>
			/// Runs as the base-constructor argument, so it executes before any wrapper state
			/// exists. An object that does not implement Listener raises InvalidCastException
			/// naming both classes, and no invoker is built for it.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "org.videolan.libvlc.util.Dumper.Listener"));
				return handle;
			}

			/// <summary>
			/// Deletes the global class reference and then zeroes it, so a second Dispose skips the
			/// delete. Only after that does the base release the object handle.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (class_ref);
				class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// GetObjectClass returns a local reference that is only valid during the current
			/// native call. It is promoted to a global reference so it outlives the call, and the
			/// local one is freed at once.
			/// </summary>
			public IListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}
			/// <summary>
			/// Cached delegate for Java onFinish calls, created by GetOnFinish_ZHandler.
			/// </summary>
			static Delegate cb_onFinish_Z;
#pragma warning disable 0169
			/// <summary>
			/// The Register attribute on IListener.OnFinish names this method with IListenerInvoker
			/// as its connector. Java calls to onFinish on a managed implementation are therefore
			/// routed through the delegate it returns.
			/// </summary>
			static Delegate GetOnFinish_ZHandler ()
			{
				if (cb_onFinish_Z == null)
					cb_onFinish_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_OnFinish_Z);
				return cb_onFinish_Z;
			}

			/// <summary>
			/// Finds the managed IListener behind the Java handle and passes the boolean through
			/// unchanged.
			/// </summary>
			static void n_OnFinish_Z (IntPtr jnienv, IntPtr native__this, bool p0)
			{
				global::Org.Videolan.Libvlc.Util.Dumper.IListener __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.Dumper.IListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.OnFinish (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for onFinish(Z)V. It is zero until the first OnFinish call and then reused
			/// for this invoker's lifetime.
			/// </summary>
			IntPtr id_onFinish_Z;
			public unsafe void OnFinish (bool p0)
			{
				// The lookup uses class_ref, the object's concrete class, so the ID matches the
				// method actually implemented there.
				if (id_onFinish_Z == IntPtr.Zero)
					id_onFinish_Z = JNIEnv.GetMethodID (class_ref, "onFinish", "(Z)V");
				// Packs the boolean into a single JValue and calls the void Java method on the
				// wrapped listener object.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				JNIEnv.CallVoidMethod  (Handle, id_onFinish_Z, __args);
			}

			/// <summary>
			/// Cached delegate for Java onProgress calls, created on first request.
			/// </summary>
			static Delegate cb_onProgress_F;
#pragma warning disable 0169
			/// <summary>
			/// Named as the connector for IListener.OnProgress. The delegate around n_OnProgress_F
			/// is built once and reused.
			/// </summary>
			static Delegate GetOnProgress_FHandler ()
			{
				if (cb_onProgress_F == null)
					cb_onProgress_F = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, float>) n_OnProgress_F);
				return cb_onProgress_F;
			}

			/// <summary>
			/// Java onProgress calls land here, and the float is handed to the managed listener
			/// unchanged.
			/// </summary>
			static void n_OnProgress_F (IntPtr jnienv, IntPtr native__this, float p0)
			{
				global::Org.Videolan.Libvlc.Util.Dumper.IListener __this = global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.Dumper.IListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.OnProgress (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for onProgress(F)V, looked up lazily on the first OnProgress call.
			/// </summary>
			IntPtr id_onProgress_F;
			public unsafe void OnProgress (float p0)
			{
				if (id_onProgress_F == IntPtr.Zero)
					id_onProgress_F = JNIEnv.GetMethodID (class_ref, "onProgress", "(F)V");
				// One float argument, passed as a JValue to the void Java method.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				JNIEnv.CallVoidMethod  (Handle, id_onProgress_F, __args);
			}

			static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/Dumper$Listener", typeof (IListenerInvoker));
		}

		/// <summary>
		/// Carries the boolean from onFinish to event handlers, exposed unchanged as P0.
		/// </summary>
		public class FinishEventArgs : global::System.EventArgs {

			public FinishEventArgs (bool p0)
			{
				this.p0 = p0;
			}

			bool p0;

			public bool P0 {
				get { return p0; }
			}
		}

		/// <summary>
		/// Carries the float from onProgress to event handlers, exposed unchanged as P0.
		/// </summary>
		public class ProgressEventArgs : global::System.EventArgs {

			public ProgressEventArgs (float p0)
			{
				this.p0 = p0;
			}

			float p0;

			public float P0 {
				get { return p0; }
			}
		}

		/// <summary>
		/// Backed by a Java class registered under the name shown, whose listener methods call into
		/// this object. Each call is turned into an EventHandler invocation with the stored sender.
		/// </summary>
		[global::Android.Runtime.Register ("mono/org/videolan/libvlc/util/Dumper_ListenerImplementor")]
		internal sealed class IListenerImplementor : global::Java.Lang.Object, IListener {

			object sender;
			
			/// <summary>
			/// The Java instance is created with its no-argument constructor, and its local
			/// reference is handed to the base with TransferLocalRef. FinishCreateInstance then
			/// runs that constructor once the managed peer owns the handle.
			/// </summary>
			public IListenerImplementor (object sender) : base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/org/videolan/libvlc/util/Dumper_ListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
			{
				global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
				// Stored for use as the sender argument of every event this implementor raises.
				this.sender = sender;
			}

			/// <summary>
			/// Delegate field for finish events. Several handlers can be combined into it, and null
			/// means nobody listens.
			/// </summary>
			public EventHandler<global::Org.Videolan.Libvlc.Util.Dumper.FinishEventArgs> OnFinishHandler;
			public void OnFinish (bool p0)
			{
				// Copying to a local first means a handler removed between the null check and the
				// call cannot cause a null invocation. With no handler, the call does nothing.
				var __h = OnFinishHandler;
				if (__h != null)
					__h (sender, new global::Org.Videolan.Libvlc.Util.Dumper.FinishEventArgs (p0));
			}

			/// <summary>
			/// Delegate field for progress events. Null means progress calls are ignored.
			/// </summary>
			public EventHandler<global::Org.Videolan.Libvlc.Util.Dumper.ProgressEventArgs> OnProgressHandler;
			public void OnProgress (float p0)
			{
				// Same local copy before the null check as in OnFinish, so the invocation uses one
				// consistent delegate.
				var __h = OnProgressHandler;
				if (__h != null)
					__h (sender, new global::Org.Videolan.Libvlc.Util.Dumper.ProgressEventArgs (p0));
			}

			/// <summary>
			/// Returns true only when both handler fields are null. That lets a caller tell when
			/// the implementor no longer forwards anything.
			/// </summary>
			internal static bool __IsEmpty (IListenerImplementor value)
			{
				return value.OnFinishHandler == null && value.OnProgressHandler == null;
			}
			
		}

		/// <summary>
		/// The third Register argument names IListenerInvoker as the type used to wrap Java objects
		/// that implement this interface.
		/// </summary>
		[Register ("org/videolan/libvlc/util/Dumper$Listener", "", "Org.Videolan.Libvlc.Util.Dumper/IListenerInvoker")]
		public interface IListener : IJavaObject, IDisposable, IJavaPeerable {

			// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Dumper.Listener']/method[@name='onFinish' and count(parameter)=1 and parameter[1][@type='boolean']]"
			[Register ("onFinish", "(Z)V", "GetOnFinish_ZHandler:Org.Videolan.Libvlc.Util.Dumper/IListenerInvoker, LibVLC")]
			void OnFinish (bool p0);

			// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Dumper.Listener']/method[@name='onProgress' and count(parameter)=1 and parameter[1][@type='float']]"
			[Register ("onProgress", "(F)V", "GetOnProgress_FHandler:Org.Videolan.Libvlc.Util.Dumper/IListenerInvoker, LibVLC")]
			void OnProgress (float p0);

		}
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Extensions']"
	[global::Android.Runtime.Register ("org/videolan/libvlc/util/Extensions", DoNotGenerateAcw=true)]
	public class Extensions : global::Java.Lang.Object {

		/// <summary>
		/// JNI class handle for the Java Extensions class, taken from _members.
		/// </summary>
		static internal IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java Extensions object, taking ownership as transfer directs.
		/// </summary>
		protected Extensions (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Extensions']/field[@name='AUDIO']"
		[Register ("AUDIO")]
		public static global::Java.Util.HashSet Audio {
			get {
				// Reads the static AUDIO field, identified by name and JNI type, on every access.
				// TransferLocalRef lets the wrapper take over the local reference that
				// GetObjectValue returns.
				var __v = _members.StaticFields.GetObjectValue ("AUDIO.Ljava/util/HashSet;");
				return global::Java.Lang.Object.GetObject<global::Java.Util.HashSet> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Extensions']/field[@name='PLAYLIST']"
		[Register ("PLAYLIST")]
		public static global::Java.Util.HashSet Playlist {
			get {
				// Same pattern for PLAYLIST: a fresh static-field read on each access, with the
				// local reference transferred to the wrapper.
				var __v = _members.StaticFields.GetObjectValue ("PLAYLIST.Ljava/util/HashSet;");
				return global::Java.Lang.Object.GetObject<global::Java.Util.HashSet> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Extensions']/field[@name='SUBTITLES']"
		[Register ("SUBTITLES")]
		public static global::Java.Util.HashSet Subtitles {
			get {
				// Same pattern for SUBTITLES, read from Java on each access.
				var __v = _members.StaticFields.GetObjectValue ("SUBTITLES.Ljava/util/HashSet;");
				return global::Java.Lang.Object.GetObject<global::Java.Util.HashSet> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Extensions']/field[@name='VIDEO']"
		[Register ("VIDEO")]
		public static global::Java.Util.HashSet Video {
			get {
				// Same pattern for VIDEO, read from Java on each access.
				var __v = _members.StaticFields.GetObjectValue ("VIDEO.Ljava/util/HashSet;");
				return global::Java.Lang.Object.GetObject<global::Java.Util.HashSet> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='Extensions']/constructor[@name='Extensions' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe Extensions () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creating a Java object when this peer is being made for an existing Java
			// instance.
			if (Handle != IntPtr.Zero)
				return;

			// The finally block is empty because the no-argument constructor has no local
			// references to free.
			try {
				var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		/// <summary>
		/// Member table for the Extensions class, used by the static field reads and the
		/// constructor.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/Extensions", typeof (Extensions));
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil']"
	[global::Android.Runtime.Register ("org/videolan/libvlc/util/HWDecoderUtil", DoNotGenerateAcw=true)]
	public class HWDecoderUtil : global::Java.Lang.Object {

		/// <summary>
		/// JNI class handle for the Java HWDecoderUtil class.
		/// </summary>
		static internal IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java HWDecoderUtil object handle.
		/// </summary>
		protected HWDecoderUtil (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil']/constructor[@name='HWDecoderUtil' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe HWDecoderUtil () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Returns early when the handle was already set for an existing Java instance.
			if (Handle != IntPtr.Zero)
				return;

			try {
				var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil']/method[@name='getAudioOutputFromDevice' and count(parameter)=0]"
		public static unsafe global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput? AudioOutputFromDevice {
			[Register ("getAudioOutputFromDevice", "()Lorg/videolan/libvlc/util/HWDecoderUtil$AudioOutput;", "")]
			get {
				const string __id = "getAudioOutputFromDevice.()Lorg/videolan/libvlc/util/HWDecoderUtil$AudioOutput;";
				// Calls the static Java getter with no arguments each time the property is read.
				// The returned local reference passes to the wrapper; the property type is
				// declared nullable.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil']/method[@name='getDecoderFromDevice' and count(parameter)=0]"
		public static unsafe global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder? DecoderFromDevice {
			[Register ("getDecoderFromDevice", "()Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;", "")]
			get {
				const string __id = "getDecoderFromDevice.()Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;";
				// Same static call pattern, returning the Decoder constant the Java side reports.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}


		/// <summary>
		/// Member table shared by the HWDecoderUtil constructor and its static properties.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/HWDecoderUtil", typeof (HWDecoderUtil));

		// Metadata.xml XPath class reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.Decoder']"
		[global::Android.Runtime.Register ("org/videolan/libvlc/util/HWDecoderUtil$Decoder", DoNotGenerateAcw=true)]
		public sealed class Decoder : global::Java.Lang.Enum {

			/// <summary>
			/// JNI class handle for the Java Decoder enum.
			/// </summary>
			static internal IntPtr java_class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get {
					return _members;
				}
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal, so only this binding wraps Java enum constants. Managed code gets
			/// instances through the static properties, ValueOf and Values.
			/// </summary>
			internal Decoder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.Decoder']/field[@name='ALL']"
			[Register ("ALL")]
			public static global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder All {
				get {
					// Each constant is a static field read on every access, with the local
					// reference handed to the wrapper.
					var __v = _members.StaticFields.GetObjectValue ("ALL.Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;");
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.Decoder']/field[@name='MEDIACODEC']"
			[Register ("MEDIACODEC")]
			public static global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder Mediacodec {
				get {
					// Same static-field read for MEDIACODEC.
					var __v = _members.StaticFields.GetObjectValue ("MEDIACODEC.Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;");
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.Decoder']/field[@name='NONE']"
			[Register ("NONE")]
			public static global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder None {
				get {
					// Same static-field read for NONE.
					var __v = _members.StaticFields.GetObjectValue ("NONE.Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;");
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.Decoder']/field[@name='OMX']"
			[Register ("OMX")]
			public static global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder Omx {
				get {
					// Same static-field read for OMX.
					var __v = _members.StaticFields.GetObjectValue ("OMX.Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;");
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.Decoder']/field[@name='UNKNOWN']"
			[Register ("UNKNOWN")]
			public static global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder Unknown {
				get {
					// Same static-field read for UNKNOWN.
					var __v = _members.StaticFields.GetObjectValue ("UNKNOWN.Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;");
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.Decoder']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;", "")]
			public static unsafe global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder ValueOf (string name)
			{
				// The name becomes a Java string and is passed to Java's valueOf. Deleting it in
				// finally releases it even when the call throws, as Java enum valueOf does for a
				// name matching no constant.
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;", __args);
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.Decoder']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;", "")]
			public static unsafe global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder[] Values ()
			{
				const string __id = "values.()[Lorg/videolan/libvlc/util/HWDecoderUtil$Decoder;";
				// Java's values() returns the constants in declaration order. GetArray takes over
				// the array reference and builds a managed array of Decoder wrappers.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				return (global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Org.Videolan.Libvlc.Util.HWDecoderUtil.Decoder));
			}

			/// <summary>
			/// Member table for the Decoder enum, used by every constant and static method above.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/HWDecoderUtil$Decoder", typeof (Decoder));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.AudioOutput']"
		[global::Android.Runtime.Register ("org/videolan/libvlc/util/HWDecoderUtil$AudioOutput", DoNotGenerateAcw=true)]
		public sealed class AudioOutput : global::Java.Lang.Enum {

			/// <summary>
			/// JNI class handle for the Java AudioOutput enum.
			/// </summary>
			static internal IntPtr java_class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get {
					return _members;
				}
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal, so AudioOutput values come only from Java through the properties, ValueOf
			/// and Values.
			/// </summary>
			internal AudioOutput (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.AudioOutput']/field[@name='ALL']"
			[Register ("ALL")]
			public static global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput All {
				get {
					// Reads the ALL constant from its Java static field on every access.
					var __v = _members.StaticFields.GetObjectValue ("ALL.Lorg/videolan/libvlc/util/HWDecoderUtil$AudioOutput;");
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.AudioOutput']/field[@name='AUDIOTRACK']"
			[Register ("AUDIOTRACK")]
			public static global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput Audiotrack {
				get {
					// Reads AUDIOTRACK the same way.
					var __v = _members.StaticFields.GetObjectValue ("AUDIOTRACK.Lorg/videolan/libvlc/util/HWDecoderUtil$AudioOutput;");
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.AudioOutput']/field[@name='OPENSLES']"
			[Register ("OPENSLES")]
			public static global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput Opensles {
				get {
					// Reads OPENSLES the same way.
					var __v = _members.StaticFields.GetObjectValue ("OPENSLES.Lorg/videolan/libvlc/util/HWDecoderUtil$AudioOutput;");
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.AudioOutput']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lorg/videolan/libvlc/util/HWDecoderUtil$AudioOutput;", "")]
			public static unsafe global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput ValueOf (string name)
			{
				// Converts the name to a Java string for valueOf. The reference is freed in
				// finally whether the lookup succeeds or throws.
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lorg/videolan/libvlc/util/HWDecoderUtil$AudioOutput;", __args);
					return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.videolan.libvlc.util']/class[@name='HWDecoderUtil.AudioOutput']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lorg/videolan/libvlc/util/HWDecoderUtil$AudioOutput;", "")]
			public static unsafe global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput[] Values ()
			{
				const string __id = "values.()[Lorg/videolan/libvlc/util/HWDecoderUtil$AudioOutput;";
				// Turns the Java array from values() into a managed AudioOutput array, taking
				// ownership of the array reference.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				return (global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Org.Videolan.Libvlc.Util.HWDecoderUtil.AudioOutput));
			}

			/// <summary>
			/// Member table for the AudioOutput enum, shared by its constants and static methods.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/HWDecoderUtil$AudioOutput", typeof (AudioOutput));
		}
	}
}
