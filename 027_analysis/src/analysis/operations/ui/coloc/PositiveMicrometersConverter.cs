/*
 * Converts between a double in micrometers and length text with a unit symbol, clamping parsed
 * values so they are never negative.
 */
using System;
using System.Windows;
using System.Windows.Data;
using calnera.units;
using calnera.units.text;

namespace analysis.operations.ui.coloc {
    public class PositiveMicrometersConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (targetType == typeof(string) && value is double dubValue) {
                // Shows up to four decimals, with trailing zeros dropped by the "0.####" format.
                return Length.Micrometers(dubValue).AsUnitValue().GetFormatedStringValue("0.####");
            } else {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is string stringValue && targetType == typeof(double)) {
                // Text without a unit gets the length measure's default unit symbol appended
                // before parsing.
                if (!KnownMeasureInfos.Length.EndsWithSymbol(stringValue, out string _, out _)) {
                    stringValue += KnownMeasureInfos.Length.DefaultUnit.Symbol;
                }
                if (UnitConverter.TryParseBaseValue(stringValue, KnownMeasureInfos.Length, out double resultInMeter)) {
                    // The parsed base value is scaled by 1e6, so 2e-6 becomes 2. Negative results
                    // become 0.
                    return Math.Max(0, resultInMeter * 1e6);
                }
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
