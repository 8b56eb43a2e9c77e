/*
 * Maps true to Collapsed, and false, null or other values to Visible, so a hidden element gives up
 * its layout space.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class InverseBooleanVisibilityConverter : MarkupExtension, IValueConverter
{
	public static readonly InverseBooleanVisibilityConverter Instance = new();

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

		return result ? Visibility.Collapsed : Visibility.Visible;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Hidden and Collapsed both convert back to true; a value that isn't a Visibility gives
		// false.
		if (value is Visibility visibility)
		{
			return visibility != Visibility.Visible;
		}

		return false;
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}
}
