/*
 * Hosts a chat room in a master-detail layout, with the user list in the master pane (split beside
 * the chat on non-phone idioms, a popover on phones) and the chat and webcam strip in the detail.
 * RoomPage passes UI events to RoomPageModel and reacts to its PropertyChanged, TryOpenLink and
 * Closed events, adding and removing toolbar items for the current tab. On first appearance it
 * initializes the model and hooks each user's availability and stream status, then opens stream
 * views subject to idle state, manual closing, the public flag, autoplay and MaxStreams. Later
 * appearances only retry those streams. Leave, back, disconnect and model close all end in
 * SafeClosePage.
 */
using RtmpSharp.Net;
using TorleRa.Helpers;
using TorleRa.Pages;
using TorleRa.ViewModels;
using TeldeNix.API;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using WeldaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static TorleRa.ViewModels.RoomPageModel;

namespace TorleRa.Views
{
    public partial class RoomPage : MasterDetailPage
    {
        /// <summary>
        /// Set before InitializeAsync is awaited, so an appearance during that await takes the
        /// reopen-streams branch; it is cleared again if initialization throws.
        /// </summary>
        bool _initialized = false;
        WeldaFenClient _client;

        public RoomPageModel ViewModel { get; }

        readonly ToolbarItem tbViewUsers;
        readonly ToolbarItem tbEditRoom;

        readonly ToolbarItem tbLeaveRoom;
        readonly ToolbarItem tbOpenUserProfile;
        readonly ToolbarItem tbBuzzUser;
        readonly ToolbarItem tbCloseConversation;

        /// <summary>
        /// Lets SafeClosePage pop the page only once until the next OnAppearing resets it, so a
        /// disconnect and a Leave tap arriving together do not pop twice.
        /// </summary>
        bool canClosePage = true;
        /// <summary>
        /// Holds the disposable from each non-combined user's availability listener so ClearUser
        /// can dispose it; combined users never get an entry.
        /// </summary>
        readonly Dictionary<RoomUserModel, IDisposable> initializedUsers = new Dictionary<RoomUserModel, IDisposable>();

        /// <summary>
        /// Drives MasterBehavior, whether the Users toolbar item is added, and whether Back closes
        /// the master pane first.
        /// </summary>
        public bool UseSplitView => Device.Idiom != TargetIdiom.Phone;

        public RoomPage(Models.RoomModel room)
        {
            ViewModel = new RoomPageModel(room);
            InitializeComponent();
            BindingContext = ViewModel;
            MasterBehavior = UseSplitView ? MasterBehavior.Split : MasterBehavior.Popover;

            // Leave is always there; the others come and go with the room and the open tab.
            tbViewUsers = NewToolbarItem("Users", ToggleUserList);
            tbEditRoom = NewToolbarItem("Edit", EditRoom);
            tbLeaveRoom = NewToolbarItem("Leave", LeaveRoom);
            tbOpenUserProfile = NewToolbarItem("Profile", OpenCurrentUserProfile);
            tbBuzzUser = NewToolbarItem("Buzz", Handle_BuzzUser);
            tbCloseConversation = NewToolbarItem("Close conversation", Handle_CloseCurrentTab);
            ToolbarItems.Add(tbLeaveRoom);

            ViewModel.PropertyChanged += Model_PropertyChanged;
            ViewModel.TryOpenLink += Model_TryOpenLink;
            ViewModel.Closed += Model_Closed;
        }

