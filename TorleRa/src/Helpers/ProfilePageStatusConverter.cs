/*
 * Maps a ProfilePageStatus to an image name: Locked and Error each get their own name, and every
 * other status gives null. The value is cast directly, so a null or another type throws.
 */
using System;
using TeldeNix;
using Xamarin.Forms;

namespace TorleRa.Helpers {
	public class ProfilePageStatusConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			var status = (ProfilePageStatus)value;
			return GetImage(status);
		}

		private static object GetImage(ProfilePageStatus value) {
			switch (value) {
				case ProfilePageStatus.Locked: return "profile_locked";
				case ProfilePageStatus.Error: return "profile_error";
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
    }
}
