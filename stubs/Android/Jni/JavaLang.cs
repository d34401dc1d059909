// Stands in for Mono.Android's peer classes the libvlc binding names: Java.Lang.Enum, Java.Util.HashSet,
// Android.Net.Uri, Android.Util.IAttributeSet. Their Java objects are the JavaSide.* classes.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
	[Register("java/lang/Enum", DoNotGenerateAcw = true)]
	public abstract class Enum : Object
	{
		protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}

namespace Java.Util
{
	[Register("java/util/HashSet", DoNotGenerateAcw = true)]
	public class HashSet : Java.Lang.Object
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("java/util/HashSet", typeof(HashSet));
		public override JniPeerMembers JniPeerMembers => _members;
		protected HashSet(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>
		/// Only size() is bound in this stub, unlike Mono.Android's Java.Util.HashSet, which also
		/// binds add, contains, remove, iterator and the rest of the Set API.
		/// </summary>
		public unsafe int Size() => _members.InstanceMethods.InvokeVirtualInt32Method("size.()I", this, null);
	}
}

namespace Android.Net
{
	[Register("android/net/Uri", DoNotGenerateAcw = true)]
	public class Uri : Java.Lang.Object
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("android/net/Uri", typeof(Uri));
		public override JniPeerMembers JniPeerMembers => _members;
		protected Uri(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public static unsafe Uri Parse(string uriString)
		{
			IntPtr s = JNIEnv.NewString(uriString);
			try {
				var a = new JniArgumentValue(s);
				return GetObject<Uri>(_members.StaticMethods.InvokeObjectMethod("parse.(Ljava/lang/String;)Landroid/net/Uri;", &a).Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef(s);
			}
		}
	}
}

namespace Android.Util
{
	[Register("android/util/AttributeSet", "", "")]
	public interface IAttributeSet : IJavaObject { }
}
