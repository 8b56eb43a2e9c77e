/*
 * Converts an InteractionMode to its integer value and converts an integer back to the enum by a
 * plain cast, so integers with no named member also pass through.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace calnera.browser.CameraPanel
{
    public class InteractionModeToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (InteractionMode)value;
        }
    }
}
