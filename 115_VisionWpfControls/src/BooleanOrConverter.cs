using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

/// <summary>
/// Converts multiple boolean to a two-way OR conjunction
/// Usage:
///  <MultiBinding Converter="{x:Static Common:BooleanOrConverter.Instance}">
///    <Binding ElementName="CheckBox_1" Path="IsChecked" Converter="{x:Static Common:DummyConverter.Instance}"/>
///    <Binding ElementName="CheckBox_2" Path="IsChecked" Converter="{x:Static Common:DummyConverter.Instance}"/>
/// </MultiBinding>
/// </summary>
[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class BooleanOrConverter : MarkupExtension, IMultiValueConverter
{
    public static readonly BooleanOrConverter Instance = new BooleanOrConverter();

    /// <summary>
    /// Converts an array of objects to one boolean using the boolean.Or operator
    /// </summary>
    /// <param name="values">An array of boolean</param>
    /// <param name="targetType">bool</param>
    /// <param name="parameter">Not used</param>
    /// <param name="culture">Not used</param>
    /// <returns></returns>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // An empty or null list gives false, the same result as Any on an empty sequence.
        if (values == null || values.Length == 0)
        {
            return false;
        }

        // Shares the boolean reading of BooleanAndConverter, so a null or non-boolean value counts
        // as false.
        return BooleanAndConverter.GetBooleanValues(values).Any(val => val);
    }

    /// <summary>
    /// Not Implemented
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>

    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Pending>")]
    public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
    {
        return null;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Instance;
    }
}
