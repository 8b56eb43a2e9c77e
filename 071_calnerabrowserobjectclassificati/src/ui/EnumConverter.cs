/*
 * Binds a bool to one enum value: Convert is true when the value equals the parameter, and
 * ConvertBack sets the parameter on true and leaves the source unchanged on false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace calnera.browser.objectclassification.ui
{
	public class EnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? parameter : Binding.DoNothing;
        }
    }
}
