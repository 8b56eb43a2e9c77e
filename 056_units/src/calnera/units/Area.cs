using System;
using calnera.units.text;

namespace calnera.units
{
    /// <summary>
    /// Area stored in square meters.
    /// </summary>
    public struct Area : IComparable<Area>, IComparable
    {
        public readonly double Value;

        public static readonly Area Zero = new Area(0);

        internal Area(double value)
        {
            this.Value = value;
        }

        public static Area SquareMeters(double value)
        {
            return new Area(value * 1);
        }

        public static Area SquareMicroMeters(double value)
        {
            return new Area(value * 1E-12);
        }

        public override string ToString()
        {
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Area);
        }

        public string ToString(UnitItem preferredUnit)
        {
            return UnitConverter.ToString(Value, System.Globalization.CultureInfo.CurrentCulture, KnownMeasureInfos.Area, preferredUnit);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return UnitConverter.ToString(Value, formatProvider, KnownMeasureInfos.Area);
        }

        public UnitValue AsUnitValue()
        {
            return new UnitValue(Value, KnownMeasureInfos.Area);
        }

        public int CompareTo(Area other)
        {
            return Value.CompareTo(other.Value);
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            return CompareTo((Area)obj);
        }

        public override bool Equals(object obj)
        {
            return obj is Area other && other.Value.Equals(Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static Area operator *(Area value, double factor) => new Area(value.Value * factor);
        public static Area operator *(double factor, Area value) => new Area(value.Value * factor);
        public static Area operator /(Area value, double factor) => new Area(value.Value / factor);
        public static Area operator +(Area first, Area second) => new Area(first.Value + second.Value);
        public static Area operator -(Area first, Area second) => new Area(first.Value - second.Value);
        public static Area operator -(Area value) => new Area(-value.Value);
        public static bool operator ==(Area a, Area b) => a.Value == b.Value;
        public static bool operator !=(Area a, Area b) => a.Value != b.Value;
        public static bool operator <(Area a, Area b) => a.Value < b.Value;
        public static bool operator >(Area a, Area b) => a.Value > b.Value;
        public static bool operator <=(Area a, Area b) => a.Value <= b.Value;
        public static bool operator >=(Area a, Area b) => a.Value >= b.Value;
    }
}
