/*
 * Picks a badge image name for a RoomUser, checking admin level first, then room creator, then
 * moderator, else null. When the binding target is bool, it returns whether a badge exists.
 */
using System;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Helpers {
    public class UserBadgeConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var image = GetImage(value);
            if (targetType.IsAssignableFrom(typeof(bool))) return image != null;
            return image;
        }

		private static object GetImage(object value) {
            // A null value passes through as null, but a value of another type throws
            // InvalidCastException.
            var user = (RoomUser)value;
            if (user == null) return null;
            if (user.Info.Level == Level.Admin) return "chat_user_admin";
            if (user.IsRoomCreator) return "chat_user_creator";
            if (user.IsRoomModerator) return "chat_user_moderator";
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
