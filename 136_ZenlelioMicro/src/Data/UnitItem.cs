using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Two values taken together.
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }
    }

    /// <summary>
    /// A number as text with its unit.
    /// </summary>
    public sealed class FormattedValue
    {
        public FormattedValue(double value, string number, string unit)
        {
            Value = value;
            Number = number;
            Unit = unit;
        }

        /// <summary>The value in <see cref="Unit"/>.</summary>
        public double Value { get; }

        public string Number { get; }

        public string Unit { get; }

        /// <summary>The unit of the number, such as "µm".</summary>
        public string UnitText => Unit;

        /// <summary>The number and the unit, such as "0.25 µm".</summary>
        public string Text => string.IsNullOrEmpty(Unit) ? Number : Number + " " + Unit;

        public override string ToString() => Text;
    }

    /// <summary>
    /// A value with a unit, such as the size of a pixel along one dimension. <see cref="Value"/>
    /// is in the base unit of the kind (meters for distances).
    /// </summary>
    public abstract class UnitItem
    {
        /// <summary>The dimension or name the value belongs to, such as "X".</summary>
        public string Id { get; set; }

        /// <summary>The value in the base unit.</summary>
        public double Value { get; set; }

        /// <summary>The base unit, such as "m".</summary>
        public abstract string Unit { get; }

        /// <summary>The element name the item is kept under in XML.</summary>
        internal abstract string XmlName { get; }

        /// <summary>The direction of the axis (1 or -1) in legacy scalings.</summary>
        public int Direction { get; set; } = 1;

        public double Origin { get; set; }

        /// <summary>True when the value is given per unit (such as pixels per meter).</summary>
        public bool IsReciprocal { get; set; }

        /// <summary>The unit the value is always shown in, or null to pick one from its size.</summary>
        public string DefaultUnitFormat { get; set; }

        /// <summary>The unit that shows the value best: the default one, else one fitting its size.</summary>
        public virtual string SuggestedUnitFormat => DefaultUnitFormat ?? Unit;

        /// <summary>The value in the suggested unit with two decimals, with its unit.</summary>
        public string Text => FormattedValue.Text;

        /// <summary>The value in the suggested unit with two decimals.</summary>
        public FormattedValue FormattedValue => GetFormattedValue(SuggestedUnitFormat, "N2", CultureInfo.CurrentCulture);

        /// <summary>The value converted into <paramref name="unit"/> and formatted with <paramref name="format"/>.</summary>
        public virtual FormattedValue GetFormattedValue(string unit, string format, IFormatProvider formatProvider)
        {
            unit = unit ?? Unit;
            double value = ConvertTo(unit);
            return new FormattedValue(value, value.ToString(format ?? "N2", formatProvider), unit);
        }

        /// <summary>The value expressed in <paramref name="unit"/>.</summary>
        protected virtual double ConvertTo(string unit) => Value;

        public abstract UnitItem Clone();

        public override string ToString() => Id + "=" + FormattedValue.Text;
    }

    /// <summary>
    /// A value without physical unit: plain pixels.
    /// </summary>
    public class PixelUnitItem : UnitItem
    {
        public PixelUnitItem()
        {
            Value = 1;
        }

        /// <summary>A value of <paramref name="pixels"/> pixels.</summary>
        public PixelUnitItem(double pixels)
        {
            Value = pixels;
        }

        public override string Unit => "px";

        internal override string XmlName => "Pixel";

        public override UnitItem Clone() => new PixelUnitItem { Id = Id, Value = Value, Direction = Direction, Origin = Origin, IsReciprocal = IsReciprocal, DefaultUnitFormat = DefaultUnitFormat };
    }

    /// <summary>
    /// A distance, kept in meters.
    /// </summary>
    public class DistanceUnitItem : UnitItem
    {
        private static readonly Dictionary<string, double> unitFactors = new Dictionary<string, double>(StringComparer.Ordinal)
        {
            { "km", 1e3 }, { "m", 1 }, { "dm", 1e-1 }, { "cm", 1e-2 }, { "mm", 1e-3 },
            { "µm", 1e-6 }, { "μm", 1e-6 }, { "um", 1e-6 }, { "nm", 1e-9 }, { "pm", 1e-12 }, { "Å", 1e-10 },
            { "in", 25.4e-3 }, { "mil", 25.4e-6 },
        };

        /// <summary>The units a size is shown in, from large to small.</summary>
        private static readonly string[] suggestedUnits = { "m", "mm", "µm", "nm", "pm" };

        public DistanceUnitItem()
        {
        }

        /// <summary>A distance of <paramref name="meters"/>.</summary>
        public DistanceUnitItem(double meters)
        {
            Value = meters;
        }

        /// <summary>A distance of <paramref name="picometers"/>, or its reciprocal.</summary>
        public DistanceUnitItem(double picometers, bool isReciprocal)
        {
            Value = picometers * 1e-12;
            IsReciprocal = isReciprocal;
        }

        public override string Unit => "m";

        internal override string XmlName => "Distance";

        public double TotalMeters => Value;

        public double TotalMicrometers => Value * 1e6;

        public double TotalPicometers => Value * 1e12;

        public override string SuggestedUnitFormat
        {
            get
            {
                if (DefaultUnitFormat != null)
                {
                    return DefaultUnitFormat;
                }

                double abs = Math.Abs(Value);
                foreach (string unit in suggestedUnits)
                {
                    if (abs >= unitFactors[unit])
                    {
                        return unit;
                    }
                }

                return abs == 0 ? "µm" : "pm";
            }
        }

        /// <summary>Meters per <paramref name="unit"/> ("µm" gives 1e-6); 1 for an unknown unit.</summary>
        public static double GetUnitFactor(string unit)
        {
            return unit != null && unitFactors.TryGetValue(unit, out double factor) ? factor : 1;
        }

        public static DistanceUnitItem FromMeters(double value) => new DistanceUnitItem { Value = value };

        public static DistanceUnitItem FromCentimeters(double value) => FromMeters(value * 1e-2);

        public static DistanceUnitItem FromMillimeters(double value) => FromMeters(value * 1e-3);

        public static DistanceUnitItem FromMicrometers(double value) => FromMeters(value * 1e-6);

        public static DistanceUnitItem FromNanometers(double value) => FromMeters(value * 1e-9);

        public static DistanceUnitItem FromPicometers(double value) => FromMeters(value * 1e-12);

        protected override double ConvertTo(string unit) => Value / GetUnitFactor(unit);

        public override UnitItem Clone() => new DistanceUnitItem { Id = Id, Value = Value, Direction = Direction, Origin = Origin, IsReciprocal = IsReciprocal, DefaultUnitFormat = DefaultUnitFormat };
    }

    /// <summary>
    /// The unit items of a scaling, found by their id ("X", "Y", "Z").
    /// </summary>
    public class UnitItemCollection : SynchronizedObservableCollection<UnitItem>, IXPersistable
    {
        private int freezeCount;

        public UnitItem this[string id] => this.FirstOrDefault(i => i.Id == id);

        public bool AreEventsFrozen => freezeCount > 0;

        public bool Contains(string id) => this.Any(i => i.Id == id);

        public bool Remove(string id)
        {
            UnitItem item = this[id];
            return item != null && Remove(item);
        }

        public void FreezeEvents(bool freeze)
        {
            freezeCount = Math.Max(0, freezeCount + (freeze ? 1 : -1));
            if (freezeCount == 0)
            {
                OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!AreEventsFrozen)
            {
                base.OnCollectionChanged(e);
            }
        }

        public UnitItemCollection Clone()
        {
            var clone = new UnitItemCollection();
            foreach (UnitItem item in this)
            {
                clone.Add(item.Clone());
            }

            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            Clear();
            foreach (IXStorage element in st.GetElements(null))
            {
                UnitItem item;
                switch (element.Name)
                {
                    case "Distance":
                        item = new DistanceUnitItem();
                        break;
                    case "Pixel":
                        item = new PixelUnitItem();
                        break;
                    default:
                        continue;
                }

                item.Id = element.GetAttributeValue<string>("Id", null);
                item.Value = element.GetConvertedElementValue("Value", item.Value);
                item.DefaultUnitFormat = element.GetElementValue<string>("DefaultUnitFormat", null);
                item.IsReciprocal = element.GetConvertedElementValue("IsReciprocal", false);
                Add(item);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            foreach (UnitItem item in this)
            {
                IXStorage element = st.AddElement(item.XmlName);
                element.SetAttributeValue("Id", item.Id);
                element.SetConvertedElementValue("Value", item.Value);
                if (item.DefaultUnitFormat != null)
                {
                    element.SetElementValue("DefaultUnitFormat", item.DefaultUnitFormat);
                }

                if (item.IsReciprocal)
                {
                    element.SetConvertedElementValue("IsReciprocal", true);
                }
            }
        }
    }
}
