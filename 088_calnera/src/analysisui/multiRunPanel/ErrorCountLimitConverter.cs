/*
 * Formats an int or long count for a one-way binding, capping it at nine: 12 gives "9+" and 7
 * gives "7", while any other value type yields DependencyProperty.UnsetValue. ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace calnera.analysisui.multiRunPanel;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public class ErrorCountLimitConverter : MarkupExtension, IValueConverter
{
    /// <summary>
    /// Shared instance that ProvideValue returns, so every XAML use of the markup extension gets
    /// this one converter.
    /// </summary>
    public static readonly ErrorCountLimitConverter Instance = new ErrorCountLimitConverter();

    private const int MaxValue = 9;

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is int intValue)
        {
            if(intValue > MaxValue)
                return MaxValue.ToString(culture) + "+";
            return intValue.ToString(culture);
        }
        if (value is long longValue)
        {
            if(longValue > MaxValue)
                return MaxValue.ToString(culture) + "+";
            return longValue.ToString(culture);
        }
        return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Instance;
    }
}
