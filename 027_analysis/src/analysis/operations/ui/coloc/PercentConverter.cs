/*
 * Converts an integer to percent text in the binding culture and parses it back, clamping the
 * result to 0 through 100.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace analysis.operations.ui.coloc {
    public class PercentConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // For example, 50 in a culture whose percent symbol is "%" gives "50%". Other value or
            // target types give UnsetValue.
            if (targetType == typeof(string) && value is int intValue) {
                return intValue.ToString(culture) + culture.NumberFormat.PercentSymbol;
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is string stringValue && targetType == typeof(int)) {
                stringValue = stringValue.Trim();

                // The symbol is optional. " 75 % " trims to "75 %", drops the "%", and the
                // remaining trailing space is accepted by NumberStyles.Integer.
                if (stringValue.EndsWith(culture.NumberFormat.PercentSymbol)) {
                    stringValue = stringValue.Substring(0, stringValue.Length - culture.NumberFormat.PercentSymbol.Length);
                }
                // Empty text maps to null rather than to UnsetValue.
                if (string.IsNullOrEmpty(stringValue)) {
                    return null;
                }

                if (int.TryParse(stringValue, System.Globalization.NumberStyles.Integer, culture, out int outValue)) {
                    // For example, "150" becomes 100 and "-5" becomes 0.
                    return Math.Min(Math.Max(0, outValue), 100);
                }
            }


            return DependencyProperty.UnsetValue;
        }
    }
}
