using System;
using calnera.units.text;

namespace calnera.units
{
    /// <summary>
    /// Time span stored in seconds.
    /// </summary>
    public struct Time : IComparable<Time>, IComparable
    {
        public readonly double Value;

        public static readonly Time Zero = new Time(0);

        internal Time(double value)
        {
            this.Value = value;
        }

        public static Time Seconds(double value)
        {
            return new Time(value * 1);
        }

        public static Time MilliSeconds(double value)
        {
            return new Time(value * 1E-3);
        }

        public override string ToString()
        {
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Time);
        }

        public string ToString(UnitItem preferredUnit)
        {
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Time, preferredUnit);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return UnitConverter.ToString(Value, formatProvider, KnownMeasureInfos.Time);
        }

        public UnitValue AsUnitValue()
        {
            return new UnitValue(Value, KnownMeasureInfos.Time);
        }

        public int CompareTo(Time other)
        {
            return Value.CompareTo(other.Value);
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            return CompareTo((Time)obj);
        }

        public override bool Equals(object obj)
        {
            return obj is Time other && other.Value.Equals(Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static Time operator *(Time value, double factor) => new Time(value.Value * factor);
        public static Time operator *(double factor, Time value) => new Time(value.Value * factor);
        public static Time operator /(Time value, double factor) => new Time(value.Value / factor);
        public static Time operator +(Time first, Time second) => new Time(first.Value + second.Value);
        public static Time operator -(Time first, Time second) => new Time(first.Value - second.Value);
        public static Time operator -(Time value) => new Time(-value.Value);
        public static bool operator ==(Time a, Time b) => a.Value == b.Value;
        public static bool operator !=(Time a, Time b) => a.Value != b.Value;
        public static bool operator <(Time a, Time b) => a.Value < b.Value;
        public static bool operator >(Time a, Time b) => a.Value > b.Value;
        public static bool operator <=(Time a, Time b) => a.Value <= b.Value;
        public static bool operator >=(Time a, Time b) => a.Value >= b.Value;
    }
}
