/*
 * Popup page that binds its content to the given UserStreamView; Handle_Clicked only raises
 * CloseStream, so subscribers decide how to close the stream and dismiss the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using TorleRa.ViewModels;

namespace TorleRa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserStreamPopup : PopupPage
    {


        public UserStreamView UserStreamView { get; }
        public event Action CloseStream;
        public UserStreamPopup(UserStreamView userStreamView)
        {

            InitializeComponent();

            this.UserStreamView = userStreamView;
            this.BindingContext = userStreamView;
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            // The null-conditional call means a click with no subscriber does nothing.
            CloseStream?.Invoke();
        }


    }
}
