using Xamarin.Forms;

namespace TorleRa.ViewModels
{
	/// <summary>
	/// The chat's message list. The cams overlay its top; ContentInset is their height, which the
	/// list leaves free.
	/// </summary>
	public class ChatListView : ListView, IChatListController
	{
		public static readonly BindableProperty ContentInsetProperty = BindableProperty.Create(nameof(ContentInset), typeof(double), typeof(ChatListView), 0.0,
			propertyChanged: (bindable, oldValue, newValue) => ((ChatListView)bindable).Margin = new Thickness(0, (double)newValue, 0, 0));

		public double ContentInset
		{
			get { return (double)GetValue(ContentInsetProperty); }
			set { SetValue(ContentInsetProperty, value); }
		}

		void IChatListController.SendScrolled()
		{
			SendScrolled(new ScrolledEventArgs(0, 0));
		}
	}
}
