/*
 * Multi-binding converter that shows the element only when every bound value is true. Any false,
 * null or non-boolean value collapses it.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class MultiBooleanVisibilityConverter : MarkupExtension, IMultiValueConverter
{
	public static readonly MultiBooleanVisibilityConverter Instance = new();

	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		// All returns true for an empty array, so a multi-binding with no values yields Visible.
		return values.All(v => Validate(v)) ? Visibility.Visible : Visibility.Collapsed;
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}

	private bool Validate(object value)
	{
		return value switch
		{
			true => true,
			bool n => n,
			_ => false,
		};
	}
}
