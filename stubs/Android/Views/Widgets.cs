// Stands in for Mono.Android's view classes (Android.Views, Android.Widget, Android.Text, Android.Util,
// Android.Graphics, Android.Hardware, Android.Media, Android.Support): views hold their state (text,
// children, size, focus) and raise their events on the main looper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;

namespace Android.Views
{
	[Flags] public enum SoftInput { StateVisible = 4, AdjustResize = 16 }

	public interface IViewParent { }

	// A tap: the phone names its target (a view or a Xamarin.Forms element) and what it does there.
	public class MotionEvent : Java.Lang.Object
	{
		public MotionEvent(object target, Action perform) { Target = target; Perform = perform; }
		public object Target { get; }
		public Action Perform { get; }
	}

	public partial class View
	{
		public IViewParent Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public bool KeepScreenOn { get; set; }
		public float Elevation { get; set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool IsAttachedToWindow { get; private set; }
		public bool IsFocused => (Context as Android.App.Activity)?.FocusedView == this;

		public event EventHandler<LayoutChangeEventArgs> LayoutChange;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public bool Post(Action action) { Looper.MainLooper.Post(action); return true; }
		/// <summary>
		/// Android's RequestFocus returns false for a view that cannot take focus; this stub always
		/// returns true and always hands the view to the activity.
		/// </summary>
		public virtual bool RequestFocus() { (Context as Android.App.Activity)?.SetFocus(this); return true; }
		public virtual void ClearFocus() { if (IsFocused) ((Android.App.Activity)Context).SetFocus(null); }
		internal virtual void OnFocusChanged(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

		protected virtual void OnAttachedToWindow() { }
		internal virtual void DispatchAttach(bool attached)
		{
			IsAttachedToWindow = attached;
			if (attached) OnAttachedToWindow(); else ClearFocus();
		}

		// Lays the view out at the given size; children that match their parent follow.
		public virtual void Layout(int width, int height)
		{
			if (width == Width && height == Height)
				return;
			Width = width;
			Height = height;
			LayoutChange?.Invoke(this, new LayoutChangeEventArgs());
		}

		public class LayoutChangeEventArgs : EventArgs { }

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;
			public bool HasFocus { get; }
		}
	}

	public partial class ViewGroup : IViewParent
	{
		readonly List<View> children = new List<View>();

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => children[index];

		public virtual void AddView(View child)
		{
			children.Add(child);
			child.Parent = this;
			if (Width > 0 || Height > 0) LayoutChild(child);
			if (IsAttachedToWindow) child.DispatchAttach(true);
		}

		public virtual void RemoveView(View child)
		{
			if (!children.Remove(child))
				return;
			if (IsAttachedToWindow) child.DispatchAttach(false);
			child.Parent = null;
			OnViewRemoved(child);
		}

		public virtual void RemoveAllViews() { foreach (var child in children.ToArray()) RemoveView(child); }
		public virtual void OnViewRemoved(View child) { }

		internal override void DispatchAttach(bool attached)
		{
			base.DispatchAttach(attached);
			foreach (var child in children.ToArray()) child.DispatchAttach(attached);
		}

		public override void Layout(int width, int height)
		{
			base.Layout(width, height);
			foreach (var child in children.ToArray()) LayoutChild(child);
		}

		void LayoutChild(View child)
		{
			var p = child.LayoutParameters;
			// Android sizes a WrapContent (-2) child to its content; here any negative size other
			// than MatchParent becomes 0.
			int Size(int wanted, int parent) => wanted == LayoutParams.MatchParent ? parent : Math.Max(wanted, 0);
			child.Layout(p == null ? Width : Size(p.Width, Width), p == null ? Height : Size(p.Height, Height));
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}
	}

	// The surface FlvPlayer draws into: it counts the FLV tags played onto it.
	public class TextureView : View
	{
		public TextureView(Context context) : base(context) { }

		public event EventHandler<SurfaceTextureAvailableEventArgs> SurfaceTextureAvailable;
		bool available;
		public int VideoFrames { get; internal set; }
		public int AudioTags { get; internal set; }

		protected override void OnAttachedToWindow()
		{
			Post(() => {
				if (available || !IsAttachedToWindow) return;
				available = true;
				SurfaceTextureAvailable?.Invoke(this, new SurfaceTextureAvailableEventArgs(Width, Height));
			});
		}

