/*
 * Shifts a zero-based integer index to a one-based display value and back: a stored 0 shows as 1,
 * and an entered 3 is stored as 2.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class OneBasedIntegerConverter : MarkupExtension, IValueConverter
{
	public static readonly OneBasedIntegerConverter Instance = new();

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		switch (value)
		{
			case int n:
				return n + 1;
			// A null value displays as 1, as if it were index 0; any non-int value also displays
			// as 1.
			case null:
				{
					int? nullable = (int?)value;
					if (!nullable.HasValue)
					{
						return 1;
					}

					return nullable.Value + 1;
				}
			default:
				return 1;
		}
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		switch (value)
		{
			case int n:
				return n - 1;
			// Converting back, null and non-int values produce 1, not 0.
			case null:
				{
					int? nullable = (int?)value;
					if (!nullable.HasValue)
					{
						return 1;
					}

					return nullable.Value - 1;
				}
			default:
				return 1;
		}
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}
}
