/*
 * Enumerates the two login services, Twitter and Facebook.
 */
namespace TeldeNix {
	public enum LoginService {
		Twitter,
		Facebook
	}
}
