// Stands in for Mono.Android's Android.Content.Context: the managed side of an app context.
using System;
using Android.Runtime;

namespace Android.Content
{
	public partial class Context : Java.Lang.Object
	{
		protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context() { }
	}
}
