namespace WeldaFen {
	/// <summary>
	/// Sent to the server lowercased, and parsed back ignoring case.
	/// </summary>
	public enum Gender {
		Male,
		Female,
		Transgender,
		Hidden,
		TVod
	}
}
