namespace WeldaFen {
	/// <summary>
	/// A user's rank. The server sends and receives the names lowercased ("admin", "user").
	/// </summary>
	public enum Level {
		User,
		Admin
	}
}
