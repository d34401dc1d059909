// Stands in for Mono.Android's Android.Widget.FrameLayout: a ViewGroup stacking its children.
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
	public partial class FrameLayout : ViewGroup
	{
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public FrameLayout(Context context) : base(context) { }
	}
}
