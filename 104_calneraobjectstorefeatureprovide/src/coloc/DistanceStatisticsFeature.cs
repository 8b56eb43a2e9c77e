/*
 * Describes a distance-statistics feature with six values: an integer Count, then Min, Max, Mean,
 * Sum and SD as length-typed floats. CreateFeature registers it under an id. IsDistanceFeature
 * checks a descriptor against the same list. A stored standard-deviation value named "Std" is
 * accepted as well as "SD". The ValueIndex constants give each value's position in that list.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.processing.data;
using calnera.units;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace calnera.objectstore.featureprovider.coloc
{
    public static class DistanceStatisticsFeature
    {
        /// <summary>
        /// ValueIndex_Std (5) refers to the entry named "SD" in CreateParameterValues.
        /// </summary>
        public const int ValueIndex_Count = 0;
        public const int ValueIndex_Min = 1;
        public const int ValueIndex_Max = 2;
        public const int ValueIndex_Mean = 3;
        public const int ValueIndex_Sum = 4;
        public const int ValueIndex_Std = 5;

        /// <summary>
        /// Compares values position by position, so all six must be present in this exact order. A
        /// null descriptor gives false, and so does one that is not a StoredFeatureDescriptor.
        /// </summary>
        public static bool IsDistanceFeature(IFeatureDescriptor<IFeature> featureDescriptor)
        {
            if (featureDescriptor == null) { return false; }

            StoredFeatureDescriptor? sfd = featureDescriptor as StoredFeatureDescriptor;
            if (sfd == null) { return false; }

            StoredFeatureParameterValue[] actualValues = sfd.Parameter.Values;
            StoredFeatureParameterValue[] expectedValues = CreateParameterValues();

            // compare length first
            if (actualValues.Length != expectedValues.Length) { return false; }

            // than compare items because they have the same length
            var qry = from i in Enumerable.Range(0, actualValues.Length)
                      select IsSame(actualValues[i], expectedValues[i]);
            return qry.All(found => found == true);
        }

        /// <summary>
        /// An existing registration under id wins, whatever its name. If it is not a
        /// StoredFeatureDescriptor, null is returned.
        /// </summary>
        public static StoredFeatureDescriptor CreateFeature(string id, string name)
        {
            IFeatureDescriptor<IFeature>? found = FeatureRegistry.Instance.GetFeatureDescriptor(id);
            if (found != null) { return found as StoredFeatureDescriptor; }

            StoredFeatureDescriptor statistics = new StoredFeatureDescriptor(

                new StoredFeatureParameter()
                {
                    Identifier = id,
                    Name = name,
                    Values = CreateParameterValues()
                });

            FeatureRegistry.Instance.AddCustomFeature(statistics);

            return statistics;
        }

        private static StoredFeatureParameterValue[] CreateParameterValues()
        {
            // Count carries no unit, so IsSame needs its stored Unit to match the unset value
            // here. The other five entries need the length unit name.
            return new StoredFeatureParameterValue[]
            {
                new StoredFeatureParameterValue() { Name = "Count", DataType = calnera.objectstore.features.ValueDataType.Int },
                new StoredFeatureParameterValue() { Name = "Min", DataType = calnera.objectstore.features.ValueDataType.Float, Unit = calnera.units.KnownMeasureInfos.Length.Name },
                new StoredFeatureParameterValue() { Name = "Max", DataType = calnera.objectstore.features.ValueDataType.Float, Unit = calnera.units.KnownMeasureInfos.Length.Name },
                new StoredFeatureParameterValue() { Name = "Mean", DataType = calnera.objectstore.features.ValueDataType.Float, Unit = calnera.units.KnownMeasureInfos.Length.Name },
                new StoredFeatureParameterValue() { Name = "Sum", DataType = calnera.objectstore.features.ValueDataType.Float, Unit = calnera.units.KnownMeasureInfos.Length.Name },
                new StoredFeatureParameterValue() { Name = "SD", DataType = calnera.objectstore.features.ValueDataType.Float, Unit = calnera.units.KnownMeasureInfos.Length.Name },
            };
        }

        /// <summary>
        /// Data type and unit must match exactly. Names must be equal, except that "Std" and "SD"
        /// count as the same in either order. For example, a stored value named "Std" (Float,
        /// length) matches the expected "SD" entry. A stored "Mean" at position 5 does not match.
        /// </summary>
        private static bool IsSame(StoredFeatureParameterValue actual, StoredFeatureParameterValue expected)
        {
            if (actual.DataType != expected.DataType
                || actual.Unit != expected.Unit)
            {
                return false;
            }

            if (actual.Name == expected.Name)
            {
                return true;
            }

            if (actual.Name == "Std" && expected.Name == "SD")
            {
                return true;
            }

            if (actual.Name == "SD" && expected.Name == "Std")
            {
                return true;
            }

            return false;
        }
    }
}
