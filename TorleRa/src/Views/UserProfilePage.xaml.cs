/*
 * Shows a user profile. The parameterless constructor binds sample data, and the UserInfo
 * constructor then replaces that binding with a view model for the user's SiteId and reloads it,
 * showing a busy indicator meanwhile. Leaving the page cancels the shared token passed to that
 * reload. Tapping the picture pushes a black page with the same image, and the view-page handler
 * pushes a web view of the profile address.
 */
using WeldaFen;
using TeldeNix.JE;
using System;
using System.Threading;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorleRa.Views
{
    public partial class UserProfilePage : ContentPage
    {
        private UserInfo user;
        /// <summary>
        /// Shared by every reload this page starts; OnDisappearing cancels it.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Sample content bound by the parameterless constructor until LoadUserData replaces the
        /// binding.
        /// </summary>
        class MockModel : UserProfilePageViewModel
        {
            public MockModel()
            {
                Name = "Sample User";
                Status = "tell a friend about the website Example Social is the best social website.";
                Categories.Add(new Category("About")
                {
                    new Info("Profile Type", "Regular Member"),
                    new Info("Profile Views", "5,420 views"),
                    new Info("Friends", "573 friends"),
                    new Info("Last Update", "11 hours ago"),
                    new Info("Joined", "August 3, 2017"),
                });

                Categories.Add(new Category("Contact Information")
                {
                    new Info("Website", "http://www.social-site.example"),
                    new Info("Twitter", "@sample_user"),
                    new Info("AIM", "sampleuser"),
                });
            }
        }

        public UserProfilePage()
        {
            InitializeComponent();
            BindingContext = new MockModel();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent and binds the sample model first, so
        /// LoadUserData's binding overrides it.
        /// </summary>
        public UserProfilePage(UserInfo user) : this()
        {
            LoadUserData(user);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Being async void, callers cannot await it; any exception from ReloadAsync, cancellation
        /// included, is swallowed, and finally clears IsBusy either way.
        /// </summary>
        public async void LoadUserData(UserInfo user)
        {
            // Kept for Handle_ViewPageClicked, which reads ProfileUrl.
            this.user = user;
            var dataContext = App.Current.JE.GetUserProfilePage(user.SiteId);
            BindingContext = dataContext;
            IsBusy = true;

            try
            {
                await dataContext.ReloadAsync(cancellationTokenSource.Token);
            }
            catch
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        void Handle_PictureTapped(object sender, EventArgs e)
        {
            var imageContentPage = new ContentPage
            {
                BackgroundColor = Color.Black,
                Content = new Image { Source = ((Image)sender).Source }
            };
            Navigation.PushAsync(imageContentPage);
        }

        void Handle_ViewPageClicked(object sender, EventArgs e)
        {
            // Uri(base, relative) resolves ProfileUrl against BaseUri; an absolute ProfileUrl
            // replaces the base.
            var webView = new WebView { Source = new UrlWebViewSource { Url = new Uri(App.Current.JE.BaseUri, user.ProfileUrl).ToString() } };
            var browserPage = new ContentPage { Content = webView };
            // Subscribed before the push so the busy flag set below clears on each completed
            // navigation.
            webView.Navigated +=
                (_, __) =>
                {
                    browserPage.IsBusy = false;
                };
            browserPage.IsBusy = true;
            Navigation.PushAsync(browserPage);
        }
    }
}
