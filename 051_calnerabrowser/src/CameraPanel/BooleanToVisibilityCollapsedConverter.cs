/*
 * Maps a bool binding value to Visible when true and Collapsed when false, so a hidden element
 * takes no layout space; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace calnera.browser.CameraPanel
{
    public class BooleanToVisibilityCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws here.
            bool bValue = (bool)value;

            return bValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
