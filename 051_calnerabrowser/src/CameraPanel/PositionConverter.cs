/*
 * WPF value converter between a double and its display text. Convert rounds to two decimals and
 * formats with the invariant culture. ConvertBack treats whichever separator comes first as the
 * decimal one and strips the other kind before parsing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Data;

namespace calnera.browser.CameraPanel
{
    public class PositionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            double rounded = Math.Round((double)value, 2);
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", rounded);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            String result = (string)value;

            int index = result.IndexOf(',');
            int index2 = result.IndexOf('.');
            double toRet = 0.0;

            try
            {
                // Comma branch: there is no dot, or a comma appears before the first dot.
                if (index2 == -1 || (index < index2 && index != -1))
                {
                    // Keeps the first comma, drops later commas and all dots, so "12,5" parses
                    // under de-DE as 12.5; with no separator, index is -1 and the text passes
                    // through unchanged.
                    result = result.Substring(0, index + 1) + result.Substring(index + 1).Replace(",", string.Empty);
                    result = result.Replace(".", string.Empty);
                    toRet = double.Parse(result, new System.Globalization.CultureInfo("de-DE"));
                }
                else
                {
                    // Mirror case: keeps the first dot, removes every comma, so "3.75" gives 3.75.
                    result = result.Substring(0, index2 + 1) + result.Substring(index2 + 1).Replace(".", string.Empty);
                    result = result.Replace(",", string.Empty);
                    toRet = double.Parse(result, System.Globalization.CultureInfo.InvariantCulture);
                }

                // Non-finite results, like parse exceptions caught below, become 0.0.
                if (double.IsInfinity(toRet) || double.IsNaN(toRet))
                {
                    return 0.0;
                }

                return toRet;
            }
            catch
            {
                return 0.0;
            }
        }
    }
}
