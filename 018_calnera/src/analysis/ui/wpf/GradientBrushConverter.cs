/*
 * Turns a colour gradient or an array of gradient stops into a brush for display. Anything else
 * yields DependencyProperty.UnsetValue, which lets the binding use its fallback value. Binding
 * back always gives UnsetValue.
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
    public class GradientBrushConverter : MarkupExtension, IValueConverter
    {
        public static readonly GradientBrushConverter Instance = new GradientBrushConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ColorGradient gradient)
            {
                return gradient.CreateBrush(false, 32);
            }

            if (value is GradientStop[] gradientStop)
            {
                // The relative points (0, 0.5) to (1, 0.5) run the gradient left to right across
                // the middle, so stop offset 0 sits at the left edge.
                return new LinearGradientBrush(new GradientStopCollection(gradientStop), new Point(0, 0.5), new Point(1, 0.5));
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
