/*
 * Identifies one value of a feature, made up of a descriptor and a value index, for use as a
 * filter operand. It supplies the value's measure, a display label, a scripting name, and equality
 * based on the descriptor Id and the index. An operand with no descriptor acts as an empty
 * placeholder.
 */
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.units;

namespace calnera.analysisoperations.filter
{
    public class FeatureFilterOperand : IEquatable<FeatureFilterOperand>
    {
        /// <summary>
        /// Creates the empty operand: Empty is true and both text forms return "None".
        /// </summary>
        public FeatureFilterOperand()
        {
            Descriptor = null;
            ValueIndex = default;
        }

        public FeatureFilterOperand(IFeatureDescriptor<IFeature> desc, int valueIndex)
        {
            Descriptor = desc;
            ValueIndex = valueIndex;
        }

        public bool Empty { get => Descriptor == null; }
        public IFeatureDescriptor<IFeature>? Descriptor { get; private set; }
        public int ValueIndex { get; private set; }
        public MeasureInfo? MeasureInfo
        {
            get
            {
                // A missing descriptor or an index of -1 is treated as unitless instead of
                // querying the descriptor.
                if (Descriptor is null || ValueIndex == -1)
                {
                    return KnownMeasureInfos.Unitless;
                }
                return Descriptor.GetValueMeasure(ValueIndex);
            }
        }

        public override string ToString()
        {
            string s;
            if (Descriptor != null)
            {
                s = Descriptor.Name;
                // An index outside the descriptor's values leaves just the feature name. The value
                // name is added only when the feature has several values, and a unit symbol only
                // when the measure is not unitless, giving for example "Name: ValueName (symbol)".
                if (ValueIndex >= 0 && ValueIndex < Descriptor.ValueCount)
                {
                    if (Descriptor.ValueCount > 1)
                        s = s + ": " + Descriptor.GetValueName(ValueIndex);
                    MeasureInfo measureInfo = Descriptor.GetValueMeasure(ValueIndex);
                    if (measureInfo != null && measureInfo != KnownMeasureInfos.Unitless)
                    {
                        s += " (" + measureInfo.DefaultUnit.Symbol + ")";
                    }
                }
            }
            else
            {
                s = "None";
            }
            return s;
        }

        public override bool Equals(object other)
        {
            return Equals(other as FeatureFilterOperand);
        }

        public virtual bool Equals(FeatureFilterOperand? other)
        {
            // Two empty operands are equal whatever their indexes, which matches the hash of 0
            // below.
            if (Descriptor == null)
                return other?.Descriptor == null;

            return other != null
                && other.Descriptor != null
                && other.Descriptor.Id == Descriptor.Id
                && other.ValueIndex == ValueIndex;
        }

        public string ToScriptingName()
        {
            string s;
            if (Descriptor != null)
            {
                s = Descriptor.Name;
                if (ValueIndex >= 0 && ValueIndex < Descriptor.ValueCount)
                {
                    // A single-value feature is named by its value name alone. Otherwise the
                    // descriptor name and the value name are joined with a dot.
                    if (Descriptor.ValueCount == 1)
                        s = Descriptor.GetValueName(ValueIndex);
                    else
                        s = s + "." + Descriptor.GetValueName(ValueIndex);
                }
            }
            else
            {
                s = "None";
            }
            return s;
        }

        /// <summary>
        /// Hashes the same fields that Equals compares, so equal operands hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (Descriptor == null)
            {
                return 0;
            }

            return HashCode.Combine(Descriptor.Id, ValueIndex);
        }
    }
}
