using System;
using System.Threading.Tasks;
using RtmpSharp.Net;
using TeldeNix;
using TorleRa.Models;
using TorleRa.ViewModels;
using Xamarin.Forms;

namespace TorleRa.Views
{
    /// <summary>
    /// The start page: terms, login when there is no session, then the rooms of the chat.
    /// </summary>
    public partial class RoomsListPage : ContentPage, RoomsListPageModel.IDelegate
    {
        bool started;
        bool termsAccepted;

        public RoomsListPageModel ViewModel { get; } = new RoomsListPageModel();

        public RoomsListPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;

            // The model calls both before it checks for them, so they are set before it starts.
            ViewModel.Delegate = this;
            ViewModel.Connected += (s, e) => Status.Text = null;
            ViewModel.Disconnected += Model_Disconnected;
            ViewModel.LoginError += (s, e) => Device.BeginInvokeOnMainThread(() => Status.Text = e.Message);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (started)
                return;

            started = true;
            await ViewModel.InitializeAsync();
        }

        /// <summary>
        /// Shows the reason, then restores the connection from the session cookies.
        /// </summary>
        void Model_Disconnected(object sender, ClientDisconnectedException e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Status.Text = "Disconnected: " + e.Message;
                await ViewModel.InitializeAsync();
            });
        }

        public Task AcceptTermsOfServiceAsync()
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                while (!termsAccepted)
                {
                    termsAccepted = await DisplayAlert("Terms of service", "Be kind to the other users. Messages, names and cams must follow the site's rules; breaking them can get you kicked or banned.", "Accept", "Decline");
                }
            });
        }

        /// <summary>
        /// Completes when the login page closes: connected after a good login, or not connected
        /// when the user went back.
        /// </summary>
        public Task LoginAsync()
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                var login = new LoginPage();
                await Navigation.PushAsync(login);
                await login.Completion;
            });
        }

        async void Handle_RoomTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

            // A page gets its own model: RoomModel keeps its first join, so a room left before
            // needs a new one to join again.
            if (e.Item is RoomModel room && App.Current.Chat != null)
                await Navigation.PushAsync(new RoomPage(new RoomModel { Info = room.Info }));
        }

        async void Handle_CreateRoom(object sender, EventArgs e)
        {
            if (App.Current.Chat == null)
                return;

            await Navigation.PushAsync(new EditRoomPage(ConfigureRoomViewModel.New(App.Current.Chat)) { Title = "Create room" });
        }
    }
}
