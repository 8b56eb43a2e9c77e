/*
 * Binding converter that reports whether an int value is at most the limit parsed from the string
 * parameter, so 8 with "10" gives true. Any other input yields UnsetValue, and ConvertBack always
 * returns UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace calnera.analysisui.wpf;

public class MaxListSizeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (int.TryParse(parameter as string, out var maxValue) && value != null && value is int intValue)
        {
            return intValue <= maxValue;
        }

        return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return DependencyProperty.UnsetValue;
    }
}
