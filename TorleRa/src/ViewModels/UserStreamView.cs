/*
 * A tappable view bound to one RoomUser. A tap opens a UserStreamPopup for this view. When the
 * popup raises CloseStream, the user's stream is closed while the popup is popped, and the view
 * then removes itself from its parent layout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WeldaFen;
using TorleRa.Pages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace TorleRa.ViewModels {
	public class UserStreamView : View {

		/// <summary>
		/// Closing defaults to false and Volume defaults to 1.0.
		/// </summary>
		public static readonly BindableProperty UserProperty = BindableProperty.Create("User", typeof(RoomUser), typeof(UserStreamView));

		public static readonly BindableProperty ClosingProperty = BindableProperty.Create("Closing", typeof(bool), typeof(UserStreamView), false);

		public static readonly BindableProperty VolumeProperty = BindableProperty.Create("Volume", typeof(double), typeof(UserStreamView), 1.0);

		// Properties

		public RoomUser User {
			get { return (RoomUser)GetValue(UserProperty); }
			set { SetValue(UserProperty, value); }
		}

		public bool Closing {
			get { return (bool)GetValue(ClosingProperty); }
			set { SetValue(ClosingProperty, value); }
		}

		public double Volume {
			get { return (double)GetValue(VolumeProperty); }
			set { SetValue(VolumeProperty, value); }
		}

		// Constructor

		public UserStreamView(RoomUser user) {
			User = user;
			GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(HandleAction) });
		}

		// Privates

		private void HandleAction(object obj) {
			var page = new UserStreamPopup(this);
			// Each tap creates a new popup with its own handler. The view is removed only after
			// both the stream close and the pop complete, and its Parent must be a Layout<View> or
			// the cast throws.
			page.CloseStream += async () => {
				await Task.WhenAll(User.CloseStreamAsync(), Navigation.PopPopupAsync());
				((Layout<View>)Parent).Children.Remove(this);
			};
			// Not awaited, so HandleAction returns before the popup is shown.
			Navigation.PushPopupAsync(page);
		}
	}
}
