/*
 * Turns a RoomUser.UserAvailability value into the name of an image, or into a bool that says
 * whether any image applies. Available has no image, so it gives null or false. Every other value,
 * known or not, gives a named image. Only one-way conversion is supported.
 */
using System;
using Xamarin.Forms;
using WeldaFen;

namespace TorleRa.Helpers
{
    public class UserAvailabilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var image = GetImage(value);
            // A target of type object also passes this check, because bool is assignable to
            // object, so it receives the bool rather than the name.
            if (targetType.IsAssignableFrom(typeof(bool)))
            {
                return image != null;
            }
            return image;
        }

        private static object GetImage(object value)
        {
            // Unboxing a null value throws here.
            switch ((RoomUser.UserAvailability)value)
            {
                case RoomUser.UserAvailability.Available:
                    return null;
                case RoomUser.UserAvailability.Idle:
                    return "chat_user_idle";
                case RoomUser.UserAvailability.Left:
                    return "chat_user_left";
                // Any value other than the three named ones falls here.
                default:
                    return "chat_user_unknown";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
