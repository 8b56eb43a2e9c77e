/*
 * Wraps a volume stored as a plain double in cubic meters, built only through the named factories,
 * the arithmetic operators or Zero. Text output and UnitValue conversion both use
 * KnownMeasureInfos.Volume, so unit choice and symbols come from that table.
 */
using System;
using calnera.units.text;

namespace calnera.units
{
    public struct Volume
    {
        public readonly double Value;
        static public readonly Volume Zero = new Volume(0);

        /// <summary>
        /// Internal, so code outside the assembly cannot pass a raw number without naming its unit.
        /// </summary>
        internal Volume(double value)
        {
            this.Value = value;
        }

        public override string ToString()
        {
            // The unit is chosen by magnitude from the Volume measure table rather than always
            // printing cubic meters.
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Volume);
        }

        public string ToString(UnitItem preferredUnit)
        {
           // A null preferred unit falls back to the measure's base unit.
           return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Volume, preferredUnit);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return UnitConverter.ToString(Value, formatProvider, KnownMeasureInfos.Volume);
        }

        static public Volume CubicMeters(double value)
        {
            return new Volume(value);
        }

        static public Volume CubicMicroMeters(double value)
        {
            // One micrometer is 1E-6 m, and cubing gives 1E-18, so 5 becomes 5E-18 m³.
            return new Volume(value * 1E-18);
        }

        public static Volume operator *(Volume value, double factor)
        {
            return new Volume(value.Value * factor);
        }

        public static Volume operator *(double factor, Volume value)
        {
            return new Volume(value.Value * factor);
        }

        public static Volume operator /(Volume value, double factor)
        {
            // Follows double rules, so dividing by zero gives infinity or NaN instead of throwing.
            return new Volume(value.Value / factor);
        }

        public static Volume operator +(Volume first, Volume second)
        {
            return new Volume(first.Value + second.Value);
        }

        public static Volume operator -(Volume first, Volume second)
        {
            return new Volume(first.Value - second.Value);
        }

        public UnitValue AsUnitValue()
        {
            // The UnitValue picks the unit that suits this magnitude best.
            return new UnitValue(Value , KnownMeasureInfos.Volume);
        }
    }
}