        /// <summary>
        /// Builds an item with its click handler already attached; items are created once here and
        /// only added to or removed from ToolbarItems afterwards.
        /// </summary>
        static ToolbarItem NewToolbarItem(string text, EventHandler clicked)
        {
            var item = new ToolbarItem { Text = text };
            item.Clicked += clicked;
            return item;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Read on every appearance; a null client leads to a pop back with no setup and no
            // subscriptions.
            _client = App.Current.Chat;

            if (_client == null)
            {
                try
                {
                    await Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Client is null, but failed to navigate back: {ex}");
                }

                return;
            }
                
            ViewModel.OnAppearing();

            this.InputMessage.MaxLength = this._client.Settings.TextChatCharLimit;

            canClosePage = true;

            // Subscribed on each appearance and unsubscribed in OnDisappearing, so the page holds
            // one subscription at a time.
            this._client.Disconnected += Chat_Disconnected;

            // While IAmIdle is true, OpenUserStreamView refuses automatic opens; OnDisappearing
            // sets it back to true.
            this._client.IAmIdle = false;

            if (!_initialized)
            {
                _initialized = true;

                try
                {
                    await ViewModel.InitializeAsync();
                }
                catch (Exception)
                {
                    // If initialization fails, no user handlers or toolbar items are added; the
                    // flag is cleared so that the next appearance tries again.
                    _initialized = false;
                    return;
                }

                // Hooked only after InitializeAsync has filled Users; existing users go through
                // the loop below, and later additions and removals arrive through
                // Users_CollectionChanged.
                ViewModel.Users.CollectionChanged += Users_CollectionChanged;

                foreach(var user in ViewModel.Users)
                {
                    InitializeUser(user);
                }

                // Own entry is found by MyId in UnfilteredUsers; Edit is shown only to an admin or
                // the room creator, and not at all if no entry matches.
                var me = ViewModel.Room.Chat.UnfilteredUsers.FirstOrDefault(c => c.Info.Id == App.Current.Chat.MyId);

                if (me != null)
                {
                    if (me.Info.Level == Level.Admin || me.IsRoomCreator)
                    {
                        AddToolbarItem(tbEditRoom);
                    }
                }

                // Phones show the list as a popover, so they need a button to open it.
                if (!this.UseSplitView)
                {
                    AddToolbarItem(tbViewUsers);
                }
            }
            else
            {
                // Handlers from the first appearance are still attached, so only streams are
                // retried; with manually false, streams that were closed by hand or are not public
                // stay closed.
                await Task.WhenAll(ViewModel.Users.Select(u => this.OpenUserStreamView(u, false)));
            }
        }

        /// <summary>
        /// Starts LeaveRoom before popping so leaving and navigation run together; the
        /// null-conditional chain yields a completed task when room or chat is missing. IsBusy is
        /// reset in finally even if the pop or the leave throws.
        /// </summary>
        async Task SafeClosePage()
        {
            ViewModel.IsBusy = true;

            try
            {
                var leaveRoom = ViewModel?.Room?.Chat?.LeaveRoom() ?? Task.CompletedTask;

                if (canClosePage)
                {
                    canClosePage = false;
                    await Navigation.PopAsync();
                }

                await leaveRoom;
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Checks Contains first, so repeated tab changes never add an item twice.
        /// </summary>
        void AddToolbarItem(ToolbarItem item)
        {
            if (!this.ToolbarItems.Contains(item))
            {
                this.ToolbarItems.Add(item);
            }
        }

        void RemoveToolbarItem(ToolbarItem item)
        {
            this.ToolbarItems.Remove(item);
        }

        async void EditRoom(object s, EventArgs e)
        {
            await this.Navigation.PushAsync(new EditRoomPage(ViewModel.Room.Chat) { Title = "Edit" });
        }

        /// <summary>
        /// Toggles the master pane; any exception from setting IsPresented is ignored.
        /// </summary>
        void ToggleUserList(object s, EventArgs e)
        {
            try
            {
                this.IsPresented = !this.IsPresented;
            }
            catch { }
        }

        async void LeaveRoom(object s, EventArgs e)
        {
            await SafeClosePage();
        }

        async void OpenCurrentUserProfile(object s, EventArgs e)
        {
            await Navigation.PushAsync(new UserProfilePage(ViewModel.CurrentTab.User.User.Info));
        }

        async void Handle_BuzzUser(object s, EventArgs e)
        {
            await ViewModel.BuzzCurrentUser();
        }

        void Handle_CloseCurrentTab(object s, EventArgs e)
        {
            ViewModel.CloseCurrentTab();
        }

        /// <summary>
        /// Insets the chat list by the webcam strip's height while the strip is visible, e.g. a
        /// 120-unit strip gives an inset of 120, and 0 when hidden.
        /// </summary>
        void Handle_HeaderSizeChanged(object sender, EventArgs e)
        { 
            if (ChatList != null && UserWebcams != null)
            {
                ChatList.ContentInset = UserWebcams.IsVisible ? UserWebcams.Height : 0;
            }
        }

        /// <summary>
        /// Combined users get no availability listener. For the others, a change in the user's
        /// IsOnTheRoom calls User_AvailabilityChanged. The user is then hooked for stream changes
        /// and an automatic open is tried.
        /// </summary>
        async void InitializeUser(RoomUserModel userModel)
        {
            if (!(userModel is RoomCombinedUserModel))
            {
                initializedUsers[userModel] = BindingListener.FromObject(userModel, u => u.User).Listen(u => u?.IsOnTheRoom).Then(() => User_AvailabilityChanged(userModel));
            }

            userModel.StreamStatusChanged += User_StreamStatusChanged;

            await OpenUserStreamView(userModel, false);
        }

        /// <summary>
        /// Reverses InitializeUser; the stream view is closed with manually false, so
        /// ClosedStreamManually keeps its value.
        /// </summary>
        async void ClearUser(RoomUserModel userModel)
        {
            if (initializedUsers.TryGetValue(userModel, out var binder))
            {
                binder.Dispose();
            }

            userModel.StreamStatusChanged -= User_StreamStatusChanged;

            await CloseUserStreamView(userModel, false);
        }

        /// <summary>
        /// Acts only when this user's tab is current. Because the test is != false, a null user or
        /// unknown presence counts as present and hides Close; only an explicit false shows it.
        /// </summary>
        void User_AvailabilityChanged(RoomUserModel userModel)
        {
            if (ViewModel.CurrentTab == userModel.Tab)
            {
                if (userModel.User?.IsOnTheRoom != false)
                {
                    RemoveToolbarItem(tbCloseConversation);
                }
                else
                {
                    AddToolbarItem(tbCloseConversation);
                }
            }
        }

        /// <summary>
        /// Old items are cleared before new ones are initialized, so a replaced user is unhooked
        /// before its successor is hooked.
        /// </summary>
        void Users_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (RoomUserModel u in e.OldItems)
                {
                    ClearUser(u);
                }
            }

            if (e.NewItems != null)
            {
                foreach (RoomUserModel u in e.NewItems)
                {
                    InitializeUser(u);
                }
            }
        }

