/*
 * Lets a bool target show whether a bound enum value equals the member named in
 * ConverterParameter, and turns true back into that member. False back-conversions return
 * Binding.DoNothing, so only the element switched to true writes to the source.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

/// <summary>
/// Boolean display for enumeration values.
/// Unsafe! All enum values can be null!
/// </summary>
[MarkupExtensionReturnType(typeof(IValueConverter))]
public class EnumBooleanConverter : MarkupExtension, IValueConverter
{
    public static readonly EnumBooleanConverter Instance = new EnumBooleanConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if(value is null)
        {
            return DependencyProperty.UnsetValue;
        }
        string? parameterString = parameter?.ToString();
        if (parameterString is null)
            return DependencyProperty.UnsetValue;

        // Numeric values with no named member, such as (Mode)99, give UnsetValue instead of false.
        if (!Enum.IsDefined(value.GetType(), value))
            return DependencyProperty.UnsetValue;

        // For value Mode.B, parameter "B" gives true and "A" gives false; Enum.Parse throws if the
        // parameter names no member of the value's type.
        return Enum.Parse(value.GetType(), parameterString).Equals(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // False or null leaves the source untouched, so unchecking one of several linked elements
        // does not overwrite the value chosen by another.
        if (value is not true)
            return Binding.DoNothing;
        if (parameter?.ToString() is not {} parameterString)
            return DependencyProperty.UnsetValue;
        else
            return Enum.Parse(targetType, parameterString);
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Instance;
    }
}
