using System;
using System.Globalization;

namespace ExcelExport.Exporter
{
    public class CSVConvert
    {
        public static string ToString( long value, IFormatProvider formatProvider )
        {
            return value.ToString( formatProvider );
        }

        /// <summary>
        /// Null gives an empty field. NaN is not special-cased and is written with the culture's
        /// NaN symbol.
        /// </summary>
        public static string ToString( double? value, IFormatProvider formatProvider )
        {
            if(!value.HasValue)
                return string.Empty;

            // infinity is written using string constants
            if(Double.IsNegativeInfinity( value.Value ))
                return "-INF";
            if(Double.IsPositiveInfinity( value.Value ))
                return "INF";

            // for CSV export, we need to use a fixed number format
            // other cultures have different number of decimal digits
            return value.Value.ToString( "G17", formatProvider );
        }

        /// <summary>
        /// The byte and int overloads ignore formatProvider and always format invariantly.
        /// </summary>
        public static string ToString( byte value, IFormatProvider formatProvider )
        {
            return value.ToString( CultureInfo.InvariantCulture );
        }

        public static string ToString( int value, IFormatProvider formatProvider )
        {
            return value.ToString( CultureInfo.InvariantCulture );
        }
    }
}
