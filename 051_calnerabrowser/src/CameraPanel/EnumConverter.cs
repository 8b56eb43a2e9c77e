using System;
using System.Windows.Data;

namespace calnera.browser.CameraPanel
{
    /// <summary>
    /// Class providing conversion functionality for enums of different type.
    /// </summary>
    public class EnumConverter : IValueConverter
    {
        /// <summary>
        /// Convert an enum value to its integer value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws for a value that is not an int-based enum.
            return (int)value;
        }

        /// <summary>
        /// Convert the value back into the enum given by the parameter or the target type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Enum result = null;
            // A Type passed as parameter wins over the target type; with neither an enum the
            // result is null.
            if (parameter != null && parameter is Type && ((Type)parameter).IsEnum)
            {
                // Parse accepts a member name or its number through ToString.
                result = (Enum)Enum.Parse((Type)parameter, value.ToString());
            }
            else if (targetType != null && targetType.IsEnum)
            {
                result = (Enum)Enum.Parse(targetType, value.ToString());
            }

            return result;
        }
    }
}
