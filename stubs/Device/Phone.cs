// Stands in for the phone: runs TorleRa.Droid's MainActivity on a main thread of its own through the
// activity lifecycle, shows the screen as text and hands taps (through the activity's DispatchTouchEvent),
// typing, back presses and dialog answers to the app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using Android.OS;
using MotionEvent = Android.Views.MotionEvent;
using TextureView = Android.Views.TextureView;
using ViewGroup = Android.Views.ViewGroup;
using Android.Widget;
using Rg.Plugins.Popup.Services;
using TorleRa.Droid;
using TorleRa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Device
{
	public sealed class Phone : IDisposable
	{
		sealed class Item
		{
			public Element Target;
			public Action Tap;
			public Action<string> Type;
		}

		readonly List<Item> items = new List<Item>();
		Handler main;
		Thread thread;
		Exception crash;
		bool numbering;

		public Phone(Uri site = null)
		{
			if (site != null)
				TorleRa.App.SiteAddress = site;
		}

		public MainActivity Activity { get; private set; }

		public void Start()
		{
			using (var ready = new ManualResetEventSlim()) {
				// Android prepares the main looper itself, on the app process's first thread; here
				// a background thread named "main" takes that role. The test's own thread stays
				// free and reaches the app only through Run.
				thread = new Thread(() => {
					Looper.PrepareMainLooper();
					ready.Set();
					try {
						Looper.Loop();
					} catch (Exception e) {
						crash = e;
					}
				}) { IsBackground = true, Name = "main" };
				thread.Start();
				ready.Wait();
			}
			main = new Handler(Looper.MainLooper);
			// On a device the system drives these lifecycle calls when the app is launched; here
			// Start makes them directly, with no saved state, as on a first launch.
			Run(() => {
				Activity = new MainActivity();
				Activity.PerformCreate(null);
				Activity.PerformStart();
				Activity.PerformResume();
			});
		}

		public T Run<T>(Func<T> f)
		{
			if (Looper.MainLooper.IsCurrentThread)
				return f();
			T result = default;
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim()) {
				main.Post(() => {
					try { result = f(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); }
				});
				while (!done.Wait(100))
					if (crash != null)
						throw new InvalidOperationException("The app stopped", crash);
			}
			error?.Throw();
			return result;
		}

		public void Run(Action a) => Run(() => { a(); return 0; });

		public string Screen() => Run(Render);

		public void Tap(int n) => Run(() => {
			var item = Find(n);
			Activity.DispatchTouchEvent(new MotionEvent(item.Target, item.Tap));
		});

		public void Type(int n, string text) => Run(() => {
			var item = Find(n);
			if (item.Type == null)
				throw new InvalidOperationException($"[{n}] takes no text");
			Activity.DispatchTouchEvent(new MotionEvent(item.Target, item.Tap));
			item.Type(text);
		});

		// Back cancels a dialog, as the dialog's window takes it before the activity.
		public void Back() => Run(() => {
			if (Activity.CurrentDialog is Dialog dialog)
				dialog.Cancel();
			else
				Activity.OnBackPressed();
		});

		public bool DialogShown => Run(() => Activity?.CurrentDialog != null);

		// A button by its number or label; a prompt also takes any other text as what is typed.
		public void Answer(string numberOrText) => Run(() => {
			var dialog = Activity.CurrentDialog ?? throw new InvalidOperationException("No dialog is shown");
			var label = int.TryParse(numberOrText, out int n) && n >= 1 && n <= dialog.Buttons.Count ? dialog.Buttons[n - 1]
				: dialog.Buttons.FirstOrDefault(b => string.Equals(b, numberOrText, StringComparison.OrdinalIgnoreCase)) ?? numberOrText;
			dialog.Answer(label);
		});

		public string WaitFor(string text, TimeSpan? timeout = null)
		{
			var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
			while (true) {
				var screen = Screen();
				if (screen.Contains(text))
					return screen;
				if (DateTime.UtcNow > end)
					throw new TimeoutException($"'{text}' did not show; the screen is:\n{screen}");
				Thread.Sleep(100);
			}
		}

		public void Dispose()
		{
			if (thread == null)
				return;
			if (crash == null)
				Run(() => {
					if (!Activity.IsFinishing) {
						Activity.PerformPause();
						Activity.PerformStop();
						Activity.PerformDestroy();
					}
				});
			Looper.MainLooper.Quit();
			thread.Join(1000);
			thread = null;
		}

		Item Find(int n)
		{
			Render();
			if (!numbering || n < 1 || n > items.Count)
				throw new ArgumentOutOfRangeException(nameof(n), $"Nothing to tap numbered {n}");
			return items[n - 1];
		}

		string Render()
		{
			items.Clear();
			numbering = false;
			if (crash != null)
				return "The app stopped:\n" + crash;
			var activity = Activity;
			if (activity == null || activity.IsFinishing)
				return "(the app is closed)";
			activity.Sync();
			var dialog = activity.CurrentDialog;
			numbering = dialog == null;
			var lines = new List<string>();
			var pages = activity.VisiblePages.Where(p => !(p is Rg.Plugins.Popup.Pages.PopupPage)).ToList();
			var title = pages.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));
			lines.Add($"== {title} ==" + (pages.Any(p => p.IsBusy) ? " (busy)" : ""));
			var toolbar = pages.SelectMany(p => p.ToolbarItems).Distinct().ToList();
			if (toolbar.Count > 0)
				lines.Add("toolbar: " + string.Join("  ", toolbar.Select(t => Join(new[] { Tag(null, () => ((IMenuItemController)t).Activate(), t.IsEnabled), t.Text }))));
			var flyout = pages.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
			if (flyout != null) {
				lines.Add($"-- {flyout.Flyout.Title} --");
				Render(flyout.Flyout, lines, null);
			} else
				Render(pages.LastOrDefault(), lines, null);
			foreach (var popup in PopupNavigation.Instance.PopupStack) {
				lines.Add($"-- popup {popup.Title} --");
				Render(popup, lines, null);
			}
			if (activity.KeyboardShown)
				lines.Add("keyboard: open");
			if (activity.OpenedUris.Count > 0)
				lines.Add("browser: " + activity.OpenedUris.Last());
			if (dialog != null) {
				lines.Add($"-- {dialog.Title} --");
				if (!string.IsNullOrEmpty(dialog.Message))
					lines.Add(dialog.Message);
				lines.Add(string.Join("  ", dialog.Buttons.Select((b, i) => $"[{i + 1}] {b}")) + (dialog.TakesText ? "  (or type an answer)" : ""));
			}
			return string.Join("\n", lines);
		}

		// A number for something tappable, in screen order; none while a dialog covers the screen.
		string Tag(Element target, Action tap, bool enabled, Action<string> type = null)
		{
			if (!numbering || !enabled || tap == null)
				return null;
			items.Add(new Item { Target = target, Tap = tap, Type = type });
			return $"[{items.Count}]";
		}

		static string Join(IEnumerable<string> parts)
		{
			var text = "";
			foreach (var part in parts.Where(p => !string.IsNullOrEmpty(p)))
				text += text.Length == 0 ? part : Regex.IsMatch(text, @"\]$") ? " " + part : " · " + part;
			return text;
		}

		static void Add(List<string> lines, List<string> row, params string[] parts)
		{
			if (row != null)
				row.AddRange(parts);
			else if (Join(parts) is string text && text.Length > 0)
				lines.Add(text);
		}

		// Each leaf on a line of its own; a tappable view, or a list row, on one line with what it holds.
		void Render(Element element, List<string> lines, List<string> row)
		{
			if (element == null || element is VisualElement { IsVisible: false })
				return;
			var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
			if (taps?.Count > 0 && !(element is ListView)) {
				var view = (View)element;
				var own = new List<string> { Tag(element, () => taps.ForEach(t => t.SendTapped(view)), view.IsEnabled) };
				RenderContent(element, lines, own);
				Add(lines, row, own.ToArray());
			} else
				RenderContent(element, lines, row);
		}

		void RenderContent(Element element, List<string> lines, List<string> row)
		{
			switch (element) {
			case ContentPage page:
				Render(page.Content, lines, row);
				break;
			case Label label:
				Add(lines, row, (Native<TextView>(label)?.Text ?? label.FormattedText?.ToString() ?? label.Text)?.Replace("\n", " / "));
				break;
			case Button button:
				Add(lines, row, Tag(button, ((IButtonController)button).SendClicked, button.IsEnabled), $"({button.Text})");
				break;
			case InputView input:
				var shown = string.IsNullOrEmpty(input.Text) ? "(empty)" : input is Entry { IsPassword: true } ? new string('•', input.Text.Length) : input.Text;
				Add(lines, row, Tag(input, () => Activity.Focus(input), input.IsEnabled && !input.IsReadOnly, t => SetText(input, t)), $"{input.Placeholder}: {shown}");
				break;
			case Picker picker:
				Add(lines, row, Tag(picker, () => Activity.ShowDialog(new Dialog(picker.Title, null, picker.Items.ToArray(), a => { if (a != null) picker.SelectedIndex = picker.Items.IndexOf(a); })), picker.IsEnabled),
					$"{picker.Title}: {picker.SelectedItem?.ToString() ?? "(none)"}");
				break;
			case Slider slider:
				Add(lines, row, Tag(slider, () => { }, slider.IsEnabled, t => slider.Value = double.Parse(t, CultureInfo.InvariantCulture)),
					FormattableString.Invariant($"slider {slider.Value} ({slider.Minimum}..{slider.Maximum})"));
				break;
			case Image image:
				Add(lines, row, Describe(image.Source));
				break;
			case WebView web:
				Add(lines, row, Native<TextView>(web)?.Text);
				break;
			case ActivityIndicator indicator:
				Add(lines, row, indicator.IsRunning ? "(loading…)" : null);
				break;
			case UserStreamView cam:
				var surface = Surface(Activity.GetRenderer(cam)?.View);
				Add(lines, row, $"cam {cam.User?.Info?.Name}: " + (surface == null ? "not shown" : $"{surface.VideoFrames} frames, {surface.AudioTags} audio tags"));
				break;
			case ListView list:
				RenderList(list, lines);
				break;
			default:
				foreach (var child in ((IElementController)element).LogicalChildren)
					Render(child, lines, row);
				break;
			}
		}

		void RenderList(ListView list, List<string> lines)
		{
			var taps = list.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
			Add(lines, null, Tag(list, taps.Count == 0 ? null : () => taps.ForEach(t => t.SendTapped(list)), list.IsEnabled), taps.Count > 0 ? "(list)" : null);
			Render(list.HeaderElement, lines, null);
			var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			var groups = list.IsGroupingEnabled ? Enumerable.Range(0, templated.Count).Select(templated.GetGroup).ToList() : new List<ITemplatedItemsList<Cell>> { templated };
			for (int g = 0; g < groups.Count; g++) {
				if (list.IsGroupingEnabled) {
					var header = new List<string> { "#" };
					RenderCell(groups[g].HeaderContent, lines, header);
					Add(lines, null, Join(header));
				}
				for (int i = 0; i < groups[g].Count; i++) {
					var cell = groups[g][i];
					int group = g, index = i;
					Action tap = list.SelectionMode == ListViewSelectionMode.None ? null
						: list.IsGroupingEnabled ? () => ((IListViewController)list).NotifyRowTapped(group, index, cell) : () => ((IListViewController)list).NotifyRowTapped(index, cell);
					var row = new List<string> { Tag(cell, tap, list.IsEnabled && cell.IsEnabled) };
					RenderCell(cell, lines, row);
					Add(lines, null, Join(row));
				}
			}
			Render(list.FooterElement, lines, null);
		}

		void RenderCell(Cell cell, List<string> lines, List<string> row)
		{
			if (cell is TextCell text)
				row.AddRange(new[] { text.Text, text.Detail });
			else if (cell is ViewCell view)
				Render(view.View, lines, row);
		}

		// The native control a renderer shows for the element, if it has one.
		T Native<T>(VisualElement element) where T : Android.Views.View =>
			Activity.GetRenderer(element)?.View is ViewGroup g && g.ChildCount > 0 ? g.GetChildAt(0) as T : null;

		/// <summary>
		/// The typed text replaces everything in the field at once. A keyboard on a device inserts
		/// characters one by one at the cursor, into the text already there.
		/// </summary>
		void SetText(InputView input, string text)
		{
			if (Native<EditText>(input) is EditText edit)
				edit.Text = text;
			else
				input.Text = text;
		}

		static TextureView Surface(Android.Views.View view) =>
			view as TextureView ?? (view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).Select(i => Surface(g.GetChildAt(i))).FirstOrDefault(s => s != null) : null);

		static string Describe(ImageSource source) => source switch {
			null => null,
			UriImageSource uri => $"<img {uri.Uri}>",
			FileImageSource file => $"<img {file.File}>",
			FontImageSource font => font.Glyph,
			_ => "<img>",
		};
	}
}
