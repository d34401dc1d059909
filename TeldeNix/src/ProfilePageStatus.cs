/*
 * Enumerates profile page states; Unknown, value zero, is the default.
 */
namespace TeldeNix {
	public enum ProfilePageStatus {
		Unknown,
		Loading,
		Normal,
		Locked,
		Error,
	}
}
