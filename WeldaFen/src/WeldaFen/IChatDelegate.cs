using System.Threading;
using System.Threading.Tasks;

namespace WeldaFen {
	/// <summary>
	/// What the chat client asks of the device it runs on.
	/// </summary>
	public interface IChatDelegate {

		string Platform { get; }
		string Version { get; }
		bool SupportsEmoji { get; }
		int NumberOfMicrophones { get; }
		int NumberOfCameras { get; }

		/// <summary>
		/// Lets the user change the name or gender the settings ask for before connecting.
		/// </summary>
		Task UpdateUserInfoAsync(Settings settings, CancellationToken cancellation);

	}
}
