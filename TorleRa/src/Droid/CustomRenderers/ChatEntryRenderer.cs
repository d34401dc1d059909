using Android.Content;
using TorleRa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TorleRa.Droid.CustomRenderers
{
    /// <summary>
    /// While the entry's KeepOpen is set, requests to unfocus it are refused, so the keyboard stays
    /// open; MainActivity.DispatchTouchEvent keeps touches elsewhere from closing it as well.
    /// RoomPage turns KeepOpen off for a moment to really close the keyboard.
    /// </summary>
    public class ChatEntryRenderer : EntryRenderer
    {
        public ChatEntryRenderer(Context context) : base(context)
        {
        }

        public ChatEntry ChatEntry => Element as ChatEntry;

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (!e.Focus && ChatEntry?.KeepOpen == true)
            {
                e.Result = false;
                return;
            }
            base.OnFocusChangeRequested(sender, e);
        }
    }
}
