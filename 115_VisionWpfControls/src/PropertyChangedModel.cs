using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Vision.Wpf.Controls {
	/// <summary>
	/// A base class implementing <see cref="INotifyPropertyChanged"/>.
	/// </summary>
	public class PropertyChangedModel : INotifyPropertyChanged {
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the PropertyChanged event if needed.
		/// </summary>
		/// <param name="propertyName">The name of the property that changed.</param>
		protected void OnPropertyChanged ([CallerMemberName] string propertyName = "") {
			// With CallerMemberName and an empty default, a call from a property setter passes
			// that setter's property name.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Checks if a property already matches a desired value.  Sets the property and
		/// notifies listeners only when necessary.
		/// </summary>
		/// <param name="backingField">Reference to a property with both getter and setter.</param>
		/// <param name="value">Desired value for the property.</param>
		/// <param name="propertyName">Name of the property used to notify listeners.  This
		/// value is optional and can be provided automatically when invoked from compilers that
		/// support CallerMemberName.</param>
		/// <returns>True if the value was changed, false if the existing value matched the
		/// desired value.</returns>
		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/gg405484%28v=pandp.40%29.aspx
		/// </remarks>
		protected bool SetProperty<T> (ref T backingField, T value, [CallerMemberName] string propertyName = "") {
			// Uses EqualityComparer<T>.Default, so records and strings compare by value and other
			// reference types by reference.
			bool result = false;
			if (!EqualityComparer<T>.Default.Equals(backingField, value)) {
				backingField = value;
				OnPropertyChanged(propertyName);
				result = true;
			}
			return result;
		}
		protected bool SetProperty<T> (ref T backingField, T value, System.Action onChanged, [CallerMemberName] string propertyName = "") { if (!SetProperty(ref backingField, value, propertyName)) return false; onChanged?.Invoke(); return true; } // as above, then runs onChanged (e.g. validation) after a change
	}
}
