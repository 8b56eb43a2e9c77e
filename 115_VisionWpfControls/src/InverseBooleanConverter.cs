/*
 * Negates a boolean in both binding directions, treating null and any non-boolean value as false,
 * so they convert to true.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class InverseBooleanConverter : MarkupExtension, IValueConverter
{
	public static readonly InverseBooleanConverter Instance = new();

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		var result = false;
		if (value is bool boolean)
		{
			result = boolean;
		}
		else if (value is bool?)
		{
			bool? nullable = (bool?)value;
			result = (nullable ?? false);
		}

		return !result;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Uses the same negation as Convert, so the mapping is its own inverse.
		var result = false;
		if (value is bool boolean)
		{
			result = boolean;
		}
		else if (value is bool?)
		{
			bool? nullable = (bool?)value;
			result = (nullable ?? false);
		}

		return !result;
	}

	/// <summary>
	/// XAML markup use returns the shared Instance rather than a new converter.
	/// </summary>
	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}
}
