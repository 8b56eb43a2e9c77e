using System;
using calnera.units.text;

namespace calnera.units
{
    /// <summary>
    /// Length stored in meters.
    /// </summary>
    public struct Length : IComparable<Length>, IComparable
    {
        public readonly double Value;

        public static readonly Length Zero = new Length(0);

        internal Length(double value)
        {
            this.Value = value;
        }

        public static Length Meters(double value)
        {
            return new Length(value * 1);
        }

        public static Length Millimeters(double value)
        {
            return new Length(value * 1E-3);
        }

        public static Length Micrometers(double value)
        {
            return new Length(value * 1E-6);
        }

        public static Length Nanometers(double value)
        {
            return new Length(value * 1E-9);
        }

        public static Length Kilometers(double value)
        {
            return new Length(value * 1E3);
        }

        public override string ToString()
        {
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Length);
        }

        public string ToString(UnitItem preferredUnit)
        {
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Length, preferredUnit);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return UnitConverter.ToString(Value, formatProvider, KnownMeasureInfos.Length);
        }

        public UnitValue AsUnitValue()
        {
            return new UnitValue(Value, KnownMeasureInfos.Length);
        }

        public int CompareTo(Length other)
        {
            return Value.CompareTo(other.Value);
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            return CompareTo((Length)obj);
        }

        public override bool Equals(object obj)
        {
            return obj is Length other && other.Value.Equals(Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static Length operator *(Length value, double factor) => new Length(value.Value * factor);
        public static Length operator *(double factor, Length value) => new Length(value.Value * factor);
        public static Length operator /(Length value, double factor) => new Length(value.Value / factor);
        public static Length operator +(Length first, Length second) => new Length(first.Value + second.Value);
        public static Length operator -(Length first, Length second) => new Length(first.Value - second.Value);
        public static Length operator -(Length value) => new Length(-value.Value);
        public static bool operator ==(Length a, Length b) => a.Value == b.Value;
        public static bool operator !=(Length a, Length b) => a.Value != b.Value;
        public static bool operator <(Length a, Length b) => a.Value < b.Value;
        public static bool operator >(Length a, Length b) => a.Value > b.Value;
        public static bool operator <=(Length a, Length b) => a.Value <= b.Value;
        public static bool operator >=(Length a, Length b) => a.Value >= b.Value;

        public static readonly Length Infinity = new Length(double.PositiveInfinity);
        public static readonly Length NegativeInfinity = new Length(double.NegativeInfinity);

        public static Area operator *(Length a, Length b) => new Area(a.Value * b.Value);
        public static Volume operator *(Length a, Area b) => new Volume(a.Value * b.Value);
        public static Volume operator *(Area a, Length b) => new Volume(a.Value * b.Value);
        public static Speed operator /(Length a, Time b) => new Speed(a.Value / b.Value);
        public static Time operator /(Length a, Speed b) => new Time(a.Value / b.Value);
    }
}
