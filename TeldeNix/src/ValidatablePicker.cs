/*
 * Picker over parallel key and value lists, matched by index, that keeps the selected key and the
 * validated value in step. Setting either side looks up the other and falls back to default when
 * there is no match. SetOptions tries to keep the current selection when the lists are replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TeldeNix {
	public class ValidatablePicker<TKey, TValue> : ValidatableObject<TValue> {
		TKey _key;

		public ObservableCollection<TValue> PossibleValues { get; } = new ObservableCollection<TValue>();
		public ObservableCollection<TKey> PossibleKeys { get; } = new ObservableCollection<TKey>();
		public override TValue Value {
			get { return base.Value; }
			set {
				base.Value = value;
				SetKeyFromValue(value);
			}
		}
		public TKey Key {
			get { return _key; }
			set {
				SetProperty(ref _key, value);
				SetValueFromKey(value);
			}
		}

		public ValidatablePicker(string name, TValue defaultValue = default, IDictionary<TKey, TValue> options = null) : base(name, defaultValue) {
			SetOptions((options?.Select(kv => (kv.Key, kv.Value)) ?? Enumerable.Empty<(TKey, TValue)>()));
			AddValidation(IsValidOption);
		}

		public void SetOptions(IEnumerable<(TKey, TValue)> options) {
			var oldKey = _key;
			var oldvalue = Value;
			PossibleKeys.Clear();
			PossibleValues.Clear();
			if (options != null) {
				foreach (var (key, value) in options) {
					PossibleKeys.Add(key);
					PossibleValues.Add(value);
				}
			}
			// Keeps the old value if it is still offered, else the old key, else picks the first
			// option. For example, a MaxUsers picker whose value is not an option matches key 0
			// and shows Unlimited Users.
			if (SetKeyFromValue(oldvalue)) {
				Value = oldvalue;
			} else if (SetValueFromKey(oldKey)) {
				SetProperty(ref _key, oldKey, nameof(Key));
			} else if (PossibleValues.Count > 0) {
				Value = PossibleValues[0];
			}
		}

		bool SetKeyFromValue(TValue value) {
			// IndexOf takes the first match, so duplicate values map to the first key.
			var index = PossibleValues.IndexOf(value);
			if (index >= 0) {
				SetProperty(ref _key, PossibleKeys[index], nameof(Key));
				return true;
			} else {
				SetProperty(ref _key, default(TKey), nameof(Key));
				return false;
			}
		}

		bool SetValueFromKey(TKey key) {
			var index = PossibleKeys.IndexOf(key);
			if (index >= 0) {
				base.Value = PossibleValues[index];
				return true;
			} else {
				base.Value = default(TValue);
				return false;
			}
		}

		string IsValidOption(TValue arg) {
			if (PossibleValues.Contains(arg)) {
				return null;
			} else {
				return "Invalid option";
			}
		}
	}
}
