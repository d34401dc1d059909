using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeldeNix.JE;
using TorleRa.Views;
using WeldaFen;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace TorleRa
{
    public partial class App : Application
    {
        /// <summary>
        /// Set by the Android head before the app is created (MainActivity.CreateHttpClient); when
        /// null, a plain handler over the same cookies is used.
        /// </summary>
        public static Func<bool, CookieContainer, HttpClient> HttpClientFactory { get; set; }

        /// <summary>
        /// The chat site; the chat server's address comes from its avc_settings.
        /// </summary>
        public static Uri SiteAddress { get; set; } = new Uri("http://127.0.0.1:8080/");

        public static new App Current => (App)Application.Current;

        /// <summary>
        /// The live chat client, or null while logged out or after the connection dropped.
        /// </summary>
        public WeldaFenClient Chat { get; private set; }

        /// <summary>
        /// The site session; the site client and the chat share it, so a session left here can
        /// reconnect without a new login.
        /// </summary>
        public CookieContainer Cookies { get; } = new CookieContainer();

        public JEClient JE { get; }

        public App()
        {
            InitializeComponent();

            var httpClient = HttpClientFactory?.Invoke(true, Cookies) ?? new HttpClient(new HttpClientHandler { CookieContainer = Cookies });
            JE = new JEClient(httpClient, SiteAddress);

            MainPage = new NavigationPage(new RoomsListPage());
        }

        /// <summary>
        /// Connects to the chat with the current site session; throws when the site or the chat
        /// server refuses.
        /// </summary>
        public async Task Connect()
        {
            var page = await JE.GetChatPopupAsync();
            var chat = await WeldaFenClient.Connect(page, DependencyService.Get<IChatDelegate>());

            Chat = chat;
            // Subscribed after Chat is set: a connection that already dropped reports at once and
            // clears it again.
            chat.Disconnected += (s, e) =>
            {
                if (Chat == chat)
                    Chat = null;
            };
        }

        /// <summary>
        /// Asks for a new name and/or gender when the site requires it; a refused answer cancels.
        /// </summary>
        public Task UpdateUserInfoAsync(Settings settings, CancellationToken cancellation)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                if (settings.ChangeUser)
                {
                    var name = await MainPage.DisplayPromptAsync("Chat name", "Choose the name others see in the chat", "OK", "Cancel", initialValue: settings.User.Name);
                    if (string.IsNullOrWhiteSpace(name))
                        throw new OperationCanceledException();
                    settings.User.Name = name.Trim();
                }

                cancellation.ThrowIfCancellationRequested();

                if (settings.ChangeGender)
                {
                    var genders = new[] { Gender.Male, Gender.Female, Gender.Transgender, Gender.Hidden };
                    var answer = await MainPage.DisplayActionSheet("Gender", "Cancel", null, genders.Select(g => g.ToString()).ToArray());
                    if (!Enum.TryParse(answer, out Gender gender))
                        throw new OperationCanceledException();
                    settings.User.Gender = gender;
                }
            });
        }
    }
}