        /// <summary>
        /// A live view of a user who is still streaming is swapped for a fresh UserStreamView at
        /// the end of the strip. Otherwise the stream is closed and, if the user is still streaming
        /// and was not closed by hand, reopened through the automatic checks; a status of OFF just
        /// closes it.
        /// </summary>
        async void User_StreamStatusChanged(object sender, EventArgs e)
        {
            var userModel = (RoomUserModel)sender;

            var isStreaming = userModel.User.StreamStatus != RoomUser.UserStreamStatus.OFF;

            var userPlayer = UserWebcams.Children.OfType<UserStreamView>().FirstOrDefault(c => c.User == userModel.User);

            if (userPlayer != null && isStreaming)
            {
                UserWebcams.Children.Remove(userPlayer);
                UserWebcams.Children.Add(new UserStreamView(userModel.User));
            }
            else
            {
                await CloseUserStreamView(userModel, false);

                if (!userModel.ClosedStreamManually && isStreaming)
                    await OpenUserStreamView(userModel, false);
            }
        }

        /// <summary>
        /// Marks the client idle so automatic stream opens are skipped while the page is hidden,
        /// and drops the Disconnected subscription made in OnAppearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            InputMessage.Unfocus();

            if (_client != null)
            {
                this._client.Disconnected -= Chat_Disconnected;

                this._client.IAmIdle = true;
            }

            base.OnDisappearing();

            ViewModel.OnDisappearing();
        }

        async void Chat_Disconnected(object sender, ClientDisconnectedException e)
        {
            await SafeClosePage();
        }

        /// <summary>
        /// Back first returns from a private chat to the main chat, then closes an open popover on
        /// phones, and otherwise closes the page. It always returns true, so the page is popped
        /// only through SafeClosePage.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.UserList.SelectedItem != null)
            {
                Handle_RoomTitleTapped(this, EventArgs.Empty);
                return true;
            }

            if (this.IsPresented && !this.UseSplitView)
            {
                this.IsPresented = false;
                return true;
            }

