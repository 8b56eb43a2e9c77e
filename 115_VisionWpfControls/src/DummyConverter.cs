using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

/// <summary>
/// Binding converter that converts from the target type back to the source type
/// </summary>
public class DummyConverter : MarkupExtension, IValueConverter
{
    /// <summary>
    /// Created lazily on first use in markup and then shared by every binding.
    /// </summary>
    static DummyConverter? Converter;
    public object? Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value;
    }

    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        // create instance if it doesn't already exist
        if (Converter is null)
            Converter = new DummyConverter();
        return Converter;
    }
}
