/*
 * Binds an enum value to a boolean that is true when the value differs from the member named by
 * the ConverterParameter. Converting false back selects that member. A null value or parameter
 * yields UnsetValue.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public class InverseEnumBooleanConverter : MarkupExtension, IValueConverter
{
	public static readonly InverseEnumBooleanConverter Instance = new();

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value == null)
		{
			return DependencyProperty.UnsetValue;
		}

		var text = parameter?.ToString();
		if (text == null)
		{
			return DependencyProperty.UnsetValue;
		}

		// A value with no named member, such as a combined flags value, returns UnsetValue before
		// parsing.
		if (Enum.IsDefined(value.GetType(), value) == false)
		{
			return DependencyProperty.UnsetValue;
		}

		// Enum.Parse throws if the parameter names no member of the value's enum type.
		var test = Enum.Parse(value.GetType(), text);
		return !test.Equals(value);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		var text = parameter?.ToString();
		if (text == null)
		{
			return DependencyProperty.UnsetValue;
		}

		// Only false means the parameter's member; true leaves the source unchanged.
		if (value is not false)
		{
			return Binding.DoNothing;
		}

		// The member is parsed against the binding's target type, so that type must be the enum.
		return Enum.Parse(targetType, text);
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}
}
