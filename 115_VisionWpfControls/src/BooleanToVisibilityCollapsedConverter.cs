/*
 * Maps a bool to Visible or Collapsed, so a false value removes the element from layout entirely,
 * and maps only Visible back to true. As a markup extension it always hands XAML the shared
 * Instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

/// <summary>
/// Boolean to visibility converter
/// Converting true to Visible, false to Collapsed and vise versa.
/// </summary>
[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class BooleanToVisibilityCollapsedConverter : MarkupExtension, IValueConverter
{
    public static readonly BooleanToVisibilityCollapsedConverter Instance = new BooleanToVisibilityCollapsedConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, strings or any other non-bool input leave this false, so they produce Collapsed.
        bool tmp = false;
        if (value is bool)
        {
            tmp = (bool)value;
        }
        else if (value is bool?)
        {
            bool? nullable = (bool?)value;
            tmp = nullable.HasValue ? nullable.Value : false;
        }

        return tmp ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Collapsed, Hidden and any non-Visibility value all convert back to false.
        return value is Visibility && (Visibility)value == Visibility.Visible;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Instance;
    }
}
