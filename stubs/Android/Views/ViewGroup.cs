// Stands in for Mono.Android's Android.Views.ViewGroup: a view holding child views.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
	public partial class ViewGroup : View
	{
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public ViewGroup(Context context) : base(context) { }
	}
}
