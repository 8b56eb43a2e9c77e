/*
 * Negates a double, float or int and returns it as the same numeric type. Because negation undoes
 * itself, ConvertBack applies the same rule.
 */
namespace Zenlelio.PA.App.UI.Controls.Converters
{
    using System;
    using System.Windows.Data;

    public class SwitchNumberSignConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double d)
                return d * -1;

            if (value is float f)
                return f * -1;

            if (value is int i)
                return i * -1;

            // Other types, such as long, decimal or null, throw NotSupportedException.
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double d)
                return d * -1;

            if (value is float f)
                return f * -1;

            if (value is int i)
                return i * -1;

            throw new NotSupportedException();
        }
    }
}
