namespace TeldeNix.API {
	/// <summary>
	/// The app imports TeldeNix.API (RoomPage, MainActivity) but uses nothing from it; this type
	/// only makes the namespace exist.
	/// </summary>
	static class Placeholder {
	}
}
