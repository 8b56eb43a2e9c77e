/*
 * Declares enums shared across the controls library, two command interfaces, a validation-model
 * contract and a delegate for link callbacks. None of them holds logic.
 */
namespace Vision.Wpf.Controls
{
	public enum ChannelBarMode
	{
		Active,
		Disabled,
		Preview,
		Readonly
	}
	public enum ChannelBarThumb
	{
		Min,
		Max
	}
	public enum ChannelPickerMode
	{
		Auto,
		Quick,
		DropDown
	}
	public interface IRelayCommand : global::System.Windows.Input.ICommand
	{
		/// <summary>
		/// Lets the caller set the executable state directly, whereas IRelayCommandNotify only asks
		/// listeners to query CanExecute again.
		/// </summary>
		void SetCanExecute(bool canExecute);
	}
	public interface IRelayCommandNotify : global::System.Windows.Input.ICommand
	{
		void NotifyCanExecuteChanged();
	}
	public interface IValidationModel
	{
		event global::System.ComponentModel.PropertyChangedEventHandler MessageChanged;

		ValidationMessage GetMessage(string propertyName);

		/// <summary>
		/// CallerMemberName fills propertyName with the calling member's name, so a call from a
		/// property setter targets that property.
		/// </summary>
		void SetMessage(ValidationMessage message, [global::System.Runtime.CompilerServices.CallerMemberName] string propertyName = null);

		void ClearAllMessages();
	}
	public enum ItemPickerMode
	{
		Auto,
		Quick,
		DropDown
	}
	public enum PreferenceSectionStyles
	{
		Default,
		Left
	}
	public enum PreferencesSubSectionStyles
	{
		Default,
		Left,
		Long,
		LongLeft,
		FirstLineAligned
	}
	public enum RangeSelectorProperty
	{
		MinimumValue,
		MaximumValue
	}
	public enum SelectionState
	{
		None,
		Single,
		Multiple,
		MultipleCompact,
		All
	}
	public enum SegmentSelectionMode
	{
		Single,
		Multiple
	}
	internal enum SegmentTypes
	{
		Left,
		Middle,
		Right,
		Single
	}
	/// <summary>
	/// Values run 0, 1 and 2 in the declared order.
	/// </summary>
	public enum ValidationMessageTypes
	{
		Info,
		Warning,
		Error
	}
	public enum ValueChangeAction
	{
		Increase,
		Decrease
	}
}
namespace Vision.Wpf.Controls._controls
{
	/// <summary>
	/// Receives the link text as a single string.
	/// </summary>
	public delegate void LinkDelegate(string link);
}
