using calnera.units.text;

namespace calnera.units
{
    /// <summary>
    /// Acceleration stored in meters per second squared.
    /// </summary>
    public struct Acceleration
    {
        public readonly double Value;

        internal Acceleration(double value)
        {
            this.Value = value;
        }

        public static Acceleration MeterPerSecondSquared(double value)
        {
            return new Acceleration(value);
        }

        public static Acceleration MicrometersPerSecondSquared(double value)
        {
            return new Acceleration(value * 1E-6);
        }

        public override string ToString()
        {
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Acceleration);
        }
    }
}
