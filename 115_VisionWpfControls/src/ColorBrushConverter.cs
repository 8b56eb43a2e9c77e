/*
 * Wraps a bound Color in a SolidColorBrush so Color properties can feed Brush properties; the
 * conversion is one-way, as ConvertBack always returns UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public class ColorBrushConverter : MarkupExtension, IValueConverter
{
    public static readonly ColorBrushConverter Instance = new ColorBrushConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
         if(value is Color color)
        {
            // A new brush is created on every conversion.
            return new SolidColorBrush(color);

        }
        // Null or any non-Color input gives UnsetValue, so the binding uses its fallback value.
        return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return DependencyProperty.UnsetValue;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Instance;
    }
}
