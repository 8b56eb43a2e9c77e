/*
 * Keeps or zeroes each side of a bound Thickness according to a binary mask string in the
 * ConverterParameter, read left, top, right, bottom.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public class ThicknessMaskConverter : MarkupExtension, IValueConverter
{
	public static readonly ThicknessMaskConverter Instance = new();

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is Thickness thickness)
		{
			// Parsed in base 2, so "1010" is 10. Bits 8 and 2 are set, which keeps Left and Right
			// and zeroes Top and Bottom. A null parameter gives 0 and zeroes every side.
			var flag = System.Convert.ToInt32(parameter as string, 2);
			var num = ((flag & 8) != 0) ? 1 : 0;
			var topFactor = ((flag & 4) != 0) ? 1 : 0;
			var rightFactor = ((flag & 2) != 0) ? 1 : 0;
			var bottomFactor = (((flag & 1) != 0) ? 1 : 0);
			return new Thickness
			{
				Left = thickness.Left * (double)num,
				Top = thickness.Top * (double)topFactor,
				Right = thickness.Right * (double)rightFactor,
				Bottom = thickness.Bottom * (double)bottomFactor,
			};
		}

		return DependencyProperty.UnsetValue;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Masked sides can't be restored, so converting back yields UnsetValue.
		return DependencyProperty.UnsetValue;
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}
}
