/*
 * Appends the ConverterParameter text to a bound value for display and, on the way back, strips a
 * trailing percent sign. The class is its own markup extension, so XAML can use it inline and
 * always gets the shared Instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Pending>")]
[MarkupExtensionReturnType(typeof(IValueConverter))]
public class AddTrailingStringConverter : MarkupExtension, IValueConverter
{
    public static readonly AddTrailingStringConverter Instance = new AddTrailingStringConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null)
        {
            return DependencyProperty.UnsetValue;
        }

        // ToString overrides may return null, and UnsetValue then makes the binding use its
        // fallback value.
        string? str = value.ToString();
        if (str is null)
        {
            return DependencyProperty.UnsetValue;
        }

        string? lastCharacter = parameter?.ToString();
        // With no parameter the original object is returned, not its string, so an int 5 reaches
        // the target as 5; with parameter "%" it becomes "5%".
        if (string.IsNullOrEmpty(lastCharacter))
        {
            return value;
        }

        return str + lastCharacter;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null)
        {
            return DependencyProperty.UnsetValue;
        }

        if (value is not string str)
        {
            return DependencyProperty.UnsetValue;
        }

        if (string.IsNullOrEmpty(parameter?.ToString()))
        {
            return value;
        }

        // Only reached with a non-empty parameter: "42%" becomes "42" by cutting at the last "%",
        // and text without a trailing "%" comes back unchanged.
        if (str.EndsWith("%"))
        {
            str = str.Substring(0, str.LastIndexOf("%"));
        }

        return str;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Instance;
    }
}
