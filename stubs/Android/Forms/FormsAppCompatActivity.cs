// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and its Platform: shows the
// application's MainPage, modal pages and popups; sends the page lifecycle; hands alerts, action sheets
// and prompts to the phone as dialogs; creates renderers for elements whose type has an ExportRenderer.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Widget;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		readonly List<Dialog> dialogs = new List<Dialog>();
		readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
		readonly HashSet<Page> hooked = new HashSet<Page>();
		readonly List<Uri> openedUris = new List<Uri>();
		List<Page> shown = new List<Page>();
		VisualElement focusedElement;
		bool syncPosted, started, paused, destroyed;

		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }
		internal static FormsAppCompatActivity Current { get; private set; }

		public Application Application { get; private set; }
		public FrameLayout Content { get; private set; }
		public IReadOnlyList<Page> VisiblePages => shown;
		public Dialog CurrentDialog => dialogs.FirstOrDefault();
		public IReadOnlyList<Uri> OpenedUris => openedUris;
		public bool KeyboardShown => CurrentFocus is EditText || focusedElement != null;
		public IVisualElementRenderer GetRenderer(VisualElement element) => element != null && renderers.TryGetValue(element, out var r) ? r : null;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			Current = this;
			global::Android.App.Application.Context ??= this;
			Content = new FrameLayout(this);
			Content.Layout(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
			Content.DispatchAttach(true);
		}

		protected void LoadApplication(Application application)
		{
			Application = application;
			application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) ScheduleSync(); };
			application.ModalPushed += (s, e) => ScheduleSync();
			application.ModalPopped += (s, e) => ScheduleSync();
			application.DescendantAdded += (s, e) => ScheduleSync();
			application.DescendantRemoved += (s, e) => ScheduleSync();
			PopupNavigation.Instance.Pushed += (s, e) => ScheduleSync();
			PopupNavigation.Instance.Popped += (s, e) => ScheduleSync();
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
				ShowDialog(new Dialog(a.Title, a.Message, new[] { a.Accept, a.Cancel }, answer => a.SetResult(answer == a.Accept))));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
				ShowDialog(new Dialog(a.Title, null, new[] { a.Destruction }.Concat(a.Buttons).Append(a.Cancel).ToArray(), a.SetResult)));
			MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
				ShowDialog(new Dialog(a.Title, a.Message, new[] { a.Accept, a.Cancel }, answer => a.SetResult(answer == a.Cancel ? null : answer == a.Accept ? a.InitialValue ?? "" : answer), true)));
			Sync();
		}

		protected override void OnStart()
		{
			if (!started)
				Application?.SendStart();
			started = true;
		}

		protected override void OnResume()
		{
			if (paused)
				Application?.SendResume();
			paused = false;
		}

		/// <summary>
		/// Here Sleep is sent on every pause, and Resume on the next resume after a pause.
		/// Xamarin.Forms instead sends Sleep when a paused activity stops and Resume when it
		/// restarts.
		/// </summary>
		protected override void OnPause()
		{
			paused = true;
			Application?.SendSleep();
		}

		protected override void OnDestroy()
		{
			destroyed = true;
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
			foreach (var page in shown.AsEnumerable().Reverse())
				page.SendDisappearing();
			shown.Clear();
			foreach (var element in renderers.Keys.ToList())
				RemoveRenderer(element);
			while (PopupNavigation.Instance.PopupStack.Count > 0)
				PopupNavigation.Instance.PopAsync();
		}

		public override void OnBackPressed()
		{
			var page = Application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Application?.MainPage;
			if (page?.SendBackButtonPressed() != true)
				base.OnBackPressed();
		}

		public override void Finish()
		{
			base.Finish();
			// After finishing, this activity runs its own pause, stop and destroy on the main
			// looper; on Android the system does that.
			Looper.MainLooper.Post(() => { PerformPause(); PerformStop(); PerformDestroy(); });
		}

		internal void OpenUri(Uri uri)
		{
			openedUris.Add(uri);
			ScheduleSync();
		}

		public void ShowDialog(Dialog dialog)
		{
			dialog.Closed += () => { dialogs.Remove(dialog); ScheduleSync(); };
			dialogs.Add(dialog);
		}

		// A tap on an entry focuses it: through its renderer when it has one, or else directly.
		public void Focus(VisualElement element)
		{
			if (renderers.ContainsKey(element)) {
				element.Focus();
				return;
			}
			if (focusedElement == element)
				return;
			ClearElementFocus();
			CurrentFocus?.ClearFocus();
			focusedElement = element;
			((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
		}

		void ClearElementFocus()
		{
			var element = focusedElement;
			focusedElement = null;
			if (element != null)
				((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
		}

		public override bool DispatchTouchEvent(global::Android.Views.MotionEvent ev)
		{
			if (focusedElement != null && ev.Target != focusedElement)
				ClearElementFocus();
			return base.DispatchTouchEvent(ev);
		}

		protected override bool IsTouchOn(global::Android.Views.View view, global::Android.Views.MotionEvent ev) =>
			base.IsTouchOn(view, ev) || GetRenderer(ev.Target as VisualElement) is IVisualElementRenderer r && (r.View == view || r.View == view.Parent);

		public void ScheduleSync()
		{
			if (syncPosted || destroyed)
				return;
			syncPosted = true;
			Looper.MainLooper.Post(Sync);
		}

		static IEnumerable<Page> Shown(Page page)
		{
			if (page == null)
				yield break;
			yield return page;
			var inner = page is FlyoutPage f ? f.Detail : (page as IPageContainer<Page>)?.CurrentPage;
			foreach (var p in Shown(inner))
				yield return p;
		}

		// Brings the lifecycle and the renderers in line with what is on screen: pages no longer shown
		// disappear, newly shown ones appear, and elements of the pages still open keep their renderers.
		public void Sync()
		{
			syncPosted = false;
			var main = Application?.MainPage;
			if (main == null || destroyed)
				return;
			var modals = main.Navigation.ModalStack;
			var popups = PopupNavigation.Instance.PopupStack;
			var roots = new[] { main }.Concat(modals).Concat(popups).ToList();
			var live = roots.Concat(roots.SelectMany(r => ((IElementController)r).Descendants())).ToList();
			for (int i = 0; i < live.Count; i++)
				if (live[i] is ListView list)
					foreach (var cell in Cells(list))
						live.AddRange(Enumerable.Prepend(((IElementController)cell).Descendants(), cell));
			foreach (var page in live.OfType<Page>()) {
				page.IsPlatformEnabled = true;
				if (page is FlyoutPage && hooked.Add(page))
					page.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(FlyoutPage.IsPresented)) ScheduleSync(); };
			}

			var visible = Shown(modals.LastOrDefault() ?? main).Concat(popups.SelectMany(Shown)).ToList();
			var gone = shown.Except(visible).Reverse().ToList();
			var added = visible.Except(shown).ToList();
			shown = visible;
			foreach (var page in gone)
				page.SendDisappearing();
			foreach (var page in added)
				page.SendAppearing();

			var liveSet = new HashSet<Element>(live);
			foreach (var element in renderers.Keys.Where(e => !liveSet.Contains(e)).ToList())
				RemoveRenderer(element);
			// Only elements whose registered handler is a renderer get one here, built through a
			// constructor that takes this activity. Xamarin.Forms gives every other element a
			// default renderer.
			foreach (var element in live.OfType<VisualElement>())
				if (!renderers.ContainsKey(element) && Registrar.Registered.GetHandlerTypeForObject(element) is Type type && typeof(IVisualElementRenderer).IsAssignableFrom(type)) {
					var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, this);
					renderers[element] = renderer;
					renderer.SetElement(element);
					Content.AddView(renderer.View);
					float density = Resources.DisplayMetrics.Density;
					// The native view is laid out once, at the larger of the element's size and
					// its size request, times the density, with no measure pass as in
					// Xamarin.Forms. A WidthRequest of 50 on a width of -1 at density 2 gives 100
					// pixels.
					renderer.View.Layout((int)(Math.Max(element.Width, element.WidthRequest) * density), (int)(Math.Max(element.Height, element.HeightRequest) * density));
				}
		}

		public static IEnumerable<Cell> Cells(ListView list)
		{
			var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			if (!list.IsGroupingEnabled)
				return items;
			return Enumerable.Range(0, items.Count).Select(items.GetGroup).SelectMany(g => Enumerable.Prepend(g, g.HeaderContent));
		}

		void RemoveRenderer(VisualElement element)
		{
			var renderer = renderers[element];
			renderers.Remove(element);
			Content.RemoveView(renderer.View);
			renderer.View.Dispose();
		}
	}

	// An alert, action sheet or prompt waiting for the phone's answer; a cancel answers null. Buttons
	// without a label are left out.
	public sealed class Dialog
	{
		readonly Action<string> answer;

		public Dialog(string title, string message, string[] buttons, Action<string> answer, bool takesText = false)
		{
			Title = title;
			Message = message;
			Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
			TakesText = takesText;
			this.answer = answer;
		}

		public string Title { get; }
		public string Message { get; }
		public IReadOnlyList<string> Buttons { get; }
		public bool TakesText { get; }
		internal event Action Closed;

		// A button's label, or for a prompt any text to enter.
		public void Answer(string text)
		{
			if (!TakesText && !Buttons.Contains(text))
				throw new ArgumentException($"No button '{text}' in the dialog");
			Closed?.Invoke();
			answer(text);
		}

		public void Cancel()
		{
			Closed?.Invoke();
			answer(null);
		}
	}
}
