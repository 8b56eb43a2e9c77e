/*
 * Formats an option item for display: the latest item shows its name alone, and any other shows
 * its name followed by its group in parentheses. Values that are not option items, including null,
 * pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using calnera.analysis.utils;

namespace calnera.analysis.ui.wpf
{
    [MarkupExtensionReturnType(typeof (IValueConverter))]
    public sealed class OptionItemLatestNameConverter : MarkupExtension, IValueConverter
    {
        public static readonly OptionItemLatestNameConverter Instance = new OptionItemLatestNameConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            OptionItem item = value as OptionItem;
            if (item == null)
            {
                return value;
            }

            // For example, name A with group B gives "A" when IsLatest is true and "A (B)"
            // otherwise.
            return item.IsLatest ? item.Name : (item.Name + " (" + item.Group + ")");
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
}
