// Stands in for Xamarin.Forms.Platform.Android's renderers (VisualElementRenderer, ViewRenderer, LabelRenderer,
// EntryRenderer, WebViewRenderer, ElementChangedEventArgs) and image source handlers (IImageSourceHandler for stream sources):
// a renderer is a ViewGroup holding the element's native control and keeping the two in step.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(WebView), typeof(Xamarin.Forms.Platform.Android.WebViewRenderer))]
[assembly: ExportImageSourceHandler(typeof(StreamImageSource), typeof(Xamarin.Forms.Platform.Android.StreamImagesourceHandler))]

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer : IRegisterable
	{
		VisualElement Element { get; }
		global::Android.Views.View View { get; }
		void SetElement(VisualElement element);
	}

	public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer(Context context) : base(context) { }

		public TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;
		global::Android.Views.View IVisualElementRenderer.View => this;
		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null) {
				old.PropertyChanged -= ElementPropertyChanged;
				old.FocusChangeRequested -= FocusChangeRequested;
			}
			Element = element;
			if (element != null) {
				element.PropertyChanged += ElementPropertyChanged;
				element.FocusChangeRequested += FocusChangeRequested;
			}
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
		}

		void ElementPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);
		void FocusChangeRequested(object sender, VisualElement.FocusRequestArgs e) => OnFocusChangeRequested(sender, e);

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
		protected virtual void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e) { }

		protected override void Dispose(bool disposing)
		{
			if (disposing && Element != null) {
				Element.PropertyChanged -= ElementPropertyChanged;
				Element.FocusChangeRequested -= FocusChangeRequested;
				RemoveAllViews();
			}
			base.Dispose(disposing);
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer(Context context) : base(context) { }

		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null) {
				Control.FocusChange -= ControlFocusChange;
				RemoveView(Control);
			}
			Control = control;
			control.FocusChange += ControlFocusChange;
			AddView(control);
		}

		void ControlFocusChange(object sender, FocusChangeEventArgs e) =>
			((IVisualElementController)Element)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.HasFocus);

		protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
		{
			if (Control == null)
				return;
			if (e.Focus)
				e.Result = Control.RequestFocus();
			else {
				Control.ClearFocus();
				e.Result = true;
			}
		}
	}

	public class LabelRenderer : ViewRenderer<Label, TextView>
	{
		public LabelRenderer(Context context) : base(context) { }

		/// <summary>
		/// Only Text reaches the TextView in this stub, unlike Xamarin.Forms' LabelRenderer, which
		/// also applies the label's FormattedText, font, text colour, alignment and line-break
		/// mode.
		/// </summary>
		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);
			if (Control == null)
				SetNativeControl(new TextView(Context));
			if (e.NewElement != null)
				Control.Text = e.NewElement.Text;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Label.TextProperty.PropertyName)
				Control.Text = Element.Text;
		}
	}

	public class FormsEditText : EditText
	{
		public FormsEditText(Context context) : base(context) { }
	}

	// Keeps the element's Text and the edit text's in step both ways.
	public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
	{
		public EntryRenderer(Context context) : base(context) { }

		/// <summary>
		/// Only Text is kept in step in this stub, unlike Xamarin.Forms' EntryRenderer, which also
		/// applies the entry's placeholder, keyboard, password mode, maximum length, text colour
		/// and font, and raises Completed.
		/// </summary>
		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);
			if (Control == null) {
				SetNativeControl(new FormsEditText(Context));
				Control.TextChanged += (s, a) => {
					if (Element != null && Element.Text != Control.Text)
						((IElementController)Element).SetValueFromRenderer(Entry.TextProperty, Control.Text);
				};
			}
			if (e.NewElement != null)
				Control.Text = e.NewElement.Text;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Entry.TextProperty.PropertyName && Control.Text != (Element.Text ?? ""))
				Control.Text = Element.Text;
		}
	}

	// Loads the source's page over HTTP and shows its text with the tags dropped, or the error's text; either way
	// the element then hears Navigated, with the failure result when the page could not be had.
	public class WebViewRenderer : ViewRenderer<WebView, TextView>, IWebViewDelegate
	{
		/// <summary>
		/// Unlike Xamarin.Forms, whose WebViewRenderer hosts an Android.Webkit.WebView that renders
		/// the HTML and runs its scripts, this stub fetches with one shared HttpClient and shows
		/// plain text in a TextView, so no script runs and no layout, link or image appears.
		/// </summary>
		static readonly HttpClient http = new HttpClient();

		public WebViewRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);
			if (Control == null)
				SetNativeControl(new TextView(Context));
			e.NewElement?.Source?.Load(this);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == WebView.SourceProperty.PropertyName)
				Element.Source?.Load(this);
		}

		public void LoadHtml(string html, string baseUrl) => Show(baseUrl, html, WebNavigationResult.Success);

		public async void LoadUrl(string url)
		{
			try {
				using var response = await http.GetAsync(url);
				Show(url, await response.Content.ReadAsStringAsync(), response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure);
			} catch (Exception e) {
				Show(url, e.Message, WebNavigationResult.Failure);
			}
		}

		void Show(string url, string html, WebNavigationResult result)
		{
			if (Element == null)
				return;
			Control.Text = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();
			((IWebViewController)Element).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, Element.Source, url, result));
		}
	}

	public interface IImageSourceHandler : IRegisterable
	{
		Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
	}

	public sealed class StreamImagesourceHandler : IImageSourceHandler
	{
		public async Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
		{
			using var stream = await ((IStreamImageSource)imagesource).GetStreamAsync(cancelationToken).ConfigureAwait(false);
			if (stream == null)
				return null;
			var buffer = new MemoryStream();
			await stream.CopyToAsync(buffer, cancelationToken).ConfigureAwait(false);
			return new global::Android.Graphics.Bitmap(buffer.ToArray());
		}
	}
}
