/*
 * Maps a RoomUser.UserStreamStatus flags value to an icon name. Video is tested before Audio, so a
 * status with both flags shows the camera icon, and a status with neither flag gives null. A bool
 * target gets whether an icon exists.
 */
using System;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Helpers {
	public class UserStreamIconConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var image = GetImage(value);
            if (targetType.IsAssignableFrom(typeof(bool))) return image != null;
            return image;
        }

        private static object GetImage(object value) {
            if (!(value is RoomUser.UserStreamStatus status)) return null;
            if ((status & RoomUser.UserStreamStatus.Video) != 0) return "chat_user_cam";
            if ((status & RoomUser.UserStreamStatus.Audio) != 0) return "chat_user_mic";
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
