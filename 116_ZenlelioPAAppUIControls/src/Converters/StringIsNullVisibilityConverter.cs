/*
 * Turns a string into one of two configurable Visibility values, treating an empty string like
 * null. Both Null and NotNull default to Visible until they are set.
 */
namespace Zenlelio.PA.App.UI.Controls.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    public class StringIsNullVisibilityConverter : IValueConverter
    {
        public Visibility Null { get; set; }
        public Visibility NotNull { get; set; }

        /// <param name="value">string</param>
        /// <param name="targetType">None</param>
        /// <param name="parameter">None</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string strValue)
                return string.IsNullOrEmpty(strValue) ? Null : NotNull;

            if (value is null)
                return Null;

            // Any non-string value throws, and ConvertBack is never supported.
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