            SafeClosePage();
            return true;
        }

        /// <summary>
        /// An empty selection or one's own entry clears the selection and returns to the main chat;
        /// any other user opens a private chat.
        /// </summary>
        void Handle_UserSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var user = this.UserList.SelectedItem as RoomUserModel;

            if (user == null || (user.User?.Info.IsCurrentUser ?? false))
            {
                this.UserList.SelectedItem = null;
                this.ViewModel.OpenMainChat();
            }
            else
            {
                this.ViewModel.OpenChatWithUser(user);
            }
        }

        void Handle_UserTapped(object sender, EventArgs e)
        {
            // Expects the tapped Grid's BindingContext to be a RoomUserModel.
            var user = ((Grid)sender).BindingContext as RoomUserModel;
            Handle_UserTapped(user);
        }

        void Handle_RoomTitleTapped(object sender, EventArgs e)
        {
            this.UserList.SelectedItem = null;
            this.ViewModel.OpenMainChat();
        }

        /// <summary>
        /// Tapping the already selected user or oneself goes back to the main chat; tapping anyone
        /// else selects them and opens their chat.
        /// </summary>
        void Handle_UserTapped(RoomUserModel userModel)
        {
            if (this.UserList.SelectedItem == userModel || (userModel.User?.Info.IsCurrentUser ?? false))
            {
                this.UserList.SelectedItem = null;
                this.ViewModel.OpenMainChat();
            }
            else
            {
                this.UserList.SelectedItem = userModel;
                this.ViewModel.OpenChatWithUser(userModel);
            }
        }

        /// <summary>
        /// Toggles the user's view by hand. A manual close sets ClosedStreamManually so automatic
        /// opens leave the stream closed, and a manual open skips the idle, public, autoplay and
        /// MaxStreams checks. Only OperationCanceledException is caught here.
        /// </summary>
        async void Handle_PlayClicked(object sender, EventArgs e)
        {
            try
            {
                var userModel = ((Element)sender).BindingContext as RoomUserModel;

                var userPlayer = UserWebcams.Children.OfType<UserStreamView>().FirstOrDefault(c => c.User == userModel.User);

                if (userPlayer != null)
                {
                    await CloseUserStreamView(userModel, true);
                }
                else
                {

                    await OpenUserStreamView(userModel, true);
                }
            }
            catch (OperationCanceledException)
            {
                // There's something wrong with the client, and let it do the reconnection
            }
        }

        /// <summary>
        /// The |= only ever sets the flag, so an automatic close keeps an earlier manual one. The
        /// view is looked up before CloseStreamAsync is awaited and removed afterwards.
        /// </summary>
        async Task CloseUserStreamView(RoomUserModel userModel, bool manually)
        {
            if (userModel.User == null)
                return;

            userModel.ClosedStreamManually |= manually;

            var view = UserWebcams.Children.OfType<UserStreamView>().FirstOrDefault(c => c.User == userModel.User);

            await userModel.User.CloseStreamAsync();

            if (view != null)
            {
                UserWebcams.Children.Remove(view);
            }
        }

        void Handle_OpenUserProfile(object sender, EventArgs e)  {
            var page = new UserProfilePage();
            page.LoadUserData(this.ViewModel.CurrentTab.User.User.Info);
            this.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Nothing opens while the stream is loading or OFF. An automatic open (manually false) is
        /// also refused when the client is idle, when the user closed the stream by hand, or when
        /// the stream is not public.
        /// </summary>
        async Task OpenUserStreamView(RoomUserModel userModel, bool manually)
        {
            if (userModel.User == null)
                return;

            if (userModel.User.IsLoadingStream || userModel.User.StreamStatus == RoomUser.UserStreamStatus.OFF)
                return;

            if (ViewModel.Room.Chat.Client.IAmIdle && !manually)
                return;

            if (userModel.ClosedStreamManually && !manually)
                return;

            if (!userModel.User.IsPublicStream && !manually)
                return;

            // A manual open clears the manual-close flag; on an automatic open the flag is already
            // false, because of the check above.
            userModel.ClosedStreamManually &= !manually;

            var userPlayer = UserWebcams.Children.OfType<UserStreamView>().FirstOrDefault(c => c.User == userModel.User);

            if (userPlayer == null)
            {
                if (!manually)
                {
                    // Counts other users who are loading or have a stream. With MaxStreams 3 and
                    // two such users, 2 < 3 and the view is added; with three, 3 >= 3 and nothing
                    // opens.
                    var currentStreams = ViewModel.Users.Count(u => u.User != null && u.User != userModel.User && (u.User.IsLoadingStream || u.User.Stream != null));

                    var settings = ViewModel.Room.Chat.Client.Settings;

                    if (!settings.AutoPlayStreams || currentStreams >= settings.MaxStreams)
                        return;
                }

                // The view is added before OpenStreamAsync runs, so it is on screen while the
                // stream loads.
                UserWebcams.Children.Add(new UserStreamView(userModel.User));
            }

            try
            {
                await userModel.User.OpenStreamAsync();
            }
            catch
            {
                // Problem opening the stream. Don't panic.
            }
        }

        /// <summary>
        /// Reacts to two properties only; when chatting becomes disallowed, the input loses focus.
        /// </summary>
        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.CurrentTab):
                    Model_CurrentTabChanged(sender, e);
                    break;

                case nameof(ViewModel.CanChat):
                    if (!ViewModel.CanChat)
                    {
                        InputMessage.Unfocus();
                    }
                    break;
            }
        }

        /// <summary>
        /// Links accepted by OpenLinkPopup.AcceptedUrl open at once. For other links, the
        /// confirmation task is taken before the popup is pushed and awaited afterwards, so open
        /// runs only after the user accepts.
        /// </summary>
        async void Model_TryOpenLink(object sender, (Uri uri, Action open) e)
        {
            try
            {
                Console.WriteLine($"Clicking on link: {e.uri}");

                if (!OpenLinkPopup.AcceptedUrl(e.uri))
                {
                    var popup = new OpenLinkPopup();

                    var acceptAsync = popup.ConfirmLinkAsync(e.uri);

                    await Navigation.PushPopupAsync(popup);

                    // Throws on cancellation
                    await acceptAsync;
                }

                e.open();
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine($"User cancelled navigation to {e.uri}");
            }
        }

        /// <summary>
        /// Clears all three tab-specific items first, then shows none on the main tab. On another
        /// tab, Close appears for a combined user or one who left, and Buzz and Profile only for
        /// another user with an id, never for oneself.
        /// </summary>
        void Model_CurrentTabChanged(object sender, EventArgs e)
        {
            RemoveToolbarItem(tbOpenUserProfile);
            RemoveToolbarItem(tbBuzzUser);
            RemoveToolbarItem(tbCloseConversation);

            if (ViewModel.CurrentTab == ViewModel.MainTab)
                return;
            else
            {
                this.UserList.SelectedItem = ViewModel.CurrentTab.User;

                var user = ViewModel.CurrentTab.User?.User;
                var userid = user?.Info.Id;

                var isUserTab = userid != null && userid != App.Current.Chat.MyId;

                if (ViewModel.CurrentTab.User is RoomCombinedUserModel || user?.IsOnTheRoom == false)
                {
                    AddToolbarItem(tbCloseConversation);
                }

                if (isUserTab)
                {
                    AddToolbarItem(tbBuzzUser);
                    AddToolbarItem(tbOpenUserProfile);
                }
            }
        }

        void Handle_ChatTapped(object sender, EventArgs e)
        {
            CloseKeyboard();
        }

        void Handle_Scrolled(object sender, EventArgs e)
        {
            CloseKeyboard();
        }

        void Handle_IsPresentedChanged(object sender, EventArgs e)
        {
            CloseKeyboard();
        }

        void Handle_SendTapped(object sender, EventArgs e)
        {
            Send();
        }

        void Handle_Completed(object sender, EventArgs e)
        {
            Send();
        }

        void Send()
        {
            if (ViewModel.SendMessageCommand.CanExecute(null))
            {
                ViewModel.SendMessageCommand.Execute(null);
            }
        }

        /// <summary>
        /// Lowers KeepOpen only around the Unfocus call, so after any call KeepOpen is true,
        /// whatever it was before.
        /// </summary>
        void CloseKeyboard()
        {
            this.InputMessage.KeepOpen = false;
            this.InputMessage.Unfocus();
            this.InputMessage.KeepOpen = true;
        }

        /// <summary>
        /// Any close reported by the model closes the page; the exception argument is not used.
        /// </summary>
        async void Model_Closed(object sender, Exception e)
        {
            await SafeClosePage();
        }
    }

    /// <summary>
    /// Entry with a bindable KeepOpen flag, false by default, which RoomPage toggles in
    /// CloseKeyboard.
    /// </summary>
    public class ChatEntry : Entry
    {
        public static readonly BindableProperty KeepOpenProperty = BindableProperty.Create
          ( propertyName: "KeepOpen"
          , returnType: typeof(bool)
          , declaringType: typeof(ChatEntry)
          , defaultValue: default(bool));

        public bool KeepOpen
        {
            get { return (bool)GetValue(KeepOpenProperty); }
            set { SetValue(KeepOpenProperty, value); }
        }
    }

    public class KeyboardContentPage : ContentPage
    {
    }
}
