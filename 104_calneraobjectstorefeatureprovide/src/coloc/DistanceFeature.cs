/*
 * Describes a distance feature whose values are a length-typed "Distance" float followed by an
 * "Id" value. CreateFeature registers a descriptor built from CreateParameterValues, and
 * IsDistanceFeature recognises one by comparing its values to that same list. The ValueIndex
 * constants give the position of each value in that list.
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
    public static class DistanceFeature
    {
        public const int ValueIndex_Distance = 0;
        public const int ValueIndex_Id = 1;

        /// <summary>
        /// True only for a StoredFeatureDescriptor whose values match the expected list in count,
        /// in order, and in name, data type and unit. A descriptor listing "Id" before "Distance"
        /// is rejected. Null or other descriptor types give false.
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
        /// Returns the descriptor already registered under id if there is one, ignoring name. If
        /// that descriptor is not a StoredFeatureDescriptor, the as-cast yields null.
        /// </summary>
        public static StoredFeatureDescriptor CreateFeature(string id, string name)
        {
            IFeatureDescriptor<IFeature>? found = FeatureRegistry.Instance.GetFeatureDescriptor(id);
            if (found != null) { return found as StoredFeatureDescriptor; }

            StoredFeatureDescriptor distance = new StoredFeatureDescriptor(

                new StoredFeatureParameter()
                {
                    Identifier = id,
                    Name = name,
                    Values = CreateParameterValues()
                });

            FeatureRegistry.Instance.AddCustomFeature(distance);

            return distance;
        }

        /// <summary>
        /// A fresh array on each call; the order here must agree with ValueIndex_Distance and
        /// ValueIndex_Id.
        /// </summary>
        private static StoredFeatureParameterValue[] CreateParameterValues()
        {
            return new StoredFeatureParameterValue[]
            {
                new StoredFeatureParameterValue() { Name = "Distance", DataType = calnera.objectstore.features.ValueDataType.Float, Unit = calnera.units.KnownMeasureInfos.Length.Name },
                new StoredFeatureParameterValue() { Name = "Id", DataType = calnera.objectstore.features.ValueDataType.Id },
            };
        }

        private static bool IsSame(StoredFeatureParameterValue a, StoredFeatureParameterValue b)
        {
            return a.Name == b.Name && a.DataType == b.DataType && a.Unit == b.Unit;
        }
    }
}
