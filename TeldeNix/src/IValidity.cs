using System.ComponentModel;

namespace TeldeNix {
	/// <summary>
	/// Observable object with validation.
	/// </summary>
	public interface IValidity : INotifyPropertyChanged {
		/// <summary>
		/// Is this instance valid?
		/// </summary>
		/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
		bool IsValid { get; }

		/// <summary>
		/// Validate this instance.
		/// </summary>
		/// <returns><c>true</c>, if valid, <c>false</c> otherwise.</returns>
		bool Validate();
	}
}
