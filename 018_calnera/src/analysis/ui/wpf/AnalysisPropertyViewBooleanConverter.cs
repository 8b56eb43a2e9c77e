/*
 * Combines three bound values into one bool: true only if the first is true and at least one of
 * the other two is true. Binding back is not supported.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using calnera.analysis.utils;


namespace calnera.analysis.ui.wpf
{
    [MarkupExtensionReturnType(typeof(IMultiValueConverter))]
    public sealed class AnalysisPropertyViewBooleanConverter : MarkupExtension, IMultiValueConverter
    {
        public static readonly AnalysisPropertyViewBooleanConverter Instance = new AnalysisPropertyViewBooleanConverter();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any count other than three gives false.
            if (values.Length != 3)
            {
                return false;
            }

            if (!Validate(values[0]))
            {
                return false;
            }

            // For example, true, false, true gives true; true, false, false gives false; false,
            // true, true gives false.
            return values.Skip(1).Any(v => Validate(v));

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }

        /// <summary>
        /// Only a boolean true counts; null and values of any other type count as false.
        /// </summary>
        private bool Validate(object value)
        {
            if (value is bool bValue)
            {
                return bValue;
            }

            if (value is bool?)
            {
                return ((bool?)value).GetValueOrDefault();
            }

            return false;
        }

    }
}
