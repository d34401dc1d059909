using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using WeldaFen;
using RtmpSharp.Net;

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
		private WeldaFenClient torlera;
		public WeldaFenClient TorleRa
		{
			get { return torlera; }
			set
			{
				if (torlera == value) return;
				if (value == null)
				{
					torlera.Disconnected -= TorleRa_Disconnected;
					(Rooms as IDisposable)?.Dispose();
					Rooms = null;
					SetProperty(ref torlera, null);
					return;
				}
				(Rooms as IDisposable)?.Dispose();
				value.Disconnected += TorleRa_Disconnected;

				SetProperty(ref torlera, value);
				// Rooms follow the client's AvailableRooms, ordered by creation time.
				Rooms = new DataView<RoomInfo, RoomModel>(
					i => new RoomModel { Chat = null, Info = i },
					value.AvailableRooms,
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
				// An AggregateException still goes on to the login prompt below; any other
				// exception returns first.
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
			if (App.Current.Chat != null)
			{
				TorleRa = App.Current.Chat;
				Connected.Invoke(this, EventArgs.Empty);
			}

			IsBusy = false;
			await SetReadyAsync(true);
		}

		void TorleRa_Disconnected(object sender, ClientDisconnectedException e)
		{
			// Detaches this handler and clears Rooms before listeners hear of the disconnect.
			TorleRa = null;
			Disconnected?.Invoke(sender, e);
		}
	}
}
