/*
 * Maps true to Hidden, and false, null or non-boolean values to Visible, so a hidden element keeps
 * its layout space.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class InverseBooleanToVisibileHiddenConverter : MarkupExtension, IValueConverter
{
	public static readonly InverseBooleanToVisibileHiddenConverter Instance = new();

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

		return result ? Visibility.Hidden : Visibility.Visible;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Anything other than Visible maps back to true, including Collapsed and non-Visibility
		// values.
		return value is not Visibility visibility || visibility != Visibility.Visible;
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}
}
