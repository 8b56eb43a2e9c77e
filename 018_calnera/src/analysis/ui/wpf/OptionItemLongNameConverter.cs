/*
 * Formats an option item for display as its name followed by its group in parentheses. Values that
 * are not option items, including null, pass through unchanged.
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
    public sealed class OptionItemLongNameConverter : MarkupExtension, IValueConverter
    {
        public static readonly OptionItemLongNameConverter Instance = new OptionItemLongNameConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            OptionItem item = value as OptionItem;
            if (item == null)
            {
                return value;
            }

            // For example, name A with group B gives "A (B)", whether or not the item is the
            // latest.
            return item.Name + " (" + item.Group + ")";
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
