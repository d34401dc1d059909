using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorleRa.Views
{
    /// <summary>
    /// Logs in to the site and connects to the chat; a refusal is shown on the page.
    /// </summary>
    public partial class LoginPage : ContentPage
    {
        readonly TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();

        /// <summary>
        /// Completes once the page is left, connected or not.
        /// </summary>
        public Task Completion => completion.Task;

        public LoginPage()
        {
            InitializeComponent();
        }

        async void Handle_LoginClicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            button.IsEnabled = false;
            Error.Text = null;
            IsBusy = true;

            try
            {
                await App.Current.JE.LoginAsync(Email.Text?.Trim(), Password.Text);
                await App.Current.Connect();
                await Navigation.PopAsync();
                completion.TrySetResult(true);
            }
            catch (Exception ex)
            {
                Error.Text = ex.Message;
            }
            finally
            {
                IsBusy = false;
                button.IsEnabled = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            completion.TrySetResult(true);
        }
    }
}
