/*
 * Shows an element only when a bound enum value is one of the members listed in
 * ConverterParameter, separated by commas or spaces, and collapses it otherwise. Null values,
 * empty parameters and undefined numeric values give UnsetValue; ConvertBack always returns
 * UnsetValue.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public class EnumVisibilityConverter : MarkupExtension, IValueConverter
{
    public static readonly EnumVisibilityConverter Instance = new EnumVisibilityConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null)
        {
            return DependencyProperty.UnsetValue;
        }

        string? parameterString = parameter?.ToString();
        if (string.IsNullOrEmpty(parameterString))
        {
            return DependencyProperty.UnsetValue;
        }

        if (!Enum.IsDefined(value.GetType(), value))
            return DependencyProperty.UnsetValue;

        // Parameter "Idle, Error" splits into "Idle" and "Error" with empty entries dropped; value
        // Error gives Visible and Running gives Collapsed. Each name is parsed against the value's
        // own enum type, and Enum.Parse throws on a name that is not a member.
        var r = parameterString.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                   .Select(t => Enum.Parse(value.GetType(), t))
                   .Any(v => value.Equals(v));

        return r ? Visibility.Visible: Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return DependencyProperty.UnsetValue;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Instance;
    }
}
