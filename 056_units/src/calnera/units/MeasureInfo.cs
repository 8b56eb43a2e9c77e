using System;
using System.Collections.Generic;
using System.Linq;
using calnera.units.dimensions;

namespace calnera.units
{
    /// <summary>
    /// A measure (length, area, time …): its units in ascending factor order, the base unit and the
    /// unit used by default for display.
    /// </summary>
    public class MeasureInfo
    {
        private readonly UnitItem[] m_items;

        public MeasureInfo(string name, IEnumerable<UnitItem> items, int baseUnitIndex, int defaultUnitIndex, Dimensions dimensions)
        {
            Name = name;
            m_items = items.ToArray();
            BaseUnitIndex = baseUnitIndex;
            DefaultUnitIndex = defaultUnitIndex;
            Dimensions = dimensions;
        }

        public string Name { get; }

        public UnitItem[] Items => m_items;

        public int ItemCount => m_items.Length;

        public int BaseUnitIndex { get; }

        public int DefaultUnitIndex { get; }

        public UnitItem BaseUnit => m_items[BaseUnitIndex];

        public UnitItem DefaultUnit => m_items[DefaultUnitIndex];

        public Dimensions Dimensions { get; }

        /// <summary>
        /// Format for numbers shown with this measure; null uses the plain format.
        /// </summary>
        public string NumberFormatString { get; set; }

        public int SymbolIndex(string symbol)
        {
            for (int i = 0; i < m_items.Length; i++)
            {
                if (m_items[i].Symbol == symbol)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Tells whether the text ends with one of the unit symbols; the longest matching symbol wins
        /// (so "mm" is not read as "m").
        /// </summary>
        public bool EndsWithSymbol(string text, out string symbol, out int index)
        {
            symbol = null;
            index = -1;
            if (text == null)
            {
                return false;
            }
            for (int i = 0; i < m_items.Length; i++)
            {
                string s = m_items[i].Symbol;
                if (string.IsNullOrEmpty(s) || !text.EndsWith(s, StringComparison.Ordinal))
                {
                    continue;
                }
                if (symbol == null || s.Length > symbol.Length)
                {
                    symbol = s;
                    index = i;
                }
            }
            return symbol != null;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The measures the program knows.
    /// </summary>
    public static class KnownMeasureInfos
    {
        public static readonly MeasureInfo Unitless = new MeasureInfo("Unitless",
            new[] { new UnitItem("", "", 1) }, 0, 0, KnownBaseDimensions.Dimensionless);

        public static readonly MeasureInfo Length = new MeasureInfo("Length", new[]
        {
            new UnitItem("Nanometer", "nm", 1E-9),
            new UnitItem("Micrometer", "µm", 1E-6),
            new UnitItem("Millimeter", "mm", 1E-3),
            new UnitItem("Centimeter", "cm", 1E-2),
            new UnitItem("Meter", "m", 1),
            new UnitItem("Kilometer", "km", 1E3),
        }, 4, 1, KnownBaseDimensions.Length);

        public static readonly MeasureInfo Area = new MeasureInfo("Area", new[]
        {
            new UnitItem("Square nanometer", "nm²", 1E-18),
            new UnitItem("Square micrometer", "µm²", 1E-12),
            new UnitItem("Square millimeter", "mm²", 1E-6),
            new UnitItem("Square centimeter", "cm²", 1E-4),
            new UnitItem("Square meter", "m²", 1),
            new UnitItem("Square kilometer", "km²", 1E6),
        }, 4, 1, KnownDerivedDimensions.Area);

        public static readonly MeasureInfo Volume = new MeasureInfo("Volume", new[]
        {
            new UnitItem("Cubic nanometer", "nm³", 1E-27),
            new UnitItem("Cubic micrometer", "µm³", 1E-18),
            new UnitItem("Cubic millimeter", "mm³", 1E-9),
            new UnitItem("Cubic centimeter", "cm³", 1E-6),
            new UnitItem("Cubic meter", "m³", 1),
        }, 4, 1, KnownDerivedDimensions.Volume);

        public static readonly MeasureInfo Time = new MeasureInfo("Time", new[]
        {
            new UnitItem("Microsecond", "µs", 1E-6),
            new UnitItem("Millisecond", "ms", 1E-3),
            new UnitItem("Second", "s", 1),
            new UnitItem("Minute", "min", 60),
            new UnitItem("Hour", "h", 3600),
        }, 2, 2, KnownBaseDimensions.Time);

        public static readonly MeasureInfo Speed = new MeasureInfo("Speed", new[]
        {
            new UnitItem("Nanometer per second", "nm/s", 1E-9),
            new UnitItem("Micrometer per second", "µm/s", 1E-6),
            new UnitItem("Millimeter per second", "mm/s", 1E-3),
            new UnitItem("Meter per second", "m/s", 1),
        }, 3, 1, KnownDerivedDimensions.Speed);

        public static readonly MeasureInfo Acceleration = new MeasureInfo("Acceleration", new[]
        {
            new UnitItem("Micrometer per square second", "µm/s²", 1E-6),
            new UnitItem("Millimeter per square second", "mm/s²", 1E-3),
            new UnitItem("Meter per square second", "m/s²", 1),
        }, 2, 0, KnownDerivedDimensions.Acceleration);

        public static MeasureInfo[] GetAll()
        {
            return new[] { Unitless, Length, Area, Volume, Time, Speed, Acceleration };
        }

        /// <summary>
        /// The known measure of the given dimensions, or null.
        /// </summary>
        public static MeasureInfo Find(Dimensions dimensions)
        {
            return GetAll().FirstOrDefault(m => m.Dimensions == dimensions);
        }

        /// <summary>
        /// The known measure of the given name, or null.
        /// </summary>
        public static MeasureInfo FromName(string name)
        {
            return GetAll().FirstOrDefault(m => m.Name == name);
        }
    }
}
