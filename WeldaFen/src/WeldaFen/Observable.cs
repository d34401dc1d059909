using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WeldaFen {
	/// <summary>
	/// Base of the bindable objects. A change raises PropertyChanging while the old value is still
	/// in place, then PropertyChanged; setting an equal value raises nothing.
	/// </summary>
	public class Observable : INotifyPropertyChanged, INotifyPropertyChanging {

		public event PropertyChangedEventHandler PropertyChanged;
		public event PropertyChangingEventHandler PropertyChanging;

		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			return true;
		}

	}
}
