/*
 * Drives a chat rooms list page. Initialization restores a saved login when cookies exist, asks
 * the delegate to accept terms and, if still needed, to log in, then binds the resulting chat
 * client. Binding subscribes to the client's disconnect and room-change events and builds Rooms as
 * a view over a local copy of the client's rooms. Room changes are marshalled to the main thread,
 * where SyncRooms diffs that copy against a snapshot, and a disconnect unbinds the client before
 * raising Disconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using WeldaFen;
using RtmpSharp.Net;
using Xamarin.Forms;

namespace TorleRa.ViewModels
{
	using Helpers;
	using Models;

	public class RoomsListPageModel : BasePageModel
	{
		public interface IDelegate
		{
			Task AcceptTermsOfServiceAsync();
			Task LoginAsync();
		}
		public IDelegate Delegate { get; internal set; }
		private ObservableCollection<RoomModel> rooms;
		public ObservableCollection<RoomModel> Rooms
		{
			get { return rooms; }
			private set
			{
				SetProperty(ref rooms, value);
			}
		}
		private readonly ObservableCollection<RoomInfo> availableRooms = new ObservableCollection<RoomInfo>();
		private WeldaFenClient torlera;
		public WeldaFenClient TorleRa
		{
			get { return torlera; }
			set
			{
				// Setting the same client again does nothing, so its handlers are never subscribed
				// twice.
				if (torlera == value) return;
				if (value == null)
				{
					// torlera cannot be null here, because a null-to-null set already returned
					// above.
					torlera.Disconnected -= TorleRa_Disconnected;
					torlera.RoomsChanged -= TorleRa_RoomsChanged;
					(Rooms as IDisposable)?.Dispose();
					Rooms = null;
					SetProperty(ref torlera, null);
					return;
				}
				(Rooms as IDisposable)?.Dispose();
				value.Disconnected += TorleRa_Disconnected;
				value.RoomsChanged += TorleRa_RoomsChanged;

				SetProperty(ref torlera, value);
				// SyncRooms reads the field, so it runs after SetProperty and fills availableRooms
				// before the view is built over it.
				SyncRooms();
				// Rooms follow the client's AvailableRooms through their copy on the main thread,
				// ordered by creation time.
				Rooms = new DataView<RoomInfo, RoomModel>(
					i => new RoomModel { Chat = null, Info = i },
					new ReadOnlyObservableCollection<RoomInfo>(availableRooms),
					r => r.Info.CreationTime,
					null,
					null
				);
			}
		}

		public event EventHandler Connected;
		public event EventHandler<ClientDisconnectedException> Disconnected;
		public event EventHandler<Exception> LoginError;

		public RoomsListPageModel()
		{
			Title = "Rooms";
			FullTitle = "Chat Rooms";
		}

		public async Task InitializeAsync()
		{
			IsBusy = true;
			try
			{
				if (App.Current.Chat == null && App.Current.Cookies.Count > 0)
				{
					// Connect and a two-second delay run together, so restoring a login always
					// takes at least two seconds; a failure comes out as an AggregateException.
					await Task.WhenAll(
						App.Current.Connect(),
						Task.Delay(TimeSpan.FromSeconds(2))
					).ContinueWith(t => t.Wait());
				}
				await Delegate.AcceptTermsOfServiceAsync();
			}
			catch (AggregateException ae)
			{
				// Only the first inner exception is reported, and execution then goes on to the
				// login step, whereas the next catch returns before it.
				var e = ae.InnerException;
				Console.WriteLine($"Restore login error: {e}");
				LoginError?.Invoke(this, e);
			}
			catch (Exception e)
			{
				Console.WriteLine($"Restore login error: {e}");
				LoginError?.Invoke(this, e);
				return;
			}

			if (App.Current.Chat == null)
			{
				await Delegate.LoginAsync();
			}
			// Chat is checked again because LoginAsync may finish without producing a client.
			if (App.Current.Chat != null)
			{
				TorleRa = App.Current.Chat;
				Connected.Invoke(this, EventArgs.Empty);
			}

			IsBusy = false;
			await SetReadyAsync(true);
		}

		void TorleRa_RoomsChanged(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(SyncRooms);
		}

		/// <summary>
		/// Copies the client's rooms, which it changes on the chat's threads, on the main thread.
		/// </summary>
		void SyncRooms()
		{
			var client = torlera;
			if (client == null) return;
			List<RoomInfo> now;
			// The snapshot is taken under the collection's SyncRoot, so the diff below works from
			// one consistent state.
			lock (((ICollection)client.AvailableRooms).SyncRoot)
				now = client.AvailableRooms.ToList();
			// ToList materializes each lazy Except before availableRooms is changed; with a copy
			// {A,B} and a snapshot {B,C}, A is removed and C added.
			foreach (var room in availableRooms.Except(now).ToList())
				availableRooms.Remove(room);
			foreach (var room in now.Except(availableRooms).ToList())
				availableRooms.Add(room);
		}

		void TorleRa_Disconnected(object sender, ClientDisconnectedException e)
		{
			// Clearing the client first runs the setter's teardown, detaching handlers and
			// dropping Rooms before listeners are told.
			TorleRa = null;
			Disconnected?.Invoke(sender, e);
		}
	}
}
