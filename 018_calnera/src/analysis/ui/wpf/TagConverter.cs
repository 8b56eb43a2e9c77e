/*
 * Converts a tag filter string for display and back. For display, a string the helper recognises
 * as the all-tags pattern becomes empty, other strings pass through, and non-strings become empty.
 * Back, the literal "[all tags]" and any non-string become "*", and other strings pass through.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
// using calnera.analysis.portable; (not in this code base; nothing of it is used here)
using calnera.analysisoperations.util;

namespace calnera.analysis.ui.wpf
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public sealed class TagConverter : MarkupExtension, IValueConverter
    {
        public static readonly TagConverter Instance = new TagConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string strValue)
            {
                // The empty string skips the pattern check and is returned as it is; null is not a
                // string and falls to the final return.
                if (!string.IsNullOrEmpty(strValue))
                {
                    if (ObjectStoreRegexHelper.IsAllTagsPattern(strValue))
                    {
                        return string.Empty;
                    }
                }

                return strValue;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string strValue)
            {
                if ("[all tags]".Equals(strValue))
                {
                    return "*";
                }

                return strValue;
            }

            return "*";
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }
}
