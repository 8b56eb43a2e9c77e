/*
 * Shows bound angles as text and parses typed angles back into numbers. Convert rounds to two
 * decimals and appends a degree sign using invariant formatting. ConvertBack strips the degree
 * sign and guesses the decimal separator from where the first comma and the first period occur. It
 * returns 0.0 for text that cannot be parsed, for NaN and for infinity, and otherwise returns the
 * value reduced modulo 360.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace calnera.browser.CameraPanel
{
    /// <summary>
    /// Converter class that converts an angle value (as str of type <double>) to a <double> without decimal places
    /// </summary>
    public  class DegreeConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double formatedAngle = Math.Round((double)value, 2);
            // Example: 12.3456 is shown as "12.35°".
            return string.Format(CultureInfo.InvariantCulture, "{0}°", formatedAngle);
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strAngle = (string) value;
            if (strAngle.TrimEnd().EndsWith("°"))
            {
                // Only the last degree sign is removed, and only when it ends the trimmed text.
                strAngle = strAngle.Remove(strAngle.LastIndexOf('°'), 1);
            }

            int commaIndex = strAngle.IndexOf(',');
            int periodIndex = strAngle.IndexOf('.');
            double angle = 0.0;
            try
            {
                // German parsing is used when the text has no period, or when a comma occurs
                // before the first period.
                if (periodIndex == -1 || (commaIndex < periodIndex && commaIndex != -1))      // parse with culture German 
                {
                    // Keeps the first comma as the decimal separator and drops every later comma
                    // and every period. For example, "12,5" parses as 12.5 and "1,2,3" parses as
                    // 1.23.
                    strAngle = strAngle.Substring(0, commaIndex + 1) + strAngle.Substring(commaIndex + 1).Replace(",", string.Empty);
                    strAngle = strAngle.Replace(".", string.Empty);
                    angle = double.Parse(strAngle, new CultureInfo("de-DE"));
                } 
                else 
                {
                    // Keeps the first period as the decimal separator and drops every later period
                    // and every comma.
                    strAngle = strAngle.Substring(0, periodIndex + 1) + strAngle.Substring(periodIndex + 1).Replace(".", string.Empty);
                    strAngle = strAngle.Replace(",", string.Empty);
                    angle = double.Parse(strAngle, CultureInfo.InvariantCulture);    // parse with invariant culture              
                }

                if (Double.IsInfinity(angle) || Double.IsNaN(angle))
                {
                    return 0.0;
                }

                // The remainder keeps the sign of the input: 370.5 becomes 10.5, and -450 becomes
                // -90.
                return angle % 360.0;
            }
            catch
            {
                return 0.0;
            }
        }
    }
}
