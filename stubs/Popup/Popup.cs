// Stands in for Rg.Plugins.Popup: popup pages on a stack of their own over Xamarin.Forms navigation.
// The platform shows the popups over the current page and gives them the page lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
	public static class Popup
	{
		/// <summary>
		/// Init does nothing in this stub, while the plugin's Android Init prepares the plugin for
		/// the platform and keeps the given context.
		/// </summary>
		public static void Init(object context, object bundle) { }

		// Back goes to the top popup first: unless it keeps itself open, it is popped. Without popups
		// the handler runs.
		public static bool SendBackPressed(Action backPressedHandler = null)
		{
			var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
			if (top == null) {
				backPressedHandler?.Invoke();
				return false;
			}
			if (!top.SendBackButtonPressed())
				Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PopAsync());
			return true;
		}
	}
}

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
		protected override bool OnBackButtonPressed() => false;
	}
}

namespace Rg.Plugins.Popup.Events
{
	public class PopupNavigationEventArgs : EventArgs
	{
		public PopupNavigationEventArgs(PopupPage page) => Page = page;
		public PopupPage Page { get; }
	}
}

namespace Rg.Plugins.Popup.Services
{
	using Rg.Plugins.Popup.Events;

	public sealed class PopupNavigation
	{
		readonly List<PopupPage> stack = new List<PopupPage>();

		public static PopupNavigation Instance { get; } = new PopupNavigation();
		public IReadOnlyList<PopupPage> PopupStack => stack.ToArray();
		public event EventHandler<PopupNavigationEventArgs> Pushed;
		public event EventHandler<PopupNavigationEventArgs> Popped;

		/// <summary>
		/// The animate flag is ignored and the returned task is already complete, whereas the
		/// plugin can animate the popup and completes the task only after the animation.
		/// </summary>
		public Task PushAsync(PopupPage page, bool animate = true)
		{
			if (stack.Contains(page))
				throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
			page.Parent = Application.Current;
			stack.Add(page);
			Pushed?.Invoke(this, new PopupNavigationEventArgs(page));
			return Task.CompletedTask;
		}

		public Task PopAsync(bool animate = true)
		{
			var page = stack.LastOrDefault() ?? throw new IndexOutOfRangeException("No Page in PopupStack");
			stack.Remove(page);
			page.Parent = null;
			Popped?.Invoke(this, new PopupNavigationEventArgs(page));
			return Task.CompletedTask;
		}
	}
}

namespace Rg.Plugins.Popup.Extensions
{
	public static class NavigationExtension
	{
		public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
		public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
	}
}
