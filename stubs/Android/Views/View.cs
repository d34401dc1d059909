// Stands in for Mono.Android's Android.Views.View: a view that holds its state in managed fields.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
	public partial class View : Java.Lang.Object
	{
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public View(Context context) => Context = context;

		public Context Context { get; }
	}
}
