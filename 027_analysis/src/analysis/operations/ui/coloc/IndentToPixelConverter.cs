/*
 * A one-way WPF converter that turns an integer indent depth into pixels, either as a plain double
 * or as a left-only Thickness. As a markup extension it supplies the shared instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace analysis.operations.ui.coloc {
    public class IndentToPixelConverter : MarkupExtension, IValueConverter {
        public static readonly IndentToPixelConverter Instance = new IndentToPixelConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is int indentSteps) {
                // For example, depth 2 gives 48.0, or Thickness(48,0,0,0) when the target is a
                // Thickness.
                double pixelValue = indentSteps * 24; // 24 pixels per indent step
                if (targetType == typeof(Thickness)) {
                    return new Thickness(pixelValue, 0, 0, 0);
                } else {
                    return pixelValue;
                }
            }

            // Non-integer input returns the double 0.0 whatever the target type.
            return 0.0;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Every XAML use receives the same static instance.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) {
            return Instance;
        }
    }
}
