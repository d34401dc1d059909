// Stands in for Mono.Android's Java.Lang.Object: a managed peer holding a global reference into the stand-in JVM
// (Runtime.cs). A managed subclass built with `new` gets a Java object of its own: an Acw that calls back into it.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
	[Register("java/lang/Object", DoNotGenerateAcw = true)]
	public partial class Object : IJavaObject, IJavaPeerable
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));
		IntPtr handle;

		public Object(IntPtr handle, JniHandleOwnership transfer) => SetHandle(handle, transfer);

		public Object() => SetHandle(Jvm.NewLocalRef(new Jvm.Acw(Jvm.AcwName(GetType()))), JniHandleOwnership.TransferLocalRef);

		public IntPtr Handle => handle;
		public JniObjectReference PeerReference => new(handle);
		public virtual JniPeerMembers JniPeerMembers => _members;
		protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;
		protected virtual Type ThresholdType => typeof(Object);

		protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
		{
			if (value == IntPtr.Zero)
				return;
			handle = transfer == JniHandleOwnership.TransferGlobalRef ? value : JNIEnv.NewGlobalRef(value);
			if (transfer == JniHandleOwnership.TransferLocalRef)
				JNIEnv.DeleteLocalRef(value);
			Jvm.Attach(Jvm.Deref(handle), this);
		}

		public void Dispose() => Dispose(true);

		protected virtual void Dispose(bool disposing)
		{
			if (handle == IntPtr.Zero)
				return;
			Jvm.Detach(Jvm.Deref(handle), this);
			JNIEnv.DeleteGlobalRef(handle);
			handle = IntPtr.Zero;
		}

		// The Java object's toString; one the managed side implements (an Acw) has java.lang.Object's, here the managed type's name.
		public override string ToString() => Jvm.Deref(handle) is { } target and not Jvm.Acw ? target.ToString() : base.ToString();

		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
			=> GetObject<T>(handle, transfer);

		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
			=> (T)GetObject(handle, transfer, typeof(T));

		internal static object GetObject(IntPtr handle, JniHandleOwnership transfer, Type type)
		{
			if (handle == IntPtr.Zero)
				return null;
			if (Jvm.PeerOf(Jvm.Deref(handle)) is var peer && type.IsInstanceOfType(peer)) {
				Jvm.Take(handle, transfer);
				return peer;
			}
			if (type.IsAbstract)
				type = type.Assembly.GetType(type.FullName + "Invoker", true);
			return Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
				null, new object[] { handle, transfer }, null);
		}
	}
}
