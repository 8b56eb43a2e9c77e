/*
 * Pairs a registered feature descriptor with one of its value indices and derives display names,
 * grouping keys and the measure from that pair. The static helpers walk FeatureRegistry.Instance
 * lazily, yielding one item per value that passes optional filters. GetNumericFeatures narrows
 * this to integer and double values, sorted by group and then by feature name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.features;
using calnera.units;

namespace calnera.objectstoreui.wpf.dialogs
{
    public class FeatureValueItem
    {
        public IFeatureDescriptor<IFeature> Descriptor { get; set; }

        public int ValueIndex { get; set; }

        public string Category1 => Descriptor.Group;

        public string Category2
        {
            get
            {
                // Single-value features get no second grouping level; multi-value features group
                // their values under the feature name.
                if (1 >= Descriptor.ValueCount)
                {
                    return null;
                }
                return Feature;
            }
        }


        public string Feature => Descriptor.Name;

        public string Value => Descriptor.GetValueName(ValueIndex);

        public string FullName
        {
            get
            {
                // Single-value features show just the feature name; others read as "Value,
                // Feature".
                if (1 >= Descriptor.ValueCount)
                {
                    return Feature;
                }
                return $"{Value}, {Feature}";
            }
        }

        public MeasureInfo MeasureInfo => Descriptor.GetValueMeasure(ValueIndex);

        public static IEnumerable<FeatureValueItem> GetNumericFeatures()
        {
            return GetFeatures(null, IsNumericValue).OrderBy(x => x.Category1).ThenBy(x => x.Feature);
        }

        public static bool IsNumericValue(IFeatureDescriptor<IFeature> featureDescriptor, int valueIndex)
        {
            var dataType = featureDescriptor.GetValueType(valueIndex);
            // Only Int32, UInt32 and Double count as numeric; every other data type is rejected.
            switch (dataType)
            {
                case ValueDataType.Int32:
                case ValueDataType.UInt32:
                case ValueDataType.Double:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A null filter accepts everything. showFeature gates whole descriptors before showValue
        /// is asked about each index. The sequence is built lazily, so the registry is read only
        /// when it is enumerated.
        /// </summary>
        public static IEnumerable<FeatureValueItem> GetFeatures(Func<IFeatureDescriptor<IFeature>, bool> showFeature, Func<IFeatureDescriptor<IFeature>, int, bool> showValue)
        {
            foreach (var featureDescriptor in FeatureRegistry.Instance.Features)
            {
                if (showFeature == null || showFeature(featureDescriptor))
                {
                    for (int i = 0; i < featureDescriptor.ValueCount; i++)
                    {
                        if (showValue == null || showValue(featureDescriptor, i))
                        {
                            yield return new FeatureValueItem { Descriptor = featureDescriptor, ValueIndex = i };
                        }
                    }
                }
            }
        }
    }
}
