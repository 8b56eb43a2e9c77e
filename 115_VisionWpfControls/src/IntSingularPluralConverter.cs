/*
 * Formats a count together with a noun, choosing the singular form only for exactly 1. It works
 * either as a binding converter or through the static ConvertValue helpers. Convert accepts int or
 * long and reads the noun forms from the ConverterParameter. Other value types, and every
 * ConvertBack, yield UnsetValue.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class IntSingularPluralConverter : MarkupExtension, IValueConverter
{
	public static readonly IntSingularPluralConverter Instance = new();

	public static string ConvertValue(long value, string name)
	{
		// Plural is formed by appending s: 0 files, 1 file, 2 files; -1 also takes the plural.
		return $"{value} {(value != 1 ? (name + "s") : name)}";
	}

	public static string ConvertValue(long value, string singularName, string pluralName)
	{
		return $"{value} {(value == 1 ? singularName : (pluralName ?? ""))}";
	}

	public static string ConvertValue(long value)
	{
		return ConvertValue(value, "item");
	}

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		switch (value)
		{
			case int intValue:
				return ConvertParameterValue(intValue, parameter);
			case long longValue:
				return ConvertParameterValue(longValue, parameter);
			default:
				return DependencyProperty.UnsetValue;
		}
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		return DependencyProperty.UnsetValue;
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}

	private static string ConvertParameterValue(long value, object parameter)
	{
		var format = parameter?.ToString();
		// Splits the parameter on '|'. "box|boxes" with 3 gives "3 boxes". A single part uses the
		// s-suffix form. No parts, or more than two, fall back to "item".
		var array = string.IsNullOrEmpty(format) ? [] : format.Split('|');
		return array.Length switch
		{
			1 => ConvertValue(value, array[0]),
			2 => ConvertValue(value, array[0], array[1]),
			_ => ConvertValue(value),
		};
	}
}
