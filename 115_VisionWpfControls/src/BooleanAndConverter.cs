using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

/// <summary>
/// Converts multiple boolean to a two-way And conjunction
/// Usage:
/// <MultiBinding Converter="{x:Static Common:BooleanAndConverter.Instance}">
///    <Binding ElementName="CheckBox_1" Path="IsChecked" Converter="{x:Static Common:DummyConverter.Instance}"/>
///    <Binding ElementName="CheckBox_2" Path="IsChecked" Converter="{x:Static Common:DummyConverter.Instance}"/>
/// </MultiBinding> 
/// </summary>
[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class BooleanAndConverter : MarkupExtension, IMultiValueConverter
{
    public static readonly BooleanAndConverter Instance = new BooleanAndConverter();

    /// <summary>
    ///Converts an array of objects to one boolean using the Boolean.And operator
    /// </summary>
    /// <param name="values">An array of booleans</param>
    /// <param name="targetType">bool</param>
    /// <param name="parameter">Not used</param>
    /// <param name="culture">Not used</param>
    /// <returns></returns>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length == 0)
        {
            // An empty or null list gives false, not the true an empty All would give.
            return false;
        }

        return GetBooleanValues(values).All(val => val);
    }

    /// <summary>
    /// A value that is neither bool nor bool? counts as false, and a null bool? counts as false
    /// too.
    /// </summary>
    internal static IEnumerable<bool> GetBooleanValues(object[] values)
    {
        foreach (object obj_ in values)
        {
            if (obj_ is bool) // Required for WPF’s DataBind engine
            {
                yield return (bool)obj_;
            }
            else if (obj_ is bool?) // Required for WinForms’ DataBind engine
            {
                bool? b = (bool?)obj_;
                yield return b.GetValueOrDefault();
            }
            else
            {
                yield return false;
            }
        }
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
        // Two-way bindings get no source values back from this converter.
        return null;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Instance;
    }
}
