/*
 * Displays an enum value as the Name of the DisplayAttribute on its member, falling back to the
 * value's ToString text when there is no attribute or Name. The conversion is one-way; ConvertBack
 * always returns UnsetValue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public class EnumDisplayNameConverter : MarkupExtension, IValueConverter
{
    public static readonly EnumDisplayNameConverter Instance = new EnumDisplayNameConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null)
        {
            return DependencyProperty.UnsetValue;
        }

        // The field is looked up by the value's name, so a value with no single member name, like
        // combined flags "A, B", finds no field and is shown as its plain text.
        FieldInfo? fi = value.GetType()?.GetField(value.ToString());
        DisplayAttribute? atribute = fi?.GetCustomAttribute<DisplayAttribute>();
        
        return atribute?.Name ?? value.ToString();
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
