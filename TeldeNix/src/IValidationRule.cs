namespace TeldeNix {
	/// <summary>
	/// Makes for a property that can be validated
	/// </summary>
	public interface IValidationRule<T> {
		/// <summary>
		/// Gets the validation message.
		/// </summary>
		string ValidationMessage { get; }

		/// <summary>
		/// Check the specified value.
		/// </summary>
		/// <param name="value">Value.</param>
		bool Check(T value);
	}
}
