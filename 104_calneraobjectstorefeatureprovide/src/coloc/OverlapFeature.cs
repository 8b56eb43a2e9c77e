/*
 * Describes an overlap feature with a unitless float "Overlap" followed by an "Id" value.
 * CreateFeature registers a descriptor built from CreateParameterValues. IsOverlapFeature
 * recognises one by comparing its values to that same list, with the ValueIndex constants giving
 * each value's position.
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
    public static class OverlapFeature
    {
        public const int ValueIndex_Overlap = 0;
        public const int ValueIndex_Id = 1;

        /// <summary>
        /// Matches only a StoredFeatureDescriptor with exactly two values, equal in name, data type
        /// and unit, in this order. Null or other descriptor types give false.
        /// </summary>
        public static bool IsOverlapFeature(IFeatureDescriptor<IFeature> featureDescriptor)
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
        /// An existing registration under id is returned unchanged, and as null if it is not a
        /// StoredFeatureDescriptor.
        /// </summary>
        public static StoredFeatureDescriptor CreateFeature(string id, string name)
        {
            IFeatureDescriptor<IFeature>? found = FeatureRegistry.Instance.GetFeatureDescriptor(id);
            if (found != null) { return found as StoredFeatureDescriptor; }

            StoredFeatureDescriptor overlap = new StoredFeatureDescriptor(

                new StoredFeatureParameter()
                {
                    Identifier = id,
                    Name = name,
                    Values = CreateParameterValues()
                });

            FeatureRegistry.Instance.AddCustomFeature(overlap);

            return overlap;
        }

        /// <summary>
        /// The unit here is the unitless measure, not length, which separates this layout from
        /// DistanceFeature's.
        /// </summary>
        private static StoredFeatureParameterValue[] CreateParameterValues()
        {
            return new StoredFeatureParameterValue[]
            {
                new StoredFeatureParameterValue() { Name = "Overlap", DataType = calnera.objectstore.features.ValueDataType.Float, Unit = calnera.units.KnownMeasureInfos.Unitless.Name },
                new StoredFeatureParameterValue() { Name = "Id", DataType = calnera.objectstore.features.ValueDataType.Id },
            };
        }

        private static bool IsSame(StoredFeatureParameterValue a, StoredFeatureParameterValue b)
        {
            return a.Name == b.Name && a.DataType == b.DataType && a.Unit == b.Unit;
        }
    }
}
