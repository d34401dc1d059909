using System;
using TeldeNix;
using WeldaFen;
using Xamarin.Forms;

namespace TorleRa.Views
{
    /// <summary>
    /// Creates a room (ConfigureRoomViewModel.New) or edits a joined one; Save stays disabled
    /// while a field is invalid, such as an empty name.
    /// </summary>
    public partial class EditRoomPage : ContentPage
    {
        readonly ConfigureRoomViewModel model;

        public EditRoomPage(ChatRoom room) : this(ConfigureRoomViewModel.Existing(room))
        {
        }

        public EditRoomPage(ConfigureRoomViewModel model)
        {
            InitializeComponent();
            BindingContext = this.model = model;
        }

        async void Handle_SaveClicked(object sender, EventArgs e)
        {
            Error.Text = null;

            if (!model.Save.CanExecute)
            {
                // A field's own error already shows under it.
                if (model.Name.Error == null)
                    Error.Text = "Fill in the room's details";
                return;
            }

            try
            {
                await model.Save.ExecuteAsync(null);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Error.Text = ex.Message;
            }
        }
    }
}
