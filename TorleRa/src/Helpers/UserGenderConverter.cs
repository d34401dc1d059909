/*
 * Picks a gender icon name for a RoomUser, or returns whether one exists when the target type is
 * bool. Male and Transgender share the male icon, while Female and Hidden each have their own. Any
 * other gender, or any value that is not a RoomUser, gives null, so a bool target gets false.
 */
using System;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Helpers {

	public class UserGenderConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var image = GetImage(value);
            if (targetType.IsAssignableFrom(typeof(bool))) return image != null;
            return image;
        }

        private static object GetImage(object value) {
            if (!(value is RoomUser user)) return null;
            if (user.Info.Gender == Gender.Male || user.Info.Gender == Gender.Transgender) return "chat_user_male";
            if (user.Info.Gender == Gender.Female) return "chat_user_female";
            if (user.Info.Gender == Gender.Hidden) return "chat_user_hidden";
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
