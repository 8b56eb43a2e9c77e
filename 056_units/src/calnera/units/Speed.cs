using System;
using calnera.units.text;

namespace calnera.units
{
    /// <summary>
    /// Speed stored in meters per second.
    /// </summary>
    public struct Speed : IComparable<Speed>, IComparable
    {
        public readonly double Value;

        public static readonly Speed Zero = new Speed(0);

        internal Speed(double value)
        {
            this.Value = value;
        }

        public static Speed MeterPerSecond(double value)
        {
            return new Speed(value * 1);
        }

        public static Speed MicrometersPerSecond(double value)
        {
            return new Speed(value * 1E-6);
        }

        public override string ToString()
        {
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Speed);
        }

        public string ToString(UnitItem preferredUnit)
        {
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Speed, preferredUnit);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return UnitConverter.ToString(Value, formatProvider, KnownMeasureInfos.Speed);
        }

        public UnitValue AsUnitValue()
        {
            return new UnitValue(Value, KnownMeasureInfos.Speed);
        }

        public int CompareTo(Speed other)
        {
            return Value.CompareTo(other.Value);
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            return CompareTo((Speed)obj);
        }

        public override bool Equals(object obj)
        {
            return obj is Speed other && other.Value.Equals(Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static Speed operator *(Speed value, double factor) => new Speed(value.Value * factor);
        public static Speed operator *(double factor, Speed value) => new Speed(value.Value * factor);
        public static Speed operator /(Speed value, double factor) => new Speed(value.Value / factor);
        public static Speed operator +(Speed first, Speed second) => new Speed(first.Value + second.Value);
        public static Speed operator -(Speed first, Speed second) => new Speed(first.Value - second.Value);
        public static Speed operator -(Speed value) => new Speed(-value.Value);
        public static bool operator ==(Speed a, Speed b) => a.Value == b.Value;
        public static bool operator !=(Speed a, Speed b) => a.Value != b.Value;
        public static bool operator <(Speed a, Speed b) => a.Value < b.Value;
        public static bool operator >(Speed a, Speed b) => a.Value > b.Value;
        public static bool operator <=(Speed a, Speed b) => a.Value <= b.Value;
        public static bool operator >=(Speed a, Speed b) => a.Value >= b.Value;

        public static Length operator *(Speed a, Time b) => new Length(a.Value * b.Value);
        public static Length operator *(Time a, Speed b) => new Length(a.Value * b.Value);
    }
}