		public class SurfaceTextureAvailableEventArgs : EventArgs
		{
			public SurfaceTextureAvailableEventArgs(int width, int height) { Width = width; Height = height; }
			public int Width { get; }
			public int Height { get; }
		}
	}
}

namespace Android.Widget
{
	public class ImageView : Android.Views.View
	{
		public ImageView(Context context) : base(context) { }
		public ScaleType Scale { get; private set; }
		public Android.Graphics.Bitmap Bitmap { get; private set; }
		public void SetScaleType(ScaleType scaleType) => Scale = scaleType;
		public void SetImageBitmap(Android.Graphics.Bitmap bm) => Bitmap = bm;

		public sealed class ScaleType : Java.Lang.Object
		{
			ScaleType(string name) => Name = name;
			public string Name { get; }
			public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
			public override string ToString() => Name;
		}
	}

	public class TextView : Android.Views.View
	{
		public TextView(Context context) : base(context) { }
		public enum BufferType { Normal, Spannable, Editable }

		public event EventHandler TextChanged;
		public Java.Lang.ICharSequence TextFormatted { get; private set; }
		public string Text { get => TextFormatted?.ToString() ?? ""; set => SetText(Android.Text.Html.FromHtml(WebUtility.HtmlEncode(value ?? "")), BufferType.Normal); }
		public int MaxLines { get; private set; } = int.MaxValue;
		public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

		public void SetText(Java.Lang.ICharSequence text, BufferType type)
		{
			TextFormatted = text;
			TextChanged?.Invoke(this, EventArgs.Empty);
		}

		public virtual void SetMaxLines(int maxLines) => MaxLines = maxLines;
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}
}

namespace Java.Lang
{
	public interface ICharSequence : Android.Runtime.IJavaObject { }

}

namespace Android.Text
{
	public interface ISpanned : Java.Lang.ICharSequence { }

	[Flags] public enum FromHtmlOptions { ModeLegacy = 0 }

	// Html.fromHtml: the text without tags, entities decoded.
	public static class Html
	{
		public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

		/// <summary>
		/// Unlike Android's Html.fromHtml, this keeps no styling or link spans and does not
		/// collapse whitespace, so literal newlines and runs of spaces stay in the text.
		/// </summary>
		public static ISpanned FromHtml(string source, FromHtmlOptions flags)
		{
			source = Regex.Replace(source ?? "", @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
			return new Spanned(WebUtility.HtmlDecode(Regex.Replace(source, "<[^>]*>", "")));
		}

		sealed class Spanned : Java.Lang.Object, ISpanned
		{
			readonly string text;
			public Spanned(string text) => this.text = text;
			public override string ToString() => text;
		}
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod : Android.Runtime.IJavaObject { }

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static IMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 3f;
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
	}

	public class TypedValue : Java.Lang.Object
	{
		/// <summary>
		/// Sp is scaled by Density here, whereas Android scales it by ScaledDensity, which follows
		/// the user's font size.
		/// </summary>
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit == ComplexUnitType.Px ? value : value * metrics.Density;
	}
}

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		/// <summary>
		/// Android's Bitmap has no public constructor and holds decoded pixels; this stub keeps the
		/// raw bytes it is given, without decoding them.
		/// </summary>
		public Bitmap(byte[] data) => Data = data;
		public byte[] Data { get; }
	}
}

namespace Android.Hardware
{
	public class Camera : Java.Lang.Object
	{
		public static int NumberOfCameras => Camera2.CameraManager.Installed;
	}
}

namespace Android.Hardware.Camera2
{
	public class CameraManager : Java.Lang.Object
	{
		// The stand-in device's cameras; the phone may set it.
		public static int Installed { get; set; } = 2;
		public string[] GetCameraIdList() => Enumerable.Range(0, Installed).Select(i => i.ToString()).ToArray();
	}
}

namespace Android.Media
{
	[Flags] public enum GetDevicesTargets { Inputs = 1, Outputs = 2 }

	public class AudioDeviceInfo : Java.Lang.Object { }

	public class AudioManager : Java.Lang.Object
	{
		// The stand-in device's microphones; the phone may set it.
		public static int Microphones { get; set; } = 1;

		/// <summary>
		/// Only microphones are reported: Outputs adds nothing here, while Android also lists the
		/// device's speakers and other outputs.
		/// </summary>
		public AudioDeviceInfo[] GetDevices(GetDevicesTargets flags) =>
			Enumerable.Range(0, flags.HasFlag(GetDevicesTargets.Inputs) ? Microphones : 0).Select(_ => new AudioDeviceInfo()).ToArray();
	}
}

namespace Android.Support.V7.Widget
{
	public class CardView : Android.Widget.FrameLayout
	{
		public CardView(Context context) : base(context) { }
		public float Radius { get; set; }
	}
}

namespace Android.Support.V4.View
{
	public static class ViewCompat
	{
		public static void SetElevation(Android.Views.View view, float elevation) => view.Elevation = elevation;
	}
}
