/*
 * Turns a colour gradient or gradient stops into a brush that runs vertically. Other values, and
 * any binding back, give DependencyProperty.UnsetValue.
 */
using System;
using System.Reflection.Metadata;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.shareui.controls;


namespace calnera.analysis.ui.wpf
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class VerticalGradientBrushConverter : MarkupExtension, IValueConverter
    {
        public static readonly VerticalGradientBrushConverter Instance = new VerticalGradientBrushConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ColorGradient gradient)
            {
                // The first argument to CreateBrush is true here, where the horizontal converter
                // passes false.
                return gradient.CreateBrush(true, 32);
            }

            if (value is GradientStop[] gradientStop)
            {
                // The relative points (0.5, 1) to (0.5, 0) run from bottom to top, so stop offset
                // 0 lands at the bottom edge.
                return new LinearGradientBrush(new GradientStopCollection(gradientStop), new Point(0.5, 1), new Point(0.5, 0));
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }

}
