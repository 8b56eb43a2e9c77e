/*
 * Maps a bool to one of two values, TrueValue or FalseValue, which are set on the converter
 * instance. Null and non-bool inputs throw NotSupportedException instead of returning a fallback,
 * and ConvertBack is not implemented.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenlelio.PA.App.UI.Converters
{
    public class TernaryConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checked first so that the type message below can call GetType without a null
            // reference.
            if (value == null)
            {
                throw new NotSupportedException("Null values are not supported");
            }

            if (value is bool b)
            {
                return b
                    ? TrueValue
                    : FalseValue;
            }


            throw new NotSupportedException($"Type {value.GetType()} is not supported.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
