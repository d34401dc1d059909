using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace TorleRa.Pages
{
    /// <summary>
    /// Asks before a link from the chat is opened. A link opened once opens without asking
    /// afterwards.
    /// </summary>
    public partial class OpenLinkPopup : PopupPage
    {
        static readonly HashSet<Uri> accepted = new HashSet<Uri>();

        readonly TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>();
        Uri uri;

        public static bool AcceptedUrl(Uri uri)
        {
            lock (accepted)
                return accepted.Contains(uri);
        }

        public OpenLinkPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Completes when the link is accepted; ends cancelled when refused or closed.
        /// </summary>
        public Task ConfirmLinkAsync(Uri uri)
        {
            this.uri = uri;
            Url.Text = uri.ToString();
            return answer.Task;
        }

        async void Handle_OpenClicked(object sender, EventArgs e)
        {
            lock (accepted)
                accepted.Add(uri);
            answer.TrySetResult(true);
            await Navigation.PopPopupAsync();
        }

        async void Handle_CancelClicked(object sender, EventArgs e)
        {
            answer.TrySetCanceled();
            await Navigation.PopPopupAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            answer.TrySetCanceled();
        }
    }
}
