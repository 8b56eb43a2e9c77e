/*
 * One-way converter that prefixes a value with "Feature Set ", so 3 becomes "Feature Set 3"; null
 * passes through unchanged, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace calnera.browser.objectclassification.ui
{
	public class FeatureSetNameFormatter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                value = "Feature Set " + value.ToString();
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
