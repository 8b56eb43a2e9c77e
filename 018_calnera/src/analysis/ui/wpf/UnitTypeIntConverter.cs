/*
 * Maps a UnitType to its integer value and back. A value that is not a UnitType converts to 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using calnera.analysis.utils;

namespace calnera.analysis.ui.wpf
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public sealed class UnitTypeIntConverter : MarkupExtension, IValueConverter
    {
        public static readonly UnitTypeIntConverter Instance = new UnitTypeIntConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int returnValue = 0;
            if(value is UnitType)
            {
                UnitType unitType = (UnitType)value;
                returnValue = (int)unitType;
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UnitType returnValue = default(UnitType);

            if(value is Int32)
            {
                int unitTypeInt = (int)value;
                // Only 0 to 2 are cast back. Other integers and non-integer values give
                // default(UnitType), so 5 or the string "1" both give the default.
                if(unitTypeInt >= 0 && unitTypeInt <= 2)
                {
                    returnValue = (UnitType)unitTypeInt;
                }
            }
            return returnValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }
}
