using System;
using System.Collections.Generic;
using WeldaFen;

namespace TeldeNix {
	/// <summary>
	/// A named value checked by rules; each rule returns null when the value is valid, else a
	/// message whose "{property}" token is replaced by the name.
	/// </summary>
	public class ValidatableObject<T> : Observable, IValidity {
		readonly List<Func<T, string>> rules = new List<Func<T, string>>();
		T _value;
		bool _isValid = true;
		string _error;

		public string Name { get; }

		public virtual T Value {
			get { return _value; }
			set {
				SetProperty(ref _value, value);
				Validate();
			}
		}

		/// <summary>
		/// Raises PropertyChanged only when validity changes, which is what Command listens to.
		/// </summary>
		public bool IsValid {
			get { return _isValid; }
			private set { SetProperty(ref _isValid, value); }
		}

		/// <summary>
		/// The first failing rule's message, or null when valid.
		/// </summary>
		public string Error {
			get { return _error; }
			private set { SetProperty(ref _error, value); }
		}

		public ValidatableObject(string name, T defaultValue = default) {
			Name = name;
			// The field is set directly: a subclass override of Value is not ready yet.
			_value = defaultValue;
		}

		public void AddValidation(Func<T, string> rule) {
			rules.Add(rule);
			Validate();
		}

		public bool Validate() {
			string error = null;
			foreach (var rule in rules) {
				error = rule(Value)?.Replace("{property}", Name);
				if (error != null)
					break;
			}
			Error = error;
			IsValid = error == null;
			return IsValid;
		}
	}
}
